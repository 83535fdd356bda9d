using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;

namespace socketCommserver
{
class threadproc
{
   byte[] bytes = null;
   Socket _handler = null;

   public threadproc(Socket handler) 
   {
      _handler = handler;
   }

   public void proc()
   {
      try
      {
         bytes = new byte[768000];
         _handler.Receive(bytes);

         char [] mes = new char[768000];
         for (int i = 0; i < 768000; i++)
         {
            mes[i] = (char)(bytes[i]);
         }

         byte[] msg = System.Text.Encoding.ASCII.GetBytes(mes);
         _handler.Send(msg);
         _handler.Shutdown(SocketShutdown.Both);
      }
      catch (SocketException)
      {
         // the client reset or dropped the connection
      }
      _handler.Close();
   }
}

class server
{
    [STAThread]
    static void Main(string[] args)
    {   
   Console.WriteLine("Project Center Multi-Client Socket Server Prototype");
   Console.WriteLine("===================================================");
   Thread.CurrentThread.CurrentCulture=System.Globalization.CultureInfo.InvariantCulture;
   // Establish the local endpoint for the socket, at the address of HostName from
   // socketCommserver.exe.config, or of this host's name where that is not set.
   IPHostEntry ipHostInfo = Dns.Resolve(ConfigurationManager.AppSettings["HostName"] ?? Dns.GetHostName());
   IPAddress ipAddress = ipHostInfo.AddressList[0];
   IPEndPoint localEndPoint = new IPEndPoint(ipAddress, 9000);

   // Create a TCP/IP socket.
   Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );

   // Bind the socket to the local endpoint and listen for incoming connections.
   try 
   {

      listener.Bind(localEndPoint);
      listener.Listen(10);

      // Start listening for connections.
      while (true) 
      {
         // Program is suspended while waiting for an incoming connection.
         Console.WriteLine("Waiting for a connection...");
         Socket handler = listener.Accept();

         threadproc connection = new threadproc(handler);

         Thread tx = new Thread(new ThreadStart(connection.proc));
         tx.Start();
      }

   } // end try

   catch (SocketException exc) 
   {
      if (exc.ErrorCode == 10048)
         Console.WriteLine("Another server is listening on this port");
   }

    }
}

}
