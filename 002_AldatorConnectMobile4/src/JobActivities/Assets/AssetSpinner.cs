/*
 * Picks out one of six asset spinners: type, subtype, make, model, category and subcategory.
 * Values follow declaration order, 0 to 5, so reordering them changes their integer values.
 */
using System;
using Android.Widget;
using Aldator.Connect.JobLibrary;
using Android.Graphics;
using Android.Views;
using Android.App;
using Android.Text;
using Aldator.Connect.JobLibrary.JobData;
using Android.Views.InputMethods;
using Android.Content;
using Android.Util;

namespace Aldator.ConnectMobile4.JobActivities.Assets
{
    public enum AssetSpinner
    {
        Type,
        SubType,
        Make,
        Model,
        Category,
        SubCategory
    }
}
