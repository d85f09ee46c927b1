/*
 * Holds one job time entry: a time type, defaulting to fulltravel, and an integer value starting
 * at zero.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
    public class JobTime
    {
        public EJobTimeType Name { get { return m_Name; } set { m_Name = value;} }
        private EJobTimeType m_Name = EJobTimeType.fulltravel;
        public JobTime()
        {
            Value = 0;
        }

        public int Value { get; set; }
    }
}
