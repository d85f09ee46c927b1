/*
 * Abstract base for alerts; each subclass supplies its own ShowAlert.
 */
using Aldator.Common;

namespace Aldator.Connect.Common
{
    public abstract class TConnectAlert
    {
        #region constructors

        protected TConnectAlert()
        {
        }

        #endregion

        #region methods

        public abstract void ShowAlert();

        #endregion
    }
}
