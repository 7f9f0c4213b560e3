/*
 * Windows helpers for running Office and printing under a service account. GetVersion chains
 * GetComponentPath, which reads the App Paths registry entry for the component's executable
 * (per-user hive first, then machine hive), with GetMajorVersion, which reads the file's major
 * version, and turns that version into a year label. CheckDefaultUserPrinters seeds default
 * printer values under HKEY_USERS\.DEFAULT when they are absent. VerifyDesktopFolders creates the
 * systemprofile Desktop folders named in its own log text as needed for Office interop, and
 * remembers success for the rest of the process.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Valvavel.Utils.Tools
{
    public class OfficeTools
    {
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(OfficeTools));
        
        /// <summary>
        /// Keys are file major versions and values are suffixes appended to the component name, so
        /// version 12 for Word gives "Word-2007". Versions above 14 are handled before the lookup.
        /// </summary>
        private static readonly Dictionary<int, string> translate = new Dictionary<int, string>()
            {
                {7, "-97"},
                {8, "-98"},
                {9, "-2000"},
                {10, "-2002"},
                {11, "-2003"},
                {12, "-2007"},
                {14, "-2010"}
            };

        public static string GetVersion(OfficeComponent _component)
        {
            try
            {
                string _path = GetComponentPath(_component);
                // A component with no registered path yields an empty string rather than the N/A
                // text.
                if (_path == string.Empty) { return string.Empty; }
                int _major_version = GetMajorVersion(_path);
                if (_major_version > 14) { return _component.ToString() + " > 2010"; }
                // A major version with no table entry, such as 0 when the file is absent, throws
                // KeyNotFoundException here and so returns the N/A text from the catch.
                return _component.ToString() + translate[_major_version];
            }
            catch (Exception)
            {
                return _component.ToString() + " verison N/A";
            }
        }

        public static string GetComponentPath(OfficeComponent _component)
        {
            string officepath = string.Empty;
            string exe = string.Empty;

            switch (_component)
            {
                case OfficeComponent.Word:
                    exe = "winword.exe"; break;
                case OfficeComponent.Excel:
                    exe = "excel.exe";  break;
                case OfficeComponent.PowerPoint:
                    exe = "powerpnt.exe";  break;
                case OfficeComponent.Outlook:
                    exe = "outlook.exe";  break;
            }

            RegistryKey rootkey = Registry.CurrentUser;
            try
            {
                rootkey = rootkey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\" + exe, false);

                if (rootkey != null)
                {
                    // The unnamed default value of an App Paths key holds the executable's full
                    // path. If it is absent, ToString throws, and the empty catch leaves
                    // officepath empty so the machine hive is tried next.
                    officepath = rootkey.GetValue(string.Empty).ToString();
                }
            }
            catch { }

            // Only an opened subkey is closed here, never the CurrentUser root itself. If
            // OpenSubKey threw, rootkey still refers to the root and is left open.
            if (rootkey != null && rootkey != Registry.CurrentUser)
            {
                rootkey.Close();
            }

            // From here rootkey points at the HKLM root; the HKCU subkey opened above is
            // closed before this point.
            rootkey = Registry.LocalMachine;

            if (string.IsNullOrEmpty(officepath))
            {
                try
                {
                    rootkey = rootkey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\" + exe, false);

                    if (rootkey != null)
                    {
                        officepath = rootkey.GetValue(string.Empty).ToString();
                    }
                }
                catch { }
            }

            if (rootkey != null)
            {
                rootkey.Close();
            }

            return officepath;
        }

        public static int GetMajorVersion(string _path)
        {
            int _version = 0;

            if (File.Exists(_path))
            {
                try
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(_path);
                    // The leading number of the file version: 14.0.x gives 14. It stays 0 when the
                    // file is missing or its version info cannot be read.
                    _version = info.FileMajorPart;
                }
                catch { }
            }

            return _version;
        }

        public static void CheckDefaultUserPrinters()
        {
            RegistryKey rootkey = Registry.Users;
            RegistryKey key = null;
            string path = string.Empty;
            bool printerFound = false;

            path = @".DEFAULT\Software\Microsoft\Windows NT\CurrentVersion\Windows";
            // CreateSubKey opens the key, or creates it if absent, so key is usable for the value
            // checks below.
            key = rootkey.CreateSubKey(path);

            if (key.GetValue("UserSelectedDefault") == null)
            {
                Registry.SetValue(@"HKEY_USERS\" + path, "UserSelectedDefault", 1, RegistryValueKind.DWord);
                // printerFound becomes true only when a value was missing and has just been
                // written. Values that are already present are left alone.
                printerFound = true;
            }
            if (key.GetValue("Device") == null)
            {
                // Registry.SetValue writes through its own handle by full path, so the open key
                // handle stays valid for the next GetValue check.
                Registry.SetValue(@"HKEY_USERS\" + path, "Device", "Generic / Text Only,winspool,LPT1:", RegistryValueKind.String);
                printerFound = true;
            }
            if (printerFound)
            {
                log.Info("Found installed default printer");
                path = @".DEFAULT\Software\Microsoft\Windows NT\CurrentVersion\Devices";
                // Each handle is closed before key is pointed at the next subkey.
                key.Close();
                key = rootkey.CreateSubKey(path);
                bool needFix = false;
                if (key.ValueCount == 0)
                {
                    Registry.SetValue(@"HKEY_USERS\" + path, "Generic / Text Only", "winspool,LPT1:", RegistryValueKind.String);
                    // needFix records that Devices was seeded here, so PrinterPorts must also get
                    // the matching "Generic / Text Only" entry below.
                    needFix = true;
                }
                path = @".DEFAULT\Software\Microsoft\Windows NT\CurrentVersion\PrinterPorts";
                key.Close();
                key = rootkey.CreateSubKey(path);
                if (key.ValueCount == 0)
                {
                    Registry.SetValue(@"HKEY_USERS\" + path, "Generic / Text Only", "winspool,LPT1:,15,45", RegistryValueKind.String);
                    key.Close();
                    return;
                }
                // Reached only when PrinterPorts already had values. The entry is added only if
                // Devices was just seeded and PrinterPorts lacks that name.
                if (needFix && key.GetValue("Generic / Text Only") == null)
                {
                    Registry.SetValue(@"HKEY_USERS\" + path, "Generic / Text Only", "winspool,LPT1:,15,45", RegistryValueKind.String);
                    key.Close();
                    return;
                }
            }
            else
            {
                log.Warn("Could not find any default printer");
            }
            key.Close();
        }
        /// <summary>
        /// Set only after both checks succeed, so a failed attempt is retried on the next call.
        /// </summary>
        private static bool desktopFoldersValidated = false;
        public static void VerifyDesktopFolders()
        {
            if (desktopFoldersValidated)
            {
                return;
            }
            try
            {
                DirectoryInfo diSystem32SystemProfileDesktop = new DirectoryInfo(@"C:\Windows\System32\config\systemprofile\Desktop");
                if (diSystem32SystemProfileDesktop.Exists == false)
                {
                    log.Info(@"Desktop folder at """ + diSystem32SystemProfileDesktop.FullName + @""" does not exist, its needed for Office interop, will try to create it.");
                    Directory.CreateDirectory(diSystem32SystemProfileDesktop.FullName);
                }
                DirectoryInfo diSysWOW64 = new DirectoryInfo(@"C:\Windows\SysWOW64");
                // SysWOW64 exists only on 64-bit Windows, where 32-bit processes see this separate
                // systemprofile tree.
                if (diSysWOW64.Exists)
                {
                    DirectoryInfo diSysWOW64SystemProfileDesktop = new DirectoryInfo(@"C:\Windows\SysWOW64\config\systemprofile\Desktop");
                    if (diSysWOW64SystemProfileDesktop.Exists == false)
                    {
                        log.Info(@"Desktop folder at """ + diSysWOW64SystemProfileDesktop.FullName + @""" does not exist, its needed for Office interop, will try to create it.");
                        Directory.CreateDirectory(diSysWOW64SystemProfileDesktop.FullName);
                    }
                }
                desktopFoldersValidated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Failed to verify desktop folders for Office interop with error: " + ex);
            }
        }
    }
}
