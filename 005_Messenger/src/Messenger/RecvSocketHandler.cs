using System;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;


namespace Messenger
{
  class RecvSocketHandler
  {
    private Socket receiveSocket = null;
    private ClientHandler ch = null;
    private Msg message_ = null;

    /*--------< cntr takes pointer to ClientHandler instance >--------------*/
    public RecvSocketHandler(ClientHandler handler)
    {
      ch = handler;
      message_ = new Msg();
    }
    ~RecvSocketHandler()
    {
      Clogger.Write("\r\n  RecvSocketHandler done");
    }
    /*-----< recvSocket handlers have there own sockets >-------------------*/
    public void SetSocket(Socket socket)
    {
      receiveSocket = socket;
    }
    /*--------------------< handles each recvSocket >-----------------------*/
    public void recvProc()
    {
      if (receiveSocket == null)
        throw new System.Exception("RecvSocketHandler has null Socket");

      StringBuilder strBuilder = new StringBuilder();
      // spawned for each new request: retrieves messages and gives to shared msg

      byte[] bytesReceived = new byte[1];
      char chr = ' ';
      int len = "</msg>".Length;
      while (true)
      {
        try
        {
          int count = receiveSocket.Receive(bytesReceived, 0, 1, 0);
          if (count == 0)  // the peer closed the connection
            throw new System.Exception("connection closed");
          chr = (char)bytesReceived[0];
          strBuilder.Append(chr);  // build message 1 char at a time until we see</msg>
          int len1 = strBuilder.Length;
          bool foundTermChars = false;
          for (int i = 0; i < len; ++i)
          {
            if (strBuilder[len1 - i - 1] != "</msg>"[len - i - 1])
            {
              foundTermChars = false;
              break;
            }
            else
              foundTermChars = true;
          }
          if (foundTermChars)
          {
            ch.PostMessage(strBuilder.ToString());
            strBuilder.Remove(0, strBuilder.Length);
          }
        }
        catch (System.Exception)
        {
          receiveSocket.Close();
          if (!ch.IsShared)
            ch.Close();
          Clogger.Write("\n  RecvSocketHandler Quitting");
          break;
        }
      }
    }
  }
}
