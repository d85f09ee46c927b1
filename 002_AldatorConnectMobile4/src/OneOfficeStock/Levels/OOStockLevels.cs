/*
 * Shows the locally stored stock levels as a list that starts sorted by description and can be
 * re-sorted by code or by quantity from the options menu. Each sort choice goes through
 * PopulateData, which reloads the levels from the system database, sorts them and replaces the
 * list adapter, so the list also picks up any changes made since it was last shown.
 */
namespace Aldator.ConnectMobile4.OneOfficeStock.Levels
{
    using System;
    using System.Linq;
    using Android.App;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using Aldator.Connect.JobLibrary.OneOfficeStock;

    [Activity(Label = "Stock Levels")]
    public class OOStockLevels : BaseListActivity
    {
        private OOStockLevelsListAdapter m_adapter;

        /// <summary>
        /// Sets IsJobDataLoaded to false when the activity is constructed, which is before OnCreate
        /// runs.
        /// </summary>
        public OOStockLevels()
            : base()
        {
            this.IsJobDataLoaded = false;
        }

        protected override void OnCreate(Bundle bundle)
        {
            // If any creation step fails, an alert is sent, the user sees a toast and the activity
            // closes, so a half-built list is never left on screen.
            try
            {
                base.OnCreate(bundle);
                this.SetContentView(Resource.Layout.OOStockLevels);
                this.PopulateData(SortMode.Description);
            }
            catch (Exception error)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6838, "A problem occurred in OOStockLevels.OnCreate", error, (int)Connect.Common.AlertHandler.ConnectErrorType.BanParts);
                Toast.MakeText(this, "A problem occurred displaying this screen. Please contact support.", ToastLength.Long).Show();
                this.Finish();
            }
        }

        /// <summary>
        /// These titles are also the keys that OnMenuItemSelected matches on, so any change to the
        /// text must be made in both places.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                menu.Add("Sort by Description");
                menu.Add("Sort by Code");
                menu.Add("Sort by Qty");

                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception error)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6843, "A problem occurred in OOStockLevels.OnCreateOptionsMenu", error, (int)Connect.Common.AlertHandler.ConnectErrorType.BanParts);
                return false;
            }
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                // Items are told apart by their title text only, and a title that matches no case
                // just falls through to the base handler.
                switch (item.TitleFormatted.ToString())
                {
                    case "Sort by Description":
                        this.PopulateData(SortMode.Description);
                        break;
                    case "Sort by Code":
                        this.PopulateData(SortMode.Code);
                        break;
                    case "Sort by Qty":
                        this.PopulateData(SortMode.Qty);
                        break;
                }
                return base.OnMenuItemSelected(featureId, item);
            }
            catch (Exception error)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6844, "A problem occurred in OOStockLevels.OnMenuItemSelected", error, (int)Connect.Common.AlertHandler.ConnectErrorType.BanParts);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the whole list rather than reordering the current adapter, so each sort is a
        /// fresh read of the database.
        /// </summary>
        private void PopulateData(SortMode sortMode)
        {
            LevelList levels = LevelList.LoadFromSystemDB();
            // Descriptions must be loaded before sorting, because the Description sort key is read
            // from them.
            levels.LoadDescriptions();

            switch (sortMode)
            {
                case SortMode.Description:
                    // OrderBy sorts in ascending order and keeps the original order for equal
                    // keys; the sorted sequence is wrapped in a new LevelList for the adapter.
                    levels = new LevelList(levels.OrderBy(d => d.Description));
                    break;
                case SortMode.Code:
                    levels = new LevelList(levels.OrderBy(d => d.Code));
                    break;
                case SortMode.Qty:
                    levels = new LevelList(levels.OrderBy(d => d.AvailableQty));
                    break;
            }

            // A new adapter is created on every call, and assigning it to the ListView replaces
            // the previous one.
            this.m_adapter = new OOStockLevelsListAdapter(this, levels);

            this.ListView.Adapter = this.m_adapter;
        }

        private enum SortMode
        {
            Description,
            Code,
            Qty
        }
    }
}
