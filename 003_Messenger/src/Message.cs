/*
* This package defines just one class:
*   Message
*     - It's not a very interesting class, but provides
*       basic functions necessary to create messages in
*       XML format with sender, receiver, and message
*       body information.  It's just marshalling between
*       strings and xml documents.
*/

using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Messenger
{
    /// <summary>
    /// Holds the endpoints and body of one parsed message. Its static helpers convert between an ip
    /// and port pair and the "ip:port" text carried in the des and src attributes.
    /// </summary>
    class Message
    {
        string srcip_;
        string desip_;
        int srcport_;
        int desport_;
        string body_;

        public static string MakeTarget(string ip, int port)
        {
            return ip + ":" + port.ToString();
        }

        public static string GetIp(string target)
        {
            int index = target.IndexOf(":");
            if (index < 0 || index >= target.Length)
                throw new Exception("invalid target format");
            return target.Remove(index, target.Length - index);
        }

        public static int GetPort(string target)
        {
            int index = target.IndexOf(":");
            if (index < 0 || index >= target.Length)
                throw new Exception("invalid target format");
            // Keeps only the text after the colon, "2048" in that example, and parses it; an empty
            // or non-numeric tail makes int.Parse throw.
            return int.Parse(target.Remove(0, index + 1));
        }

        /// <summary>
        /// Builds a single msg element carrying des and src attributes. The body goes in through
        /// WriteRaw without escaping, so it must already be well-formed markup, like the text and
        /// number elements Main passes.
        /// </summary>
        public string MakeMessage(string des, string src, string body)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            XmlTextWriter xmlWriter = new XmlTextWriter(sw);

            xmlWriter.WriteStartElement("msg");
            xmlWriter.WriteAttributeString("des", des);
            xmlWriter.WriteAttributeString("src", src);
            xmlWriter.WriteRaw(body);
            xmlWriter.WriteEndElement();
            return sb.ToString();
        }

        /// <summary>
        /// Expects the shape MakeMessage produces. A missing des or src attribute gives null, which
        /// fails in GetIp, and a value without a colon throws there.
        /// </summary>
        public void Parse(string msg)
        {
            StringReader sr = new StringReader(msg);
            XmlTextReader reader = new XmlTextReader(sr);
            // Rejects any DTD in the incoming text instead of processing it.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            // Moves the reader to the msg root, so GetAttribute reads that element's attributes.
            reader.MoveToContent();
            string des = reader.GetAttribute("des");
            desip_ = GetIp(des);
            desport_ = GetPort(des);
            string src = reader.GetAttribute("src");
            srcip_ = GetIp(src);
            srcport_ = GetPort(src);
            // Stores the root's children as raw markup, for example "<text>more
            // structure</text><number>3.1415927</number>".
            body_ = reader.ReadInnerXml();
        }

        /// <summary>
        /// Virtual, so a subclass can change how the body is read. Main passes it the whole message
        /// text, not the result of GetBody.
        /// </summary>
        public virtual void ParseBody(string msg)
        {
            StringReader sr = new StringReader(msg);
            XmlTextReader reader = new XmlTextReader(sr);
            reader.DtdProcessing = DtdProcessing.Prohibit;
            reader.MoveToContent();
            reader.MoveToElement();
            reader.MoveToElement();
            string parsed = reader.ReadElementString();
            Console.Write("\r\n  {0}", parsed);
            reader.MoveToElement();
            parsed = reader.ReadElementString();
            Console.Write("\r\n  {0}", parsed);
        }
        /// <summary>
        /// These return the fields set by the most recent Parse call; before any Parse the strings
        /// are null and the ports 0.
        /// </summary>
        public string GetDesIp() { return desip_; }
        public int GetDesPort() { return desport_; }
        public string GetSrcIp() { return srcip_; }
        public int GetSrcPort() { return srcport_; }
        public string GetBody() { return body_; }

        /// <summary>
        /// Self-test driver: builds a message, parses it back, then runs AddressBook through
        /// resolving, saving, removal and clearing.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Console.Write("\r\n  Testing Message Class ");
            Console.Write("\r\n =======================\r\n");

            Console.Write("\r\n  Making Message ");
            Console.Write("\r\n ----------------");
            Message msg = new Message();
            string src = MakeTarget("127.0.0.1", 2048);
            // Source and destination differ only in port, 2048 and 2049, so the parse output shows
            // which attribute each value came from.
            string des = MakeTarget("127.0.0.1", 2049);
            string fromXml = msg.MakeMessage(
                des, src, "<text>more structure</text><number>3.1415927</number>");
            Console.Write("\r\n  {0}", fromXml);
            Console.WriteLine();

            Console.Write("\r\n  Parsing Message ");
            Console.Write("\r\n -----------------");
            msg.Parse(fromXml);
            Console.Write("\r\n  Message Destination:");
            Console.Write("\r\n  {0}", msg.GetDesIp());
            Console.Write("\r\n  {0}", msg.GetDesPort());
            Console.Write("\r\n  Message Source:");
            Console.Write("\r\n  {0}", msg.GetSrcIp());
            Console.Write("\r\n  {0}", msg.GetSrcPort());
            Console.Write("\r\n  Message Body:");
            Console.Write("\r\n  {0}", msg.GetBody());
            msg.ParseBody(fromXml);
            Console.WriteLine();

            Console.Write("\r\n  Getting ip addresses ");
            Console.Write("\r\n ----------------------");
            // Names that fail to resolve are still saved, with GetIP's exception message in place
            // of the ip.
            string[] machines = new string[] { 
                "127.0.0.1", "Hindenburg", "Lusitania", "doesNotExist" 
            };
            int port = 2048;
            foreach (string machine in machines)
            {
                string ip = AddressBook.GetIP(machine);
                // port++ assigns 2048, 2049, 2050 and 2051 in the order of the machines array.
                AddressBook.SaveAddr(machine, ip, port++);
                Console.Write("\r\n  {0,-20} : {1}", machine, ip);
            }
            Console.WriteLine();

            Console.Write("\r\n  Loading AddressBook ");
            Console.Write("\r\n ---------------------");
            foreach (string machine in machines)
            {
                // can't use indexer for lookup and ignore exceptions,
                // because an exception is thrown if element is missing
                if (AddressBook.Contains(machine))
                {
                    Console.Write("\r\n  {0,-20} :", machine);
                    Console.Write(" ip = {0,-22}", AddressBook.GetIp(machine));
                    Console.Write(", port = {0}", AddressBook.GetPort(machine));
                }
            }
            Console.WriteLine();

            Console.Write("\r\n  Removing Elements ");
            Console.Write("\r\n -------------------");
            AddressBook.Remove("Lusitania");
            // Removing the absent key "foobar" is allowed, because Hashtable.Remove does nothing
            // for a missing key; only Lusitania drops out of the next listing.
            AddressBook.Remove("foobar");
            foreach (string machine in machines)
            {
                // can't use indexer for lookup and ignore exceptions,
                // because an exception is thrown if element is missing
                if (AddressBook.Contains(machine))
                {
                    Console.Write("\r\n  {0,-20} :", machine);
                    Console.Write(" ip = {0,-22}", AddressBook.GetIp(machine));
                    Console.Write(", port = {0}", AddressBook.GetPort(machine));
                }
            }
            Console.WriteLine();

            Console.Write("\r\n  Clearing AddressBook ");
            Console.Write("\r\n ----------------------");
            // After clearing, Contains is false for every name, so the loop below prints no
            // entries.
            AddressBook.RemoveAll();
            foreach (string machine in machines)
            {
                // can't use indexer for lookup and ignore exceptions,
                // because an exception is thrown if element is missing
                if (AddressBook.Contains(machine))
                {
                    Console.Write("\r\n  {0,-20} :", machine);
                    Console.Write(" ip = {0,-22}", AddressBook.GetIp(machine));
                    Console.Write(", port = {0}", AddressBook.GetPort(machine));
                }
            }
            Console.Write("\r\n\r\n");
        }
    }
}
