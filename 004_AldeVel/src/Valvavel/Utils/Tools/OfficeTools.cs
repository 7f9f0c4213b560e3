/*
 * Finds where Office programs are installed by reading the App Paths registry key for each
 * program's executable, reads that file's major version and turns it into a release label. The
 * registry is searched under the current user first and then under the local machine. GetVersion
 * calls GetComponentPath and then GetMajorVersion. It returns an empty string when no path is
 * found and an "N/A" label if any step throws. CheckDefaultUserPrinters writes only the printer
 * values that are missing under HKEY_USERS\.DEFAULT. VerifyDesktopFolders creates missing Desktop
 * folders under the system profile and keeps a static flag, so after one run that succeeds, later
 * calls return at once.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Valvavel.Utils.Tools
{
    public class OfficeTools
    {
        #region Variables
        protected static ILog log = LogManager.GetLogger(typeof(OfficeTools));
        #endregion Variables

        #region HelperVairables
        /// <summary>
        /// Maps a file major version to a suffix appended straight after the component name; for
        /// example, 12 gives "Word-2007". Major versions that are not keys here, such as 13 or the
        /// 0 that means the version could not be read, make the lookup throw, and GetVersion then
        /// returns the N/A label.
        /// </summary>
        private static readonly Dictionary<int, string> translate =
            new Dictionary<int, string>
            {
                {7, "-97"},
                {8, "-98"},
                {9, "-2000"},
                {10, "-2002"},
                {11, "-2003"},
                {12, "-2007"},
                {14, "-2010"}
            };

        /// <summary>
        /// Is set only when every folder check in VerifyDesktopFolders finishes without an
        /// exception, so a failed attempt is retried on the next call.
        /// </summary>
        private static bool desktopFoldersValidated = false;
        #endregion HelperVairables

        #region Methods
        public static string GetVersion(OfficeComponent _component)
        {
            try
            {
                string path = GetComponentPath(_component);
                if (path == string.Empty)
                {
                    return string.Empty;
                }

                int major = GetMajorVersion(path);
                // Any major version above 14 gets a generic label; for example, 16 gives "Excel >
                // 2010".
                if (major > 14)
                {
                    return _component.ToString() + " > 2010";
                }
                else
                {
                    return _component.ToString() + translate[major];
                }
            }
            catch (Exception)
            {
                return _component.ToString() + " verison N/A";
            }
        }

        /// <summary>
        /// A component not covered by the switch leaves name empty, so the lookup then targets the
        /// App Paths key itself. The default (unnamed) value of the key is taken as the executable
        /// path.
        /// </summary>
        public static string GetComponentPath(OfficeComponent _component)
        {
            string officePath = string.Empty;
            string name = string.Empty;
            switch (_component)
            {
                case OfficeComponent.Word:
                    name = "winword.exe";
                    break;
                case OfficeComponent.Excel:
                    name = "excel.exe";
                    break;
                case OfficeComponent.PowerPoint:
                    name = "powerpnt.exe";
                    break;
                case OfficeComponent.Outlook:
                    name = "outlook.exe";
                    break;
            }

            RegistryKey rkey;
            // Check to see if the component is the Current User's default.
            rkey = Registry.CurrentUser;
            try
            {
                // OpenSubKey returns null for a missing key. If the key exists but has no default
                // value, GetValue returns null and ToString throws; the catch below absorbs that
                // and leaves officePath empty.
                rkey = rkey.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\" + name);
                if (rkey != null)
                {
                    officePath = rkey.GetValue(string.Empty).ToString();
                }
            }
            catch
            {
                // No key exists, just ignore and check HKEY_LOCAL_MACHINE
            }

            // LocalMachine is only searched when CurrentUser gave no path. Any CurrentUser key
            // that was opened is closed first, and rkey then points at the root.
            rkey?.Close();
            rkey = Registry.LocalMachine;
            if (string.IsNullOrEmpty(officePath))
            {
                try
                {
                    rkey = rkey.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\" + name);
                    if (rkey != null)
                    {
                        officePath = rkey.GetValue(string.Empty).ToString();
                    }
                }
                catch
                {
                    // No key exists
                }
            }

            // Close the registry connection
            rkey?.Close();

            // Return what we found, it could be nothing
            return officePath;
        }

        /// <summary>
        /// Returns 0 when the file does not exist or when reading its version info throws. Callers
        /// treat 0 as unknown.
        /// </summary>
        public static int GetMajorVersion(string _path)
        {
            int major = 0;
            // Make sure the file passed in exists
            if (File.Exists(_path))
            {
                try
                {
                    // Read the File Version from that location
                    major = FileVersionInfo.GetVersionInfo(_path).FileMajorPart;
                }
                catch
                {
                    // File Verison lookup failed, ignore
                }
            }
            // Return the major version number
            return major;
        }

        /// <summary>
        /// Gives the default user profile a generic text-only printer on LPT1 when it has no
        /// default printer set. CreateSubKey opens each key, or creates it if missing. Values are
        /// written with Registry.SetValue using the full HKEY_USERS path rather than through the
        /// open key handle.
        /// </summary>
        public static void CheckDefaultUserPrinters()
        {
            RegistryKey rkey = Registry.Users;
            RegistryKey key = null;
            string regPath = string.Empty;
            var changed = false;

            regPath = @".DEFAULT\Software\Microsoft\Windows NT\CurrentVersion\Windows";
            key = rkey.CreateSubKey(regPath);
            if (key.GetValue("UserSelectedDefault") == null)
            {
                Registry.SetValue(@"HKEY_USERS\" + regPath, "UserSelectedDefault", 1, RegistryValueKind.DWord);
                changed = true;
            }

            if (key.GetValue("Device") == null)
            {
                Registry.SetValue(@"HKEY_USERS\" + regPath, "Device", "Generic / Text Only,winspool,LPT1:", RegistryValueKind.String);
                changed = true;
            }

            // The Devices and PrinterPorts keys are changed only when this call has just written a
            // value under the Windows key.
            if (changed)
            {
                log.Info("Found installed default printer");
                key.Close();
                regPath = @".DEFAULT\Software\Microsoft\Windows NT\CurrentVersion\Devices";
                key = rkey.CreateSubKey(regPath);
                bool devicesChanges = false;
                if (key.ValueCount == 0)
                {
                    Registry.SetValue(@"HKEY_USERS\" + regPath, "Generic / Text Only", "winspool,LPT1:", RegistryValueKind.String);
                    devicesChanges = true;
                }

                key.Close();
                regPath = @".DEFAULT\Software\Microsoft\Windows NT\CurrentVersion\PrinterPorts";
                key = rkey.CreateSubKey(regPath);
                // A PrinterPorts entry is added when the key is empty, or when the Devices entry
                // was just written and no generic entry exists yet. Existing ports are otherwise
                // left alone.
                if (key.ValueCount == 0)
                {
                    Registry.SetValue(@"HKEY_USERS\" + regPath, "Generic / Text Only", "winspool,LPT1:,15,45", RegistryValueKind.String);
                }
                else if (devicesChanges && key.GetValue("Generic / Text Only") == null)
                {
                    Registry.SetValue(@"HKEY_USERS\" + regPath, "Generic / Text Only", "winspool,LPT1:,15,45", RegistryValueKind.String);
                }
            }
            else
            {
                log.Warn("Could not find any default printer");
            }
            // Closes whichever key is current: the Windows key on the warning path, or the
            // PrinterPorts key otherwise.
            key.Close();
        }

        /// <summary>
        /// The log messages give the system profile's Desktop folder as needed for Office interop.
        /// The folder is created if it does not exist.
        /// </summary>
        public static void VerifyDesktopFolders()
        {
            if (desktopFoldersValidated)
            {
                return;
            }
            try
            {
                DirectoryInfo oDesktopDirectory = new DirectoryInfo(@"C:\Windows\System32\config\systemprofile\Desktop");
                if (!oDesktopDirectory.Exists)
                {
                    log.Info($"Desktop folder at \"{oDesktopDirectory.FullName}\" does not exist, its needed for Office interop, will try to create it.");
                    Directory.CreateDirectory(oDesktopDirectory.FullName);
                }

                string _32BitSystemPath = @"C:\Windows\SysWOW64";
                var x32BitOS = new DirectoryInfo(_32BitSystemPath);
                // The presence of SysWOW64 is taken to mean a 64-bit Windows, which has a second
                // system profile for 32-bit processes.
                if (x32BitOS.Exists)
                {
                    DirectoryInfo oDesktopDirectory32Bit = new DirectoryInfo(@"C:\Windows\SysWOW64\config\systemprofile\Desktop");
                    if (!oDesktopDirectory32Bit.Exists)
                    {
                        log.Info($"Desktop folder at \"{oDesktopDirectory32Bit.FullName}\" does not exist, its needed for Office interop, will try to create it.");
                        Directory.CreateDirectory(oDesktopDirectory32Bit.FullName);
                    }
                }
                desktopFoldersValidated = true;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a folder that cannot be created does
                // not stop the caller.
                log.Warn($"Failed to verify desktop folders for Office interop with error: {ex}");
            }
        }
        #endregion Methods
    }
}
