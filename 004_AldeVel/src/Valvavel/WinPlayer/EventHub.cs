/*
 * Publishes CHANGE_EVENTS notifications process-wide through a lazily created single Instance.
 * Invoke raises Changed through the delegate's BeginInvoke, so the publisher doesn't wait for
 * handlers, and HasListener tells callers whether anyone has subscribed.
 */
using Valvavel.PlayerContracts;
using System;
using System.Windows;

namespace Valvavel.WinPlayer
{
    public class EventHub
    {
        private static EventHub _instance;

        public event EventHandler<CHANGE_EVENTS> Changed;
       
        private EventHub() { }

        public static EventHub Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new EventHub();
                }
                return _instance;
            }
        }

        public bool HasListener {

            get
            {
                return Changed != null;
            }
        }

        public void Invoke(object sender, CHANGE_EVENTS e)
        {
            if (Changed != null)
            {
                // Handlers run on a thread-pool thread, not on the caller's thread, so a handler
                // that touches WPF elements has to marshal to their dispatcher.
                foreach (EventHandler<CHANGE_EVENTS> handler in Changed.GetInvocationList())
                {
                    handler.BeginInvoke(sender, e, new AsyncCallback(EndCallback), null);
                }
            }
        }

        private void EndCallback(IAsyncResult result)
        {
        }
    }
}
