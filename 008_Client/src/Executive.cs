/////////////////////////////////////////////////////////////////////
// Executive.cs - starts the Project Center remoting client        //
/////////////////////////////////////////////////////////////////////
/*
 * Creates QueueObject and HashtableObject at the remoting server as
 * client-activated objects, posts the message given on the command
 * line and lets a Receiver poll for the server's reply until the user
 * presses Enter.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace Client
{
  class Executive
  {
    [STAThread]
    static void Main(string[] args)
    {
      if (args.Length < 1)
      {
        Console.WriteLine("  Please enter a message on the command line");
        return;
      }
      ChannelServices.RegisterChannel(new TcpClientChannel(), false);
      RemotingConfiguration.RegisterActivatedClientType(typeof(PCServer.QueueObject), "tcp://localhost:8085");
      RemotingConfiguration.RegisterActivatedClientType(typeof(PCServer.HashtableObject), "tcp://localhost:9000");
      PCServer.QueueObject qobj = new PCServer.QueueObject();
      PCServer.HashtableObject hobj = new PCServer.HashtableObject();
      HRTimer.HiResTimer hrt = new HRTimer.HiResTimer();
      Receiver receiver = new Receiver(hobj, hrt);

      hrt.Start();
      qobj.PostMessage(args[0]);
      // Mono's Timer.Dispose(WaitHandle) does not wait for a running callback:
      // each receive runs under a lock that Main takes on Enter before it returns.
      object busy = new object();
      bool stopped = false;
      Timer timer = new Timer(delegate(object state) { lock (busy) if (!stopped) receiver.receive(state); }, null, 0, 10);
      Console.ReadLine();
      lock (busy) stopped = true;
      timer.Dispose();
    }
  }
}
