/*
 * Supplies an Android list with one row per asset, reading count and items straight from an
 * AssetList. For each row it inflates the item layout and fills two text lines by joining
 * non-empty asset fields with commas. It then tints the row background by rejection and validity
 * status. If filling a row fails, the error goes to AlertHandler and the row is still returned.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.JobData.Assets;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.JobActivities.Assets
{
    /// <summary>
    /// Adapter for the display of assets.
    /// </summary>
    public class AssetListAdapter : BaseAdapter<Asset>
    {
        /// <summary>
        /// Activity whose LayoutInflater builds every row view.
        /// </summary>
        private Activity m_context;

        /// <summary>
        /// Count and the indexer read this list directly on each call; the adapter keeps no copy of
        /// its own.
        /// </summary>
        public AssetList m_assets;

        // Holds - if we want to pass it - the position of the asset that should be highlighted in the list
        private int m_posToHighlight = -1;

        /// <summary>
        /// Runs the two-argument constructor first, then records the highlight position; the
        /// two-argument constructor alone leaves it at -1.
        /// </summary>
        public AssetListAdapter(Activity context, AssetList assets, int positionToHighlight) : this(context, assets)
        {
            m_posToHighlight = positionToHighlight;
        }

        public AssetListAdapter(Activity context, AssetList assets)
        {
            m_context = context;
            m_assets = assets;
        }

        override public int Count
        {
            get
            {
                return m_assets.Count;
            }
        }

        override public Asset this[int position]
        {
            get
            {
                return m_assets[position];
            }
        }

        /// <summary>
        /// Create the view to be displayed for an asset.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="convertView"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        override public View GetView(int position, View convertView, ViewGroup parent)
        {
            // A new row is inflated on every call, with attachToRoot false so the parent list view
            // stays in charge of adding it.
            LinearLayout view = (LinearLayout)m_context.LayoutInflater.Inflate(Resource.Layout.asset_listview_item, parent, false);

            try
            {
                Asset asset = m_assets[position];
                
                TextView textView = view.FindViewById(Resource.Id.asset_type_sub_type_make_model) as TextView;
                // The first line always starts with AssetType and adds each other non-empty field
                // after a comma, e.g. type Pump, empty subtype, make X and model M1 give "Pump, X,
                // M1".
                string temp = asset.AssetType;
                if (asset.AssetSubType != "")
                {
                    temp += ", " + asset.AssetSubType;
                }
                if (asset.Make != "")
                {
                    temp += ", " + asset.Make;
                }
                if (asset.Model != "")
                {
                    temp += ", " + asset.Model;
                }
                textView.SetText(temp, TextView.BufferType.Normal);

                textView = view.FindViewById(Resource.Id.asset_desc_loc_cat_subcat) as TextView;

                // The second line starts empty and adds a separator only once it already holds
                // text, so an empty Description with Location Yard and Category Oil gives "Yard,
                // Oil" with no leading comma.
                temp = "";
                if (asset.Description != "")
                {
                    if (temp != "")
                    {
                        temp += ", ";
                    }
                    temp += asset.Description;
                }
                if (asset.Location != "")
                {
                    if (temp != "")
                    {
                        temp += ", ";
                    }
                    temp += asset.Location;
                }
                if (asset.Category != "")
                {
                    if (temp != "")
                    {
                        temp += ", ";
                    }
                    temp += asset.Category;
                }
                if (asset.SubCategory != "")
                {
                    if (temp != "")
                    {
                        temp += ", ";
                    }
                    temp += asset.SubCategory;
                }
                textView.SetText(temp, TextView.BufferType.Normal);

                // Set the color according to whether validation has been passed or not
                Color viewColor;

                // Rejected assets are grey whatever their validity; any other asset is green when
                // IsAssetValid passes and red when it does not.
                if (asset.Status == AssetStatus.REJECTED)
                {
                    viewColor = Color.LightGray;
                }
                else
                {
                    if (asset.IsAssetValid() == true)
                    {
                        viewColor = Color.Green;
                    }
                    else
                    {
                        viewColor = Color.Red;
                    }
                }
                view.SetBackgroundColor(viewColor);
            }
            catch (Exception ex)
            {
                // The row is still returned after an error, holding whatever text was set before
                // the failure.
                AlertHandler.SendAlert(6678, "A problem occurred generating a view for the Assets list view", ex, AlertHandler.Priority.Medium);
            }

            return view;
        }


        /// <summary>
        /// The item id is the position itself, so ids follow list order rather than any property of
        /// the asset.
        /// </summary>
        override public long GetItemId(int position)
        {
            return position;
        }
    }
}
