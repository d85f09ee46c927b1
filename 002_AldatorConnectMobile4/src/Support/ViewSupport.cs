/*
 * Static Android UI helpers for styling tab headers, drawing coloured view borders, converting dp
 * to pixels, overlaying bitmaps, measuring the screen, reading the orientation, setting date and
 * time pickers, and forcing a log-off that tells the server. The tab-header methods route their
 * view changes through ActivitySupport.RunOnActivityThread, while the other helpers act directly
 * on the calling thread. Every public screen-size overload fetches DisplayMetrics and hands them
 * to a private overload that does the arithmetic. GetOrientation first works out the device's
 * natural orientation and then uses the current rotation to look up the result in one of two
 * mapping tables.
 */
using System;

using Android.Graphics;
using Android.Widget;
using Android.App;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Content;
using Android.Util;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;

using Aldator.ConnectMobile4.UserProtection.LoggingInOut;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common;
using Aldator.Connect.Common.UserProtection;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Log = Aldator.Common.Log;
using Orientation = Android.Content.Res.Orientation;

namespace Aldator.ConnectMobile4.Support
{
    public static class ViewSupport
    {
        /// <summary>
        /// Polls One Office Stock only when that feature is enabled, but always asks for a general
        /// server synchronization afterwards.
        /// </summary>
        public static void UserInitiatedSync()
        {
            // Do an immediate check for One Office Stock messages
            if (OOStockHelpers.IsOOStockEnabled())
            { OOStockTimerProcedure.PollServer(); }

            // Also do an immediate comms check
            BaseHttpFuncs.SynchronizeWithServer();
        }

        public static void ConfigureTabHeaders(Activity activity, TabWidget widget)
        {
            ActivitySupport.RunOnActivityThread(activity, () =>
            {
                // Each tab child must hold a TextView with the framework Title id; if the id is
                // absent, FindViewById returns null and the next call throws.
                for (int i = 0; i < widget.ChildCount; i++)
                {
                    TextView tabLabel = (TextView)widget.GetChildAt(i).FindViewById(Android.Resource.Id.Title);
                    tabLabel.SetAllCaps(false);
                    // A null typeface together with Normal style makes Android use its default
                    // typeface without bold, replacing the theme's bold tab text.
                    tabLabel.SetTypeface(null, TypefaceStyle.Normal);
                }
            });
        }

        public static void SetTabIcon(TabWidget tabWidget, int tabIndex, int iconResource)
        {
            // tabIndex must be a valid tab position and the tab view must contain an ImageView
            // with the framework Icon id, otherwise the call fails.
            ImageView tabIcon = (ImageView)tabWidget.GetChildTabViewAt(tabIndex).FindViewById(Android.Resource.Id.Icon);
            // The icon is made visible explicitly because setting an image on it does not change
            // its visibility.
            tabIcon.Visibility = ViewStates.Visible;
            tabIcon.SetImageResource(iconResource);
        }

        public static void AddBorderToView(this View view, Context context)
        {
            // Applies the border resource first so that SetBackgroundDrawableColour has a
            // GradientDrawable to recolour; the stroke only changes if the background is that
            // type.
            view.SetBackgroundResource(Aldator.ConnectMobile4.Resource.Drawable.lightBorder);
            SetBackgroundDrawableColour(view, Color.ParseColor("#4fa5d5"), context);
        }

        public static void AddBorderToView(this View view, Color colour, Context context)
        {
            view.SetBackgroundResource(Aldator.ConnectMobile4.Resource.Drawable.lightBorder);
            SetBackgroundDrawableColour(view, colour, context);
        }

        /// <summary>
        /// Converts using the display density; for example, 2 dp at density 3.0 gives 6 px. The
        /// cast truncates, so 4.5 px becomes 4.
        /// </summary>
        public static int DipToPixels(Context context, float dipValue)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            
            int result = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dipValue, metrics);

            return result;
        }

        public static void SetBackgroundDrawableColour(this View view, Color colour, Context context)
        {
            // Backgrounds of any other drawable type are left unchanged without error, so the
            // colour silently does not apply.
            if (view.Background is GradientDrawable)
            {
                // cast to 'GradientDrawable'
                GradientDrawable shapeDrawable = (GradientDrawable)view.Background;

                // set border stroke colour and width
                shapeDrawable.SetStroke(ViewSupport.DipToPixels(context, 2), colour);
            }
        }

        public static void SetTabHeadersColour(Activity activity, TabWidget widget, Color colour)
        {
            ActivitySupport.RunOnActivityThread(activity, () =>
            {
                for (int i = 0; i < widget.ChildCount; i++)
                {
                    // Carries the same precondition as ConfigureTabHeaders: each tab child needs a
                    // TextView with the Title id.
                    TextView tabLabel = (TextView)widget.GetChildAt(i).FindViewById(Android.Resource.Id.Title);
                    tabLabel.SetTextColor(colour);
                }
            });
        }

        public static Bitmap CombineImages(Bitmap background, Bitmap foreground)
        {
            int widthBackground = background.Width;
            int heightBackground = background.Height;

            // The output takes the background's size, so any part of the foreground that falls
            // outside it is clipped.
            Bitmap result = Bitmap.CreateBitmap(widthBackground, heightBackground, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(result);

            background = Bitmap.CreateScaledBitmap(background, widthBackground, heightBackground, true);

            canvas.DrawBitmap(background, 0f, 0f, null);

            int marginTop = (int)(0.05 * heightBackground);
            // This value is the foreground's left x coordinate, chosen so its right edge sits 5%
            // of the width in from the right side. For example, a 200×100 background with a 40 px
            // wide foreground gives marginTop 5 and x = 200 − (40 + 10) = 150, so the foreground
            // spans 150 to 190.
            int marginRight = (int)(widthBackground - (foreground.Width + (widthBackground * 0.05)));

            // The foreground is drawn unscaled, so a foreground wider than 95% of the background
            // gets a negative x and loses its left part.
            canvas.DrawBitmap(foreground, marginRight, marginTop, null);
            return result;
        }

        /// <summary>
        /// Returns false only when a SESSION_MANAGEMENT log-off is refused because user protection
        /// is enabled and active. Every other case returns true, even when no user was logged in.
        /// </summary>
        public static bool ForceLogOff(AppStorage.ForceLogOffReason reason)
        {
            bool ret = false;

            // If the user is in user protection, we cannot log off
            if ((reason == AppStorage.ForceLogOffReason.SESSION_MANAGEMENT) &&
                TUserProtectionManager.TSettings.IsEnabled && (TUserProtectionManager.Mode != EProtectionMode.NOT_PROTECTED))
            {
                Log.WriteLog("Ignoring force log off as user is currently protected in UserProtection", ELogType.WARNING);
            }
            else
            {
                Log.WriteLog("ForceLogOff (ViewSupport)", ELogType.WARNING);

                ret = true;

                // If user forcibly logged off, send a cancel protection message no matter what.
                if ((reason == AppStorage.ForceLogOffReason.MANUAL) && TUserProtectionManager.TSettings.IsEnabled && (TUserProtectionManager.Mode != EProtectionMode.NOT_PROTECTED))
                {
                    TUserProtectionManager.SendUserProtectionStopMessage(EStopProtectionReason.USER_INITIATED);
                    TUserProtectionManager.Mode = EProtectionMode.NOT_PROTECTED;
                }

                // Send a user login message with 'LogOFF. Need to do this before clearing the logged in user
                string loggedInUser = UserSessionManager.GetLoggedInUser();
                // An empty string means nobody is logged in, so no log-off message is built or
                // sent.
                if (loggedInUser != "")
                {
                    // The full name has to be looked up while the user ID is still known, before
                    // the session is cleared below.
                    string fullName = ConnectUser.GetFullName(loggedInUser);

                    // No longer logged in
                    UserSessionManager.SetLoggedInUser("");

                    ConnectMessage userLogOffMessage = UserSessionManager.CreateUserSessionMessage(
                        new TUserList
                        {

                            new TUser
                            {
                                UserID = loggedInUser,
                                UserName = fullName,
                            },
                        },
                        EMessageType.LogOUT);

                    BaseHttpFuncs.SendConnectDocument(userLogOffMessage, "User session: " + EMessageType.LogIN.ToString(), SendPortMode.LIVE);
                    // Do this immediately
                    BaseHttpFuncs.ServerSynchronize.UrgentMessages = true;
                }
            }

            return ret;
        }

        public static SizePixels GetScreenSizePixelsWithoutActionBar(Activity activity)
        {
            DisplayMetrics displayMetrics = new DisplayMetrics();
            activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            SizePixels size = GetScreenSizePixels(displayMetrics);
            TypedValue tv = new TypedValue();
            int H = 0;
            // If the theme does not define an action bar size, H stays 0 and the full screen
            // height is returned. For example, a height of 1920 with a 168 px action bar gives
            // 1752.
            if (activity.Theme.ResolveAttribute(Android.Resource.Attribute.ActionBarSize, tv, true))
                H = TypedValue.ComplexToDimensionPixelSize(tv.Data, displayMetrics);

            size = new SizePixels(size.Width, size.Height - H);
            return size;
        }

        public static SizePixels GetScreenSizePixels(Activity activity)
        {
            DisplayMetrics displayMetrics = new DisplayMetrics();
            activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            return GetScreenSizePixels(displayMetrics);
        }

        public static SizePixels GetScreenSizePixels(Display display)
        {
            DisplayMetrics displayMetrics = new DisplayMetrics();
            display.GetMetrics(displayMetrics);
            return GetScreenSizePixels(displayMetrics);
        }

        private static SizePixels GetScreenSizePixels(DisplayMetrics dm)
        {
            // These are the pixel dimensions DisplayMetrics reports for the default display at its
            // current rotation.
            return new SizePixels(dm.WidthPixels, dm.HeightPixels);
        }

        public static SizeInches GetScreenSizeInches(Activity activity)
        {
            DisplayMetrics displayMetrics = new DisplayMetrics();
            activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            return GetScreenSizeInches(displayMetrics);
        }

        public static SizeInches GetScreenSizeInches(Display display)
        {
            DisplayMetrics displayMetrics = new DisplayMetrics();
            display.GetMetrics(displayMetrics);
            return GetScreenSizeInches(displayMetrics);
        }

        private static SizeInches GetScreenSizeInches(DisplayMetrics dm)
        {
            // Width and height are divided by separate horizontal and vertical dpi values, because
            // the two can differ; for example, 1080 px at 440 dpi is about 2.45 inches.
            return new SizeInches(dm.WidthPixels / dm.Xdpi, dm.HeightPixels / dm.Ydpi);
        }

        public static void SetDatePickerToValue(DatePicker dPicker, DateTime value)
        {
            // DatePicker months are zero-based, so March (3) is passed as 2. The null listener
            // means no date-change callback is attached.
            dPicker.Init(value.Year, (value.Month) - 1, value.Day, null);
        }

        public static void SetTimePickerToValue(TimePicker tPicker, DateTime value)
        {
            // Hour takes the 0–23 value whatever the picker's display mode; seconds and smaller
            // units of the DateTime are dropped.
            tPicker.Hour = value.Hour;
            tPicker.Minute = value.Minute;
        }

        public static ScreenOrientation GetOrientation(this Context context)
        {
            // The natural orientation decides which rotation table applies, because Rotation0
            // means portrait on some devices and landscape on others.
            Orientation deviceDefaultOrientation = GetDeviceDefaultOrientation(context);
            // The rotation is read through the window system service, so this part works for any
            // Context. GetDeviceDefaultOrientation, however, needs an Activity.
            SurfaceOrientation rotation = context.GetSystemService("window").JavaCast<IWindowManager>().DefaultDisplay.Rotation;

            if (deviceDefaultOrientation == Orientation.Portrait)
                return GetOrientationDefaultPortrait(rotation);

            return GetOrientationDefaultLandscape(rotation);
        }

        /// <summary>
        /// The orientation a job list page runs in once it has loaded: unspecified, so it follows
        /// the device again after being fixed while loading.
        /// </summary>
        public static ScreenOrientation GetScreenOrientationForJobActivityPage()
        {
            return ScreenOrientation.Unspecified;
        }

        public static ScreenOrientation GetOrientationDefaultPortrait(SurfaceOrientation rotation)
        {
            // This initial Portrait value is returned only if the rotation matches none of the
            // four cases.
            ScreenOrientation result = ScreenOrientation.Portrait;

            switch (rotation)
            {
                case SurfaceOrientation.Rotation0:
                    result = ScreenOrientation.Portrait;
                    break;

                // On a device whose natural orientation is portrait, a quarter turn gives
                // landscape and a three-quarter turn gives reverse landscape.
                case SurfaceOrientation.Rotation90:
                    result = ScreenOrientation.Landscape;
                    break;

                case SurfaceOrientation.Rotation180:
                    result = ScreenOrientation.ReversePortrait;
                    break;

                case SurfaceOrientation.Rotation270:
                    result = ScreenOrientation.ReverseLandscape;
                    break;
            }

            return result;
        }

        public static ScreenOrientation GetOrientationDefaultLandscape(SurfaceOrientation rotation)
        {
            // This Portrait default likewise applies only to an unmatched rotation value.
            ScreenOrientation result = ScreenOrientation.Portrait;

            switch (rotation)
            {
                case SurfaceOrientation.Rotation0:
                    result = ScreenOrientation.Landscape;
                    break;

                // On a device whose natural orientation is landscape, a quarter turn gives reverse
                // portrait, while Rotation270 gives ordinary portrait.
                case SurfaceOrientation.Rotation90:
                    result = ScreenOrientation.ReversePortrait;
                    break;

                case SurfaceOrientation.Rotation180:
                    result = ScreenOrientation.ReverseLandscape;
                    break;

                case SurfaceOrientation.Rotation270:
                    result = ScreenOrientation.Portrait;
                    break;
            }

            return result;
        }

        public static Orientation GetDeviceDefaultOrientation(Context context)
        {
            var result = Orientation.Portrait;

            try
            {
                // Casting the context to Activity throws for any other kind of context; the catch
                // below logs the error and the method returns Portrait.
                global::Android.Views.IWindowManager windowManager = ((Activity)context).WindowManager;
                Configuration configuration = context.Resources.Configuration;

                SurfaceOrientation rotation = windowManager.DefaultDisplay.Rotation;

                // The device's natural orientation is landscape when it reports landscape while
                // unrotated or upside down, or reports portrait while turned a quarter. For
                // example, a tablet at Rotation90 that is showing portrait is naturally landscape.
                if (((rotation == SurfaceOrientation.Rotation0
                        || rotation == SurfaceOrientation.Rotation180)
                    && configuration.Orientation == Orientation.Landscape)
                    ||
                    ((rotation == SurfaceOrientation.Rotation90
                        || rotation == SurfaceOrientation.Rotation270)
                    && configuration.Orientation == Orientation.Portrait))

                {
                    result = Orientation.Landscape;
                }
                else
                {
                    result = Orientation.Portrait;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred getting the device default orientation", ELogType.ERROR);
                Log.WriteErrorLog(ex);
            }

            return result;
        }
    }

    /// <summary>
    /// An immutable pair of pixel dimensions. The constructor chains to this() so that the
    /// auto-properties can be assigned inside a struct constructor.
    /// </summary>
    public struct SizePixels
    {
        public SizePixels(int width, int height) : this()
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    /// <summary>
    /// Screen dimensions in inches, stored as floats because they come from dividing pixels by dpi.
    /// </summary>
    public struct SizeInches
    {
        public SizeInches(float width, float height) : this()
        {
            Width = width;
            Height = height;
        }

        public float Width { get; private set; }
        public float Height { get; private set; }
    }
}
