// Stand-in for Android: enums of Android.Views.
using System;

namespace Android.Views
{
    /// <summary>
    /// Only a handful of Android's members are declared here.
    /// </summary>
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        CenterVertical = 16,
        Center = 17,
        Fill = 119,
    }

    public enum FocusSearchDirection
    {
        Right = 66,
    }
}
