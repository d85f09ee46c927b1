/*
 * Fills an Android Spinner from plain objects, or from text items that can be flagged as headers,
 * and shows header rows grey and not selectable. Two static values are shared by every adapter in
 * the process and read by the first one: a setting that turns on a right-hand image in the closed
 * spinner, and the image size, taken from a stored value or measured from the spinner's height in
 * a posted callback. When the image is on, a touch on it opens the spinner through a touch
 * listener, and the spinner's own click is turned off.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.Content;
using Android.Graphics.Drawables;
using System;
using Aldator.Connect.Common;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class ConnectArrayAdapter : ArrayAdapter
	{
		private float m_textSize;
		private int m_paddingSize;
		private int m_horizontalPaddingSize;
		private List<ConnectArrayAdapterItem> m_data;
		private int m_count;
		private Spinner m_parent;
		/// <summary>
		/// Static, so it is read from settings by the first adapter and reused by all later ones;
		/// null means not read yet.
		/// </summary>
		private static bool? m_useImage = null;
		/// <summary>
		/// Half the spinner height in pixels, shared by all adapters and used as the square size of
		/// the scaled image; null until read from storage or measured.
		/// </summary>
		private static int? m_comboBoxHeight = null;
		private Drawable m_image;
		private const string COMBO_BOX_HEIGHT_KEY = "combo.box.height";


		public int HorizontalPaddingSize
		{
			get { return m_horizontalPaddingSize; }
			set { m_horizontalPaddingSize = value; }
		}
		
		private GravityFlags m_textGravity = GravityFlags.Left;

		/// <summary>
		/// Each object becomes a non-header item with its ToString text, so IsEnabled allows every
		/// row.
		/// </summary>
		public ConnectArrayAdapter(Context context, Spinner parent, System.Collections.IList objects) : base(context, AppStorage.GetAppStorageInstance().SpinnerID, objects)
		{
			List<ConnectArrayAdapterItem> data = new List<ConnectArrayAdapterItem>();
			foreach (object lObject in objects)
			{
				ConnectArrayAdapterItem lItem = new ConnectArrayAdapterItem()
				{
					Text = lObject.ToString(),
					IsHeader = false
				};
				data.Add(lItem);
			}
			InitialiseAdapter(data, parent, context);
		}

		/// <summary>
		/// The base adapter gets only the texts; the full items, with their header flags, are kept
		/// in m_data for IsEnabled.
		/// </summary>
		public ConnectArrayAdapter(Context context, Spinner parent, List<ConnectArrayAdapterItem> data) : base(context, AppStorage.GetAppStorageInstance().SpinnerID, data.Select(d => d.Text).ToList())
		{
			InitialiseAdapter(data, parent, context);
		}

		private void InitialiseAdapter(List<ConnectArrayAdapterItem> data, Spinner parent, Context context)
		{
			if (m_useImage == null)
			{
				SetUseImage();
			}
			// Must be set before DetectComboBoxHeight, which posts its measurement to this
			// spinner.
			m_parent = parent;
			if (m_useImage.Value)
			{
				if (m_comboBoxHeight == null)
				{
					DetectComboBoxHeight();
				}
				Bitmap original = ((BitmapDrawable)ContextCompat.GetDrawable(context, AppStorage.GetAppStorageInstance().SpinnerDrawableID)).Bitmap;
				// When the height has just been posted for measurement the callback has not run
				// yet, so this adapter scales the image to 50 by 50 and later adapters use the
				// measured value.
				int size = m_comboBoxHeight == null ? 50 : m_comboBoxHeight.Value;

				m_image = new BitmapDrawable(context.Resources, Bitmap.CreateScaledBitmap(original, size, size, true));
			}
			GetSettings();
			SetDropDownViewResource(AppStorage.GetAppStorageInstance().SpinnerID);
			m_data = data;
			m_count = data.Count;
		}

		private void DetectComboBoxHeight()
		{
			// An empty stored value means no height has been saved yet; otherwise the saved number
			// is reused and no measurement is posted.
			string val = SysDirManager.GetSysDirValue(COMBO_BOX_HEIGHT_KEY, "");
			if (val == "")	
			{
				m_parent.Post(GetComboBoxHeight);
			}
			else
			{
				m_comboBoxHeight = Aldator.Common.TConverting.ToInt(val);
			}
		}

		private void GetComboBoxHeight()
		{
			try
			{
				// Runs later through the spinner's Post; a 96-pixel spinner gives 48, which is
				// saved so later runs read it back instead of measuring.
				int h = (int)(m_parent.Height * 0.5f);
				m_comboBoxHeight = h;
				SysDirManager.SaveSysdirValue(COMBO_BOX_HEIGHT_KEY, h.ToString());
			}
			catch (Exception ex)
			{
				Aldator.Common.Log.WriteErrorLog(ex);
			}
		}

		private void SetUseImage()
		{
			m_useImage = Settings.GetSettings("SetUseImage").GetSettingValueBoolean("SpinnerUseImageForClick", false);
		}

		private void GetSettings()
		{
			m_textSize = (float)Settings.GetSettings("GetSettings").GetSettingValueDouble("SpinnerDropDownTextSize", 16);
			m_paddingSize = Settings.GetSettings("GetSettings").GetSettingValueInt("SpinnerDropDownPadding", 16);
		}

		public GravityFlags TextGravity
		{
			get { return m_textGravity; }
			set { m_textGravity = value; }
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			View view = base.GetDropDownView(position, convertView, parent);
			TextView tView = (TextView)view;
			tView.SetBackgroundColor(Color.White);
			// Header rows report disabled through IsEnabled, so they are drawn grey.
			tView.SetTextColor(IsEnabled(position) ? Color.Black : Color.Gray);
			tView.SetSingleLine(false);
			tView.SetTextSize(Android.Util.ComplexUnitType.Sp, m_textSize);
			tView.Gravity = TextGravity;
			// HorizontalPaddingSize is 0 unless a caller sets it, so by default only the vertical
			// padding from settings applies.
			tView.SetPadding(HorizontalPaddingSize, m_paddingSize, HorizontalPaddingSize, m_paddingSize);
			SetDropDownTextViewToMultiLine spnr = new SetDropDownTextViewToMultiLine(tView);
			// Multi-line is applied again on a later pass of the view's message queue, after the
			// base adapter has returned the view.
			tView.Post(spnr.Run);
			return view;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = base.GetView(position, convertView, parent);
			TextView tView = (TextView)view;
			tView.SetTextColor(Color.Black);
			// The closed spinner uses a fixed 16 dip text size, not the drop-down size from
			// settings.
			tView.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
			tView.Gravity = TextGravity;
			if (m_useImage.Value)
			{
				tView.SetCompoundDrawablesWithIntrinsicBounds(null, null, m_image, null);
				// The listener must be created after the drawable is set, because its constructor
				// captures the right compound drawable.
				tView.SetOnTouchListener(new SelectImageTouchListener(tView, m_parent));
				// The spinner's own click is turned off; the image touch listener opens it with
				// PerformClick instead.
				m_parent.Clickable = false;
			}
			return view;
		}

		private class DoNothingTouchListener : Java.Lang.Object, Android.Views.View.IOnClickListener
		{
			public void OnClick(View v)
			{
				
			}
		}

		public override bool IsEnabled(int position)
		{
			bool enabled = true;

			// Positions outside the item list count as enabled.
			if (position >= 0 && position < m_data.Count)
			{
				enabled = !m_data[position].IsHeader;
			}
			return enabled;
		}

		class SelectImageTouchListener : RightDrawableOnTouchListener
		{
			private Spinner m_spinner;

			public SelectImageTouchListener(TextView view, Spinner spinner) : base(view)
			{
				m_spinner = spinner;
			}

			public override bool OnDrawableTouch(MotionEvent e)
			{
				// Opens the drop-down, then rewrites the event as Cancel; returning false leaves
				// the event unconsumed.
				m_spinner.PerformClick();
				e.Action = MotionEventActions.Cancel;
				return false;
			}
		}
	}

	public class SetDropDownTextViewToMultiLine 
	{
		private TextView m_tView;

		public SetDropDownTextViewToMultiLine(TextView tView)
		{
			m_tView = tView;
		}

		public void Run()
		{
			// Runs from the queue entry posted by GetDropDownView.
			m_tView.SetSingleLine(false);
		}
	}

	public class ConnectArrayAdapterItem
	{
		public string Text { get; set; }

		/// <summary>
		/// Header items are drawn grey in the drop-down and cannot be picked, through IsEnabled.
		/// </summary>
		public bool IsHeader
		{
			get; set;
		}
	}
}
