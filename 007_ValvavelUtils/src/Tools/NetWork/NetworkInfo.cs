/*
 * Keeps a process-wide list of the IPv4 addresses on adapters that are up and not loopback, each
 * with its mask and network address, and finds which local address shares a subnet with a given
 * peer address. Instance builds the holder on first use and re-collects whenever the refresh
 * deadline has passed. CollectInterfaces sets that deadline to five minutes ahead after a good
 * scan, or thirty seconds ahead after a failed one, in which case the old list is kept.
 * GetNetworkInterfase masks the peer address with each interface's mask and compares the result to
 * that interface's stored network address.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Valvavel.Utils.Tools.NetWork
{
    /// <summary>
    /// Process-wide holder of the IPv4 interfaces on this machine, read from the adapters that are
    /// up (not from WMI, which Mono lacks) and reloaded when the refresh deadline passes.
    /// </summary>
    public class NetworkInfo
    {
        #region Fields and Ctor

        private static NetworkInfo nInfo;
        private ILog log = LogManager.GetLogger(typeof(NetworkInfo));
        private List<NetworkInterface> nList = new List<NetworkInterface>();
        /// <summary>
        /// Starts at MinValue, but the constructor's scan moves it five minutes ahead, so the first
        /// Instance read does not scan a second time.
        /// </summary>
        private DateTime refreshTime = DateTime.MinValue;

        NetworkInfo()
        {
            nList = CollectInterfaces();
        }

        #endregion

        #region Properties

        public static NetworkInfo Instance
        {
            get
            {
                if (nInfo == null)
                {
                    nInfo = new NetworkInfo();
                }
                // Checked on every read, so callers get fresh data without calling Refresh
                // themselves.
                if (nInfo.refreshTime < DateTime.Now)
                {
                    nInfo.Refresh();
                }
                return nInfo;
            }
        }
        #endregion

        #region Methods

        public void Refresh()
        {
            nList = CollectInterfaces();
        }

        public string GetNetworkInterfase(string playerIp)
        {
            foreach (var interfase in nList)
            {
                if (interfase.SubNet == GetSubNetWork(playerIp, interfase.NetMask))
                {
                    return interfase.IP;
                }
            }
            // Null means no interface shares a subnet with the peer. When several match, the first
            // in adapter order wins.
            return null;
        }

        #endregion

       
        private List<NetworkInterface> CollectInterfaces()
        {
            try
            {
                log.Debug("Examine network interfaces");

                List<NetworkInterface> interfaceList = new List<NetworkInterface>();
                foreach (var adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        var addresses = adapter.GetIPProperties().UnicastAddresses;
                        // These two arrays are parallel: index i in both refers to the same
                        // unicast address entry.
                        string[] ipaddressParts = addresses.Select(a => a.Address.ToString()).ToArray();
                        string[] subnetParts = addresses.Select(a => a.IPv4Mask.ToString()).ToArray();
                        log.Debug("Found interface " + adapter.Description);
                        for (int i=0; i<ipaddressParts.Length; i++)
                        {
                            try
                            {
                                // Only IPv6 text forms contain a colon, so this is how they are
                                // skipped.
                                if (ipaddressParts[i].Contains(":"))
                                {
                                    // IPv6 addresses is not supported
                                    log.Debug("IPv6 addresses is not supported");
                                    continue;
                                }
                                // An all-zero address or mask would make every peer match this
                                // interface, so such entries are left out.
                                if((ipaddressParts[i] == "0.0.0.0") || (subnetParts[i] == "0.0.0.0"))
                                {
                                    log.Debug("   " + ipaddressParts[i] + " is not a valid ip.");
                                    continue;
                                }
                                NetworkInterface ni = new NetworkInterface();
                                log.Debug("   IpAddress=" + ipaddressParts[i]);
                                log.Debug("   SubNetMask=" + subnetParts[i]);
                                ni.IP = ipaddressParts[i];
                                ni.NetMask = subnetParts[i];
                                ni.SubNet = GetSubNetWork(ni.IP, ni.NetMask);
                                log.Debug("   SubNetAddress=" + ni.SubNet);
                                interfaceList.Add(ni);
                            }
                            catch (Exception ex)
                            {
                                // One bad entry, such as an unparsable octet, drops only that address
                                // and not the whole adapter.
                                log.Info("was not able to add interface", ex);
                            }
                        }
                    }
                }
                // The deadline is set only after every adapter has been scanned. A throw before
                // this point takes the catch path with its shorter retry.
                refreshTime = DateTime.Now.AddMinutes(5);

                return interfaceList;
            } // try
            catch (Exception ex)
            {
                log.Warn("Failed to collect interfaces " + ex.Message);
                log.Debug("", ex);
                refreshTime = DateTime.Now.AddSeconds(30);
                // Keeps the previous list, which is empty before the first good scan, so a failed
                // scan does not wipe known interfaces.
                return nList;
            }
        }

        private string GetSubNetWork(string ip, string subMask)
        {
            string[] ipParts = ip.Split(".".ToCharArray());
            string[] subParts = subMask.Split(".".ToCharArray());
            string subNetWork = "";
            // Works octet by octet with byte.Parse. Fewer than four parts, or a part above 255,
            // throws instead of producing a value.
            for (int i = 0; i < 4; i++)
            {
                subNetWork += (byte.Parse(ipParts[i]) & byte.Parse(subParts[i])).ToString();
                if (i < 3)
                {
                    subNetWork += ".";
                }

            }
            return subNetWork;
        }
    }

    /// <summary>
    /// Plain record of one address. It shares its name with
    /// System.Net.NetworkInformation.NetworkInterface, which is why the adapter enumeration above
    /// is fully qualified.
    /// </summary>
    public class NetworkInterface
    {
        public string IP { get; set; }
        public string NetMask { get; set; }
        public string SubNet { get; set; }
    }
}
