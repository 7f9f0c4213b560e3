/*
 * Picks an IPv4 address for a given host or for the local machine, preferring a non-loopback one.
 * Both methods scan addresses in the order returned, remembering each IPv4 match and stopping at
 * the first that is not loopback. A loopback address is therefore kept only when no later IPv4
 * address is found.
 */
using System.Net;
using System.Net.Sockets;

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Helper methods for IP address lookups.
    /// </summary>
    public class IPUtils
    {
        /// <summary>
        /// The private constructor blocks instantiation; every member is static.
        /// </summary>
        private IPUtils()
        {
        }

        /// <summary>
        /// Resolve host's IP address
        /// </summary>
        /// <param name="host">Host to resolve</param>
        /// <returns>IP address</returns>
        public static IPAddress Resolve(string host)
        {
            IPAddress ipAddress = IPAddress.None;
            // A literal address is returned as parsed, without a DNS lookup; TryParse sets the out
            // value to null on failure, hence the reset below.
            if (!IPAddress.TryParse(host, out ipAddress))
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(host);
                ipAddress = IPAddress.None;
                foreach (IPAddress address in hostEntry.AddressList)
                {

                    // Compares enum names; both read InterNetwork for IPv4.
                    if (address.AddressFamily.ToString() == ProtocolFamily.InterNetwork.ToString())
                    {
                        ipAddress = address;

                        if (!IPAddress.IsLoopback(address))
                        {
                            break;
                        }
                    }
                }
            }
            // Stays None when the host has no IPv4 address; DNS lookup failures propagate as
            // exceptions.
            return ipAddress;
        }

        /// <summary>
        /// Get my IP
        /// </summary>
        /// <returns>IP address</returns>
        public static IPAddress GetMyIp()
        {
            try
            {
                IPAddress[] ips = Dns.GetHostAddresses(Dns.GetHostName());
                IPAddress ip = null;

                foreach (IPAddress address in ips)
                {
                    if (address.AddressFamily.ToString() == ProtocolFamily.InterNetwork.ToString())
                    {
                        ip = address;
                        if (!IPAddress.IsLoopback(address))
                        {
                            break;
                        }
                    }
                }
                // With no IPv4 address, falls back to the first address of any family; an empty
                // list throws, and the catch returns None.
                if (ip == null)
                {
                    ip = ips[0];
                }

                return ip;
            }
            catch
            {
                return IPAddress.None;
            }
        }
    }
}
