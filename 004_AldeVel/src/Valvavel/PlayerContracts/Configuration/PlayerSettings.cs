/*
 * Holds the player's saved configuration, derives its server, start and storage locations from it,
 * and builds a cached report of hardware, network, disk and runtime facts. PlayerSettings wraps a
 * Settings object. Its URL properties combine Settings.UseHttps, Settings.server and
 * Settings.Identifier, and its storage properties resolve folders under FileStorage on first
 * access and remember their paths. SystemValue.GetReport gathers WMI data into a static list on
 * its first successful run. Every call then refreshes the disk, memory, guardian and runtime
 * entries, reading the disk limit and folders from PlayerConfiguration.Instance.PlayerSettings, so
 * that instance must be set up before a report is requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using log4net;
using Newtonsoft.Json;
using Valvavel.Utils.Tools;
using Valvavel.WinPlayer.Utils;
using System.Drawing;
using System.Runtime.Serialization;
using WindowsDisplayAPI;
using Newtonsoft.Json.Linq;
using renravik.Wmi;
using System.Globalization;

namespace Valvavel.PlayerContracts.Configuration
{
    /// <summary>
    /// Top-level player configuration. Plain properties are saved, while members marked
    /// IgnoreDataMember or JsonIgnore are computed or runtime-only values that are left out of
    /// serialization.
    /// </summary>
    public class PlayerSettings
    {
        /// <summary>
        /// Written to only by GetFreePort, when port detection fails.
        /// </summary>
        protected readonly ILog log = LogManager.GetLogger(typeof(PlayerSettings));
        public Settings Settings { get; set; }
        /// <summary>
        /// Root directory under which the default storage folders are created. It must be set
        /// before any storage property is read, because Path.Combine throws on a null path.
        /// </summary>
        public string FileStorage { get; set; }
        public string FileLogLevel { get; set; }

        /// <summary>
        /// Runtime switch that makes StartUrl open the configuration page instead of the normal
        /// start page.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public bool ShowConfig { get; set; }

        public bool AutoStart { get; set; }
        /// <summary>
        /// Marked only with IgnoreDataMember, not JsonIgnore. The constructor sets it to 0.
        /// </summary>
        [IgnoreDataMember]
        public int RemoteDebugPort { get; set; }
        public string Version { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// When non-zero, GetFreePort returns this value without probing any ports.
        /// </summary>
        public int CustomPort { get; set; }
        /// <summary>
        /// Disk budget in bytes. GetReport uses it as the reported capacity, unless the drive has
        /// less room than this.
        /// </summary>
        public long DiskUsageLimit { get; set; }


        /// <summary>
        /// Read-only and always false. It has no setter, so a stored value can never change it.
        /// </summary>
        [IgnoreDataMember]
        public bool WCFForMedia { get { return false; } }


        /// <summary>
        /// Cache filled by ServiceUrl on first read. Nothing shown clears it, so later changes to
        /// UseHttps, server or Identifier do not reach ServiceUrl.
        /// </summary>
        private string _serviceUrl;

        /// <summary>
        /// Runtime override for the start page. It is either a path beginning with "test", which
        /// resolves under the service content folder, or any other full URL, which is used as
        /// given.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public string TestUrl { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public string ServerUrl
        {
            get { return (Settings.UseHttps ? "https://" : "http://") + (!string.IsNullOrEmpty(Settings.server) ? Settings.server : "localhost"); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string StartUrl
        {
            // Checks in order of precedence: ShowConfig first, then TestUrl, and otherwise the
            // default init page.
            get
            {
                if (ShowConfig)
                {
                    // Path.Combine joins the parts with backslashes on Windows. Passing the result
                    // through Uri turns them into forward slashes in an http or https address.
                    return new Uri(Path.Combine(ServiceUrl,"content","config.html")).ToString();
                }
                if (!string.IsNullOrEmpty(TestUrl))
                {
                    // Only values beginning with "test" are treated as content-relative. Anything
                    // else is returned untouched as an absolute URL.
                    if (TestUrl.StartsWith("test"))
                    {
                        string testFile = TestUrl;
                        string end = "";
                        // The query string is split off so it does not pass through Path.Combine,
                        // and is appended after conversion. For example, "test/a.html?x=1" gives
                        // testFile "test/a.html" and end "?x=1".
                        if (TestUrl.IndexOf("?") > 0)
                        {
                            testFile = TestUrl.Substring(0, TestUrl.IndexOf("?"));
                            end = TestUrl.Substring(TestUrl.IndexOf("?"));
                        }
                        return new Uri(Path.Combine(ServiceUrl,"content",testFile)).ToString() + end;
                    }
                    return TestUrl;
                }
                return new Uri(Path.Combine(ServiceUrl, "content", "init.html")).ToString();
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string PlayerUrl
        {
            // Relative page name, not combined with ServiceUrl here.
            get { return "index.html"; }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string ServiceUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_serviceUrl))
                {
                    _serviceUrl = ServerUrl + "/" + Settings.Identifier + "/";
                }
                return _serviceUrl;
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string MediaStorage { get { return GetStorage("media"); } }

        [IgnoreDataMember]
        [JsonIgnore]
        public string PlayerStorage { get { return GetStorage("player"); } }

        [IgnoreDataMember]
        [JsonIgnore]
        public string TempStorage { get { return GetStorage("temp"); } }

        [IgnoreDataMember]
        [JsonIgnore]
        public string SettingsStorage { get { return GetStorage("settings"); } }

        [IgnoreDataMember]
        [JsonIgnore]
        public string LogsStorage { get { return GetStorage("logs"); } }

        [IgnoreDataMember]
        [JsonIgnore]
        public string WatchGuardLogsStorage { get { return GetStorage("watchguardlog"); } }

        [IgnoreDataMember]
        [JsonIgnore]
        public string CacheStorage { get { return GetStorage("cache"); } }

        [IgnoreDataMember]
        [JsonIgnore]
        public string ScriptsStorage { get { return GetStorage("scripts"); } }

        /// <summary>
        /// Runtime flag that the constructor sets to false. It is not serialized.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public bool UrlMode { get; set; }

        /// <summary>
        /// Maps a folder key such as "media" to its resolved absolute path, so each folder is
        /// resolved and created only once per instance.
        /// </summary>
        Dictionary<string, string> _folders;


        public PlayerSettings()
        {
            ShowConfig = false;
            AutoStart = true;
            Settings = new Settings();
            RemoteDebugPort = 0;
            // The arithmetic is done in long to avoid int overflow. It gives 34,359,738,368 bytes,
            // which is 32 GiB.
            DiskUsageLimit = 32L * 1024L * 1024L * 1024L;
            UrlMode = false;
            // Must exist before any storage property is read, since GetStorage looks paths up in
            // it.
            _folders = new Dictionary<string, string>();
        }

        /// <summary>
        /// Resolves a storage folder key to an absolute path on first use and returns the cached
        /// path on later calls. Only "scripts" and "watchguardlog" have special rules; every other
        /// key becomes a subfolder of FileStorage.
        /// </summary>
        private string GetStorage(string folder)
        {
            switch (folder)
            {
                case "scripts":
                    {
                        if (!_folders.ContainsKey(folder))
                        {
                            // Looks for the scripts folder beside the running directory first,
                            // then one level up. The parent path is cached even if it does not
                            // exist, and this branch never creates the folder.
                            DirectoryInfo scriptsDir = new DirectoryInfo(Path.Combine(PlayerConfiguration.RunningDir.FullName, folder));
                            if (!scriptsDir.Exists)
                                scriptsDir = new DirectoryInfo(Path.Combine(PlayerConfiguration.RunningDir.Parent.FullName, folder));
                            _folders.Add(folder, scriptsDir.FullName);
                        }
                        break;
                    }
                case "watchguardlog":
                    {
                        if (!_folders.ContainsKey(folder))
                        {
                            string rootDir = FileStorage;
                            // Contains is a substring test, so the step up happens whenever the
                            // identifier appears anywhere in the path. For example, FileStorage
                            // "D:\data\ABC" with Identifier "ABC" gives "D:\data\logs". A null
                            // Identifier makes Contains throw.
                            if (rootDir.Contains(Settings.Identifier))
                                rootDir = new DirectoryInfo(FileStorage).Parent.FullName;
                            _folders.Add(folder, CheckFolder(Path.Combine(rootDir, "logs")));
                        }
                        break;
                    }
                default:
                    {
                        if (!_folders.ContainsKey(folder))
                            _folders.Add(folder, CheckFolder(Path.Combine(FileStorage, folder)));
                        break;
                    }
            }

            // Every branch adds its key before reaching this line, so the lookup cannot miss.
            return _folders[folder];
        }

        /// <summary>
        /// Creates the folder when it is missing and opens its access to all users. Folders that
        /// already exist keep their current permissions.
        /// </summary>
        private string CheckFolder(string folder)
        {
            DirectoryInfo di = new DirectoryInfo(folder);
            if (!di.Exists)
            {
                di.Create();
                Files.AllowAllUsersAccess(di);
            }

            return folder;
        }

        /// <summary>
        /// Picks the TCP port to use. It tries 34890 first, then the first number from 34891 to
        /// 49999 that no active TCP listener holds. Only listening sockets are checked, not ports
        /// bound by other means.
        /// </summary>
        private int GetFreePort()
        {
            if (CustomPort != 0)
                return CustomPort;
            try
            {
                var properties = IPGlobalProperties.GetIPGlobalProperties();
                var activeTcpListeners = properties.GetActiveTcpListeners();

                List<Int32> ports = new List<Int32>();
                foreach (IPEndPoint endPoint in activeTcpListeners)
                    ports.Add(endPoint.Port);

                // The preferred port is kept separate from the scan range so it is tried first.
                foreach (int port in new int[] { 34890 })
                {
                    if (!ports.Exists(a => a == port))
                        return port;
                }

                for (int port = 34891; port < 50000; port++)
                {
                    if (!ports.Exists(a => a == port))
                        return port;
                }

                // This throw is caught by the handler just below, so an exhausted range also ends
                // with the fallback port 34890 and a warning.
                throw new Exception("Failed to find free port");
            }
            catch (Exception ex)
            {
                log.Warn("Failed to detect free port. Will use 34890", ex);
            }
            return 34890;
        }


    }

    /// <summary>
    /// User-facing player options. Defaults come from the constructor and are overwritten by
    /// whatever is loaded over them.
    /// </summary>
    public class Settings
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int PosX { get; set; }
        public int PosY { get; set; }
        public bool UseHttps { get; set; }
        /// <summary>
        /// Comma-separated list of weekday names, paired with restartTime in "HH:mm:ss" form.
        /// </summary>
        public string restartDays { get; set; }
        public string restartTime { get; set; }
        public string Background { get; set; }
        public bool hideTaskbar { get; set; }
        public bool showMouse { get; set; }
        public bool TopMost { get; set; }
        public int volume { get; set; }

        public bool useVLCForVideo { get; set; }
        public bool useExternalWebView { get; set; }
        public bool useVLCForStreaming { get; set; }
        public bool useVLCSettings { get; set; }

        public string customVLCPath { get; set; }

        public long MaxScreenshotSize { get; set; }

        public bool SuppressExplorer { get; set; }

        public bool Maximize { get; set; }

        public bool SuppressScreensaver { get; set; }

        public int DisplayTimeout { get; set; }

        public string CustomBrowserSwitches { get; set; }

        public string IFrameMode { get; set; }

        public bool clearCacheAtStartup { get; set; }

        public bool ForceFocus { get; set; }
        public bool IncognitoBrowser { get; set; }
        public bool ValidateUrlLoad { get; set; }
        public int UrlLoadTimeout { get; set; }

        private string _server;
        public string server
        {
            get
            {
                return _server;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && value.ToLower().Contains("http://"))
                {
                    value = value.ToLower().Replace("http://", "");
                }
                if (!string.IsNullOrEmpty(value) && value.ToLower().Contains("https://"))
                {
                    value = value.ToLower().Replace("https://", "");
                }
                _server = value;
            }
        }

        public Settings()
        {
            UseHttps = true;
            restartDays = "Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday";
            restartTime = "04:00:00";
            hideTaskbar = true;
            showMouse = false;
            TopMost = true;
            volume = 15;
            // Assigned through the property, so the scheme-stripping setter runs on the default as
            // well.
            server = "eu.playerhub.example";
            MaxScreenshotSize = 720;
            Maximize = true;
            // DisplayTimeout and UrlLoadTimeout are stored here as plain numbers. Their units are
            // decided by the code that reads them.
            DisplayTimeout = 60000;
            IFrameMode = "top-document-isolation";
            CustomBrowserSwitches = "";
            clearCacheAtStartup = false;
            useVLCSettings = false;
            ForceFocus = true;
            IncognitoBrowser = false;
            ValidateUrlLoad = false;
            UrlLoadTimeout = 30;
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public Rectangle PlayerBounds
        {
            // Window rectangle for the player. When Maximize is set, PosX, PosY, Width and Height
            // are ignored and the rectangle comes from WPFScreen.GetMaximized.
            get
            {
                if (Maximize)
                {
                    return WPFScreen.GetMaximized();
                }

                return new Rectangle()
                {
                    X = PosX,
                    Y = PosY,
                    Width = Width,
                    Height = Height
                };
            }
        }





    }

    /// <summary>
    /// Immutable rectangle. The parameterless constructor leaves all four fields at 0.
    /// </summary>
    public class Position
    {
        public readonly int x;
        public readonly int y;
        public readonly int width;
        public readonly int height;

        public Position()
        {

        }

        public Position(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// A named string value in the system report. The static members hold the single shared report
    /// list and its state.
    /// </summary>
    public class SystemValue
    {
        /// <summary>
        /// Set from outside. GetReport copies its current value into the report on every call.
        /// </summary>
        public static bool GuardianIsRunning = false;
        /// <summary>
        /// Becomes true only after the whole first-time gathering block finishes. An exception that
        /// escapes that block leaves it false, so the next call starts over.
        /// </summary>
        private static bool loaded = false;
        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Shared across all callers. GetReport returns this same list instance, not a copy.
        /// </summary>
        private static List<SystemValue> values;

        /// <summary>
        /// The static hardware values are gathered once and cached in a shared static list. Later
        /// calls refresh only FreeMemory, the disk figures and GuardianIsRunning. Every call
        /// replaces the InstalledNetVersion and SystemCulture entries with fresh ones.
        /// There is no locking, so concurrent first calls can build the list
        /// twice.
        /// </summary>
        public static List<SystemValue> GetReport()
        {
            // A new WMI connection object is created on every call and passed to each query
            // wrapper.
            Connection renravikConnection = new Connection();

            if (!loaded)
            {
                values = new List<SystemValue>();
                // Placeholder disk entries are added first, so the Find lookups after this block
                // always locate them on a first load.
                values.Add(new SystemValue { Name = "TotalCapacity", Value = "0" });
                values.Add(new SystemValue { Name = "TotalFreeSpace", Value = "0" });
                values.Add(new SystemValue { Name = "TotalDiskSpace", Value = "0" });
                // Each WMI query has its own try block. A failing query drops only its own entries
                // and the rest of the report still builds.
                try
                {
                    var os = new Win32_OperatingSystem(renravikConnection);
                    var osData = os.GetData();
                    values.Add(new SystemValue { Name = "OsVersion", Value = osData["Name"] });
                    values.Add(new SystemValue { Name = "FreeMemory", Value = osData["FreePhysicalMemory"] });
                    values.Add(new SystemValue { Name = "TotalMemory", Value = osData["TotalMemory"] });
                }
                catch { }

                try
                {
                    var processor = new Win32_Processor(renravikConnection);
                    foreach (string wmiInfo in processor.GetPropertyValues())
                        if (wmiInfo.StartsWith(@"Name"))
                            values.Add(new SystemValue { Name = "CPU", Value = wmiInfo.Substring(6) });
                }
                catch { }

                try
                {
                    var gpu = new Win32_VideoController(renravikConnection);
                    foreach (string wmiInfo in gpu.GetPropertyValues())
                        if (wmiInfo.StartsWith(@"Name"))
                            values.Add(new SystemValue { Name = "GPU", Value = wmiInfo.Substring(6) });
                }
                catch { }

                try
                {
                    var nic = new Win32_NetworkAdapters(renravikConnection);
                    values.Add(new SystemValue { Name = "Network", Value = nic.GetPropertyValues() });
                }
                catch { }

                try
                {
                    var displays = new Win32_Displays(renravikConnection);
                    values.Add(new SystemValue { Name = "Displays", Value = displays.GetPropertyValues() });
                }
                catch { }

                try
                {
                    List<JObject> monitors = new List<JObject>();

                    // Each display is described as a JSON object of its string properties. The
                    // Monitors entry is added only when at least one display is found.
                    foreach (var display in Display.GetDisplays())
                    {

                        JObject m = new JObject();
                        m.Add("Adapter", display.Adapter.ToString());
                        m.Add("CurrentSetting", display.CurrentSetting.ToString());
                        m.Add("DeviceName", display.DeviceName.ToString());
                        m.Add("DisplayName", display.DisplayName.ToString());
                        m.Add("IsAvailable", display.IsAvailable.ToString());
                        m.Add("IsGDIPrimary", display.IsGDIPrimary.ToString());
                        m.Add("IsValid", display.IsValid.ToString());
                        m.Add("SavedSetting", display.SavedSetting.ToString());
                        monitors.Add(m);
                    }
                    if (monitors.Count>0)
                        values.Add(new SystemValue { Name = "Monitors", Value = JsonConvert.SerializeObject(monitors) });
                }
                catch { }

                values.Add(new SystemValue { Name = "GuardianIsRunning", Value = GuardianIsRunning.ToString() });
                // Unlike the WMI queries, this call is not wrapped in a try. A failure here
                // escapes GetReport before loaded is set.
                values.Add(new SystemValue { Name = "UsingProxy", Value =  CheckProxy() });
                var localIp = GetMyIP();
                values.Add(new SystemValue { Name = "LocalIpAddress", Value = localIp });
                // Always reported as "True". Nothing is checked.
                values.Add(new SystemValue { Name = "Tls12", Value = true.ToString()});

                try
                {
                    JObject bios = new JObject();
                    var myBios = new Win32_BIOS(renravikConnection);
                    foreach (string wmiInfo in myBios.GetPropertyValues())
                    {
                        try
                        {
                            // Splits each line at its first colon. A line without a colon makes
                            // Substring throw, and the inner catch skips just that line. The value
                            // keeps any space that follows the colon.
                            int index = wmiInfo.IndexOf(":");
                            string tag = wmiInfo.Substring(0, index);
                            string value = wmiInfo.Substring(index + 1);
                            // Only five BIOS fields are kept. The tags are compared ignoring case,
                            // and a repeated tag makes JObject.Add throw, so the first occurrence
                            // wins.
                            if (tag.Equals("SMBIOSBIOSVersion", StringComparison.CurrentCultureIgnoreCase))
                                bios.Add(tag, value);
                            if (tag.Equals("serialnumber", StringComparison.CurrentCultureIgnoreCase))
                                bios.Add(tag, value);
                            if (tag.Equals("version", StringComparison.CurrentCultureIgnoreCase))
                                bios.Add(tag, value);
                            if (tag.Equals("Name", StringComparison.CurrentCultureIgnoreCase))
                                bios.Add(tag, value);
                            if (tag.Equals("Manufacturer", StringComparison.CurrentCultureIgnoreCase))
                                bios.Add(tag, value);
                        }
                        catch
                        {
                        }
                    }
                    values.Add(new SystemValue { Name = "BiosInfo", Value = JsonConvert.SerializeObject(bios)});
                }
                catch{}

                try
                {
                    JObject computerInfo = new JObject();
                    var myComputerSystem = new Win32_ComputerSystem(renravikConnection);
                    var data = myComputerSystem.GetData();
                    // Unlike the BIOS block, every property returned for the computer system is
                    // copied.
                    foreach (var key in data.Keys)
                    {
                        computerInfo.Add(key, data[key]);
                    }
                    values.Add(new SystemValue { Name = "ComputerInfo", Value = JsonConvert.SerializeObject(computerInfo) });
                }
                catch
                {

                }
                

                loaded = true;
            }
            else
            {
                // Later calls refresh only free memory from WMI. If the first OS query failed,
                // there is no FreeMemory entry and nothing is updated.
                try
                {
                    var os = new Win32_OperatingSystem(renravikConnection);
                    var osData = os.GetData();
                    var freem = values.Find(a => a.Name == "FreeMemory");
                    if (freem != null)
                    {
                        freem.Value = osData["FreePhysicalMemory"];
                    }
                }
                catch
                { }
            }

            //calculate how much that we're allowed to use 
            long MaxDisk = PlayerConfiguration.Instance.PlayerSettings.DiskUsageLimit;
            long folderSize = SystemValue.CalculateFolderSize(PlayerConfiguration.Instance.PlayerSettings.MediaStorage); //figure out how much player is using
            // Path.GetPathRoot gives a drive root such as "C:\", which GetTotalFreeSpace compares
            // with DriveInfo.Name.
            long diskSpace = SystemValue.GetTotalFreeSpace(Path.GetPathRoot(PlayerConfiguration.Instance.PlayerSettings.PlayerStorage)); //total free disk space on computer
            long totalDiskSpace = SystemValue.GetTotalDiskSpace(Path.GetPathRoot(PlayerConfiguration.Instance.PlayerSettings.PlayerStorage)); //total disk size on computer

            //check if disk space available on computer is less than our computed max space
            if (diskSpace + folderSize < MaxDisk)
            {
                //if so, set max disk space to be equal to the total space available on computer
                MaxDisk = diskSpace;

                //set the maximum disk space to account for the amount that the player is currently using
                MaxDisk = MaxDisk + folderSize;
            }

            // Worked example with a 32 GiB limit and 10 GiB of media. With 5 GiB free on the
            // drive, 5 + 10 < 32, so MaxDisk becomes 15 GiB and freeSpace is 5 GiB. With 40 GiB
            // free, MaxDisk stays at 32 GiB and freeSpace is 22 GiB. A drive lookup returning -1
            // gives MaxDisk = folderSize - 1 and freeSpace = -1.
            long freeSpace = MaxDisk - folderSize; //Calculate the free space from the new max disk space 

            SystemValue totalCapacity = values.Find(a => a.Name == "TotalCapacity"); //find total capacity value in reporting lists
            if (totalCapacity != null)
            {
                totalCapacity.Value = MaxDisk.ToString(); //total capacity is this our new max disk space
            }

            SystemValue freeSpaceValue = values.Find(a => a.Name == "TotalFreeSpace"); //find the freeSpace report value
            if (freeSpaceValue != null)
            {
                freeSpaceValue.Value = freeSpace.ToString(); //update the free space value with our version of that computation
            }
            SystemValue totalDisk = values.Find(a => a.Name == "TotalDiskSpace"); //find the totalDiskSpace value in the reporting list
            if (totalDisk != null)
            {
                totalDisk.Value = totalDiskSpace.ToString();
            }

            // The entry is recreated if it is missing, so the report carries the guardian state on
            // every path.
            SystemValue guardian = values.Find(a => a.Name == "GuardianIsRunning"); //find the guardian running value in the reporting list
            if (guardian != null)
            {
                guardian.Value = GuardianIsRunning.ToString();
            }
            else
            {
                values.Add(new SystemValue { Name = "GuardianIsRunning", Value = GuardianIsRunning.ToString() });
            }

            // Both entries are removed and then added again, so each appears exactly once, at the
            // end of the list, on every call.
            values.RemoveAll(a => a.Name == "InstalledNetVersion" || a.Name == "SystemCulture");
            values.Add(new SystemValue { Name = "InstalledNetVersion", Value = GetInstalledNetVersions() });

            CultureInfo culture = CultureInfo.CurrentCulture;
            values.Add(new SystemValue { Name = "SystemCulture", Value = culture.Name });


            return values;
        }

        /// <summary>
        /// DriveInfo.TotalSize throws when the drive is not ready. Unlike GetTotalFreeSpace, there
        /// is no fallback value, and the exception reaches the caller.
        /// </summary>
        private static long GetTotalDiskSpace(string driveName)
        {
            DriveInfo drive = new DriveInfo(driveName);
            return drive.TotalSize;
        }

        private static string GetMyIP()
        {
            try
            {
                System.Net.IPAddress[] addressList = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
                System.Net.IPAddress myAddress = null;
                foreach (var addrss in addressList)
                {
                    // Compares enum names as strings. Both AddressFamily.InterNetwork and
                    // ProtocolFamily.InterNetwork are named "InterNetwork", so this matches IPv4.
                    if (addrss.AddressFamily.ToString() == System.Net.Sockets.ProtocolFamily.InterNetwork.ToString())
                    {
                        myAddress = addrss;
                        if (!System.Net.IPAddress.IsLoopback(addrss))
                            break;
                    }
                }
                if (myAddress == null)
                    myAddress = addressList[0];
                return myAddress.ToString();
            }
            catch
            {
                return System.Net.IPAddress.None.ToString();
            }
        }

        private static string CheckProxy()
        {

            string result = "False";
            // The system proxy returns the destination URI itself when the server is bypassed. So
            // a different URI means a proxy is in use, and its address goes into the result.
            Uri proxy = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new Uri(PlayerConfiguration.Instance.PlayerSettings.ServerUrl));
            if (proxy.ToString() != new Uri(PlayerConfiguration.Instance.PlayerSettings.ServerUrl).ToString())
            {
                result = "True, ProxyUrl "+proxy.ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns the user-available free bytes of the ready drive whose Name equals driveName
        /// exactly, or -1 when none matches. The comparison is case-sensitive, so "c:\" would not
        /// match "C:\".
        /// </summary>
        private static long GetTotalFreeSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.AvailableFreeSpace;
                }
            }
            return -1;
        }



        /// <summary>
        /// Sums file sizes recursively and returns 0 for a missing folder. Each recursion level has
        /// its own try, so an access or format error stops counting only that folder and keeps what
        /// it had summed. Other exception types reach the caller.
        /// </summary>
        private static long CalculateFolderSize(string folder)
        {
            long folderSize = 0;


            try
            {
                //Checks if the path is valid or not
                if (!Directory.Exists(folder))
                    return folderSize; 
                try
                {
                    foreach (string file in Directory.GetFiles(folder))
                    {
                        // Skips entries removed between the directory listing and the size read.
                        if (File.Exists(file))
                        {
                            FileInfo finfo = new FileInfo(file);
                            folderSize += finfo.Length;
                        }
                    }

                    foreach (string dir in Directory.GetDirectories(folder))
                        folderSize += CalculateFolderSize(dir); 
                }
                catch (NotSupportedException e)
                {
                    Console.WriteLine("Unable to calculate folder size: {0}", e.Message);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                Console.WriteLine("Unable to calculate folder size: {0}", e.Message);
            }

            return folderSize;
        }

        /// <summary>
        /// Reads the .NET Framework 4 Release value from the 32-bit registry view. A missing key
        /// gives a null key, and the catch returns "N/A". A missing Release value converts to 0 and
        /// gives "0 (0)".
        /// </summary>
        private static string GetInstalledNetVersions()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    int releaseKey = Convert.ToInt32(key.GetValue("Release"));
                    return CheckFor45DotVersion(releaseKey);
                }
            }
            catch
            {
                return "N/A";
            }
        }


        /// <summary>
        /// Thresholds are tested from highest to lowest, so the first match is the highest one the
        /// number reaches. The raw number is always appended, for example 528040 gives "4.8
        /// (528040)". A number below every threshold gives "0 (n)".
        /// </summary>
        private static string CheckFor45DotVersion(int releaseKey)
        {
            string result = "0";
            if (releaseKey >= 533320)
            {
                result = "4.8.1";
            }
            else if (releaseKey >= 528040)
            {
                result = "4.8";
            }
            else if (releaseKey >= 461808)
            {
                result = "4.7.2";
            }
            else if (releaseKey >= 461308)
            {
                result = "4.7.1";
            }
            else if (releaseKey >= 460798)
            {
                result = "4.7";
            }
            else if (releaseKey >= 394802)
            {
                result = "4.6.2";
            }
            else if (releaseKey >= 394254)
            {
                result = "4.6.1";
            }
            else if (releaseKey >= 393295)
            {
                result = "4.6";
            }
            else if (releaseKey >= 393273)
            {
                result = "4.6 RC";
            }
            else if (releaseKey >= 379893)
            {
                result = "4.5.2";
            }
            else if (releaseKey >= 378675)
            {
                result = "4.5.1";
            }
            else if (releaseKey >= 378389)
            {
                result = "4.5";
            }
            result += " (" + releaseKey.ToString() + ")";
            return result;
        }



    }

}
