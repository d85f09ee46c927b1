/*
 * Builds and shows Android alert dialogs: a two-button confirmation whose click handlers come from
 * the caller, and a one-button message dialog. The confirmation overloads show the dialog on the
 * calling thread. The message dialog is posted to the activity's UI thread when the context is an
 * activity.
 */
using System;
using Android.App;
using Android.Content;

namespace Aldator.Common
{
    public static class AndroidDialogBox
    {
        public static void ShowDialogBox(Context context, string title, string message, string positiveButtonText,
            string negativeButtonText, EventHandler<DialogClickEventArgs> positiveEventHandler)
        {
            // The negative button gets a null handler, so pressing it just closes the dialog.
            ShowDialogBox(context, title, message, positiveButtonText, negativeButtonText, positiveEventHandler, null);
        }

        public static void ShowDialogBox(Context context, string title, string message, string positiveButtonText,
            string negativeButtonText, EventHandler<DialogClickEventArgs> positiveEventHandler, EventHandler<DialogClickEventArgs> negativeEventHandler)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(context);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetPositiveButton(positiveButtonText, positiveEventHandler);
            builder.SetNegativeButton(negativeButtonText, negativeEventHandler);
            builder.Show();
        }

        public static void ShowMessageBox(Context context, string title, string message, string positiveButtonText)
        {
            AlertDialog.Builder alertDialog = new AlertDialog.Builder(context);
            alertDialog.SetTitle(title);
            alertDialog.SetMessage(message);
            // A no-op handler, so pressing the button only closes the dialog.
            EventHandler<DialogClickEventArgs> onPress = delegate { };
            alertDialog.SetPositiveButton(positiveButtonText, onPress);
            // Through RunOnActivityThread the dialog is skipped entirely if the activity has been
            // disposed; any other kind of context shows it on the calling thread.
            if (context is Activity)
            {
                ActivitySupport.RunOnActivityThread((Activity) context, () => alertDialog.Show());
            }
            else
            {
                alertDialog.Show();
            }
        }
    }
}
