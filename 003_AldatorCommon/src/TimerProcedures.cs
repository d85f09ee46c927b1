/*
 * Defines the unit of scheduled work that the main timer counts down, and the named collection
 * that holds it. Each procedure keeps a millisecond counter that the timer lowers on every tick
 * and resets to the interval after a run. Force, SetCounter and the Interval setter change when
 * the next run happens.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;

namespace Aldator.Common
{

	public abstract class TimerProcedure
	{
		private int m_Counter;
        private object m_timerCounterObject = new object();
        public Service ParentService;
        /// <summary>
        /// Raised when Run throws a ThreadAbortException; other exceptions pass up to the caller of
        /// OnRun.
        /// </summary>
        public event Action<ThreadAbortException> ThreadAbort;

		private readonly string m_ProcName = "";
		public string ProcName
		{
			get {return m_ProcName;}
		}

		private bool m_Enabled = true;
		public bool Enabled
		{
			get {return m_Enabled;}
			set {m_Enabled = value;}
		}
        
		private int m_Interval = 60000;
		protected abstract void Run();

	    public virtual bool WriteTriggeredLog
	    {
            get
            {
                return true;
            }
	    }

		public void OnRun()
		{
            try
            {
			    Run();
            }
            catch (ThreadAbortException ex)
            {
                if (ThreadAbort != null)
                {
                    ThreadAbort(ex);
                }
            }
		}

		public void Force()
		{
			// A zero counter makes the procedure run on the timer's next accepted tick.
			Counter = 0;
		    if (WriteTriggeredLog)
                Log.WriteLog("Procedure [" + ProcName + "] has been marked as 'forced' to be triggered", ELogType.TIMER);
		}


		public void SetCounter(int ms)
		{
			Counter = ms;
		}

		protected TimerProcedure(int aInterval, string aProcedureName, bool runStraightAway)
		{
            Paused = false;
			m_Interval = aInterval;
			m_ProcName = aProcedureName;
            // Running straight away means the first run comes after 30 seconds of counted time
            // instead of a full interval.
            if(runStraightAway)
                Counter = 30000;
            else
                Counter = aInterval;
		}

		public int Counter
		{
			get
			{
                try
                {
                    System.Threading.Monitor.Enter(m_timerCounterObject);
                    return m_Counter;
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_timerCounterObject);
                }
			}
			set
			{
			    try
			    {
			        System.Threading.Monitor.Enter(m_timerCounterObject);
			        m_Counter = value;
			    }
			    finally
			    {
			        System.Threading.Monitor.Exit(m_timerCounterObject);
			    }
			}
		}

		public void ResetCounter()
		{
			Counter = m_Interval;
		}

		public bool Paused { get; set; }

        public TimeSpan Interval
        {
            get
            {
                return new TimeSpan(0, 0, 0, 0, m_Interval);
            }
            set
            {
                // Changing the interval also restarts the countdown; 2 minutes, for example,
                // becomes 120000 ms.
                m_Interval = (int)value.TotalMilliseconds;
                ResetCounter();
            }
        }
	}

	public class TimerProcedureList : Dictionary<string, TimerProcedure>
	{
		/// <summary>
		/// Replaces any procedure already stored under the same name; the call below is the
		/// dictionary's own two-argument Add.
		/// </summary>
		public void Add(TimerProcedure aProcedure)
		{
			if (ContainsKey(aProcedure.ProcName))
			{
				Remove(aProcedure.ProcName);
			}
			Add(aProcedure.ProcName, aProcedure);
		}

		/// <summary>
		/// When the flag is false, the one-argument Add still replaces an existing entry, so either
		/// branch ends with this procedure stored under its name.
		/// </summary>
		public void Add(TimerProcedure aProcedure, bool aOverwriteIfExists)
		{
			if (ContainsKey(aProcedure.ProcName) && aOverwriteIfExists)
			{
				this[aProcedure.ProcName] = aProcedure;
			}
			else
			{
				Add(aProcedure);
			}
		}
	}
}
