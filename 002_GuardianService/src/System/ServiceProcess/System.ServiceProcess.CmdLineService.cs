/*
 * Base for a Windows service that can also run from a console and hosts a WCF endpoint for type T.
 * StartHosting builds a ServiceHost, opens it and subscribes to its Faulted event. The host wraps
 * the shared RefObject when T's ServiceBehavior asks for single instance mode; otherwise it is
 * built from the type. A fault calls TryAutoRestart, which rebuilds hosting up to a per-day limit
 * read from appSettings and throws CmdLineException once that limit is used up. CmdStart and
 * CmdStop let a console runner drive OnStart and OnStop without the Service Control Manager.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;

namespace System.ServiceProcess
{
    public abstract class CmdLineService<T> : ServiceBase
        , ICmdLineStarter
        where T : new()
    {
        #region Constructor/Déstructor

        /// <summary>
        /// Initializes a new instance of class <see cref="CmdLineService{T}" />.
        /// </summary>
        protected CmdLineService()
        {
        }
        #endregion

        #region Variables

        /// <summary>
        /// Read from appSettings once, when the service object is constructed.
        /// </summary>
        private readonly CmdLineServiceParameters myParameters = new CmdLineServiceParameters();
        /// <summary>
        /// Counts restarts made on the day stored in dtLastRetry.
        /// </summary>
        private int nbRestartRequested = 0;
        private DateTime dtLastRetry = DateTime.Now.Date;
        private ServiceHost m_myServiceHost;
        #endregion

        #region Static parameters

        /// <summary>
        /// Static, so there is one instance per closed type T, created when the type is
        /// initialized. Every single-instance host uses it, so its state survives host restarts.
        /// </summary>
        private static readonly T m_refObject = new T();
        /// <summary>
        /// Shared by every CmdLineService&lt;T&gt; with the same T, and named after the nested
        /// parameters class.
        /// </summary>
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(CmdLineServiceParameters));
        #endregion

        #region Specific Parameters

        public abstract string ServiceName
        {
            get;
        }

        public static T RefObject
        {
            get { return CmdLineService<T>.m_refObject; }
        }

        public ServiceHost MyServiceHost
        {
            get { return m_myServiceHost; }
            set { m_myServiceHost = value; }
        }
        #endregion

        #region Public functions

        public virtual void StartHosting()
        {
            this.TraceInfo(TraceLevel.Verbose, "StartHosting");
            // Does nothing when the host is already open. A host in any other state (created,
            // opening, faulted, closed) is torn down and rebuilt.
            if (this.m_myServiceHost == null || this.m_myServiceHost.State != CommunicationState.Opened)
            {
                if (this.m_myServiceHost != null)
                {
                    this.StopHosting();
                }
                try
                {
                    if (Attribute.IsDefined(typeof(T), typeof(ServiceBehaviorAttribute)))
                    {
                        // Single instance mode needs an existing object passed to ServiceHost;
                        // other modes let WCF create instances from the type.
                        if (((ServiceBehaviorAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ServiceBehaviorAttribute))).InstanceContextMode == InstanceContextMode.Single)
                        {
                            this.m_myServiceHost = new ServiceHost(RefObject);
                        }
                        else
                        {
                            this.m_myServiceHost = new ServiceHost(typeof(T));
                        }                                              
                    }
                    else
                    {
                        this.m_myServiceHost = new ServiceHost(typeof(T));
                    }                           
                    // Faulted is subscribed only after Open succeeds, so errors during Open reach
                    // the catch below, not TryAutoRestart.
                    this.m_myServiceHost.Open();
                    this.m_myServiceHost.Faulted += new EventHandler(this.m_myServiceHost_Faulted);
                }
                catch (Exception er)
                {
                    // Aborted and cleared so the next StartHosting builds a fresh host; the error
                    // is then logged and passed on to the caller.
                    if (this.m_myServiceHost != null)
                    {
                        this.m_myServiceHost.Abort();
                    }
                    this.m_myServiceHost = null;
                    if (er.InnerException != null)
                    {
                        this.TraceInfo(TraceLevel.Error, string.Format("Err = {0}\r\nInnerErr = {1}", er.Message, er.InnerException.Message));
                    }
                    else
                    {
                        this.TraceInfo(TraceLevel.Error, string.Format("Err = {0}", er.Message));
                    }
                    throw er;
                }
            }
        }

        public virtual void StopHosting()
        {
            this.TraceInfo(TraceLevel.Verbose, "StopHosting");
            if (MyServiceHost != null)
            {
                if (MyServiceHost.State != CommunicationState.Closed)
                {
                    // A faulted communication object cannot be closed gracefully, so it is
                    // aborted; other states get an orderly Close.
                    if (MyServiceHost.State == CommunicationState.Faulted)
                    {
                        MyServiceHost.Abort();
                    }                    
                    else
                    {
                        MyServiceHost.Close();
                    }
                }

                // Goes through the property setter, which clears the same backing field that
                // StartHosting checks.
                MyServiceHost = null;
            }
        }

        public virtual void ReStartHosting()
        {
            this.TraceInfo(TraceLevel.Verbose, "ReStartHosting");
            this.StopHosting();
            this.StartHosting();
        }

        public void CmdStart(string[] args)
        {
            this.TraceInfo(TraceLevel.Info, "Starting the service...");
            // OnStart is the ServiceBase hook the derived service overrides; here it is called
            // directly with the console arguments.
            this.OnStart(args);
        }

        public void CmdStop()
        {
            this.TraceInfo(TraceLevel.Info, "Ending the service...");
            this.OnStop();
        }
        #endregion

        #region Secondary functions
        private void m_myServiceHost_Faulted(object sender, EventArgs e)
        {
            this.TraceInfo(TraceLevel.Warning, string.Format("Object {0} enterred in Faulted status\r\nerrInfo : {1}", (object)CmdLineService<T>.m_refObject, (object)e));
            // Every fault spends one of the day's allowed restarts.
            this.TryAutoRestart();
        }

        /// <summary>
        /// Maps TraceLevel to log4net levels: Verbose becomes Debug, and TraceLevel.Off writes
        /// nothing.
        /// </summary>
        public virtual void TraceInfo(TraceLevel lvlTrace, string raisonDuBug)
        {
            switch (lvlTrace)
            {
                case TraceLevel.Error:
                    CmdLineService<T>.log.Error((object)raisonDuBug);
                    break;
                case TraceLevel.Warning:
                    CmdLineService<T>.log.Warn((object)raisonDuBug);
                    break;
                case TraceLevel.Info:
                    CmdLineService<T>.log.Info((object)raisonDuBug);
                    break;
                case TraceLevel.Verbose:
                    CmdLineService<T>.log.Debug((object)raisonDuBug);
                    break;
            }
        }

        private void TryAutoRestart()
        {
            // Only the date part is compared, so the first fault on a later day resets the count.
            // Example with the default of 3: a day's first three faults restart hosting and the
            // fourth throws.
            if (this.dtLastRetry < DateTime.Now.Date)
            {
                lock (this)
                {
                    this.dtLastRetry = DateTime.Now.Date;
                    this.nbRestartRequested = 0;
                }
            }

            if (this.nbRestartRequested < this.myParameters.RetryNumberAuthorized)
            {
                this.nbRestartRequested++;
                this.TraceInfo(TraceLevel.Info, string.Format("restarting WCF service #{0}", (object)this.nbRestartRequested));
                this.ReStartHosting();
            }
            else
            {
                this.TraceInfo(TraceLevel.Error, "Max threshold of restarts overcome :\r\nTo change it, please modify the 'CmdLineService.retryNumberAuthorized' key in your configuration file");
                throw new CmdLineException("Cannot reconnect the server, check log for mode details");
            }
        }
        #endregion

        #region Internal Structures/Enumerations

        /// <summary>
        /// Holds the retry limit and trace settings. Defaults are applied first and then overridden
        /// by appSettings keys prefixed "CmdLineService.".
        /// </summary>
        private class CmdLineServiceParameters
        {
            // After first abnormal shutdown, Try to restart the service this number of time
            public const int DEFAULT_RETRYNUMBERAUTHORIZED = 3;
            // LogLevel 1 for ERROR
            public const int DEFAULT_LOGLEVELREQUIRED = 1;
            // Event Category attached with trace switches
            public static readonly string DEFAULT_CATEGORY = string.Empty;

            private int retryNumberAuthorized;
            private int logLevelRequired;
            private TraceSwitch traceSwitch;
            private string traceCategory;

            public int RetryNumberAuthorized
            {
                get { return retryNumberAuthorized; }
                set { retryNumberAuthorized = value; }
            }

            public int LogLevelRequired
            {
                get { return logLevelRequired; }
                set { logLevelRequired = value; }
            }

            public TraceSwitch TraceSwitch
            {
                get { return traceSwitch; }
                set { traceSwitch = value; }
            }

            public string TraceCategory
            {
                get { return traceCategory; }
                set { traceCategory = value; }
            }

            public CmdLineServiceParameters()
            {
                this.UpdateConf();
            }

            public void UpdateConf()
            {
                // Defaults are applied before reading the config, so absent or empty keys keep
                // them.
                this.retryNumberAuthorized = CmdLineServiceParameters.DEFAULT_RETRYNUMBERAUTHORIZED;
                this.logLevelRequired = CmdLineServiceParameters.DEFAULT_LOGLEVELREQUIRED;
                this.traceSwitch = new TraceSwitch("CmdLineSwitch", "inner TraceSwitch");
                // The integer maps straight onto TraceLevel: 0 Off, 1 Error, 2 Warning, 3 Info, 4
                // Verbose.
                this.traceSwitch.Level = (TraceLevel)this.logLevelRequired;
                this.traceCategory = CmdLineServiceParameters.DEFAULT_CATEGORY;
                string strVal = string.Empty;
                // Enumerating AppSettings yields key names. Unknown keys fall to default and are
                // ignored.
                foreach (string key in ConfigurationManager.AppSettings)
                {
                    switch (key)
                    {
                        case "CmdLineService.retryNumberAuthorized":
                            {
                                strVal = (string)ConfigurationManager.AppSettings[key];
                                // A non-numeric value falls back to the default; an empty value
                                // leaves the default untouched.
                                if (!string.IsNullOrEmpty(strVal) && !int.TryParse(strVal, out this.retryNumberAuthorized))
                                {
                                    this.retryNumberAuthorized = CmdLineService<T>.CmdLineServiceParameters.DEFAULT_RETRYNUMBERAUTHORIZED;
                                }
                                // continue moves on to the next key of the foreach, not out of the
                                // switch.
                                continue;
                            }
                        case "CmdLineService.logLevelRequired":
                            {
                                strVal = (string)ConfigurationManager.AppSettings[key];
                                if (!string.IsNullOrEmpty(strVal) && (!int.TryParse(strVal, out this.logLevelRequired) || this.logLevelRequired < (int)TraceLevel.Off || this.logLevelRequired > (int)TraceLevel.Verbose))
                                {
                                    this.logLevelRequired = CmdLineServiceParameters.DEFAULT_LOGLEVELREQUIRED;
                                }
                                // Re-applied because the parsed level may differ from the default
                                // set above.
                                this.traceSwitch.Level = (TraceLevel)this.logLevelRequired;
                                continue;
                            }
                        case "CmdLineService.traceCategory":
                            {
                                strVal = (string)ConfigurationManager.AppSettings[key];
                                if (!string.IsNullOrEmpty(strVal))
                                    this.traceCategory = strVal;
                                continue;
                            }
                        default:
                            continue;
                    }
                }
            }
        }
        #endregion
    }
}
