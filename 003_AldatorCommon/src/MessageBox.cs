/*
 * Shows short notices to the user as long-duration Android toasts, despite the message-box naming.
 * The overloads without a context use the app's current context from AppStorage and show something
 * only when that context is an undisposed activity. Each path ends by posting the toast to the
 * activity's UI thread, where failures are logged instead of thrown.
 */
using Android.Content;
using Android.Widget;
using System;
using Aldator.Common.DataStorage;


namespace Aldator.Common
{
    public static class MessageBox
    {
        public static void Show(string message)
        {
            AndroidMessageBox.ShowMessageBox(message, "Connect Mobile");
        }

        public static void Show(string message, string caption)
        {
            AndroidMessageBox.ShowMessageBox(message, caption);
        }

        public static void Show(string message, Context context)
        {
            AndroidMessageBox.ShowMessageBox(context, message, "Connect Mobile");
        }

        public static void Show(string message, string caption, Context context)
        {
            AndroidMessageBox.ShowMessageBox(context, message, caption);
        }

        private static class AndroidMessageBox
        {
            /// <summary>
            /// When the current context is not an activity, or is disposed, nothing is shown and
            /// nothing is logged.
            /// </summary>
            public static void ShowMessageBox(string message, string title)
            {
                Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

                if (context is Android.App.Activity && !AndroidSystemFuncs.IsActivityDisposed((Android.App.Activity)context))
                {
                    if (context == null)
                    {
                        Log.WriteLog("Unable to display message [" + message + "] as the context is null", ELogType.DATA);
                        return;
                    }
                    else
                        ShowMessageBox(context, message, title);
                }
            }

            /// <summary>
            /// The title is accepted, but only the message appears in the toast. A context that is
            /// not an activity fails the cast below, and the outer catch logs it.
            /// </summary>
            public static void ShowMessageBox(Context context, string message, string title)
            {
                try
                {
                    Android.App.Activity activity = (Android.App.Activity)context;
                    Action action = () =>
                    {
                        // This inner catch is needed because exceptions raised later on the UI
                        // thread cannot reach the outer handler.
                        try
                        {
                            Android.Widget.Toast.MakeText(context, message, ToastLength.Long).Show();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog("A problem occurred displaying a message box (in the ui thread). Details: " + ex.Message.ToString(), ELogType.GUI);
                        }
                    };

                    ActivitySupport.RunOnActivityThread(activity, action);

                }
                catch (Exception ex)
                {
                    Log.WriteLog("A problem occurred displaying a message box. Details: " + ex.Message.ToString(), ELogType.GUI);
                }
            }

            public static void DummyMsgBoxEventHandler(object o, DialogClickEventArgs e)
            {
            }


        }
    }
}
