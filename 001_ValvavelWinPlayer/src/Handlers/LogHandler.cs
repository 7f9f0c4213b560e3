/*
 * Lazily created singleton with start and stop hooks that hold no state. Init, Start and Stop do
 * nothing, and Start and Stop always return true.
 */
using Valvavel.PlayerContracts.Configuration;
using System.Net.Sockets;

namespace Valvavel.WinPlayer.Handlers
{
    public class LogHandler
    {
        private static LogHandler _handler = null;
        private LogHandler()
        {
            Init();
        }

        /// <summary>
        /// Creates the instance on first access; the getter takes no lock.
        /// </summary>
        public static LogHandler Instance
        {

            get
            {
                if (_handler == null)
                {
                    _handler = new LogHandler();
                }
                return _handler;
            }
        }

 

 


        private void Init()
        {
        }

       
        public bool Start()
        {
      
           
            return true;
        }

        public bool Stop()
        {
            return true;
        }

     
    }
}
