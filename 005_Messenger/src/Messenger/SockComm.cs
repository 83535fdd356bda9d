/////////////////////////////////////////////////////////////////////
// SockComm.cs - Comm class, creates comm link                     //
/////////////////////////////////////////////////////////////////////
/*
 * Package Operations:
 * -------------------
 * This package defines a SockComm class that provides the communication
 * service to send and receive strings.  The class uses a Receiver that
 * listens for connections and hands incoming messages to a ClientHandler,
 * and a Sender that sends outgoing messages.
 *
 * Public Interface:
 * -----------------
 *  SockComm(bool IsShared)
 *  void PostMessage(String msg)
 *  String GetMessage()
 *  bool Connect(String IPAddress, int port)
 *  void Listen(int port)
 */
using System;
using System.Threading;

namespace Messenger
{
  ////////////////////////////////////////////////////////////////////
  // class SockComm implements IComm

  public class SockComm : IComm
  {
    public delegate void SendStatus(string status);
    public delegate void RecvStatus(string status);
    public delegate void PostEvent(string msg);
    public delegate void GetEvent(string msg);
    /// <summary>
    /// These events are raised from the sender and receiver threads, not from the thread that
    /// subscribed.
    /// </summary>
    public event SendStatus sendStatus;
    public event RecvStatus recvStatus;
    public event PostEvent pEvent;
    public event GetEvent gEvent;

    /// <summary>
    /// Set by StartSending to "ip:port" strings for the peer and the local listener.
    /// </summary>
    protected string src_;
    protected string des_;

    private Sender sender_ = null;
    private Receiver receiver_ = null;
    private bool IsShared_ = false;
    private Thread tlisten = null;
    private string IpAddress_ = null;
    /// <summary>
    /// Stays -1 until Listen runs, so a sender started before listening builds its source target
    /// with port -1.
    /// </summary>
    private int port_ = -1;
    private int sendDelay_ = 0;
    private int recvDelay_ = 0;
    private bool IsSending_ = false;
    private bool IsReceiving_ = false;
    protected Msg msg_ = null;

    public SockComm(bool IsShared)
    {
      IsShared_ = IsShared;
      sender_ = new Sender();  // use default SendTo end point
      // The sender starts running as soon as the object is built; Connect later supplies the
      // endpoint.
      sender_.StartSending();
      ClientHandler clh = new ClientHandler(IsShared);
      msg_ = new Msg();  // package for creating messages
      // If name resolution fails this holds the exception message, and that text then goes into
      // every source target.
      IpAddress_ = Msg.GetIpFromName("localhost");
      sender_.status += new Sender.SendSocketStatus(senderStatus);
    }

    //----< start listener >---------------------------------------
    /*
     * - This server creates a single ClientHandler thread to
     *   handle all communication with the connected client
     */
    public void Listen(int port)
    {
      port_ = port;
      // A fresh ClientHandler is registered with the Receiver on every Listen call.
      ClientHandler clh = new ClientHandler(IsShared_);
      receiver_ = new Receiver(port);
      receiver_.RegisterClientHandler(clh);
      tlisten = receiver_.StartListener();  // thread initiated here
      receiver_.status += new Receiver.RecvSocketStatus(receiverStatus);
    }
    //----< destructor closes socket connections >-----------------
    /*
     * Not sure this is a good idea since you won't know when the
     * destructor will be called.
     */
    ~SockComm()
    {
      sender_.Close();
      if (receiver_ != null)
        receiver_.Close();
      Clogger.Write("\r\n");
    }
    //----< wait to get a message from receive queue >--------------

    public string GetMessage()
    {
      // Blocks until a message arrives. It requires that Listen has already created receiver_.
      return receiver_.GetMessage();
    }
    //----< post message to send queue >----------------------------

    public void PostMessage(string msg)
    {
      sender_.PostMessage(msg);
    }
    //----< connect to a listener >--------------------------------

    public bool Connect(string IPAddress, int port)
    {
      return sender_.Connect(IPAddress, port);
    }
    //----< start sender thread >------------------------------------

    public Thread StartSending(string IpAddress, int port)
    {
      des_ = Msg.MakeTarget(IpAddress, port);
      // The source target pairs the resolved local address with the listen port.
      src_ = Msg.MakeTarget(IpAddress_, port_);
      Thread t = new Thread(new ThreadStart(SendProc));
      t.IsBackground = true;
      t.Start();  // thread initiated here
      return t;
    }
    //----< defines the sender thread process >-----------------------

    public virtual void SendProc()
    {
      // The message is built once and posted repeatedly until IsSending_ is cleared. Each post
      // raises pEvent on this thread, and sendDelay_ is read again on every pass, so delay changes
      // apply immediately.
      IsSending_ = true;
      string smsg = msg_.MakeMsg(src_, des_, "a message");
      while (IsSending_)
      {
        PostMessage(smsg);
        if (pEvent != null)
          pEvent(smsg);
        if (sendDelay_ > 0)
          Thread.Sleep(sendDelay_);
      }
      if (sendStatus != null)
        sendStatus("stopped sending");
    }
    //----< start receiver thread >----------------------------------

    public Thread StartGetting()
    {
      Thread t = new Thread(new ThreadStart(RecvProc));
      t.IsBackground = true;
      t.Start();  // thread initiated here
      return t;
    }
    //----< defines the receiver thread process >---------------------

    public virtual void RecvProc()
    {
      // GetMessage blocks, so the flag is checked only after each received message.
      IsReceiving_ = true;
      string rmsg = msg_.MakeMsg(src_, des_, "a message");
      while (IsReceiving_)
      {
        rmsg = GetMessage();
        if (gEvent != null)
          gEvent(rmsg);
        if (recvDelay_ > 0)
          Thread.Sleep(recvDelay_);
      }
    }
    //----< fire events above - need these for derived classes >---------

    protected void fire_pEvent(string msg)
    {
      if (pEvent != null)
        pEvent(msg);
    }
    protected void fire_gEvent(string msg)
    {
      if (gEvent != null)
        gEvent(msg);
    }
    //----< show sender connection status >--------------------------

    public void senderStatus(string status)
    {
      if (sendStatus != null)
        sendStatus(status);
    }
    //----< show receiver connection status >------------------------

    public void receiverStatus(string status)
    {
      if (recvStatus != null)
        recvStatus(status);
    }
    //----< stop listener from other thread >------------------------

    public void StopListener()
    {
      // The listener is stopped first and then closed. This throws if Listen never ran, because
      // receiver_ is still null.
      receiver_.Stop();
      receiver_.Close();
    }
    //----< stop sender >--------------------------------------------

    public void StopSender()
    {
      sender_.Close();
    }
    public bool IsSending
    {
      get { return IsSending_; }
      set { IsSending_ = value; }
    }
    public bool IsReceiving
    {
      get { return IsReceiving_; }
      set { IsReceiving_ = value; }
    }
    public int sendDelay
    {
      get { return sendDelay_; }
      set { sendDelay_ = value; }
    }
    public int recvDelay
    {
      get { return recvDelay_; }
      set { recvDelay_ = value; }
    }
  
  } // SockComm class
} // namespace Messenger
