/*
 * Drawing modes a sketch can use: Smooth, Line, Rectangle and Circle shapes.
 */
using Aldator.Connect.JobLibrary;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.ConnectMobile4.Signature
{
    public enum SketchMode { Smooth, Line, Rectangle, Circle }
}
