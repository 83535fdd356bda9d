/////////////////////////////////////////////////////////////////////
// ProjectCenterWebService.cs - proxy of the queue web service      //
/////////////////////////////////////////////////////////////////////
/*
 * The service's URL is ProjectCenterWebService in PCServer.exe.config.
 * GetMessage blocks until a message is posted, so calls never time out.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ProjectCenterWebService
{
  [WebServiceBinding(Name = "ProjectCenterWebServiceSoap", Namespace = "http://tempuri.org/")]
  public class ProjectCenterWebService : SoapHttpClientProtocol
  {
    public ProjectCenterWebService()
    {
      Url = ConfigurationManager.AppSettings["ProjectCenterWebService"];
      Timeout = System.Threading.Timeout.Infinite;
    }

    [SoapDocumentMethod("http://tempuri.org/GetMessage")]
    public string GetMessage()
    {
      return (string)Invoke("GetMessage", new object[0])[0];
    }

    [SoapDocumentMethod("http://tempuri.org/IsEmpty")]
    public bool IsEmpty()
    {
      return (bool)Invoke("IsEmpty", new object[0])[0];
    }

    [SoapDocumentMethod("http://tempuri.org/size")]
    public int size()
    {
      return (int)Invoke("size", new object[0])[0];
    }
  }
}
