/*
 * Reads proxy settings from the current user's Internet Settings registry key and exposes the
 * default network credentials. Each property reopens the key through GetRegValue, so a value
 * changed in the registry shows up on the next read.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Valvavel.Utils.Connection
{
    public class ProxyUtils
    {
        private const string testUrl = "http://www.valvavel.example";
        private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        /// <summary>
        /// The private constructor stops instances being made; every member is static.
        /// </summary>
        private ProxyUtils(){}

        /// <summary>
        /// Opens the key read-only and returns "" when the key or value is absent, so callers can
        /// call string methods on the result without null checks.
        /// </summary>
        private static string GetRegValue(string key)
        {
            var myReg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(InternetSettings, false);
            if (myReg != null)
            {
                var val = myReg.GetValue(key);
                if (val != null)
                    return val.ToString();
            }
            return "";
        }

        public static bool HasProxy
        {
            get
            {
                // An absent value reads as "", so the result is false unless the stored value
                // prints as "1".
                return GetRegValue("ProxyEnable") == "1";
            }
        }
        public static bool BypassOnLocal
        {
            get
            {
                return GetRegValue("ProxyOverride").Contains("<local>");
            }
        }
        public static string ProxyUrl
        {
            get
            {
                var proxyServer = GetRegValue("ProxyServer");
                // A value without ';' is one proxy for every protocol and is returned as it is,
                // for example "proxy:8080".
                if (!proxyServer.Contains(";")) //No proxies set for diffent protocols
                    return proxyServer;

                if (!proxyServer.Contains("http=")) //No http proxy found
                    return "";
                try
                {
                    // Skips the five characters of "http=" and stops at the first ';', so
                    // "http=p:80;https=q:443" gives "p:80".
                    var proxy = proxyServer.Substring(5, proxyServer.IndexOf(";") - 5);
                    return proxy;
                }
                catch{}
                return "";
            }
        }
        /// <summary>
        /// These three read the credentials of the current security context on each call.
        /// </summary>
        public static string Domain { get { return CredentialCache.DefaultNetworkCredentials.Domain; } }

        public static string UserName { get { return CredentialCache.DefaultNetworkCredentials.UserName; } }

        public static string Password { get { return CredentialCache.DefaultNetworkCredentials.Password; } }
    }
}
