/*
 * Turns a list of PortalListViewItem rows into Android list rows, each showing the item's name
 * next to an icon for its type. The icon width is worked out once in the constructor from the
 * screen size and orientation. Each of the three icons is decoded and scaled the first time a row
 * needs it, then kept in a field for later rows. The list is the caller's own list, not a copy,
 * and is exposed as Items so that PortalData can map a clicked position back to its item.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Content.Res;
using Android.Content.PM;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.ListViews;

namespace Aldator.ConnectMobile4.DocumentPortal
{
    public class PortalListViewAdapter : BaseAdapter<PortalListViewItem>
    {
        private Activity m_activity;

        private List<PortalListViewItem> m_items;
        /// <summary>
        /// The same list the caller passed in, so Count and the indexer always reflect that list.
        /// </summary>
        public List<PortalListViewItem> Items { get { return m_items; } }

        public override int Count { get { return Items.Count; } }
        public override PortalListViewItem this[int position] { get { return Items[position]; } }

        private int m_thumbnailWidth;
        private SizePixels m_sizePixels;
        private ScreenOrientation m_orientation;

        /// <summary>
        /// The base width comes from AttachmentsListViewAdapter.SetThumbnailWidth and is scaled by
        /// 0.5 in portrait or reverse portrait and by 0.6 otherwise. For example, a base of 200
        /// gives 100 in portrait and 120 in landscape.
        /// </summary>
        public PortalListViewAdapter(Activity activity, List<PortalListViewItem> items)
        {
            m_activity = activity;
            m_items = items;

            m_sizePixels = ViewSupport.GetScreenSizePixels(m_activity);
            m_orientation = ViewSupport.GetOrientation(m_activity);

            float multiplier;

            if (m_orientation == ScreenOrientation.Portrait || m_orientation == ScreenOrientation.ReversePortrait)
            {
                multiplier = 0.5f;
            }
            else
            {
                multiplier = 0.6f;
            }

            m_thumbnailWidth = (int)(AttachmentsListViewAdapter.SetThumbnailWidth(m_orientation, m_sizePixels.Width, m_sizePixels.Height) * multiplier);
        }

        /// <summary>
        /// The row position doubles as its ID.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// A recycled convertView is reused only if it is a LinearLayout; otherwise a new
        /// ViewAttachmentRow is inflated. The text, colours and icon are set on every call, because
        /// a recycled row still shows its previous item.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            PortalListViewItem listViewItem = Items[position];

            View view = convertView;

            if (convertView == null || !(convertView is LinearLayout))
            {
                view = m_activity.LayoutInflater.Inflate(Resource.Layout.ViewAttachmentRow, parent, false);
            }

            ImageView imageView = view.FindViewById(Resource.Id.thumbnailImage) as ImageView;
            TextView textView = view.FindViewById(Resource.Id.thumbnailTextView) as TextView;
            textView.SetText(listViewItem.Name, TextView.BufferType.Normal);
            textView.SetTextColor(Color.Black);
            textView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18f);

            Bitmap bMap = GetBitmap(listViewItem.ItemType);

            imageView.SetImageBitmap(bMap);
            view.SetBackgroundColor(Color.White);

            return view;
        }

        private Bitmap m_dirBMap;
        private Bitmap m_fileBMap;
        private Bitmap m_downloadedFileBMap;

        /// <summary>
        /// Returns the cached icon for the type if there is one. Otherwise it decodes the drawable,
        /// scales it to m_thumbnailWidth, stores it in that type's field and returns it. Any other
        /// type throws an ArgumentException before anything is cached.
        /// </summary>
        private Bitmap GetBitmap(PortalItemType itemType)
        {
            Bitmap bmap;

            switch (itemType)
            {
                case PortalItemType.Directory:

                    if (m_dirBMap != null)
                    {
                        return m_dirBMap;
                    }

                    bmap = BitmapFactory.DecodeResource(m_activity.Resources, Resource.Drawable.ICON_OPEN_DIRECTORY);
                    break;

                case PortalItemType.DownloadedFile:

                    if (m_downloadedFileBMap != null)
                    {
                        return m_downloadedFileBMap;
                    }

                    bmap = BitmapFactory.DecodeResource(m_activity.Resources, Resource.Drawable.ICON_DOCUMENT_DOWNLOADED);
                    break;

                case PortalItemType.File:

                    if (m_fileBMap != null)
                    {
                        return m_fileBMap;
                    }

                    bmap = BitmapFactory.DecodeResource(m_activity.Resources, Resource.Drawable.ICON_DOCUMENT_NOT_DOWNLOADED);
                    break;
                default:
                    throw new ArgumentException("Unrecognised PortalItemType enum of [" + itemType.ToString() + "]");
            }

            Bitmap bMap = VIEWFuncs.GetThumbnailByWidth(bmap, (int)m_thumbnailWidth);

            //Cache for faster performance
            switch (itemType)
            {
                case PortalItemType.Directory:
                    m_dirBMap = bMap;
                    break;

                case PortalItemType.DownloadedFile:
                    m_downloadedFileBMap = bMap;
                    break;

                case PortalItemType.File:
                    m_fileBMap = bMap;
                    break;
            }

            return bMap;
        }
    }
}
