// Stand-in for Android: Android.Views.IWindowManager and Display, the phone's screen: 720 x 1280
// pixels at 320 dpi (density 2), held upright.
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManagerImpl Instance = new WindowManagerImpl();

        public Display DefaultDisplay
        {
            get { return Display.Instance; }
        }
    }

    public class Display : Java.Lang.Object
    {
        internal static readonly Display Instance = new Display();

        public SurfaceOrientation Rotation
        {
            // Fixed at Rotation0 in this stub; Android reports the display's current rotation.
            get { return SurfaceOrientation.Rotation0; }
        }

        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.SetToScreen();
        }

        public void GetSize(Point outSize)
        {
            outSize.X = DisplayMetrics.ScreenWidth;
            outSize.Y = DisplayMetrics.ScreenHeight;
        }
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }
}
