/////////////////////////////////////////////////////////////////////
// ProjectCenterHashtableWebService.cs - proxy of the hashtable     //
//                                       web service                //
/////////////////////////////////////////////////////////////////////
/*
 * The service's URL is ProjectCenterHashtableWebService in
 * PCServer.exe.config.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ProjectCenterHashtableWebService
{
  /// <summary>
  /// SOAP client proxy for the hashtable service; its binding namespace matches the Namespace that
  /// the service declares, which the SOAPAction of each call also uses.
  /// </summary>
  [WebServiceBinding(Name = "ProjectCenterHashtableWebServiceSoap", Namespace = "http://tempuri.org/")]
  public class ProjectCenterHashtableWebService : SoapHttpClientProtocol
  {
    public ProjectCenterHashtableWebService()
    {
      // AppSettings returns null when the key is missing, which leaves the proxy without an
      // address.
      Url = ConfigurationManager.AppSettings["ProjectCenterHashtableWebService"];
    }

    /// <summary>
    /// The proxy offers only PostMessage, so this side writes into the table and never reads it.
    /// </summary>
    [SoapDocumentMethod("http://tempuri.org/PostMessage")]
    public void PostMessage(string id, string msg)
    {
      // The arguments go in the same order as the service's parameters (id, msg). The call returns
      // nothing, so the result array Invoke gives back is ignored.
      Invoke("PostMessage", new object[] { id, msg });
    }
  }
}
