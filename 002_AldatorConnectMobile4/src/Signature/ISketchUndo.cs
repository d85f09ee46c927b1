/*
 * Callback reporting whether the sketch currently has an undo step available.
 */
namespace Aldator.ConnectMobile4.Signature
{
    public interface ISketchUndo
    {
        void UndoStatusChanged(bool isThereAnUndoPresent);
    }
}
