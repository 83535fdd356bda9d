/////////////////////////////////////////////////////////////////////////////
//  Test_SocketMessenger.cs - Example program flexing Comm                 //
//  ver 1.3                                                                //
//  Application: Demonstrates creating a Communication System              //
/////////////////////////////////////////////////////////////////////////////
/*
 * This package defines a class:
 *
 *   Test_SocketMessenger
 *
 *  This class provides:
 * - test cases
 *
 */

using System;
using System.Threading;


namespace Messenger
{
  /// <summary>
  /// Console test driver that runs a Receiver and a Sender in one process, so two instances pointed
  /// at each other's ports exchange messages.
  /// </summary>
  class Test_SocketMessenger
  {
    [STAThread]
    static void Main(string[] args)
    {
      Console.Write("\r\n  Testing Socket-based Peer-To-Peer Messenger");
      Console.Write("\r\n                     with");
      Console.Write("\r\n      Send and Receive Threads and Queues");
      Console.Write("\r\n =============================================\r\n");

      // Exactly four arguments are read, in this order: listening port, destination address,
      // destination port, number of messages; with fewer, only the usage text is printed.
      if (args.Length < 4)
      {
        string msg = "  Please enter:";
        msg += "\r\n    listenting-port destination-ipAddress destination-port number-of-messages";
        msg += "\r\n  on command line";
        Console.Write("\r\n\n{0}\r\n\n", msg);
      }
      else
      {
        try
        {
          string dIPAddress = args[1];
          // Convert.ToInt32 throws FormatException on non-numeric text, which the catch below
          // reports.
          int dPort = Convert.ToInt32(args[2]);
          int listenPort = Convert.ToInt32(args[0]);

          Receiver receiver = new Receiver(listenPort);
          Sender sender = new Sender();
          sender.numMsgs = Convert.ToInt32(args[3]);

          Console.Write("\r\n  listening port:      {0}", receiver.listenPort);
          Console.Write("\r\n  destination address: {0}", dIPAddress);
          Console.Write("\r\n  destination port:    {0}", dPort);
          Console.Write("\r\n  number of messages:  {0}", sender.numMsgs);
          Console.WriteLine();

          bool isShared = true;
          // With isShared true, received messages are taken both by the ClientHandler thread and
          // by the loop in this thread.
          ClientHandler clientHandler = new ClientHandler(isShared);
          clientHandler.delay = 25;
          receiver.RegisterClientHandler(clientHandler);
          // The returned listener thread is joined before the receiver is closed.
          Thread rcvThrd = receiver.StartListener();
          sender.Connect(dIPAddress, dPort);
          sender.MaxConnectRetries = 100;
          // The sender's clientProc runs on its own thread, which this method never joins.
          Thread sndThrd = new Thread(sender.clientProc);
          sndThrd.Start();

          if (clientHandler.IsShared)  // get messages in this thread as well
          {                            // as from ClientHandler Thread.
            // One Msg instance is reused, with each received string parsed into it before its body
            // is printed.
            Msg msg = new Msg();
            string msgStr;
            // The loop ends only when the receiver stops running.
            while (receiver.IsRunning)
            {
              msgStr = receiver.GetMessage();
              msg.Parse(msgStr);
              msgStr = msg.GetBody();
              Console.Write("\r\n  ClientHandler #{0} : {1}", receiver.ClientHandlerId, msgStr);
            }
          }
          rcvThrd.Join();
          receiver.Close();
          Console.Write("\r\n  End of Test");
        }
        catch (Exception ex)
        {
          // Any failure, including bad numeric arguments, ends the test with only its message
          // printed.
          Console.Write("\r\n\n  {0}", ex.Message);
        }
      }
    }
  }
}
