using System;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Reports the exception under the alert code and tells the user what failed.
        /// </summary>
        public static void HandleException(this Exception exception, string message, string caption, int alertCode)
        {
            AlertHandler.SendAlert(alertCode, message, exception);
            MessageBox.Show(message, caption);
        }
    }
}
