/*
 * Contract for posting and getting string messages, connecting to a host and port, and stopping
 * the listener or sender.
 */
using System.Net;
using System.Net.Sockets;
using BlockingQ;

namespace Messenger
{
  public interface IComm
  {
    string GetMessage();
    void PostMessage(string msg);
    bool Connect(string IPAddress, int port);
    void StopListener();
    void StopSender();
  }
}
