/*
 * Binds each signee to a row built from the attachments list item layout, holding a thumbnail
 * image and a label that says whether and how the signee signed. Each row carries its position in
 * a keyed tag. The click handler reads that tag back and forwards the position to the activity's
 * ItemClicked when the activity implements ISignatureClickRespondable. Screen size and orientation
 * are read once in the constructor to fix the thumbnail width.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    public class SignatureListViewAdapter : BaseAdapter<TemplateSignatureSignee>
    {
        /// <summary>
        /// For saving the list view row position on the view (within the Tag element)
        /// </summary>
        public const int SIGNATURE_LISTVIEW_POS_TAG = 39572945;

        private Android.App.Activity m_activity;
        private List<TemplateSignatureSignee> m_signatures;
        private bool m_isPortrait;
        private SizePixels m_sizePixels;
        private ScreenOrientation m_orientation;
        private int m_highlightedIndex = -1;
        private int m_thumbnailWidth;

        /// <summary>
        /// Exposes the list passed in, so changes made to it show on the next GetView.
        /// </summary>
        public List<TemplateSignatureSignee> Signatures { get { return m_signatures; } }

        public SignatureListViewAdapter(Android.App.Activity context, List<TemplateSignatureSignee> signatures, int highlightedIndex, bool isPortrait)
        {
            m_sizePixels = ViewSupport.GetScreenSizePixels(context);
            m_orientation = ViewSupport.GetOrientation(context);

            m_activity = context;
            m_signatures = signatures;
            m_highlightedIndex = highlightedIndex;
            m_isPortrait = isPortrait;
            // The width rule is shared with AttachmentsListViewAdapter, so signature thumbnails
            // are sized by the same rule as attachment thumbnails.
            m_thumbnailWidth = AttachmentsListViewAdapter.SetThumbnailWidth(m_orientation, m_sizePixels.Width, m_sizePixels.Height);
        }

        public override int Count
        {
            get { return m_signatures.Count; }
        }

        public override TemplateSignatureSignee this[int position]
        {
            get { return m_signatures[position]; }
        }

        /// <summary>
        /// The row position serves as the ID, so an item's ID changes if the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TemplateSignatureSignee signature = m_signatures[position];

            // Attempt to recycle an existing view
            View view = convertView;

            // Only a LinearLayout is reused. A new row gets the click handler once here, so a
            // recycled row is not given a second handler, and the tag set below keeps its position
            // current.
            if (convertView == null || !(convertView is LinearLayout))
            {
                // No view to recycle, create a new one
                view = m_activity.LayoutInflater.Inflate(Resource.Layout.AttachmentsListItem, parent, false);
                view.Click += view_Click;
            }

            // Store the index in the tag of the view itself
            view.SetTag(SIGNATURE_LISTVIEW_POS_TAG, position.ToString());

            // Load the current view name
            ImageView img = view.FindViewById(Resource.Id.imgAttachment_ListItem) as ImageView;
            TextView tv = view.FindViewById(Resource.Id.txtView_ListItem) as TextView;


            string label;
            try
            {
                // Load bitmap or empty
                Bitmap bitmap;

                // Image bytes give a scaled thumbnail, and a no-signature reason gives the
                // no-signature icon. Anything else, including a signee with no data, gives the
                // empty signature icon. A failure here shows a toast and sends an alert, but the
                // label is still set.
                if (signature.Data != null && signature.Data.BitmapSignature != null)
                {
                    bitmap = GetThumbnail(signature);
                }
                else if (signature.Data != null && signature.Data.NoSignatureReason != null)
                {
                    bitmap = BitmapFactory.DecodeResource(m_activity.Resources, Resource.Drawable.icon_nosig_thumbnail);
                }
                else
                {
                    bitmap = BitmapFactory.DecodeResource(m_activity.Resources, Resource.Drawable.icon_signature_thumbnail);
                }

                if (bitmap != null)
                {
                    img.SetImageBitmap(bitmap);
                }
            }
            catch (System.Exception ex)
            {
                // Handle what happens if an image can't be loaded
                Toast.MakeText(m_activity, "A problem occurred displaying an image. Please contact support.", ToastLength.Long).Show();
                AlertHandler.SendAlert(6447, $"A problem occurred displaying signature [{m_signatures[position].Name}]", ex, AlertLevels.CodeError);
            }

            // Display the label under the image
            if (signature.Data == null)
            {
                // Label order: no data gives "required" or "not taken" depending on Mandatory. A
                // reason with both code and description non-empty gives "did not sign". Otherwise
                // the signing time is shown as day, short month and 24-hour time, with the entered
                // name in brackets when there is one.
                if (signature.Mandatory)
                {
                    label = $"Signature required for {signature.Name}";
                }
                else
                {
                    label = $"No signature taken for {signature.Name}";
                }
            }
            else if (signature.Data.NoSignatureReason != null &&
                signature.Data.NoSignatureReason.ReasonCode != "" &&
                signature.Data.NoSignatureReason.ReasonDesc != "")
            {
                label = $"{signature.Name} did not sign: {signature.Data.NoSignatureReason.ReasonDesc}";
            }
            else if (signature.EnteredName != null && signature.EnteredName != "")
            {
                label = $"{signature.Name} ({signature.EnteredName}) signed at {signature.Data.DtSignature.ToString("dd MMM HH:mm")}";
            }
            else
            {
                label = $"{signature.Name} signed at {signature.Data.DtSignature.ToString("dd MMM HH:mm")}";
            }

            tv.SetText(label, TextView.BufferType.Normal);
            tv.SetTextColor(Android.Graphics.Color.Black);
            tv.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);

            view.SetBackgroundColor(Android.Graphics.Color.White);

            return view;
        }

        /// <summary>
        /// Handles only LinearLayout senders, matching the rows GetView reuses. A null tag, or an
        /// activity without ISignatureClickRespondable, makes the click do nothing.
        /// </summary>
        void view_Click(object sender, EventArgs e)
        {
            try
            {
                // Get the listview position from the tag
                if (sender is Android.Widget.LinearLayout)
                {
                    Java.Lang.Object tag = ((LinearLayout)sender).GetTag(SIGNATURE_LISTVIEW_POS_TAG);
                    if (tag != null)
                    {
                        int position = TConverting.ToInt(tag.ToString());

                        // If the activity implements ISignatureClickRespondable then call that method
                        if (m_activity is ISignatureClickRespondable)
                        {
                            ((ISignatureClickRespondable)m_activity).ItemClicked(position);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6448, "A problem occurred clicking a signature view", ex, AlertLevels.CodeError);
            }
        }

        /// <summary>
        /// Decodes the full stored image bytes and scales the result to the thumbnail width. It
        /// returns null when there are no bytes, and GetView then leaves the image view as it was.
        /// </summary>
        private Bitmap GetThumbnail(TemplateSignatureSignee signature)
        {
            Bitmap bitmap = null;
            if (signature.Data != null && signature.Data.BitmapSignature != null)
            {
                bitmap = VIEWFuncs.GetThumbnailByWidth(BitmapFactory.DecodeByteArray(signature.Data.BitmapSignature, 0, signature.Data.BitmapSignature.Length), m_thumbnailWidth);
            }

            return bitmap;
        }
    }
}
