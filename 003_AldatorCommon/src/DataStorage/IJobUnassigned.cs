/*
 * Declares a single-method contract that hands its implementer an integer job ID.
 */
namespace Aldator.Common.DataStorage {
    public interface IJobUnassigned {
        void OnJobUnassigned ( int jobID );
    }
}
