/*
 * Unit tests of Messenger's Msg, Sender and SockComm over real loopback sockets on fixed ports
 * 2054 to 2056. Where a peer is needed, a TcpListener stands in for it and reads what arrives.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
  public class MessengerTests
  {
    [Fact]
    public void ParseOfAnInvalidMessageThrows()
    {
      // The src attribute is missing and the text element is never closed.
      string bad = "<msg des=\"127.0.0.1:2049\"><text>body</msg>";
      // Assert.Throws requires exactly System.Exception, not a subclass, and the message must
      // carry the raw input.
      Exception ex = Assert.Throws<Exception>(() => new Messenger.Msg().Parse(bad));
      Assert.Equal("invalid message: " + bad, ex.Message);
    }

    [Fact]
    public void ParsedMessageGivesItsBodyBack()
    {
      Messenger.Msg untargeted = new Messenger.Msg();
      // A message with no des or src attributes still yields its body.
      untargeted.Parse("<msg>hi</msg>");
      Assert.Equal("hi", untargeted.GetBody());

      Messenger.Msg escaped = new Messenger.Msg();
      escaped.Parse("<msg des=\"127.0.0.1:2049\" src=\"127.0.0.1:2048\"><text>a &lt; b</text></msg>");
      // The body comes back as raw text, with its entities left undecoded.
      Assert.Equal("a &lt; b", escaped.GetBody());
    }

    // What the peer receives over the first connection it accepts, until that closes.
    static string Received(TcpListener peer)
    {
      // Reads until the sender closes the connection. The 10 s ReceiveTimeout makes a sender that
      // never closes fail with an IOException instead of hanging the test.
      using (TcpClient client = peer.AcceptTcpClient())
      {
        client.ReceiveTimeout = 10000;
        return new StreamReader(client.GetStream()).ReadToEnd();
      }
    }

    [Fact]
    public void SenderThatConnectsOnItsLastTrySendsItsMessages()
    {
      TcpListener peer = new TcpListener(IPAddress.Loopback, 2055);
      // The listener is up before the sender starts, so its single connect attempt succeeds.
      peer.Start();
      try
      {
        Messenger.Sender sender = new Messenger.Sender();
        sender.destIPaddr = "127.0.0.1";
        sender.destPort = 2055;
        sender.MaxConnectRetries = 1;
        sender.numMsgs = 1;
        // clientProc runs on the test thread and returns after sending its messages and quit.
        sender.clientProc();
        string sent = Received(peer);
        Assert.Contains("message # 1", sent);
        Assert.Contains(">quit</msg>", sent);
      }
      finally
      {
        peer.Stop();
      }
    }

    [Fact]
    public void SenderKeepsRunningThroughMessagesPostedBeforeItConnects()
    {
      TcpListener peer = new TcpListener(IPAddress.Loopback, 2056);
      peer.Start();
      try
      {
        Messenger.SockComm comm = new Messenger.SockComm(true);
        Messenger.Msg msg = new Messenger.Msg();
        comm.PostMessage(msg.MakeMsg("127.0.0.1:2056", "127.0.0.1:2048", "early"));
        // The pause lets the sender thread take the early message while there is still no
        // connection.
        Thread.Sleep(300);
        Assert.True(comm.Connect("127.0.0.1", 2056));
        comm.PostMessage(msg.MakeMsg("127.0.0.1:2056", "127.0.0.1:2048", "quit"));
        // Receiving quit shows the sender thread kept running after the message posted before
        // Connect.
        Assert.Contains(">quit</msg>", Received(peer));
      }
      finally
      {
        peer.Stop();
      }
    }

    [Fact]
    public void ListenerLetsGoOfAConnectionThePeerClosed()
    {
      Messenger.SockComm listener = new Messenger.SockComm(true);
      listener.Listen(2054);
      Messenger.SockComm peer = new Messenger.SockComm(true);
      // Retries every 100 ms and fails after 50 tries, about 5 s.
      for (int tries = 0; !peer.Connect("127.0.0.1", 2054); ++tries, Thread.Sleep(100))
        Assert.True(tries < 50);
      peer.StopSender();
      // The pause gives the listener time to see that the peer closed.
      Thread.Sleep(300);

      Process self = Process.GetCurrentProcess();
      TimeSpan before = self.TotalProcessorTime;
      Thread.Sleep(1000);
      self.Refresh();
      // This measures the processor time of one idle second. A thread spinning on the closed
      // connection would use close to 1000 ms of it.
      TimeSpan busy = self.TotalProcessorTime - before;
      listener.StopListener();
      Assert.True(busy.TotalMilliseconds < 500, busy + " of processor time in one idle second");
    }

    [Fact]
    public void SockCommThatNeverListenedOrConnectedIsFinalized()
    {
      Messenger.SockComm comm = new Messenger.SockComm(true);
      // Finalize is protected, so it is reached through reflection. The test passes if no
      // exception comes out, wrapped in a TargetInvocationException.
      typeof(Messenger.SockComm).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance)
        .Invoke(comm, null);
    }
  }
}
