/*
 * Lists reschedule kinds, with NotSet first so that a default value is NotSet.
 */
namespace Aldator.Common.DataStorage
{
    public enum RescheduleType
    {
        NotSet,
        SinglePeriod,
        MultiplePeriod,
        Day,
        Week,
        Diary,
        Job,
        Reschedule,
        /// <summary>
        /// These aliases equal NotSet, SinglePeriod and MultiplePeriod, so they compare equal to
        /// them.
        /// </summary>
        None = NotSet,
        MultipleSingleJob = SinglePeriod,
        AsWhole = MultiplePeriod
    }
}
