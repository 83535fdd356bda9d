/*
 * Runs a console loop that takes each message from a queue web service and hands it to a new
 * thread, which posts it to a hashtable web service under the key "client". Both service proxies
 * are created once, and every processing thread shares the one hashtable proxy. The loop ends
 * after "quit" is dispatched; any exception prints its message and stops the server.
 */
using System;
using System.Threading;

namespace PCServer
{
  class Server
  {
    [STAThread]
    public static void Main(string[] args)
    {
      Console.Write("\n  Project Center Server - Web Service Prototype");
      Console.Write("\n ===============================================\n");

      try
      {
        ProjectCenterWebService.ProjectCenterWebService wsQ 
          = new ProjectCenterWebService.ProjectCenterWebService();

        ProjectCenterHashtableWebService.ProjectCenterHashtableWebService wsH 
          = new ProjectCenterHashtableWebService.ProjectCenterHashtableWebService();

        // Only reports an empty queue; the loop below runs either way.
        if (wsQ.IsEmpty())
          Console.Write("\n  Server queue is empty\n\n");

        while (true)
        {
          Console.WriteLine("Server blocking for messages");
          String msg = wsQ.GetMessage();

          Processor pr = new Processor(wsH, msg);
          Thread t = new Thread(new ThreadStart(pr.process));
          t.Start();

          // Tested after the thread starts, so "quit" is posted as well.
          if (msg == "quit")
          {
            break;
          }
          Console.Write("\n  number of messages in queue = {0}", wsQ.size());
          Console.Write("\n\n");
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
      }
    }
  }
    /// <summary>
    /// Holds one message and the shared proxy because a ThreadStart entry method takes no
    /// arguments.
    /// </summary>
    class Processor
    {
      ProjectCenterHashtableWebService.ProjectCenterHashtableWebService ht;
      String msg;

      public Processor(ProjectCenterHashtableWebService.ProjectCenterHashtableWebService _ht, String _msg)
      {
        ht = _ht;
        msg = _msg;
      }

      public void process()
      {
        // Every message uses the same key "client".
        ht.PostMessage("client", msg);
        Console.WriteLine("Posted Result to Hashtable");
      }
    }
}
