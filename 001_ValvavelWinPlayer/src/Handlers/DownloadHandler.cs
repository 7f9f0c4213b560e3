/*
 * Download handling for the browser, taking all behaviour unchanged from CefSharp's base handler.
 */
using CefSharp;
using CefSharp.Handler;
using log4net;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Managers;
using System.Windows.Forms;

namespace Valvavel.WinPlayer.Handlers
{
    public class DownloadHandler : CefSharp.Handler.DownloadHandler
    {
    }

}
