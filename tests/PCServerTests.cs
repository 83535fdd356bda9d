/*
 * Starts the remoting server and the socket server of part 007 as child processes and drives them:
 * directly through client-activated QueueObject and HashtableObject on ports 8085 and 9000,
 * through the 008 client program, and through raw sockets. Tests end the servers by posting "quit"
 * and check the exit through Programs.Ended.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Xunit;

namespace Tests
{
  public class PCServerTests
  {
    static PCServerTests()
    {
      // A static constructor registers the TCP client channel only once for all the tests in the
      // class.
      ChannelServices.RegisterChannel(new TcpClientChannel(), false);
    }

    static T Activate<T>(string url)
    {
      // The UrlAttribute makes CreateInstance build the object at the server, as
      // RegisterActivatedClientType does in the client.
      return (T)Activator.CreateInstance(typeof(T), null, new object[] { new UrlAttribute(url) });
    }

    [Fact]
    public void RemotingServerRelaysQueuedMessagesToTheClient()
    {
      using (Programs server = new Programs("007_PCServer/src/PCServer/PCServer.exe", ""))
      {
        server.WaitFor("Server blocking for messages");
        PCServer.QueueObject queue = Activate<PCServer.QueueObject>("tcp://localhost:8085");
        PCServer.HashtableObject table = Activate<PCServer.HashtableObject>("tcp://localhost:9000");

        queue.PostMessage("relayed");
        string reply = "";
        // Tries up to 100 times at 50 ms, about 5 s, and stops at the first non-empty reply. An
        // empty string means the reply is not there yet.
        for (int i = 0; i < 100 && reply == ""; ++i, Thread.Sleep(50))
          reply = table.GetMessage("client");
        Assert.Equal("relayed", reply);

        // A second "blocking" line shows the server is back in its loop before quit is sent.
        server.WaitFor("Server blocking for messages", 2);
        queue.PostMessage("quit");
        Assert.True(server.Ended(2), server.Output);
        Assert.Contains("Posted Result to Hashtable", server.Output);
      }
    }

    [Fact]
    public void ClientReceivesTheServersReplyAndQuitEndsTheServer()
    {
      using (Programs server = new Programs("007_PCServer/src/PCServer/PCServer.exe", ""))
      {
        server.WaitFor("Server blocking for messages");
        using (Programs client = new Programs("008_Client/Client.exe", "hello"))
        {
          // [1-9]\d* rejects an elapsed time of 0.
          Assert.Matches("Message received from server\n+TIme elapsed : [1-9]\\d* microseconds",
            client.WaitFor(" microseconds").Replace("\r", ""));
          Assert.Equal(0, client.Enter());
          // Exactly one reply is seen, although the client's timer polls every 10 ms.
          Assert.Equal(1, client.Times("Message received from server"));
        }
        server.WaitFor("Server blocking for messages", 2);
        using (new Programs("008_Client/Client.exe", "quit"))
          Assert.True(server.Ended(2), server.Output);
      }
    }

    [Fact]
    public void SocketServerSendsBackWhatItReceived()
    {
      using (Programs server = new Programs("007_PCServer/src/socketCommserver/socketCommserver.exe", ""))
      {
        server.WaitFor("Waiting for a connection...");
        using (TcpClient reset = new TcpClient("localhost", 9000))
          reset.LingerState = new LingerOption(true, 0);
        server.WaitFor("Waiting for a connection...", 2);
        Thread.Sleep(1000);  // the server takes the reset
        using (TcpClient client = new TcpClient("localhost", 9000))
        {
          NetworkStream stream = client.GetStream();
          stream.Write(new byte[] { (byte)'h', (byte)'i' }, 0, 2);
          // The buffer is larger than the 768000 bytes expected, so reads go on until the server
          // closes.
          byte[] reply = new byte[800000];
          int total = 0;
          for (int n; (n = stream.Read(reply, total, reply.Length - total)) > 0; )
            total += n;
          Assert.Equal(768000, total);
          Assert.Equal((byte)'h', reply[0]);
          Assert.Equal((byte)'i', reply[1]);
          // The reply echoes "hi", with zero bytes after it.
          Assert.Equal(0, reply[2]);
        }
      }
    }
  }
}
