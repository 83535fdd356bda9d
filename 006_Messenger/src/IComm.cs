/////////////////////////////////////////////////////////////////////////
// Comm.cs - message-passing communication interface                   //
// ver 1.5                                                             //
/////////////////////////////////////////////////////////////////////////

/*
 *  Package Operations:
 * ---------------------
 *  This package defines an interface:
 *    - IComm:      Defines methods that are required by both Sender and Receiver
 *                  because they use those mechanisms for message transferral.
 */

using System.Net;
using System.Net.Sockets;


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
