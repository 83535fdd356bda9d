///////////////////////////////////////////////////////////////////////////
//  TimedSockComm.cs - Enhance SockComm functionality that allows        //
//                    inspection of message traffic                      //
//                    Message Passing Communication                      //
///////////////////////////////////////////////////////////////////////////
/*
 * TimedSockComm is a derived SockComm class.  It overrides the virtual
 * RecvProc() and SendProc() methods inherited from SockComm to send
 * "display" command messages in a loop and to time a fixed amount of
 * work for each received message, so the message rate can be measured.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace PerformanceTesting
{
  //////////////////////////////////////////////////////////////
  // Derived SockComm class TimedSockComm
  /*
   * Methods:
   * - SendProc  : Thread function that sends messages
   * - RecvProc  : Thread function that receives messages and computes elapsed time
   */
  public class TimedSockComm : Messenger.SockComm
  {
    ///////////////////////////////////////////////////////////////////////
    // code for console display
    [DllImport("kernel32.dll")]
    public static extern Boolean AllocConsole();
    [DllImport("kernel32.dll")]
    public static extern bool FreeConsole();

    /// <summary>
    /// Any console already attached is released and a new one is allocated, so Worker's
    /// Console.Write output has a window even though the program is a Windows Forms app.
    /// </summary>
    public TimedSockComm(bool IsShared)
      : base(IsShared)
    {
      FreeConsole();
      AllocConsole();
    }
    //----< loop sending message to get message rate counter
    //      on send side. >-----------------------------------------------

    public override void SendProc()  // override SockComm's SendProc
    {
      // The timestamp is read once when the thread starts, so every message this thread sends
      // carries the same timeStamp and an elapsedTime of "0".
      IsSending = true;
      Messenger.Msg msg = new Messenger.Msg(des_, src_);
      Messenger.TimeHandler tHdlr = new Messenger.TimeHandler();
      string timeStamp = tHdlr.TimeStamp();
      msg.AddElement("timeStamp", timeStamp);
      msg.AddElement("command", "display");
      string elapsedTime = "0";
      msg.AddElement("elapsedTime", elapsedTime);
      string smsg = msg.MakeMsg();

      while (IsSending)
      {
        PostMessage(smsg);
        fire_pEvent(smsg);
        if (sendDelay > 0)
          System.Threading.Thread.Sleep(sendDelay);
      }
      // senderStatus is used here because a derived class cannot raise the inherited sendStatus
      // event directly.
      senderStatus("stopped sending");
    }
    //----< loop receiving messages and measuring work time
    //      on receive side. >--------------------------------------------

    public override void RecvProc()  // override SockComm's RecvProc
    {
      IsReceiving = true;
      while (IsReceiving)
      {
        string rmsg = GetMessage();
        // The work runs before gEvent fires, so the receive rate shown in the form includes the
        // work time.
        Worker.doWork(rmsg);
        fire_gEvent(rmsg);
        if (recvDelay > 0)
          System.Threading.Thread.Sleep(recvDelay);
      }
    }
  }
  ////////////////////////////////////////////////////////////
  // Worker times a fixed amount of work for each received message

  class Worker
  {
    /// <summary>
    /// The timed work builds a string of exactly 1048576 characters: head and tail together are
    /// wrapLength characters, and 1048576 − wrapLength letters fill the rest. The total stays
    /// within sb's maximum capacity of 1060900. The received message is parsed only after the
    /// clock stops, its elapsedTime is replaced with the measured microseconds, and the result is
    /// printed to the console.
    /// </summary>
    internal static void doWork(string msg)
    {

      Messenger.TimeHandler tHdlr = new Messenger.TimeHandler();
      tHdlr.Start();  // start clock
      StringBuilder sb = new StringBuilder(100, 1060900);
      string head = "<? xml ver \"1.0 \"?><root><message>";
      string tail = "</message></root>";
      decimal wrapLength = (head + tail).Length;
      StringBuilder fill = new StringBuilder(100, 1048576);
      decimal totalLength = 1048576;
      decimal fillLength = totalLength - wrapLength;
      for (decimal i = 0; i < fillLength; i++)
      {
        fill.Append("a");
      }
      sb.Append(head);
      sb.Append(fill);
      sb.Append(tail);

      ulong microsecs = tHdlr.Stop();  // stop clock
      Messenger.Msg tmsg = new Messenger.Msg();
      tmsg.Parse(msg);
      // The indexer replaces the sender's "0" value in place.
      tmsg["elapsedTime"] = microsecs.ToString();
      Console.Write("\n{0}", tmsg.ToString());

    }
  }
  class Executive
  {
    [STAThread]
    static void Main()
    {
      // The comm object is registered before Application.Run, so it is available before any panel
      // event can fire.
      PerfMeasForm guiForm = new PerfMeasForm();
      TimedSockComm tsc = new TimedSockComm(true);
      guiForm.RegisterSockComm(tsc);
      Application.Run(guiForm);
    }
  }
}
