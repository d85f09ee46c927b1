/*
 * Holds the power button settings in a lazily created, process-wide singleton. The values are read
 * from the LoadSettings settings group when the instance is first created and read again on Reset.
 */
using System;
using Aldator.Common;
using Aldator.Connect.Common;


namespace Aldator.Connect.JobLibrary
{
    public class PowerButtonSettings
    {
        public const string RESTART_PANIC_SYSDIR_KEY = "Panic.Restart";

        /// <summary>
        /// This field is volatile to work with the double-checked lock in Instance, so that other
        /// threads see a fully constructed object once the field is non-null.
        /// </summary>
        private static volatile PowerButtonSettings instance;
        private bool m_powerButtonEnabled;
        private int m_cutOffSeconds;
        private int m_noClicks;
        private static object syncRoot = new Object();

        private PowerButtonSettings()
        {
            LoadSettings();
        }

        /// <summary>
        /// Reloads the three values from settings first, then stores Y under the Panic.Restart
        /// sysdir key.
        /// </summary>
        public void Reset()
        {
            LoadSettings();
            SysDirManager.SaveSysdirValue(RESTART_PANIC_SYSDIR_KEY, "Y");
        }

        private void LoadSettings()
        {
            // The second arguments are the defaults handed to the settings reader: enabled true, 5
            // clicks, 2 seconds.
            this.PowerButtonEnabled = Connect.Common.Settings.GetSettings("LoadSettings").GetSettingValueBoolean("PowerButtonEnabled", true);
            this.NoClicks = Connect.Common.Settings.GetSettings("LoadSettings").GetSettingValueInt("PowerButtonNoClicks", 5);
            this.CutOffSeconds = Connect.Common.Settings.GetSettings("LoadSettings").GetSettingValueInt("PowerButtonTimeLimitSecs", 2);
        }

        public static PowerButtonSettings Instance
        {
            get 
            {
                // The unlocked check skips locking once the instance exists. The second check
                // inside the lock stops two threads that both saw null from each constructing an
                // instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new PowerButtonSettings();
                        }
                    }
                }

                return instance;
            }
        }

        public bool PowerButtonEnabled
        {
            get { return m_powerButtonEnabled; }
            private set { m_powerButtonEnabled = value; }
        }

        public int CutOffSeconds
        {
            get { return m_cutOffSeconds; }
            private set { m_cutOffSeconds = value; }
        }

        public int NoClicks
        {
            get { return m_noClicks; }
            private set { m_noClicks = value; }
        }
    }
}
