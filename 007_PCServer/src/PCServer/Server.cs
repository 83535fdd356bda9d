///////////////////////////////////////////////////////////////////////
// Server.cs - C# .Net Remoting Channel Message Passing              //
// Receives in string from the client and forwards it to the hashtable//
// for posting result to the client side.                            //
///////////////////////////////////////////////////////////////////////

using System;
using System.Collections;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace PCServer
{
    class Server
    {
        // Setting up listener channel 
        public bool SetUpListenerChannel()
        {
            try
            {
                TcpServerChannel serverChannelObj = new TcpServerChannel(ChannelProperties("receiver", 8085), null);
                ChannelServices.RegisterChannel(serverChannelObj,false);
                RemotingConfiguration.RegisterActivatedServiceType(typeof(QueueObject));

               TcpServerChannel serverChannelObj1 = new TcpServerChannel(ChannelProperties("syncreceiver", 9000), null);
               ChannelServices.RegisterChannel(serverChannelObj1,false);
               RemotingConfiguration.RegisterActivatedServiceType(typeof(HashtableObject));

            }
            catch
            {
               Console.WriteLine("Another Process is already listening");
               return false;
            }
            return true;
        }

        // The address a channel listens on and hands to its clients (bindTo, machineName)
        // comes from the appSettings of PCServer.exe.config.
        static IDictionary ChannelProperties(string name, int port)
        {
            Hashtable props = new Hashtable();
            props["name"] = name;
            props["port"] = port;
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
                props[key] = ConfigurationManager.AppSettings[key];
            return props;
        }

        [STAThreadAttribute]

        // The message from the Client is received and processed through the Processor object
        // The message is then transferred to the HashTable for posting the result 
        public static void Main(string[] args)
        {
            Console.Write("\n  Project Center Server -  Remoting  Prototype");
            Console.Write("\n ==============================================\n");
            try
            {
                QueueObject qobj = new QueueObject();
                HashtableObject hobj = new HashtableObject();
                Server serverObj = new Server();
                if (!serverObj.SetUpListenerChannel())
                    return;
                
                if (qobj.size() == 0) Console.Write("\n  Server queue is empty\n\n");
               for (; ; ) // Blocking for messages 
                {
                    Console.WriteLine("Server blocking for messages");
                    string msg = qobj.GetMessage();
                  // Creating a processor object which will be responsible for calling the method
                  // to send the message to the hashtable for posting the result
                   Processor pobj = new Processor(hobj, msg);
                   Thread process = new Thread(pobj.process);
                   process.Start();
                   if (msg == "quit")
                   {
                     break;
                    }                
                  Console.Write("\n  number of messages in queue = {0}", qobj.size());
                  Console.Write("\n\n");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

    }

    class Processor {

       HashtableObject hobj;
       string msg;

       public Processor(HashtableObject _hobj, string _msg)
        {
            hobj = _hobj;
            msg = _msg;
        }
       public void process()
       {
           hobj.PostMessage(msg);
           Console.WriteLine("Posted Result to Hashtable");
       }
}
}
