///////////////////////////////////////////////////////////////////////////
//  PerfMeasForm.cs - graphical interface for sending messages at timed  //
//                    intervals and measuring rate of reception.         //
///////////////////////////////////////////////////////////////////////////
/*
 * Package Operations:
 * -------------------
 * This package contains code for a GUI client interface to a derived
 * SockComm object that is used both for sending and for receiving
 * messages.
 *
 * Public Interface:
 * -----------------
 *   PerfMeasForm frm = new PerfMeasForm();
 *   TimedSockComm tComm = new TimedSockComm(true);
 *   frm.RegisterSockComm(tComm);
 *   Application.Run(frm);
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using BlockingQ;

namespace PerformanceTesting
{
  /// <summary>
  /// Two connect panels, one for connecting out and one for listening, and two measure panels, for
  /// sent and received counts and rates, forward every user action to comm. RegisterSockComm must
  /// be called before the form handles any panel event, because every handler dereferences comm.
  /// </summary>
  public class PerfMeasForm : System.Windows.Forms.Form
  {
    ///////////////////////////////////////////////////////////////////////
    // code for console display
    [DllImport("kernel32.dll")]
    public static extern Boolean AllocConsole();
    [DllImport("kernel32.dll")]
    public static extern bool FreeConsole();

    ////////////////////////////////////////////////////////////////////////
    // member data

    private ConnectPanel connectPanel1;
    private ConnectPanel connectPanel2;
    private MeasurePanel.MeasurePanel measurePanel1;
    private MeasurePanel.MeasurePanel measurePanel2;
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Shared by all handlers. It is null until RegisterSockComm is called.
    /// </summary>
    private Messenger.SockComm comm = null;
    private HRTimer.HiResTimer hrtPost = null;
    private HRTimer.HiResTimer hrtGet = null;
    /// <summary>
    /// Messages seen since the last rate update, one counter per direction. Each is reset to 0
    /// whenever its panel's rate is refreshed.
    /// </summary>
    int countPost = 0;
    int countGet = 0;
    public PerfMeasForm() { InitializeComponent(); }
    protected override void Dispose(bool disposing)
    {
      if (disposing)
        if (components != null)
          components.Dispose();
      base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
      this.connectPanel1 = new ConnectPanel();
      this.connectPanel2 = new ConnectPanel();
      this.measurePanel1 = new MeasurePanel.MeasurePanel();
      this.measurePanel2 = new MeasurePanel.MeasurePanel();
      this.SuspendLayout();
      //
      // connectPanel1
      //
      this.connectPanel1.ButtonText = "Activate";
      this.connectPanel1.enabled = true;
      this.connectPanel1.IpAddress = "";
      this.connectPanel1.Label = "";
      this.connectPanel1.Location = new System.Drawing.Point(8, 8);
      this.connectPanel1.Name = "connectPanel1";
      this.connectPanel1.Size = new System.Drawing.Size(424, 176);
      this.connectPanel1.status = "";
      this.connectPanel1.TabIndex = 0;
      this.connectPanel1.cRequest += new ConnectPanel.ConnectRequest(this.connectPanel1_cRequest);
      //
      // connectPanel2
      //
      this.connectPanel2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.connectPanel2.ButtonText = "Activate";
      this.connectPanel2.enabled = true;
      this.connectPanel2.IpAddress = "";
      this.connectPanel2.Label = "";
      this.connectPanel2.Location = new System.Drawing.Point(424, 8);
      this.connectPanel2.Name = "connectPanel2";
      this.connectPanel2.Size = new System.Drawing.Size(432, 176);
      this.connectPanel2.status = "";
      this.connectPanel2.TabIndex = 0;
      this.connectPanel2.cRequest += new ConnectPanel.ConnectRequest(this.connectPanel2_cRequest);
      //
      // measurePanel1
      //
      this.measurePanel1.ButtonText = "Start";
      this.measurePanel1.Label = "MeasurePanel";
      this.measurePanel1.Location = new System.Drawing.Point(8, 160);
      this.measurePanel1.MessageRate = 0;
      this.measurePanel1.Name = "measurePanel1";
      this.measurePanel1.Size = new System.Drawing.Size(424, 304);
      this.measurePanel1.TabIndex = 2;
      this.measurePanel1.ToggleText = "Start";
      this.measurePanel1.tRequest += new MeasurePanel.MeasurePanel.ToggleRequest(this.measurePanel1_tRequest);
      this.measurePanel1.dSet += new MeasurePanel.MeasurePanel.DelaySet(this.measurePanel1_dSet);
      this.measurePanel1.sRequest += new MeasurePanel.MeasurePanel.StartRequest(this.measurePanel1_sRequest);
      //
      // measurePanel2
      //
      this.measurePanel2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.measurePanel2.ButtonText = "Start";
      this.measurePanel2.Label = "MeasurePanel";
      this.measurePanel2.Location = new System.Drawing.Point(424, 160);
      this.measurePanel2.MessageRate = 0;
      this.measurePanel2.Name = "measurePanel2";
      this.measurePanel2.Size = new System.Drawing.Size(424, 304);
      this.measurePanel2.TabIndex = 3;
      this.measurePanel2.ToggleText = "Start";
      this.measurePanel2.tRequest += new MeasurePanel.MeasurePanel.ToggleRequest(this.measurePanel2_tRequest);
      this.measurePanel2.dSet += new MeasurePanel.MeasurePanel.DelaySet(this.measurePanel2_dSet);
      this.measurePanel2.sRequest += new MeasurePanel.MeasurePanel.StartRequest(this.measurePanel2_sRequest);
      //
      // PerfMeasForm
      //
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(858, 484);
      this.Controls.Add(this.connectPanel2);
      this.Controls.Add(this.connectPanel1);
      this.Controls.Add(this.measurePanel2);
      this.Controls.Add(this.measurePanel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Name = "PerfMeasForm";
      this.Text = "PerfMeasForm";
      this.Load += new System.EventHandler(this.PerfMeasForm_Load);
      this.Closed += new EventHandler(this.PerfMeasForm_Closed);
      this.ResumeLayout(false);
    }
    ////////////////////////////////////////////////////////////////////////
    // Setup the Comm class with a derived SockComm object
    // which is a member object of this class
    public void RegisterSockComm(Messenger.SockComm derivedSockComm)
    {
      comm = derivedSockComm;
    }
    //----< Setup Send Connection, request by clicking button >-----

    private void connectPanel1_cRequest()
    {
      connectPanel1.status = "trying to connect";
      // The status is set before the attempt and the Connect result is ignored. Later status text
      // arrives only through sendStatus, which is subscribed when listening starts.
      comm.Connect(connectPanel1.IpAddress, connectPanel1.Port);
    }
    //---< Respond to button press, listen >-----------------------

    private void connectPanel2_cRequest()
    {
      // The first click switches the button to "Stop", starts the listener and subscribes the
      // status and message handlers. Later clicks only stop the listener, because the text is
      // never set back to "Listen".
      if (connectPanel2.ButtonText == "Listen")
      {
        connectPanel2.ButtonText = "Stop";
        connectPanel2.status = "starting listener";
        comm.Listen(connectPanel2.Port);

        comm.sendStatus += new Messenger.SockComm.SendStatus(ShowSenderStatus);
        comm.recvStatus += new Messenger.SockComm.RecvStatus(ShowReceiverStatus);
        comm.gEvent += new Messenger.SockComm.GetEvent(comm_gEvent);
        comm.pEvent += new Messenger.SockComm.PostEvent(comm_pEvent);
        // Connecting and measuring stay disabled from Load until a listener is running, so a send
        // always follows a Listen.
        this.connectPanel1.Enabled = true;
        this.measurePanel1.Enabled = true;
        this.measurePanel2.Enabled = true;
      }
      else
        comm.StopListener();
    }
    //----< set default configuration >-----------------------------

    private void PerfMeasForm_Load(object sender, System.EventArgs e)
    {
      // Both panels default to localhost and port 2048, so Connect reaches this program's own
      // listener.
      connectPanel1.Enabled = false;
      // populate connectPanel1
      connectPanel1.Label = "Connection";
      connectPanel1.ButtonText = "Connect";
      connectPanel1.IpAddress = "localhost";
      connectPanel1.Port = 2048;
      connectPanel1.status = "no status";
      // populate connectPanel2
      connectPanel2.Label = "Listener";
      connectPanel2.ButtonText = "Listen";
      connectPanel2.IpAddress = "localhost";
      connectPanel2.Port = 2048;
      connectPanel2.status = "no status";
      // populate measurePanel1
      measurePanel1.Label = "OutGoing Messages";
      measurePanel1.ButtonText = "Start a Sender";
      measurePanel1.ToggleText = "Stop Senders";
      measurePanel1.Enabled = false;
      // populate measurePanel2
      measurePanel2.Label = "InComing Messages";
      measurePanel2.ButtonText = "Start a Receiver";
      measurePanel2.ToggleText = "Stop Receivers";
      measurePanel2.Enabled = false;

      hrtPost = new HRTimer.HiResTimer();
      hrtGet = new HRTimer.HiResTimer();
      this.Text = "Measure Messages";
    }

    // tell comm how to display sent and received messages status messages

    public void ShowSenderStatus(string status)
    {
      // Invoked through comm's sendStatus event, from whichever thread raises it.
      connectPanel1.status = status;
    }

    public void ShowReceiverStatus(string status)
    {
      connectPanel2.status = status;
    }

    //----< update receiver panel message count and rate >----------

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    private void comm_gEvent(string msg)  // responds to event in SockComm
    {
      // Runs on the receiver thread once for each message that comm hands over.
      measurePanel2.NumberOfMessages++;

      // The update window is 200 divided by the larger of the receive and send delays. A delay of
      // 0 gives a rate update every 200 messages, 50 ms gives 4, and anything above 200 ms gives
      // 1. For example, 4 messages over 220000 µs gives 4 × 1e6 / 220000 ≈ 18.2 messages per
      // second.
      int rdelay = comm.recvDelay;
      if (rdelay < comm.sendDelay) rdelay = comm.sendDelay;
      int counts;
      int maxCounts = 200;
      if (rdelay == 0) counts = maxCounts;
      else if (rdelay > maxCounts) counts = 1;
      else counts = maxCounts / rdelay;
      if (++countGet >= counts)
      {
        countGet = 0;
        hrtGet.Stop();
        ulong microsec = hrtGet.ElapsedMicroseconds;
        hrtGet.Start();
        double rate = 0.0;  // messages per second
        // The zero check avoids dividing by zero when no time was measured; the rate then shows 0.
        if (microsec > 0)
          rate = counts * 1.0e6 / microsec;
        measurePanel2.MessageRate = rate;
      }
    }

    //----< update sender panel counts and rate >------------------

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    private void comm_pEvent(string msg)  // responds to event in SockComm
    {
      measurePanel1.NumberOfMessages++;
      // Clogger discards its output, so this line has no visible effect.
      Messenger.Clogger.Write("\n  msg #{0,4} : {1}", measurePanel1.NumberOfMessages.ToString(), msg);
      // The send side uses only the send delay in its window size, computed the same way as on the
      // receive side.
      int delay = comm.sendDelay;
      int counts;
      int maxCounts = 200;
      if (delay == 0) counts = maxCounts;
      else if (delay > maxCounts) counts = 1;
      else counts = maxCounts / delay;
      if (++countPost >= counts)
      {
        countPost = 0;
        hrtPost.Stop();
        ulong microsec = hrtPost.ElapsedMicroseconds;
        hrtPost.Start();
        double rate = 0.0;  // messages per second
        if (microsec > 0)
          rate = counts * 1.0e6 / microsec;
        measurePanel1.MessageRate = rate;
      }
    }

    private void PerfMeasForm_Closed(Object sender, EventArgs e)
    {
      // receiver_ inside comm stays null until Listen runs, so StopListener can throw here. The
      // empty catch lets the form finish closing anyway.
      if (comm != null)
      {
        try
        {
          comm.StopListener();
          comm.StopSender();
        }
        catch
        {
        }
      }
    }

    //----< respond to measurePanel events >--------------------------
    //----< start sending messages >---------

    private void measurePanel1_sRequest()
    {
      // Every click starts another sender thread. All sender threads share the single IsSending
      // flag.
      comm.StartSending(connectPanel1.IpAddress, connectPanel1.Port);
    }
    //----< start receiving messages >-------

    private void measurePanel2_sRequest()
    {
      comm.StartGetting();
    }
    //----< measurePanel1 toggle handler >---

    private void measurePanel1_tRequest()
    {
      // Clearing the flag ends every sender loop at its next check, and then the sender connection
      // is closed.
      comm.IsSending = false;
      comm.StopSender();
    }
    //----< measurePanel2 toggle handler >---

    private void measurePanel2_tRequest()
    {
      // Only the flag is cleared. A receiver blocked in GetMessage leaves its loop only after one
      // more message arrives.
      comm.IsReceiving = false;
    }
    //----< measurePanel1 delay handler >----

    private void measurePanel1_dSet(ulong delay)
    {
      // The panel's ulong value is cast to int. comm reads it on every loop pass, so the change
      // takes effect on the next message.
      comm.sendDelay = (int)delay;
    }
    //----< measurePanel2 delay handler >----

    private void measurePanel2_dSet(ulong delay)
    {
      comm.recvDelay = (int)delay;
    }

  } // PerfMeasForm class
} // PerformanceTesting namespace
