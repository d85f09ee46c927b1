/*
 * Declares what a permission-prompt handler must provide: three click callbacks with the standard
 * EventHandler signature, plus a retry keyed by an integer request code.
 */
using System;

namespace Aldator.Common.Permissions
{
    public interface IPermissionControl
    {
        void RationaleOKClick ( object sender , EventArgs e );
        void RationaleDismissClick ( object sender , EventArgs e );
        void RationaleSettingsClick ( object sender , EventArgs e );
        void RetryAction ( int requestCode );
    }
}
