/*
 * Runs an end-to-end test over the two ASP.NET web services, hosted on localhost:8080 by a bash
 * script in 001_PCServer/host. It posts hand-built SOAP envelopes through WebClient while
 * PCServer.exe relays from one service to the other.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace Tests
{
  public class WebServiceTests
  {
    static void Host(string command)
    {
      // Runs the host script with start or stop and waits for it to end.
      using (Process host = Process.Start("bash", Path.Combine(Programs.Root, "001_PCServer", "host", command)))
        host.WaitForExit();
    }

    /// <summary>
    /// The parameters are inserted as raw XML without escaping. SOAPAction is the quoted tempuri
    /// namespace plus the method name.
    /// </summary>
    static string Soap(string service, string method, string parameters)
    {
      using (WebClient web = new WebClient())
      {
        web.Headers["Content-Type"] = "text/xml; charset=utf-8";
        web.Headers["SOAPAction"] = "\"http://tempuri.org/" + method + "\"";
        return web.UploadString("http://localhost:8080/" + service + ".asmx",
          "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
          + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
          + "<" + method + " xmlns=\"http://tempuri.org/\">" + parameters + "</" + method + ">"
          + "</soap:Body></soap:Envelope>");
      }
    }

    /// <summary>
    /// Retries every 200 ms for up to 30 s. A WebException, such as one from a service still
    /// starting, counts as no reply yet. It returns the last reply even on timeout, so the caller's
    /// assertion reports it.
    /// </summary>
    static string Poll(Func<string> call, string expected)
    {
      string reply = "";
      for (DateTime end = DateTime.Now.AddSeconds(30); !reply.Contains(expected) && DateTime.Now < end; Thread.Sleep(200))
      {
        try { reply = call(); }
        catch (WebException) { }
      }
      return reply;
    }

    [Fact]
    public void QueuedMessageReachesTheHashtableServiceAndQuitEndsTheServer()
    {
      Host("start");
      try
      {
        // The help page lists the size method once the service is answering.
        Poll(() => new WebClient().DownloadString("http://localhost:8080/ProjectCenterWebService.asmx"), "size");
        using (Programs server = new Programs("001_PCServer/src/PCServer.exe", ""))
        {
          server.WaitFor("Server blocking for messages");
          Soap("ProjectCenterWebService", "PostMessage", "<msg>relayed</msg>");
          Assert.Contains("<GetMessageResult>relayed</GetMessageResult>", Poll(
            () => Soap("ProjectCenterHashtableWebService", "GetMessage", "<id>client</id>"), "relayed"));

          server.WaitFor("Server blocking for messages", 2);
          Soap("ProjectCenterWebService", "PostMessage", "<msg>quit</msg>");
          Assert.True(server.Ended(2), server.Output);
        }
      }
      finally
      {
        // The host is stopped even when the test fails.
        Host("stop");
      }
    }
  }
}
