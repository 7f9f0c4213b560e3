/*
 * Sends browser key events through Windows Forms preprocessing so that form-level shortcuts work
 * while the page has focus. Each pre-key event becomes the matching Windows key message and goes
 * through the application message filters and the control's preprocessing on the UI thread. The
 * result decides whether the browser sees the key.
 */
using CefSharp;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Valvavel.WinPlayer.Handlers
{
    /// <summary>
    /// KeyboardHandler interface
    /// </summary>

    public class KeyboardHandler : IKeyboardHandler
    {
        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            isKeyboardShortcut = false;
            // Tab and the arrow keys skip preprocessing and go straight to the page, so form focus
            // navigation never consumes them.
            if(windowsKeyCode == (int)Keys.Tab || windowsKeyCode == (int)Keys.Left || windowsKeyCode == (int)Keys.Up || windowsKeyCode == (int)Keys.Down || windowsKeyCode == (int)Keys.Right)
            {
                return false;
            }
            bool handled = false;
            var control = browserControl as System.Windows.Forms.Control;
            var Msg = 0;
            switch(type)
            {
                case KeyType.RawKeyDown:
                    Msg = isSystemKey ? 0x0104 : 0x0100;//WM_SYSKEYDOWN : WM_KEYDOWN
                    break;
                case KeyType.KeyUp:
                    Msg = isSystemKey ? 0x0105 : 0x0101;//WM_SYSKEYUP : WM_KEYUP
                    break;
                case KeyType.Char:
                    Msg = isSystemKey ? 0x0106 : 0x0102;//WM_SYSCHAR : WM_CHAR
                    break;
                default:
                    // Any other key type fails the assertion and leaves Msg at 0.
                    Trace.Assert(false);
                    break;
            }

            System.Windows.Forms.PreProcessControlState state = PreProcessControlState.MessageNotNeeded;
            try
            {
                // Invoke runs the check on the control's UI thread and blocks until it finishes.
                // If browserControl is not a Control or Invoke throws, the exception is swallowed
                // and state stays MessageNotNeeded, so the key goes to the page.
                control.Invoke(new Action(() =>
                {
                    var message = new Message()
                    {
                        HWnd = control.Handle,
                        Msg = Msg,
                        WParam = new IntPtr(windowsKeyCode),
                        LParam = new IntPtr(nativeKeyCode)
                        
                    };
                    
                    //FilterMessage will be True when a keyboard shortcut is invoked
                    if(System.Windows.Forms.Application.FilterMessage(ref message))
                    {
                        state = PreProcessControlState.MessageProcessed;
                    }
                    else
                    {
                        state = control.PreProcessControlMessage(ref message);
                    }
                }));

            }
            catch
            {

            }
                     

            if(state == PreProcessControlState.MessageNeeded)
            {
                //In order for global shortcuts to work the keyDown must not set as handled.
                isKeyboardShortcut = true;
            }
            else if(state == PreProcessControlState.MessageProcessed)
            {
                //MessageProceed: The message was processed by the control. Don't let it
                //bubble up to the browser.
                handled = true;
            }

           

            return handled;
        }

        /// <summary>
        /// No post-processing: every key that reaches this point is left to the page.
        /// </summary>
        public bool OnKeyEvent(IWebBrowser browserControl,IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
           
            return false;
        }
    }
}
