using System;
using System.Collections.Generic;
using log4net;
using Valvavel.WinPlayer.Events;
using System.Threading;

namespace Valvavel.WinPlayer.Managers
{
    // Singleton that keeps track of user activity. The class 
    // allows users to register a trigger with a inactivity timeout 
    // value. When the timeout condition has been met the event 
    // callback function TriggerEvent will be called with TriggerCallBackEventArg 
    // containing the trigger name (identifier) that was initially passed on 
    public class ActivityManager
    {
        protected ILog log = LogManager.GetLogger(typeof(ActivityManager));
        private static ActivityManager _activityManager = null;

        private bool _run = false;
        /// <summary>
        /// Tick count in milliseconds that the timeouts are measured from.
        /// </summary>
        private int _lastActivity = Environment.TickCount;
        private Thread _update = null;

        /// <summary>
        /// Initialise the ActivityManager
        /// </summary>
        private ActivityManager() { }
        
        public event TriggerCallBackEvent TriggerEvent;
        public static ActivityManager Instance
        {
            get
            {
                if(_activityManager == null)
                {
                    _activityManager = new ActivityManager();
                }
                return _activityManager;
            }
        }

        // Holds information about triggers
        internal class Trigger
        {
            public string TriggerName { get; set; }
            public int Timeout { get; set; }
            public bool Active { get; set; }
        }

        private Dictionary<string, Trigger> _triggers = new Dictionary<string, Trigger>();

        /// <summary>
        /// Reset the counter for last activity to current pc time
        /// </summary>
        public void ResetTimer()
        {
            _lastActivity = Environment.TickCount;
        }
        
        /// <summary>
        /// Start the activity manager
        /// </summary>
        public void Start()
        {
            if (!_run)
            {
                log.Info("Start ActivityManager");            
                _update = new Thread(Update);
                _run = true;
                _update.Start();
            }
        }

        /// <summary>
        /// Stop the activity manager
        /// </summary>
        public void Stop()
        {
            log.Info("Stop ActivityManager");
            _run = false;
        }

        /// <summary>
        /// Background loop: checks triggers, then waits about one second in 100 ms sleeps so that
        /// Stop ends the thread within about 100 ms instead of a full second.
        /// </summary>
        private void Update()
        {
            int nextUpdate = 0;
            while (_run && _update == Thread.CurrentThread) 
            {
                CheckTriggers();
                
                nextUpdate = Environment.TickCount + 1000;
                while (_run && _update == Thread.CurrentThread && Environment.TickCount < nextUpdate)
                {                    
                    Thread.Sleep(100);
                }
            }
        }

        private void CheckTriggers()
        {
            List<Trigger> snapshot;
            lock (_triggers) snapshot = new List<Trigger>(_triggers.Values);
            foreach (Trigger trigger in snapshot)
            {
                // Remember the state before the checks so a change can be detected below.
                bool state = trigger.Active;
                // A trigger fires once when the idle time reaches its timeout, e.g. last activity
                // at tick 5000 with a 30000 ms timeout fires at tick 35000 or later.
                if (!trigger.Active && unchecked(Environment.TickCount - _lastActivity) >= trigger.Timeout)
                {
                    log.Info($"Trigger {trigger.TriggerName} has reached inactivity timeout of {trigger.Timeout}ms. Activate trigger");
                    trigger.Active = true;
                }
                else if (trigger.Active && unchecked(Environment.TickCount - _lastActivity) <= trigger.Timeout)
                {
                    log.Info("Trigger " + trigger.TriggerName + " has been reset by user activity. Stop trigger");
                    trigger.Active = false;
                }

                // The event is raised only on a change of state, so each trigger reports once per
                // activation and once per reset.
                if (state != trigger.Active && TriggerEvent != null)
                {
                    TriggerEvent(new TriggerCallBackEventArg(trigger.TriggerName, trigger.Active));
                }
            }
        }

        /// <summary>
        /// Register an inactivity trigger 
        /// </summary>
        /// <param name="triggerName">Name of the trigger to be returned with the event function when timeout has been reached</param>
        /// <param name="timeout">Timeout in milliseconds</param>
        internal void RegisterTrigger(dynamic triggerName, int timeout)
        {
            log.Info($"Registrering trigger {triggerName} with inactivity timeout of {timeout}ms.");

            // Registering counts as activity, so a new or updated trigger waits its full timeout
            // before firing.
            ResetTimer();

            // A null or empty name or a timeout of zero or less is ignored after the timer reset.
            if (!string.IsNullOrEmpty(triggerName) && timeout > 0)
            lock (_triggers)
            {
                // Re-registering an existing name replaces its timeout and deactivates it without
                // raising the event.
                if (_triggers.ContainsKey(triggerName))
                {
                    var trigger = _triggers[triggerName];
                    trigger.Timeout = timeout;
                    trigger.Active = false;                    
                }
                else
                {
                    _triggers.Add(triggerName, new ActivityManager.Trigger {TriggerName = triggerName, Timeout = timeout, Active = false });

                    // Only a new trigger starts the loop; Start does nothing while it is already
                    // running.
                    Start();
                }
            }
        }

        /// <summary>
        /// Clear and remove all registered inactivity triggers 
        /// </summary>
        internal void ClearTriggers()
        {
            log.Info("Clear and remove all inactivity triggers");
            lock (_triggers) _triggers.Clear();
            // Clearing also stops the loop, so registering a new trigger afterwards starts a fresh
            // thread.
            Stop();
        }
    }
}
