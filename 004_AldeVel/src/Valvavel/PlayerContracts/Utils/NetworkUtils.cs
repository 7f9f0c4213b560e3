/*
 * Finds a free local TCP port and serializes work across processes with named system mutexes.
 * GetFreePort combines the ports of active TCP listeners with a live bind test from
 * IsTcpPortAvailable, scanning upward from a start port. The lock methods return IDisposable
 * wrappers around a mutex. The holder must dispose the wrapper, on the thread that acquired it, to
 * let other processes take the mutex.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Valvavel.PlayerContracts.Utils
{
    public class NetworkUtils
    {
        /// <summary>
        /// The Global\ prefix makes the name visible across Windows sessions, so every process on
        /// the machine contends for the same mutex.
        /// </summary>
        private const string RemoteDebugPortMutexName = "Global\\Valvavel.WinPlayer.RemoteDebugPort";

        private NetworkUtils()
        {
        }

        public static int GetFreePort(int startPort)
        {
            int port;
            try
            {
                IPEndPoint[] endpoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
                var usedPorts = new List<int>();
                foreach (IPEndPoint endpoint in endpoints)
                {
                    usedPorts.Add(endpoint.Port);
                }

                foreach (var testPort in new[] { startPort })
                {
                    if (!usedPorts.Exists(a => a == testPort) && IsTcpPortAvailable(testPort))
                    {
                        return testPort;
                    }
                }

                // Scans 500 ports: startPort 5000 checks 5000 through 5499 and tests 5000 again.
                for (var i = startPort; i < startPort + 500; i++)
                {
                    if (!usedPorts.Exists(a => a == i) && IsTcpPortAvailable(i))
                    {
                        return i;
                    }
                }
                throw new Exception("Failed to find free port");
            }
            catch (Exception)
            {
                // Any failure, including the throw just above, surfaces with this same message and
                // no inner exception.
                throw new Exception("Failed to find free port");
            }
        }

        public static IDisposable AcquireRemoteDebugPortLock()
        {
            return new NamedMutexLock(RemoteDebugPortMutexName);
        }

        public static IDisposable TryAcquireLock(string name, int timeoutMilliseconds)
        {
            return NamedMutexLock.TryAcquire(name, timeoutMilliseconds);
        }

        public static bool IsTcpPortAvailable(int port)
        {
            if (port <= 0 || port > 65535)
            {
                return false;
            }

            try
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                // Exclusive use makes the bind fail while another socket holds the port, so a
                // successful Start and Stop means the port was free at that moment.
                listener.Server.ExclusiveAddressUse = true;
                listener.Start();
                listener.Stop();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private sealed class NamedMutexLock : IDisposable
        {
            private readonly Mutex mutex;
            private bool disposed;

            public NamedMutexLock(string name)
            {
                this.mutex = new Mutex(false, name);
                try
                {
                    // With no timeout this blocks until the mutex is free. An abandoned mutex
                    // still passes ownership to this thread, so that exception is ignored and the
                    // lock counts as held.
                    this.mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }
            }

            private NamedMutexLock(Mutex mutex)
            {
                this.mutex = mutex;
            }

            public static IDisposable TryAcquire(string name, int timeoutMilliseconds)
            {
                var candidate = new Mutex(false, name);
                try
                {
                    if (candidate.WaitOne(timeoutMilliseconds))
                    {
                        return new NamedMutexLock(candidate);
                    }
                }
                catch (AbandonedMutexException)
                {
                    return new NamedMutexLock(candidate);
                }

                candidate.Dispose();
                // Null means the timeout expired, so callers must check for it before disposing.
                return null;
            }

            public void Dispose()
            {
                // Repeated Dispose calls do nothing.
                if (this.disposed)
                {
                    return;
                }

                this.disposed = true;
                try
                {
                    // ReleaseMutex throws when the calling thread does not own the mutex. That is
                    // ignored so that the handle is still closed.
                    this.mutex.ReleaseMutex();
                }
                catch
                {
                }

                this.mutex.Dispose();
            }
        }
    }
}
