using System;
using System.Collections.Generic;
using System.Linq;

namespace Aldator.ConnectMobile4.Panic
{
    public class PanicTriggerCalculator
    {
        /// <summary>
        /// Static, so the settings are read once by the first instance and shared by all later
        /// ones.
        /// </summary>
        private static PanicShakeSettings m_settings;

        private float m_threshold; 

        public int NoReadings
        {
            get
            {
                return m_readings.Count;
            }
        }
        private List<AccelerationReading> m_readings = new List<AccelerationReading>();

        public PanicTriggerCalculator(float threshold)
         {
            if (m_settings == null)
            {
                m_settings = new PanicShakeSettings();
            }
            m_threshold = threshold;
        }

        public void AddReading(AccelerationReading accelerationReading)
        {
            m_readings.Add(accelerationReading);
            if (GetSecondsPassed() > m_settings.NoSecondsElapseBeforeCalculation)
            {
                //Get all reading values and see how many are above thrshold and how many separate blocks they are in
                var readings = m_readings.Select(r => r.Acceleration).ToList<double>();
                // Keeps indices rather than values, so consecutive positions can be recognised as
                // one block.
                var readingsOverThresshold = Enumerable.Range(0, readings.Count).Where(i => readings[i] >= m_threshold).ToList();
                
                int noSeparateBlocks;
                if (readingsOverThresshold.Count > 0)
                {
                    noSeparateBlocks = 1;
                }
                else
                {
                    noSeparateBlocks = 0;
                }
                // Each gap between neighbouring indices starts a new block: indices 2, 3, 7, 10,
                // 11 and 15 make four blocks.
                for (int i = 0; i < readingsOverThresshold.Count - 1; i++)
                {
                    if (readingsOverThresshold[i + 1] != readingsOverThresshold[i] + 1)
                    {
                        noSeparateBlocks++;
                    }
                }

                if (noSeparateBlocks >= m_settings.NoBlocksOverThreshold)
                {
                    //lets go through and check with time
                    var blockStart = m_readings[readingsOverThresshold[0]];
                    var blockEnd = m_readings[readingsOverThresshold[readingsOverThresshold.Count - 1]];
                    // Integer division of the nanosecond difference, so 4.9 s counts as 4.
                    var totalTimeSpan = ((blockEnd.Timestamp - blockStart.Timestamp) / 1000000000);
                    //NoSecondsBlocksMustCover
                    if (totalTimeSpan >= m_settings.NoSecondsBlocksMustCover)
                    {
                        TriggerValid = true;
                        return;
                    }

                }
                else
                {
                    // Too few blocks ends the window, even though later readings might have added
                    // more.
                    TimedOut = true;
                }

            }
        }

        private double GetSecondsPassed()
        {
            if (m_readings.Count == 0)
            {
                return 0;
            }
            return (m_readings[m_readings.Count - 1].Timestamp - m_readings[0].Timestamp) / 1e9;
        }

        public bool TriggerValid { get; set; }

        public bool TimedOut { get; set; }

    }
}
