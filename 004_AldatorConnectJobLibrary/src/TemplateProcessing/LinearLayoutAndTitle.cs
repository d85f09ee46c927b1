/*
 * Pairs an Android LinearLayout with a title string; both are plain settable properties with no
 * behaviour of their own.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.OS;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class LinearLayoutAndTitle
    {
        public LinearLayout LLayout { get; set; }
        public string Title { get; set; }
    }
}
