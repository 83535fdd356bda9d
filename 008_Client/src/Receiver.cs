/*
 * Checks a shared remote store and, once it holds entries, fetches the message for "client", stops
 * the timer and prints the elapsed microseconds; errors go to a dialog box.
 */
using System;
using System.Windows.Forms;

namespace Client
{
    class Receiver
    {
        private HRTimer.HiResTimer hrt;
        private PCServer.HashtableObject ht;

        public Receiver(PCServer.HashtableObject _ht, HRTimer.HiResTimer _hrt)
        {
            ht = _ht;

            hrt = _hrt;
            
        }

        /// <summary>
        /// The state argument is unused; when the store is empty the call does nothing, so repeated
        /// calls wait until a message arrives.
        /// </summary>
        public void receive(Object state)
        {
            try
            {
                if (ht.size() != 0)
                {
                    ht.GetMessage("client");
                    // Stopping after GetMessage keeps the fetch inside the measured round trip.
                    ulong time_elapsed = hrt.Stop();
                    Console.WriteLine
                          ("Message received from server");
                    Console.WriteLine
                          ("TIme elapsed : {0} microseconds",
                               time_elapsed);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
