/*
 * Renders a LevelList for a list view, one row per stock level showing its description and code,
 * the quantity present and a red line for each pending change. GetView reuses a LinearLayout
 * passed in as convertView by clearing its children, otherwise creates one, and rebuilds the row
 * contents on every call.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.OneOfficeStock.Levels
{
   public class OOStockLevelsListAdapter : BaseAdapter<Level>
	{
       private Activity m_context;
       public LevelList Levels;
       private List<LinearLayout> m_views;
       
       public OOStockLevelsListAdapter(Activity context, LevelList levels)
       {
           m_context = context;
           Levels = levels;
           m_views = new List<LinearLayout>();
       }

       public override int Count
       {
           get
           {
               return Levels.Count;
           }
       }

       public override Level this[int position]
       {
           get
           {
               return Levels[position];
           }
       }

       public override View GetView(int position, View convertView, ViewGroup parent)
       {
           var item = Levels[position];
           LinearLayout linearLayout;
           
           // A recycled row is emptied before being refilled, so no content from the item it
           // showed before remains.
           if (convertView != null && convertView is LinearLayout)
           {
               linearLayout = (LinearLayout)convertView;
               linearLayout.RemoveAllViews();										 
           }
           else
           {
               linearLayout = new LinearLayout(m_context);
           }

           linearLayout.SetBackgroundColor(Color.White);
           linearLayout.Orientation = Orientation.Horizontal;

           LinearLayout itemLayout = new LinearLayout(m_context);
           itemLayout.Orientation = Orientation.Vertical;
           linearLayout.AddView(itemLayout);

           TextView textView = new TextView(m_context);
           // Only a null description falls back to the code alone; an empty description still
           // produces " (code)".
           if (item.Description != null)
           {
               textView.Text = item.Description + " (" + item.Code + ")";
           }
           else
           {
               textView.Text = item.Code;
           }

           textView.SetTextColor(Color.Black);
           textView.TextSize = 20;
           itemLayout.AddView(textView);

           textView = new TextView(m_context);
           // One decimal place, so a quantity of 5 shows as "5.0 present".
           textView.Text = item.AvailableQty.ToString("0.0") + " present";
           textView.SetTextColor(Color.Black);
           textView.TextSize = 18;
           itemLayout.AddView(textView);

           // Each pending change adds a line with the change type name followed by, for example,
           // "2.0 pending"; with no pending changes only the two lines above appear.
           foreach (PendingChange pc in item.PendingChanges)
           {
               textView = new TextView(m_context);
               textView.Text = pc.ChangeType.ToString() + " " + pc.Qty.ToString("0.0") + " pending";
               textView.SetTextColor(Color.Red);
               textView.TextSize = 16;
               itemLayout.AddView(textView);
           }

           itemLayout.AddView(Aldator.Common.VIEWFuncs.GetSeperator(m_context, Color.Black));

           m_views.Add(linearLayout);
           return linearLayout;
       }

       private void phoneUser(object sender, EventArgs e)
       {
           if (TelephonyHelper.CanPhoneBeUsed(m_context))
           {
               string phoneNumber = null;
               if (sender is TextView)
               {
                   phoneNumber = ((TextView)sender).Text;
               }
               else if (sender is ImageView)
               {
                   phoneNumber = ((ImageView)sender).Tag.ToString();
               }

               if (phoneNumber != null)
               {
                   TelephonyHelper.MakePhoneCall(phoneNumber, m_context);
               }
           }
       }

       /// <summary>
       /// Row IDs are positions, not IDs taken from the level data.
       /// </summary>
       public override long GetItemId(int position)
       {
           return position;
       }
   }
}
