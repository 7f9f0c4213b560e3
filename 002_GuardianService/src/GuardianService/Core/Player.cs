/*
 * Holds one watched player's identity, liveness and registration times, and its restart schedule.
 * Assigning Settings parses the comma-separated restart weekdays and the restart time of day, then
 * calls SyncWithSettings. SyncWithSettings finds the first moment from now on that falls on one of
 * those weekdays at that time and stores it in nextReboot. DateTime.MaxValue in nextReboot means
 * no restart is scheduled.
 */
using Valvavel.PlayerContracts.Configuration;
using System.Collections.Generic;
using System;

namespace GuardianService.Core
{
    class Player
    {
        PlayerSettings _settings;
        List<DayOfWeek> wDays;

        public string Identifier;
        public int ProcessId;
        public string UserName;

        public DateTime LastPlayerAliveTime;
        public DateTime RegisterTime;
        public DateTime nextReboot;

        public bool IsRegistered;
        public bool On;


        public PlayerSettings Settings
        {
            get { return this._settings; }
            set  
            {
                this._settings = value;
                // wDays must be rebuilt before SyncWithSettings runs, because SyncWithSettings
                // reads it.
                GetDayOfWeeks();
                TimeSpan settingsTS;
                // If restartTime does not parse, the previous offset stays, which starts as zero
                // (midnight).
                if (this._settings.Settings != null && TimeSpan.TryParse(this._settings.Settings.restartTime, out settingsTS))
                {
                    this.timeOffset = settingsTS;
                }
                this.SyncWithSettings();
            }
        }

        TimeSpan timeOffset = TimeSpan.Zero;
        public Player()
        {
            // MaxValue stands for "not yet reported alive"; DateTime.Now can never exceed it.
            this.LastPlayerAliveTime = DateTime.MaxValue;
            this.RegisterTime = DateTime.Now;
            this.nextReboot = DateTime.MaxValue;

            this.IsRegistered = true;
            this.On = true;
        }

        public void SyncWithSettings()
        {
            if (this.Settings != null)
            {
                this.nextReboot = DateTime.MaxValue;
                DateTime RealNextReboot = DateTime.Today.Add(this.timeOffset);
                // Example: an offset of 08:00 at 10:00 on Monday moves the first candidate to
                // Tuesday 08:00.
                if (RealNextReboot < DateTime.Now)
                {
                    RealNextReboot = RealNextReboot.AddDays(1);
                }

                // No valid weekdays means restarts are switched off.
                if (this.wDays.Count == 0)
                {
                    this.nextReboot = DateTime.MaxValue;
                    return;
                }

                // Seven steps test every weekday once, so any valid day in wDays matches. Example:
                // with "Monday,Friday" and a Tuesday candidate, Wednesday and Thursday are skipped
                // and Friday is chosen.
                for (int i=0; i<7; i++)
                {
                    if (this.wDays.Contains(RealNextReboot.DayOfWeek))
                    {
                        this.nextReboot = RealNextReboot;
                        return;
                    }
                    RealNextReboot = RealNextReboot.AddDays(1);
                }
            }
        }

        private void GetDayOfWeeks()
        {
            this.wDays = new List<DayOfWeek>();
            try
            {
                // Entries that are not DayOfWeek names are skipped. The catch covers missing
                // restart settings and leaves wDays empty, so no restart is scheduled.
                foreach (string d in this._settings.Settings.restartDays.Split(",".ToCharArray()))
                {
                    DayOfWeek dayOfWeek;
                    if (Enum.TryParse<DayOfWeek>(d, out dayOfWeek))
                    {
                        this.wDays.Add(dayOfWeek);
                    }
                }
            }
            catch { }
        }
    }
}
