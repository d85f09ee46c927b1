/*
 * Declares a single-method contract that passes a ForceLogOffReason value from AppStorage to its
 * implementer.
 */
namespace Aldator.Common.DataStorage {
    public interface IForceLogOff {
        void ForceLogOff ( AppStorage.ForceLogOffReason reason );
    }
}
