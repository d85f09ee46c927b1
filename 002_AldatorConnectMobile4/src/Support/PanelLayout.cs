/*
 * Builds the start screen as a grid of image-and-caption panels inside IconRelativeLayout and
 * handles their clicks. Go picks a column count with GetBestFit, clears the previous views and
 * bitmaps, and adds one horizontal row layout per row. A chain of delayed callbacks then runs:
 * after 250 ms, wrapped captions are shrunk; after a further delay, every panel is stretched to
 * the tallest height; finally AfterSetUp is notified. Panel bitmaps come from scaled PNG copies
 * cached in the files folder, or are decoded from resources and cached. Dispose recycles the
 * bitmaps and releases the views and panels.
 */
using Android.App;
using Android.Widget;
using System.IO;
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Support
	{
	public class PanelLayout
		{
		public Activity Activity { get { return m_activity; } private set { m_activity = value; } }
		public RelativeLayout MainRelativeLayout { get; private set; }
		public RelativeLayout IconRelativeLayout { get { return m_iconRelativeLayout; } private set { m_iconRelativeLayout = value; } }
		public int VerticalMarginPx { get { return m_verticalMarginPx; } private set { m_verticalMarginPx = value; } }
		public bool SetLandscapeToOneRow { get; private set; }
		/// <summary>
		/// Must be set before Go; an empty or null list makes Go log and return.
		/// </summary>
		public List<StartPanel> Panels { get; set; }
		/// <summary>
		/// One vertical layout per panel, each holding the ImageButton at child 0 and the caption
		/// TextView at child 1. The text-size, height and click code all rely on this order.
		/// </summary>
		public List<LinearLayout> ButtonLayouts { get { return m_buttonLayouts; } private set { m_buttonLayouts = value; } }
		private List<LinearLayout> m_buttonLayouts = new List<LinearLayout>();
		public IRunAfterPanelsSetUp AfterSetUp { get; private set; }
		/// <summary>
		/// -1 asks GetBestFit to choose a column count. Any other value is used as it stands, and
		/// GetBestFit stores its choice here, so later Go calls reuse it.
		/// </summary>
		public int NoPanelsRow { get; set; } = -1;

		private Activity m_activity;
		private RelativeLayout m_iconRelativeLayout;
		private int m_verticalMarginPx;

		/// <summary>
		/// Bitmaps shown by the current panels, kept so they can be recycled when the grid is
		/// rebuilt or disposed.
		/// </summary>
		List<Bitmap> m_bitmaps = new List<Bitmap>();

		public PanelLayout(Activity activity, RelativeLayout mainRelativeLayout, RelativeLayout iconRelativeLayout, int verticalMarginPx, bool setLandscapeToOneRow, IRunAfterPanelsSetUp afterSetUp, string name)
			{
			Activity = activity;
			MainRelativeLayout = mainRelativeLayout;
			VerticalMarginPx = verticalMarginPx;
			SetLandscapeToOneRow = setLandscapeToOneRow;
			IconRelativeLayout = iconRelativeLayout;
			AfterSetUp = afterSetUp;

			// A static count of live instances: it goes up here and down in the finalizer, and
			// m_index records the count at creation.
			m_panelLayoutCount++;
			m_name = name;
			m_index = m_panelLayoutCount;
			}

		~PanelLayout()
			{
			Log.WriteLog($"PanelLayout disposed ({m_panelLayoutCount})", ELogType.lcError);
			m_panelLayoutCount--;
			}

		public void Dispose()
			{
			try
				{
				// Each bitmap is recycled and disposed before the list is dropped, so its native
				// memory is freed without waiting for collection.
				for (int a = 0; a < m_bitmaps.Count; a++)
					{
					var bMap = m_bitmaps[a];
					bMap.Recycle();
					bMap.Dispose();
					}
				m_bitmaps = null;

				ButtonLayouts = null;
				AfterSetUp = null;
				Activity = null;
				IconRelativeLayout = null;
				MainRelativeLayout = null;

				Log.WriteLog($"Disposing {Panels.Count} panels", ELogType.lcTouch);
				foreach(var panel in Panels)
					{
					Log.WriteLog("Disposing panel (text): " + panel.Text, ELogType.lcTouch);
					// Clears each panel's references and disposes its Java peer.
					panel.DoDispose();
					}
				Panels = null;
				m_clickedLayout = null;
				m_oldDrawable = null;
				}
			catch (System.Exception ex)
				{
				Log.WriteLog("A problem occurred disposing the panel layout.", ELogType.lcError);
				Log.WriteErrorLog(ex);
				}
			}

		public void Go()
			{
			try
				{
				if (Panels == null || Panels.Count == 0)
					{
					Log.WriteLog("Could not add any panels - none have been defined", ELogType.lcTouch);
					return;
					}
 
				if (!Directory.Exists(TSetupBase.Dirs.FilesFolder))
					{
					Toast.MakeText(m_activity, "There was a problem finding some image files. Please restart Connect Mobile.", ToastLength.Long).Show();
					return;
					}

				int noRows, noPanelsRow;
				float panelWidth;

				GetBestFit(out noRows, out noPanelsRow, out panelWidth);

				LinearLayout parent = new LinearLayout(Activity);
				RelativeLayout.LayoutParams relParamsNew = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				// Id 0 gives the first row something to sit below: row a gets Id a+1 and the rule
				// Below a.
				parent.Id = 0;
				relParamsNew.AddRule(LayoutRules.AlignParentTop);
				relParamsNew.AddRule(LayoutRules.AlignParentLeft);
				parent.LayoutParameters = relParamsNew;
				// Removes the earlier grid and recycles its bitmaps, so calling Go again rebuilds
				// the grid instead of adding to it.
				m_iconRelativeLayout.RemoveAllViews();
				ButtonLayouts.Clear();
				foreach (var oldBitmap in m_bitmaps)
					{
					oldBitmap.Recycle();
					oldBitmap.Dispose();
					}
				m_bitmaps.Clear();
				m_iconRelativeLayout.AddView(parent);

				AddLinearLayouts(noRows, noPanelsRow, (int)panelWidth);
				}
			catch (System.Exception ex)
				{
				AlertHandler.SendAlert(6328, "A problem occurred in PanelLayout.Go", ex);
				}
			}

		private void GetBestFit(out int noRows, out int noPanelsRow, out float panelWidth)
			{
			ScreenOrientation orientation = ViewSupport.GetOrientation(Activity);
			bool landscape = orientation == ScreenOrientation.Landscape || orientation == ScreenOrientation.ReverseLandscape;
			int width = MainRelativeLayout.Width;
			int height = MainRelativeLayout.Height - VerticalMarginPx;
			
			var inches = ViewSupport.GetScreenSizeInches(Activity);
			var pixels = ViewSupport.GetScreenSizePixels(Activity);
			// Pixels per centimetre across the screen. For example, 1080 px over 2.7 inches gives
			// (int)(1080 / 2.7 / 2.54) = 157.
			int pxPerCm = (int)(pixels.Width / inches.Width / 2.54);
			float areaSizeCM = ((float)width / pxPerCm) * ((float)height / pxPerCm);

			bool smallScreen;
			// Area thresholds in square centimetres. On a small screen the row count is rounded up
			// rather than down, which favours more columns per row.
			if(landscape)
				smallScreen = areaSizeCM < 20;
			else
				smallScreen = areaSizeCM < 28;
			
			// A panel must be at least 1.5 cm wide, about 235 px at 157 px/cm.
			int minWidthOfPanel = (int)(pxPerCm * 1.5);

			int minNoMissed = int.MaxValue;
			noPanelsRow = -1;

			float widthPerPanel;
			if (NoPanelsRow == -1)
				{
				// Tries every column count from one per panel down to one, and keeps the count
				// whose grid capacity is closest to the number of panels. Ties go to the larger
				// count, since only a strictly smaller miss replaces the best. Example: 6 panels,
				// a 1080×1600 area, 157 px/cm, not small. Counts 6 and 5 fall below 235 px. Count
				// 4 gives 5 rows, a capacity of 20, miss 14. Count 3 gives 3 rows, a capacity of
				// 9, miss 3. Count 2 gives 2 rows, a capacity of 4, miss 2, which wins. Count 1
				// misses 5.
				for (var a = Panels.Count; a >= 1; a--)
					{
					widthPerPanel = (float)width / a;
					// Panels are assumed to be up to 1.18 times as tall as they are wide.
					float panelHeightMax = widthPerPanel * 1.18f;

					if (widthPerPanel >= minWidthOfPanel)
						{
						int noPanelsCol;
						if (smallScreen)
							noPanelsCol = (int)Math.Ceiling(height / panelHeightMax);
						else
							noPanelsCol = (int)(height / panelHeightMax);
						int totalPanels = noPanelsCol * a;
						int missedPanels = Panels.Count - totalPanels;
						if (Math.Abs(missedPanels) < minNoMissed)
							{
							minNoMissed = Math.Abs(missedPanels);
							noPanelsRow = a;
							}
						}
					}
				}
			else
				{
				noPanelsRow = NoPanelsRow;
				}

			// With the example's 2 per row: rows = ceil(6 / 2) = 3 and panelWidth = 1080 / 2 =
			// 540.
			noRows = (int)Math.Ceiling(Panels.Count / (float)noPanelsRow);
			panelWidth = (float)width / noPanelsRow;

			NoPanelsRow = noPanelsRow;
			// The one-row landscape override comes after the fitted count is stored and panelWidth
			// is computed. The panels keep the fitted width, but all of them go into a single row.
			if (landscape && SetLandscapeToOneRow)
				{
				noRows = 1;
				noPanelsRow = Panels.Count;
				}
			}

		private int m_width;

		private void AddLinearLayouts(int noRows, int noPanelsRow, int panelWidth)
			{
			int panel = 0;
			for (int a = 0; a < noRows; a++)
				{
				LinearLayout linearLayout = new LinearLayout(Activity);
				RelativeLayout.LayoutParams relParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

				linearLayout.Orientation = Orientation.Horizontal;
				linearLayout.SetPadding(10, 5, 10, 5);

				// Row a takes Id a+1 and is placed below Id a, stacking the rows under the Id 0
				// parent.
				linearLayout.Id = a + 1;
				relParams.AddRule(LayoutRules.Below, a);
				relParams.AddRule(LayoutRules.AlignParentLeft);
				relParams.SetMargins(10, 10, 10, 10);
				linearLayout.LayoutParameters = relParams;
				m_iconRelativeLayout.AddView(linearLayout);

				for (int b = 0; b < noPanelsRow; b++)
					{
					AddLinearLayout(linearLayout, panelWidth, Panels[panel]);

					panel++;
					// Stops filling once every panel is placed, so the last row can be short.
					if (panel == Panels.Count) //No more panels to add
						{
						break;
						}
					}
				}

			// Waits 250 ms so the new views are laid out and their LineCount values are meaningful
			// before captions are checked for wrapping.
			Pause p = new Pause(250, AdjustTextSizeToAvoidWrapping, Activity);
			p.PauseOnAnotherThread();
			}

		private void AddLinearLayout(LinearLayout parent, int width, StartPanel panel)
			{
			LinearLayout lLay = new LinearLayout(Activity);
			// The panel layout is 40 px narrower than the column, and the image is 75% of the
			// column minus 60. For a 540 px column this gives a 500 px layout and a 360 px square
			// image.
			LinearLayout.LayoutParams layParams = new LinearLayout.LayoutParams(width - 40, ViewGroup.LayoutParams.WrapContent);
			// AdjustHeights later rebuilds the layout params with this width. It holds the width
			// from the last panel added, and all panels share the same column width.
			m_width = width - 40;

			layParams.SetMargins(10, 10, 10, 10);
			lLay.LayoutParameters = layParams;
			lLay.Orientation = Orientation.Vertical;
			parent.AddView(lLay);

			lLay.SetPadding(10, 10, 10, 10);

			ImageButton imgButton = new ImageButton(Activity);
			panel.ImageButton = imgButton;
			int imageWidth = ((int)((width - 60) * 0.75));
			panel.ImageWidth = imageWidth;
			layParams = new LinearLayout.LayoutParams(imageWidth, imageWidth);
			layParams.Gravity = GravityFlags.CenterHorizontal;
			imgButton.LayoutParameters = layParams;

			// The click handler reads the panel back from this Tag; StartPanel derives from
			// Java.Lang.Object so it can be stored here.
			imgButton.Tag = panel;

			Bitmap bMap = GetBitmap(panel.ImageResource, panel.FileName, imageWidth, m_activity.Resources);

			imgButton.Background = new BitmapDrawable(bMap);
			m_bitmaps.Add(bMap);

			lLay.AddView(imgButton);

			TextView txtView = new TextView(Activity);
			panel.TextView = txtView;
			txtView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			txtView.Text = panel.Text;
			txtView.SetTextColor(Android.Graphics.Color.Black);
			txtView.Gravity = GravityFlags.Center;
			lLay.AddView(txtView);

			imgButton.Click += imgButton_Click;
			txtView.Click += imgButton_Click;

			ButtonLayouts.Add(lLay);
			}

		public static void SetDisabled(StartPanel panel, Activity activity)
			{
			// Only panels with a disabled image resource change appearance; -1 leaves the image as
			// it is.
			if (panel.DisabledImageResource == -1)
				return;

			// The disabled image is cached under a separate "disabled_" file name, so it does not
			// overwrite the enabled copy.
			Bitmap bMap = GetBitmap(panel.DisabledImageResource, "disabled_" + panel.FileName, panel.ImageWidth, activity.Resources);
			panel.ImageButton.Background = new BitmapDrawable(bMap);
			}
		
		public static void SetEnabled(StartPanel panel, Activity activity)
			{
			if (panel.DisabledImageResource == -1)
				return;

			Bitmap bMap = GetBitmap(panel.ImageResource, panel.FileName, panel.ImageWidth, activity.Resources);
			panel.ImageButton.Background = new BitmapDrawable(bMap);
			}

		private static Bitmap GetBitmap(int drawableID, string name, int width, Android.Content.Res.Resources resources)
			{
			Bitmap bMap = null;
			bMap = TryAndFindFile(name, width);
			if (bMap == null)
				{
				bMap = CreateBitmap(BitmapFactory.DecodeResource(resources, drawableID), width, name);
				}

			// 0 is Bitmap.DENSITY_NONE, so the drawable is drawn at its pixel size without density
			// scaling.
			bMap.Density = 0;

			return bMap;
			}

		private static Bitmap TryAndFindFile(string name, int width)
			{
			var files = LogoSupport.DetectExistingFiles(name);
			// Looks for a cached square copy at exactly the requested size. SingleOrDefault throws
			// if more than one file matches.
			var existingFile = files.SingleOrDefault(f => f.Width == width && f.Height == width);
			if (existingFile != null)
				{
				return ImageSupport.LoadBitmapFromFile(existingFile.Path);
				}

			return null;
			}

		private static Bitmap CreateBitmap(Bitmap original, int newWidth, string name)
			{
			// A resource that is already the right width is cached and returned unscaled.
			if (original.Width == newWidth)
				{
				SaveBitmapToFile(original, name, newWidth);
				return original;
				}

			Bitmap bMap = ScaleBitmap(original, newWidth);
			// The unscaled decode is freed once the scaled copy exists.
			original.Recycle();
			original.Dispose();

			SaveBitmapToFile(bMap, name, newWidth);

			return bMap;
			}

		private static void SaveBitmapToFile(Bitmap bMap, string name, int width)
			{
			string filePath = TSetupBase.Dirs.FilesFolder + "/";
			// A width of 360 for the name "orders" gives "orders_360_360_.png". TryAndFindFile
			// matches these files on their width and height.
			filePath = filePath + name + "_" + width.ToString() + "_" + width.ToString() + "_.png";
			ImageSupport.SaveBitmapToFile(bMap, filePath);
			}

		private static Bitmap ScaleBitmap(Bitmap original, int newWidth)
			{
			// The scale is based on the height. For a square 512 px source and a target of 360,
			// the width passed on is 512 × 360 / 512 = 360.
			float scale = (float)newWidth / (float)original.Height;

			return ImageSupport.GetResizedBitmap(original, (int)(original.Width * scale));
			}

		private void AdjustTextSizeToAvoidWrapping()
			{
			try
				{
				if (m_activity == null || m_activity.IsFinishing)
					return;
				
				int noToAdjust = 0;
				if (ButtonLayouts != null && ButtonLayouts.Count > 0)
					{
					List<TextView> txtViews = new List<TextView>();
					foreach (LinearLayout lLayout in ButtonLayouts)
						{
						if (lLayout != null)
							{
							// Child 1 is the caption TextView added by AddLinearLayout.
							View view = lLayout.GetChildAt(1);
							if (view != null && view is TextView)
								{
								TextView txtView = (TextView)view;
								if (txtView.Text != null && txtView.Text != "")
									{
									int lineCount = txtView.LineCount;
									// A line count above the word count means a word was broken
									// across lines. For example, "Customer Orders" on 3 lines is
									// shrunk; on 2 lines it is not.
									if (txtView.Text.Split(' ').GetUpperBound(0) + 1 < lineCount)
										{
										txtViews.Add(txtView);
										noToAdjust++;
										}
									}
								}
							}
						}

					if (txtViews.Count > 0)
						{
						AdjustTextViewText txtAdjuster = new AdjustTextViewText(txtViews, Activity);
						txtAdjuster.Go();
						}
					}

				// Allows one extra second for each caption being shrunk before heights are
				// equalised, since each shrink step takes 50 ms.
				Pause p = new Pause(250 + (noToAdjust * 1000), AdjustHeights, Activity);
				p.PauseOnAnotherThread();
				}
			catch (System.Exception ex)
				{
				AlertHandler.SendAlert(6483, "A problem occurred in AdjustTextSizeToAvoidWrapping", ex);
				}
			}

		private void AdjustHeights()
			{
			try
				{
				if (ButtonLayouts != null && ButtonLayouts.Count > 0)
					{
					// Every panel is stretched to the tallest panel's height, so the captions line
					// up across rows.
					int maxHeight = ButtonLayouts.Select(m => m.Height).Max();
					foreach (LinearLayout lLayout in ButtonLayouts)
						{
						if (lLayout != null)
							{
							View view = lLayout.GetChildAt(1);
							if (view != null && view is TextView)
								{
								TextView txtView = (TextView)view;

								if (lLayout.Height != maxHeight)
									{
									var layParams = new LinearLayout.LayoutParams(m_width, maxHeight);

									layParams.SetMargins(10, 10, 10, 10);
									lLayout.LayoutParameters = layParams;
									}
								}
							}
						}
					}
				}
			catch (System.Exception ex)
				{
				AlertHandler.SendAlert(6132, "A problem occurred adjusting the height of the start screen buttons", ex);
				}
			finally
				{
				// Runs in finally so AfterSetUp is notified even if equalising the heights fails.
				if (AfterSetUp != null)
					AfterSetUp.AfterPanelsSetUp();
				}
			}

		private LinearLayout m_clickedLayout;
		private Drawable m_oldDrawable;

		void imgButton_Click(object sender, EventArgs e)
			{
			try
				{
				ImageButton imgButton = null;
				if (sender is TextView)
					{
					// A caption click is mapped to the ImageButton at child 0 of the same panel
					// layout, so both views act the same.
					imgButton = (ImageButton)((LinearLayout)((TextView)sender).Parent).GetChildAt(0);
					}
				else if (sender is ImageButton)
					{
					imgButton = (ImageButton)sender;
					}
				if (imgButton != null)
					{
					m_clickedLayout = (LinearLayout)imgButton.Parent;
					// The background is saved so PauseForClick can restore it after the 250 ms
					// gray highlight.
					m_oldDrawable = m_clickedLayout.Background;
					m_clickedLayout.SetBackgroundColor(Color.Gray);
					Pause p = new Pause(250, PauseForClick, Activity);
					p.PauseOnAnotherThread();

					if (imgButton.Tag != null && imgButton.Tag is StartPanel)
						((StartPanel)imgButton.Tag).ClickEvent(sender, e);
					}
				}
			catch (System.Exception ex)
				{
				AlertHandler.SendAlert(6139, "A problem occurred responding to a start screen click", ex);
				}
			}

		/// <summary>
		/// Restores the highlighted panel and clears the saved state, so a second call does
		/// nothing.
		/// </summary>
		private void PauseForClick()
			{
			if (m_clickedLayout != null)
				{
				m_clickedLayout.Background = m_oldDrawable;
				m_clickedLayout = null;
				m_oldDrawable = null;
				}
			}

		private string m_name;
		private static int m_panelLayoutCount;
		private int m_index;
		}
	}
