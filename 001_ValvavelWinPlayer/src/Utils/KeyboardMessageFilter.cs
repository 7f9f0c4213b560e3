/*
 * Watches the application's message loop for key-up and system key-up messages and republishes
 * them as KeyPress events. The events are raised on thread pool threads, so subscribers never
 * delay message dispatch. A single shared instance is created the first time Instance is read.
 */
using System.Threading;
using System.Windows.Forms;

namespace Valvavel.WinPlayer.Utils
{
    public delegate void KeyPress(object sender, KeyUpEventArgs args);

    public class KeyboardMessageFilter : IMessageFilter
    {
        private const int WM_KEYUP = 0x0101;

        private const int WM_SYSKEYUP = 0x0105;
        private static KeyboardMessageFilter _instance;

        private KeyboardMessageFilter()
        {
        }

        public static KeyboardMessageFilter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new KeyboardMessageFilter();
                }
                return _instance;
            }
        }

        public event KeyPress KeyPress;

        /// <summary>
        /// Returning false on every path lets each message continue to its normal target. The event
        /// args are only built when a handler is subscribed.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP)
            {
                if (KeyPress != null)
                {
                    var arg = new KeyUpEventArgs((int) m.WParam, (m.Msg == WM_SYSKEYUP));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(SendKey), arg);
                }
            }

            return false;
        }

        /// <summary>
        /// Runs on a thread pool thread, so handlers that touch controls must marshal to the UI
        /// thread themselves.
        /// </summary>
        private void SendKey(object data)
        {
            var arg = (KeyUpEventArgs) data;
            var handler = KeyPress;
            if (handler != null)
            {
                handler(this, arg);
            }
        }
    }
}
