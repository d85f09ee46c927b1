using Android.Content;

namespace Aldator.Common.DataStorage
{
    /// <summary>
    /// Holds the screen (or service) currently in front, so code off the screens can show dialogs
    /// and toasts on it. Each activity sets itself as CurrentContext when it is created and
    /// resumed.
    /// </summary>
    public class ContextManager
    {
        public Context CurrentContext { get; set; }

        public bool IsValid()
        {
            return (this.CurrentContext != null);
        }
    }
}
