using CefSharp;
using CefSharp.Structs;
using CefSharp.WinForms.Handler;
using log4net;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Managers;
using System;
using System.Net.Configuration;
using System.Windows.Forms;

namespace Valvavel.WinPlayer.Handlers
{
    public class DisplayHandler : CefSharp.WinForms.Handler.DisplayHandler
    {
        Control parent;

        Form fullScreenForm = null;


        /// <summary>
        /// Called when the browser is about to display a tooltip.
        /// </summary>
        /// <param name="chromiumWebBrowser">The ChromiumWebBrowser control</param>
        /// <param name="text">The tooltip text to display, keep it small</param>
        /// <returns>If you set Handled to true then the default tooltip will not be displayed</returns>
        protected override bool OnTooltipChanged(IWebBrowser chromiumWebBrowser, ref string text)
        {
            return false;
        }

        /// <summary>
        /// Called when auto resize is called.
        /// </summary>
        /// <param name="chromiumWebBrowser">The ChromiumWebBrowser control</param>
        /// <param name="browser">The browser associated with this event</param>
        /// <param name="newSize">The new control size</param>
        /// <returns>If you set Handled to true then the default implementation will be executed</returns>
        protected override bool OnAutoResize(IWebBrowser chromiumWebBrowser, IBrowser browser, Size newSize)
        {
            return false;
        }

        /// <summary>
        /// Called to display a console message.
        /// </summary>
        /// <param name="chromiumWebBrowser">The ChromiumWebBrowser control</param>
        /// <param name="consoleMessageArgs">Console message text, source and line.</param>
        /// <returns>Return true to stop the message from being output.</returns>
        protected override bool OnConsoleMessage(IWebBrowser chromiumWebBrowser, ConsoleMessageEventArgs consoleMessageArgs)
        {
            return false;
        }

    }

}
