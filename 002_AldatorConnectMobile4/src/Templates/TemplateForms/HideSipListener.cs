/*
 * Hides the on-screen keyboard for an activity. SetSIP walks a view tree, sets the window's soft
 * input mode to always hidden, hides the keyboard for each EditText it finds, and attaches a
 * listener to other views so that touching them calls HideSoftKeyboard. Spinners and everything
 * inside them are skipped.
 */
using System;
using Android.Views;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Content.Res;
using Android.Views.InputMethods;

using Aldator.Common;

namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
    public class HideSipListener : Java.Lang.Object, View.IOnTouchListener
    {
        private Activity m_activity;

        public HideSipListener(Activity activity)
        {
            m_activity = activity;
        }

        /// <summary>
        /// Returns false so the touch is not consumed and the view's own touch handling still runs
        /// after the keyboard is hidden.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            // Hide sip
            if (null != m_activity)
            {
                HideSoftKeyboard(m_activity);
            }
            return false;
        }

        public static void SetSIP(View view, Activity activity)
        {
            SetSIPRecursive(view, activity);
        }

        private static void SetSIPRecursive(View view, Activity activity)
        {
            try
            {
                // The walk stops at a null view, or once the activity is finishing.
                if (!(null == view || activity.IsFinishing))
                {
                    // This is reapplied on every visited view, which sets the same mode each time.
                    activity.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
                    // A Spinner gets no listener and its children are not visited.
                    if (!(view is Spinner))
                    {
                        if (!(view is EditText))
                        {
                            view.SetOnTouchListener(new HideSipListener(activity));
                        }
                        else
                        {
                            EditText tv = (EditText)view;
                            InputMethodManager m_InputManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
                            m_InputManager.HideSoftInputFromWindow(tv.WindowToken, 0);
                        }
                        // Only a non-EditText container reaches here with children, and it has
                        // already received a listener above.
                        if (view is ViewGroup)
                        {
                            ViewGroup vg = (ViewGroup)view;
                            int vgCnt = vg.ChildCount;
                            for (int i = 0; i < vgCnt; i++)
                            {
                                SetSIPRecursive(vg.GetChildAt(i), activity);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown while handling a child is caught inside that child's own
                // call, so its siblings are still processed.
                Log.WriteLog("A problem occurred in SetSIP", ELogType.Error);
                Log.WriteErrorLog(ex);
            }
        }

        public static void HideSoftKeyboard(Activity activity)
        {
            try
            {
                InputMethodManager inputManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
                // With no focused view there is no window token to pass, so nothing is hidden.
                if (null != inputManager && null != activity.CurrentFocus && null != activity.CurrentFocus.WindowToken)
                {
                    inputManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, 0);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred hiding the SIP", ELogType.Error);
                Log.WriteErrorLog(ex);
            }
        }
    }
}
