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
      Timer timer = new Timer(new TimerCallback(receiver.receive), null, 0, 10);
      Console.ReadLine();
      timer.Dispose();
    }
  }
}
