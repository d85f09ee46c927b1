/*
 * Loads the three numbers that govern shake detection from application settings, with 5, 7 and 4
 * passed as defaults. They are the seconds the over-threshold blocks must span, the seconds of
 * readings collected before any evaluation, and the number of separate blocks required.
 */
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Panic
{
    public class PanicShakeSettings
    {
        /// <summary>
        /// Length of the reading window, in seconds, that PanicTriggerCalculator collects before it
        /// judges the readings.
        /// </summary>
        private int m_noSecondsElapseBeforeCalculation;
        public int NoSecondsElapseBeforeCalculation
        {
            get
            {
                return m_noSecondsElapseBeforeCalculation;
            }
            set
            {
                m_noSecondsElapseBeforeCalculation = value;
            }
        }

        private int m_noSecondsBlocksMustCover;
        public int NoSecondsBlocksMustCover
        {
            get
            {
                return m_noSecondsBlocksMustCover;
            }
            set
            {
                m_noSecondsBlocksMustCover = value;
            }
        }

        /// <summary>
        /// Minimum number of separate runs of over-threshold readings needed for a valid trigger.
        /// </summary>
        private int m_noBlocksOverThreshold;
        public int NoBlocksOverThreshold
        {
            get
            {
                return m_noBlocksOverThreshold;
            }
            set
            {
                m_noBlocksOverThreshold = value;
            }
        }

        public PanicShakeSettings()
        {
            Settings settings = Settings.GetSettings(".ctor");
            NoSecondsBlocksMustCover = settings.GetSettingValueInt("NoSecondsShakingToLaunchPanic", 5);
            NoSecondsElapseBeforeCalculation = settings.GetSettingValueInt("NoSecondsShakingToDoCalculation", 7);
            NoBlocksOverThreshold = settings.GetSettingValueInt("NoShakesToLaunchPanic", 4);
        }

    }
}
