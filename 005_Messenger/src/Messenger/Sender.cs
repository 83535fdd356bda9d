/*
 * Sends string messages over one TCP connection through a queue. Connect opens the TcpClient and
 * its stream. PostMessage enqueues, and SendProc, started on a background thread by StartSending,
 * dequeues each message, parses it into message_ to read its body, and writes its ASCII bytes.
 * Sending ends after a message whose body is "quit", or on a write error. clientProc drives a test
 * run: it retries Connect, then posts numMsgs numbered messages and a final quit. Status strings
 * go to subscribers of the status event.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using BlockingQ;
using System.Diagnostics;

namespace Messenger
{
  class Sender
  {
    public delegate void SendSocketStatus(string status);

    private TcpClient client = null;
    private int destinPort;
    private string destinIPaddr = null;
    private BlockingQueue sendQ = null;
    private Stream outStream = null;
    private ASCIIEncoding enc = null;
    private int numberMsgs;
    protected bool IsSending = false;
    private int MaxTriesCount;
    private string sendMsg;
    /// <summary>
    /// Shared by all instances; the prefix increment in the constructor gives the first Sender
    /// myNumber 1.
    /// </summary>
    static int numberOfSenders = 0;
    private int myNumber;
    protected Msg message_ = null;
    private SendSocketStatus sendSocketStatus = null;
    private int delay_ = 0;

    // instantiate message and blocking queue

    public Sender()
    {
      sendQ = new BlockingQueue();
      myNumber = ++numberOfSenders;
      message_ = new Msg();
      Clogger.Write("\r\n  Sender starting");
    }
    ~Sender()
    {
      Clogger.Write("\r\n  Sender destroyed");
    }

    // connect to Receiver's listening port

    public bool Connect(string ip, int port)
    {
      destinIPaddr = ip;
      destinPort = port;

      try
      {
        if (sendSocketStatus != null) sendSocketStatus("attempting to connect to " + ip);
        client = new TcpClient();
        client.Connect(ip, port);
        if (sendSocketStatus != null) sendSocketStatus("connected to " + ip);
        outStream = client.GetStream();
        // ASCIIEncoding replaces any non-ASCII character with '?' when encoding.
        enc = new System.Text.ASCIIEncoding();
      }
      catch (System.Exception)
      {
        if (sendSocketStatus != null) sendSocketStatus("failed to connect to " + ip);
        return false;
      }
      return true;
    }

    // post message to blocking queue

    public void PostMessage(string msg)
    {
      sendQ.enQ(msg);
    }

    // deQ message from blocking queue
    // parse string into msg structure
    // marshal msg structure into string
    // send marshaled string

    public void SendProc()
    {
      IsSending = true;
      while (IsSending)
      {
        // Each message is removed from the queue before the stream is checked.
        sendMsg = sendQ.deQ();
        message_.Parse(sendMsg);
        try
        {
          // Without a successful Connect, outStream is null, so dequeued messages are dropped and
          // the loop keeps going.
          if (outStream != null && outStream.CanWrite)
          {
            byte[] bytesTosend = enc.GetBytes(sendMsg);
            outStream.Write(bytesTosend, 0, bytesTosend.Length);
            string bod = message_.GetBody();
            // The quit message has already been written, so the receiver gets it before the stream
            // closes.
            if (bod == "quit")
            {
              Clogger.Write("\n  Sender quitting");
              outStream.Flush();
              outStream.Close();
              IsSending = false;

              break;
            }
            if (sendSocketStatus != null) sendSocketStatus("sending messages");
          }

        }
        catch (System.Exception e)
        {
          Clogger.Write(string.Format("\n  {0}", e.Message));
          outStream.Flush();
          outStream.Close();
          // Clearing IsSending ends the loop after this failed message.
          IsSending = false;
          if (sendSocketStatus != null) sendSocketStatus("sending aborted");
        }
      }
      if (sendSocketStatus != null) sendSocketStatus("sending stopped");
    }
    public void StartSending()
    {
      Thread ts = new Thread(this.SendProc);
      ts.IsBackground = true;
      ts.Start();
    }
    public virtual void clientProc()
    {
      int count = 0;
      // With MaxConnectRetries 3 and every attempt failing, count reaches 1, 2 and then 3, which
      // fails the test and exits; a success on the second try leaves count 1.
      for (; !Connect(destIPaddr, destPort) && ++count < MaxConnectRetries; Thread.Sleep(100))
        Clogger.Write("\r\n  {0} failures to connect", count.ToString());
      // MaxConnectRetries must be above zero, because sending needs count < MaxConnectRetries, and
      // count is 0 after a first-try success.
      if (count < MaxConnectRetries)
      {
        string target = Msg.MakeTarget("127.0.0.1", 2048);
        string msgToSend;
        try
        {
          StartSending();
          for (int i = 1; i <= numMsgs; i++)
          {
            int proc = Process.GetCurrentProcess().Id;
            // {0,4} right-aligns in width 4: process 52 gives "client process #  52", and message
            // 7 gives "message # 7".
            string sId = String.Format("client process #{0,4}", proc.ToString());
            sId += " : " + String.Format("message #{0,2}", i.ToString());
            msgToSend = message_.MakeMsg(target, target, sId);
            PostMessage(msgToSend);
            // delay_ is in milliseconds and spaces out posting, not the writes done by SendProc.
            if (delay_ > 0)
              Thread.Sleep(delay_);
          }
          // This final quit makes SendProc close the stream after writing it.
          msgToSend = message_.MakeMsg(target, target, "quit");
          PostMessage(msgToSend);
        }
        catch (System.Exception)
        {
          // Only exceptions from posting land here; failures in SendProc happen on its own thread.
          Clogger.Write("\r\n\n  server shut down unexpectedly");
        }
      }
      else
      {
        string msg = "connection attempt aborted after " + count.ToString() + " retries";
        Clogger.Write(String.Format("\r\n\n  {0}\r\n\n", msg));
      }
    }
    public void Close()
    {
      if (sendSocketStatus != null) sendSocketStatus("closing socket");
      // Closes the TcpClient, apart from the stream close that SendProc does on quit or error.
      if (client != null)
        client.Close();
    }
    public string destIPaddr
    {
      get { return destinIPaddr; }
      set { destinIPaddr = value; }
    }
    public int destPort
    {
      get { return destinPort; }
      set { destinPort = value; }
    }
    public int numMsgs
    {
      get { return numberMsgs; }
      set { numberMsgs = value; }
    }
    public int MaxConnectRetries
    {
      get { return MaxTriesCount; }
      set { MaxTriesCount = value; }
    }
    public int delay
    {
      get { return delay_; }
      set { delay_ = value; }
    }
    public event SendSocketStatus status
    {
      // Synchronized locks the Sender instance while a status handler is added or removed.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add { sendSocketStatus += value; }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove { sendSocketStatus -= value; }
    }
  }
}
