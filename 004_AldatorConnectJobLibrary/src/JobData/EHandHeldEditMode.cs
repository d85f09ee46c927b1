namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// notSet is 3, not 0, so an unassigned edit mode reads as disabled rather than notSet.
    /// </summary>
    public enum EHandHeldEditMode
    {
        /// <summary>
        /// This means that edit has been disabled in some way
        /// </summary>
        disabled,

        /// <summary>
        /// This means edit is optional
        /// </summary>
        optional,

        /// <summary>
        /// this means that edit is mandatory
        /// </summary>
        forced,

        /// <summary>
        /// This is the not set value and I would expect to never be the actual value we use
        /// But it is useful as a default value
        /// </summary>
        notSet,
        Mandatory,
        MandatoryNoSave,
        Inactive,
        locked,
        notAllowed,
        enforced,
        ReadAndWrite,
        ReadAndWriteAndClient,
        ReadOnly,
        NoEdit,
        HandHeldEditModeAlways,
        HandHeldEditModeIfNecessary,
        HandHeldEditModeNever
    }
}
