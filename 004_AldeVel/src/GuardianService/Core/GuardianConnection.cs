/*
 * Keeps one shared WCF channel to the watchdog service on a local named pipe and hands it out
 * through a locked, lazily built property. The first read builds the channel, probes it with
 * KeepAlive and keeps it only if the probe succeeds; otherwise the property returns null and the
 * next read tries again. A Faulted handler on the channel factory aborts and drops the channel,
 * and Clear also drops it, so both force a rebuild on the next read. Connection warnings are
 * throttled to one per thirty seconds.
 */
using GuardianService.Contract;
using Newtonsoft.Json;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Valvavel.PlayerContracts;

namespace GuardianService.Core
{
    public class GuardianConnection
    {
        /// <summary>
        /// Null means there is no working channel; the getter rebuilds it, while Clear and the
        /// fault handler reset it.
        /// </summary>
        private static GuardianService.Contract.IPlayerGuardianServices _playerGuardianServicesInstance = null;
        public static bool Unregistering = false;

        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(GuardianConnection));

        private GuardianConnection()
        {
        }

        /// <summary>
        /// Time of the last warning written; it starts at MinValue so the first failure is always
        /// logged.
        /// </summary>
        private static DateTime lastErrorReport = DateTime.MinValue;
        private static TimeSpan errorReportInterval = new TimeSpan(0, 0, 30); //Only allow the log every half minute.

        /// <summary>
        /// Serializes channel creation so that concurrent first reads build a single channel.
        /// </summary>
        private static object LOCK = new object();
        public static IPlayerGuardianServices PlayerGuardianServicesInstance
        {
            get
            {
                lock (LOCK)
                {
                    if (_playerGuardianServicesInstance == null)
                    {
                        try
                        {
                            String url = Constants.GuardianUrl;

                            ChannelFactory<IPlayerGuardianServices> serviceProxy = new ChannelFactory<IPlayerGuardianServices>(CreateBinding(url), new EndpointAddress(url));

                            serviceProxy.Open();

                            // Subscribed on the factory, not the channel; when it fires, the
                            // handler aborts whatever channel the static field holds at that
                            // moment.
                            serviceProxy.Faulted += serviceProxy_Faulted;
                            _playerGuardianServicesInstance =  serviceProxy.CreateChannel();



                            bool success = false;
                            try
                            {
                                // WCF opens a channel lazily, so only a successful round trip
                                // proves the service is listening.
                                _playerGuardianServicesInstance.KeepAlive("null");
                                success = true;
                            }
                            catch (Exception ex)
                            {
                                // With the 30 second interval, a failure at t=0 s logs, one at
                                // t=10 s stays silent, and one at t=31 s logs again.
                                if (lastErrorReport.Add(errorReportInterval) < DateTime.Now)
                                {
                                    log.Warn("Failed to call KeepAlive. Check if Player Guardian Service is running");
                                    lastErrorReport = DateTime.Now;
                                }

                            }

                            if(success)
                            {
                                log.Info("Connection succeeded at " + url);
                            }
                            else
                            {
                                ((IClientChannel)_playerGuardianServicesInstance).Abort();
                                serviceProxy.Faulted -= serviceProxy_Faulted;
                                serviceProxy.Abort();
                                _playerGuardianServicesInstance = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (lastErrorReport.Add(errorReportInterval) < DateTime.Now)
                            {
                                log.Warn("Failed to connect with exception: " + ex);
                                lastErrorReport = DateTime.Now;
                            }
                        }
                    }
                }


                return _playerGuardianServicesInstance;
            }
        }

        /// <summary>
        /// The binding for the Guardian's address, on both sides: a named pipe, or TCP without
        /// security where the address is net.tcp. Raises WCF's default message and buffer limits
        /// to one megabyte and string content to 65000 characters, so larger payloads can pass.
        /// </summary>
        public static Binding CreateBinding(string url)
        {
            if (url.StartsWith("net.tcp:", StringComparison.OrdinalIgnoreCase))
            {
                NetTcpBinding tcpBinding = new NetTcpBinding(SecurityMode.None);
                tcpBinding.MaxReceivedMessageSize = 1024 * 1024;
                tcpBinding.MaxBufferSize = 1024 * 1024;
                tcpBinding.ReaderQuotas.MaxStringContentLength = 65000;
                return tcpBinding;
            }
            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            binding.MaxReceivedMessageSize = 1024 * 1024;
            binding.MaxBufferSize = 1024 * 1024;
            binding.MaxReceivedMessageSize = 1024 * 1024;
            binding.ReaderQuotas.MaxStringContentLength = 65000;
            return binding;
        }

        public static void Clear()
        {
            _playerGuardianServicesInstance = null;
        }

        private static void serviceProxy_Faulted(object sender, EventArgs e)
        {
            log.Warn("Connection failed: " + e);
            log.Info("Will remove this faulting connection.");
            try
            {
                ((IClientChannel)_playerGuardianServicesInstance).Abort();
            }
            catch (Exception ex)
            {
                log.Warn("Failed to abort connection to guardian service", ex);
            }
            finally
            {
                _playerGuardianServicesInstance = null;
            }

        }
    }
}
