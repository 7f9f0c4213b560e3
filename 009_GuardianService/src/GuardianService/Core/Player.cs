/*
 * Holds what the guardian knows about one display player and works out when it should next be
 * restarted. Assigning Settings parses the comma-separated restart weekdays and the restart time
 * of day, then calls SyncWithSettings, which picks the earliest matching day at or after now. For
 * example, with time 03:00, day Monday and now Monday 10:00, today's 03:00 has passed, so the
 * search starts at Tuesday 03:00 and lands on the following Monday 03:00.
 */
using Valvavel.PlayerContracts.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GuardianService.Core
{
    class Player
    {
        private PlayerSettings _settings;
        private List<DayOfWeek> wDays;

        public String Identifier;
        public int ProcessId;
        public String UserName;
        public DateTime LastPlayerAliveTime;
        public DateTime RegisterTime;
        public DateTime nextReboot;
        public bool IsRegistered;

        public PlayerSettings Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                GetDayOfWeeks();
                TimeSpan ts;

                // If the time does not parse, the previous offset stays in place; it starts at
                // zero, which means midnight.
                if (_settings.Settings != null && TimeSpan.TryParse(_settings.Settings.restartTime, out ts))
                {
                    this.timeOffset = ts;
                }
                SyncWithSettings();
            }
        }

        public bool On;

        TimeSpan timeOffset = TimeSpan.Zero;

        public Player()
        {
            // MaxValue stands for no alive report yet and no restart scheduled.
            LastPlayerAliveTime = DateTime.MaxValue;
            RegisterTime = DateTime.Now;
            nextReboot = DateTime.MaxValue;
            IsRegistered = true;
            On = true;
        }

        public void SyncWithSettings()
        {
            if (this.Settings != null)
            {
                nextReboot = DateTime.MaxValue;

                DateTime actualTime = DateTime.Today.Add(timeOffset);
                if (actualTime < DateTime.Now)
                    actualTime = actualTime.AddDays(1);

                // With no valid weekdays, no restart is ever scheduled.
                if (wDays.Count == 0)
                {
                    nextReboot = DateTime.MaxValue;
                    return;
                }

                for (int i = 0; i < 7; ++i)
                {
                    if (wDays.Contains(actualTime.DayOfWeek))
                    {
                        nextReboot = actualTime;
                        return;
                    }
                    actualTime = actualTime.AddDays(1);
                }
            }
        }

        private void GetDayOfWeeks()
        {
            wDays = new List<DayOfWeek>();
            try
            {

                // A null day list throws inside the try and leaves wDays empty, and entries that
                // fail to parse are skipped.
                string[] days = _settings.Settings.restartDays.Split(",".ToCharArray());

                foreach (string day in days)
                {
                    DayOfWeek x;
                    if (Enum.TryParse(day, out x))
                        wDays.Add(x);
                }
            }
            catch
            {
            }
        }
    }
}
