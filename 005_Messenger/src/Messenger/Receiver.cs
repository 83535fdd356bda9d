/*
 * Accepts TCP connections on a loopback port and passes each connection's incoming data to a
 * ClientHandler on its own background thread. StartListener runs listenProc on a background
 * thread. listenProc calls startup to create the TcpListener, then loops on AcceptSocket until
 * stopped is set by Stop, Close or an exception. A handler registered before StartListener is
 * used; otherwise startup installs a shared default. A non-shared handler is cloned per connection
 * and run on its own HandleMessage thread, while a shared one is read through GetMessage.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Messenger
{
  class Receiver
  {
    public delegate void RecvSocketStatus(string status);
    private TcpListener server = null;
    private int listeningPort = 0;
    private ClientHandler cHandler = null;
    private Thread tlisten = null;
    /// <summary>
    /// Starts true, so IsRunning reports false until startup succeeds.
    /// </summary>
    private Boolean stopped = true;
    private RecvSocketStatus recvSocketStatus = null;

    public Receiver(int Port)
    {
      listeningPort = Port;
    }
    ~Receiver()
    {
      Clogger.Write("\r\n  Receiver destroyed");
    }
    /*------< set ClientHandler used by all Receive Proc children >--------*/
    public void RegisterClientHandler(ClientHandler ch)
    {
      cHandler = ch;
    }

    private void startup()
    {
      // these may not have been set, but are required:
      string msg = "\r\n  No ClientHandler registered with Receiver";
      msg += "\r\n  Using default";
      if (cHandler == null)
      {
        Clogger.Write(msg);
        cHandler = new ClientHandler(true);   // use shared handler
      }
      try
      {
        server = new TcpListener(IPAddress.Parse("127.0.0.1"), listeningPort);
        server.Start();
        if (recvSocketStatus != null) recvSocketStatus("listener started");
        stopped = false;
      }
      catch (System.Exception)
      {
        string printMsg = "another listener is using port " + listeningPort.ToString();
        Clogger.Write(String.Format("\r\n\n  {0}\r\n\n", printMsg));
        if (recvSocketStatus != null) recvSocketStatus(printMsg);
        stopped = true;
      }
    }

    public void Stop()
    {
      Clogger.Write("\r\n  Listener stopping");
      stopped = true;
      if (server != null)
        server.Stop();
      if (recvSocketStatus != null) recvSocketStatus("listener stopped");
    }

    public string GetMessage()
    {
      // A non-shared handler is private to each connection, so a fixed notice string is returned
      // instead of a message.
      if (!cHandler.IsShared)
        return "don't use GetMessage if ClientHandler is not shared";
      return cHandler.GetMessage();
    }

    // the lister thread only listens for connections
    // for each new connect a receive thread is spawned
    // if cHandler is not shared a new client handler is made
    // for each connection

    public void listenProc()
    {
      startup();

      // Loops once per accepted connection; each pass spawns threads and returns to AcceptSocket.
      while (!stopped)
      {
        try
        {
          if (recvSocketStatus != null) recvSocketStatus("accepting connections");
          // AcceptSocket waits for a client; when Stop or Close stops the listener, this call
          // throws and the catch below ends the loop.
          Socket clientSocket = server.AcceptSocket();
          if (!clientSocket.Connected)
          {
            break;
          }
          ClientHandler ch;
          Thread t = null;
          if (!cHandler.IsShared)
          {
            ch = cHandler.clone();               // create new ClientHandler for this connection
            t = new Thread(ch.HandleMessage);    // tell new handler to start deQing messages
            t.IsBackground = true;               // this is required, so gui can exit
            t.Start();                           // start deQ thread
          }
          else
          {
            ch = cHandler;                       // only interesing in sharing cHandler
            // For a shared handler, a HandleMessage thread is started on each accepted connection,
            // but only when the handler's runtime type is a subclass of ClientHandler.
            if (ch.GetType().IsSubclassOf(typeof(ClientHandler)) && t == null)
            {
              t = new Thread(ch.HandleMessage);
              t.IsBackground = true;             // this is required, so gui can exit
              t.Start();
            }
          }
          // Each connection gets its own RecvSocketHandler on a background thread that reads the
          // socket and posts complete messages to ch.
          RecvSocketHandler recvProc = new RecvSocketHandler(ch);
          recvProc.SetSocket(clientSocket);
          ThreadStart ts = new ThreadStart(recvProc.recvProc);
          Thread t1 = new Thread(ts);
          t1.IsBackground = true;
          t1.Start();
        }
        catch (System.Exception)
        {
          // Any exception, including the one raised when the listener is stopped, ends listening
          // and reports "listener stopped".
          string msg = "stopped listening";
          Clogger.Write(String.Format("\r\n  {0}", msg));
          stopped = true;
          if (recvSocketStatus != null) recvSocketStatus("listener stopped");
          Thread.Sleep(200);
        }
      }
      Clogger.Write("\r\n  Listener Stopped");
    }

    public int listenPort
    {
      get { return listeningPort; }
      set { listeningPort = value; }
    }

    public System.Threading.Thread StartListener()
    {
      // The thread is a background thread so it does not keep the process alive.
      tlisten = new Thread(this.listenProc);
      tlisten.IsBackground = true;
      try
      {
        stopped = false;
        tlisten.Start();
      }
      catch (System.Exception)
      {
        // Only a failure of Thread.Start reaches this catch; it is reported as a port conflict,
        // and null is returned instead of the thread.
        string printMsg = "another listener is using port " + listenPort.ToString();
        Clogger.Write(String.Format("\r\n\n  {0}\r\n\n", printMsg));
        stopped = true;
        if (recvSocketStatus != null) recvSocketStatus(printMsg);
        return null;
      }
      return tlisten;
    }
    /// <summary>
    /// Does the same work as Stop, with a different log line.
    /// </summary>
    public void Close()
    {
      Clogger.Write("\r\n  listener closed");
      stopped = true;
      if (server != null)
        server.Stop();
      if (recvSocketStatus != null) recvSocketStatus("listener stopped");
    }
    public int ClientHandlerId
    {
      // Before startup, cHandler is null unless RegisterClientHandler was called.
      get { return cHandler.id; }
    }
    public bool IsRunning
    {
      get { return !stopped; }
    }
    public event RecvSocketStatus status
    {
      // Synchronized locks the Receiver instance while a status handler is added or removed.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add { recvSocketStatus += value; }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove { recvSocketStatus -= value; }
    }
  }
}
