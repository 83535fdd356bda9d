/////////////////////////////////////////////////////////////////////
// ClientHandler.cs - default ClientHandler                        //
/////////////////////////////////////////////////////////////////////
/*
 * Package Operations:
 * -------------------
 * This package defines a default ClientHandler class that receives messages
 * on the receiverQ.  It sleeps the delay specified with the delay property.
 * This class is intended to show a default that could be substituted by
 * a new class that will instantiate some action at the end of the cycle.
 */
using System;
using System.Threading;
using BlockingQ;

namespace Messenger
{
  /// <summary>
  /// Holds one receive queue. Other code posts messages into it, and HandleMessage drains it,
  /// parses each message and sleeps delay_ between them.
  /// </summary>
  public class ClientHandler
  {
    BlockingQueue recvQ = new BlockingQueue();

    /// <summary>
    /// Shared by all instances, so each new handler takes the next id: 1, 2, and so on.
    /// </summary>
    private static int count = 0;
    private int myCount = 0;
    private Msg message_ = null;
    private bool IsReceiving = true;
    private bool IsShared_ = false;
    private int delay_ = 0;

    public ClientHandler(bool IsShared)
    { 
      myCount = ++count;
      message_ = new Msg();
      IsShared_ = IsShared;
    }
    //----< destructor - not clear when called >-------------------

    ~ClientHandler()
    {
      Clogger.Write("\r\n  ClientHandler destroyed");
    }
    //----< shallow copy constructor >-----------------------------

    public virtual ClientHandler clone()
    {
      // Only IsShared and delay are copied. The clone gets a new id, an empty queue and its own
      // Msg.
      ClientHandler clh = new ClientHandler(IsShared_);
      clh.delay = delay;
      return clh;
    }
    //----< public retrieve functions block until complete >--------

    public string GetMessage() // blocking function
    {
      // Blocks until a non-empty message is queued.
      return recvQ.deQ();
    }
    //----< public post functions >---------------------------------

    public void PostMessage(string msg)
    {
      recvQ.enQ(msg);
    }
    //----< ClientHandler thread process >--------------------------

    public virtual void HandleMessage()
    {
      string msg = "";
      try
      {
        // After Close the loop keeps running while the queue still holds messages. message_ is
        // reused, so tags from earlier messages stay in it unless a later message overwrites them.
        while (IsReceiving || recvQ.size() > 0)
        {
          msg = GetMessage();
          message_.Parse(msg);
          msg = message_.GetBody();
          if (delay_ > 0)
            System.Threading.Thread.Sleep(delay_);
          Clogger.Write("\r\n  ClientHandler #{0} : {1}", id.ToString(), msg);
        }
        Clogger.Write("\r\n  client Processing Complete in ClientHandler #{0}", id.ToString());
      }
      catch (System.Exception)
      {
        // Any failure ends the loop, including the exception Parse throws for an invalid message.
        Clogger.Write("\r\n\n  server shut down unexpectedly\r\n\n");
      }
    }
    //----< handle server shut downs >------------------------------

    public void Close()
    {
      // This only stops the loop from continuing once the queue is empty; it does not wake a
      // thread blocked in GetMessage.
      IsReceiving = false;
    }
    //----< property access for ClientHandler's ID >----------------

    internal int id
    {
      get { return myCount; }
    }
    public bool IsShared
    {
      get { return IsShared_; }
    }
    public int delay
    {
      get { return delay_; }
      set { delay_ = value; }
    }
  }

}
