/////////////////////////////////////////////////////////////////////
// ProjectCenterWebService.asmx.cs - queue web service              //
/////////////////////////////////////////////////////////////////////
/*
 * Clients post messages; the server takes them with GetMessage, which
 * blocks until a message is there.  All calls share one queue: 004's
 * QueueObject over its BlockingQueue.
 */
using System.Web.Services;

namespace PCServer
{
  [WebService(Namespace = "http://tempuri.org/")]
  public class ProjectCenterWebService : WebService
  {
    static QueueObject queue = new QueueObject();

    [WebMethod]
    public void PostMessage(string msg) { queue.PostMessage(msg); }

    [WebMethod]
    public string GetMessage() { return queue.GetMessage(); }

    [WebMethod]
    public bool IsEmpty() { return queue.IsEmpty(); }

    [WebMethod]
    public int size() { return queue.size(); }
  }
}
