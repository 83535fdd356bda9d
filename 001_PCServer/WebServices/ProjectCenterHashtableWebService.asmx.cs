/////////////////////////////////////////////////////////////////////
// ProjectCenterHashtableWebService.asmx.cs - hashtable web service //
/////////////////////////////////////////////////////////////////////
/*
 * The server posts each result for a client id; the client takes it
 * with GetMessage, which gives an empty string while there is none.
 * All calls share 004's PCHashTable.
 */
using System.Web.Services;

namespace PCServer
{
  [WebService(Namespace = "http://tempuri.org/")]
  public class ProjectCenterHashtableWebService : WebService
  {
    static PCHashTable table = new PCHashTable();

    [WebMethod]
    public void PostMessage(string id, string msg) { table.insert(id, msg); }

    [WebMethod]
    public string GetMessage(string id) { return table.poll(id); }
  }
}
