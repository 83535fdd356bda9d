/*
 * Keeps one process-wide table that maps an id to an "ip:port" target string built by
 * Message.MakeTarget. On lookup, GetIp and GetPort split that string back apart with Message.GetIp
 * and Message.GetPort. GetIP resolves a machine name through DNS. Callers test Contains first,
 * because a missing id yields a null target, which fails inside Message's splitters.
 */
using System;
using System.Collections;
using System.Net;

namespace Messenger
{
    class AddressBook
    {
        /// <summary>
        /// Every member is static, so all callers share this table. Saving under an existing id
        /// overwrites its target rather than adding a second entry.
        /// </summary>
        static private Hashtable abook = new Hashtable();
        static private Message m = new Message();

        /**
         Performs DNS lookup for specified machine.
         * Machine may be specified in forms:
         *  “LUSITANIA”
         *  “127.0.0.1”
         * Returns corresponding IP address, e.g., "127.0.0.1".
         */
        public static string GetIP(string machine)
        {
            try
            {
                IPHostEntry entry = Dns.Resolve(machine);
                return entry.AddressList[0].ToString();
            }
            catch (Exception ex)
            {
                // Only the first resolved address is used. On any failure, such as an unknown
                // host, the exception's message text is returned where an address would be.
                return ex.Message;
            }
        }

        public static void SaveAddr(string id, string ip, int port)
        {
            abook[id] = Message.MakeTarget(ip, port);
        }

        public static string GetIp(string id)
        {
            return Message.GetIp((string)abook[id]);
        }

        public static int GetPort(string id)
        {
            return Message.GetPort((string)abook[id]);
        }

        public static bool Contains(string id)
        {
            return abook.Contains(id);
        }

        public static void Remove(string id)
        {
            abook.Remove(id);
        }

        public static void RemoveAll()
        {
            abook.Clear();
        }
    }
}
