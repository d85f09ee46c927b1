using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.Content;

using Aldator;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.ConnectMobile4.Support;


namespace Aldator.ConnectMobile4.Templates.ListViews
{
	//Adapter which is used as the list for image attachments
	public class AttachmentsListViewAdapter : BaseAdapter<Attachment>
	{
		private Activity m_activity;
		private List<Attachment> m_attachments;
		private BarcodeItemList m_barcodes;
		private string m_controlName;
		private string m_parentItem;
		private bool m_accumulate;
		private SizePixels m_sizePixels;
		private Android.Content.PM.ScreenOrientation m_orientation;
		private int m_thumbnailWidth;
		private bool m_isPortrait;

		public List<Attachment> Attachments => m_attachments;
		private int m_highlightedIndex = -1;


		public AttachmentsListViewAdapter(Activity context, List<Attachment> attachments, string controlName, string parentItem, int highlightedIndex, bool isPortrait, int historicJobID = -1, int historicIterationID = -1, int currentJobID = -1)
		{
			m_activity = context;
			m_attachments = attachments.Where(a => a.DisplayInBaseListView).ToList();
			m_highlightedIndex = highlightedIndex;
			m_controlName = controlName;
			m_parentItem = parentItem;
			m_isPortrait = isPortrait;

			m_sizePixels = ViewSupport.GetScreenSizePixels(context);
			m_orientation = ViewSupport.GetOrientation(context);

			// The first filter, on DisplayInBaseListView, has already run; this one further
			// narrows by control.
			if (controlName != "oldjsdata")
			{
				// Keeps only this control's items for this parent, plus attachments coming from
				// the server under "base", which show in every control. "oldjsdata" skips this
				// filter and lists every displayable attachment.
				m_attachments = m_attachments.Where(n => (n.ControlName == m_controlName && n.ParentItem == parentItem) || (n.ControlName == "base" && n.ParentItem == "serverAttachment")).ToList();
			}

			// Narrows the list to the files recorded against one iteration of an earlier visit.
			// The check uses the unfiltered input count. SingleOrDefault returns null when no
			// iteration has the given ID, and iteration.Attachments would then throw.
			if (historicJobID != -1 && attachments.Count > 0)
			{
				SiteIteration iteration = JobTemplateForm.DataList.GetDataForGivenJob(currentJobID).LoadedJob.SiteHistory.GetVisit(historicJobID).Iterations.SingleOrDefault(i => i.IterationID == historicIterationID);
				List<int> filesIDs = iteration.Attachments.Select(a => a.FileID).ToList();
				m_attachments = m_attachments.Where(a => filesIDs.Contains(a.ServerFileId)).ToList();
			}

			m_thumbnailWidth = SetThumbnailWidth(m_orientation, m_sizePixels.Width, m_sizePixels.Height);
		}

		//Barcode constructor
		public AttachmentsListViewAdapter(Activity context, BarcodeItemList barcodes, string controlName, string parentItem, int highlightedIndex, bool accumulate, bool isPortrait)
		{
			m_sizePixels = ViewSupport.GetScreenSizePixels(context);
			m_orientation = ViewSupport.GetOrientation(context);

			m_activity = context;
			m_barcodes = barcodes;
			m_highlightedIndex = highlightedIndex;
			m_controlName = controlName;
			m_accumulate = accumulate;
			m_parentItem = parentItem;
			m_isPortrait = isPortrait;

			m_thumbnailWidth = SetThumbnailWidth(m_orientation, m_sizePixels.Width, m_sizePixels.Height);
		}

		/// <summary>
		/// Thumbnail width depends on device orientation. This method avoids duplicating the same calculation everywhere.
		/// </summary>
		/// <param name="orientation"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		public static int SetThumbnailWidth(Android.Content.PM.ScreenOrientation orientation, int width, int height)
		{
			if (orientation == Android.Content.PM.ScreenOrientation.Portrait
				|| orientation == Android.Content.PM.ScreenOrientation.ReversePortrait)
			{
				// Image thumbnail is a third of the screen width
				return (int)(width / 3.0f);
			}
			else
			{
				// on a small phone device fill screen size with tiny thumbnails
				return SetWidthBasedOnHeight(height);
			}
		}

		/// <summary>
		/// Works out the thumbnail width from the configured picture resolution so that
		/// a quarter of the screen height is used for the largest picture dimension.
		/// w:4/h:3 = 3:4
		/// </summary>
		/// <param name="screenHeight"></param>
		/// <returns></returns>
		private static int SetWidthBasedOnHeight(int screenHeight)
		{
			int resolutionWidth = Settings.GetSettings("SetWidthBasedOnHeight").GetSettingValueInt("ResolutionWidth", 480);
			int resolutionHeight = Settings.GetSettings("SetWidthBasedOnHeight").GetSettingValueInt("ResolutionHeight", 640);

			// Width is actually height in portrait form
			int pictureWidth = Math.Max(resolutionWidth, resolutionHeight);

			// Get max available width for entire row, then take one quarter
			float scale = (screenHeight / 4.0f) / pictureWidth;

			// Return width+height / 2 (average)
			return (int)((resolutionWidth + resolutionHeight) * scale * 0.5);
		}

		public override int Count
		{
			get
			{
				if (m_barcodes == null)
				{
					return m_attachments.Count;
				}
				return m_barcodes.Count;
			}
		}

		/// <summary>
		/// Only valid in attachment mode; in barcode mode m_attachments is null and this throws.
		/// </summary>
		public override Attachment this[int position]
		{
			get { return m_attachments[position]; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Attachment mode is recognised by m_attachments being non-null, which only the
			// attachment constructor sets.
			if (m_attachments != null)
			{
				return GetAttachmentView(position, convertView, parent);
			}
			else
			{
				return GetBarcodeView(position, convertView, parent);
			}
		}

		private View GetBarcodeView(int position, View convertView, ViewGroup parent)
		{
			BarcodeItem barcode = m_barcodes[position];

			View view = convertView;
			// A recycled view may be a different layout type; only a LinearLayout is reused.
			// Otherwise the GalleryListItem layout is inflated.
			// A row whose image view was removed is inflated again as well.
			if (convertView == null || !(convertView is LinearLayout) || convertView.FindViewById(Resource.Id.GalleryListItemPortrait) == null)
			{
				view = m_activity.LayoutInflater.Inflate(Resource.Layout.GalleryListItem, parent, false);
			}

			ImageView imageView = view.FindViewById(Resource.Id.GalleryListItemPortrait) as ImageView;
			TextView label = view.FindViewById(Resource.Id.GalleryListItemLabel) as TextView;


			try
			{
				if (barcode.Attachment == null || barcode.Attachment == "")
				{
					// Delete the imageView in xml when there is no attachment
					((ViewGroup)(LinearLayout)view).RemoveView(imageView);
				}
				else
				{
					// The thumbnail is stored on the barcode item, so later scrolls reuse it
					// rather than decoding again.
					if (barcode.ThumbnailImage == null)
					{
						// Resource thumbnails can be cached
						string itemPath = barcode.AttachmentFullPath;
						barcode.ThumbnailImage = VIEWFuncs.GetThumbnail(itemPath, 132, 96); // 4:3 ratio
						if (barcode.ThumbnailImage == null)
						{
							barcode.ThumbnailImage = BitmapFactory.DecodeResource(m_activity.Resources, Resource.Drawable.BarcodeItem);
						}
					}
					imageView.SetImageBitmap(barcode.ThumbnailImage);
				}
			}
			catch (Exception e)
			{
				Toast.MakeText(m_activity, "A problem occurred displaying an image. Please contact support.", ToastLength.Long).Show();
				AlertHandler.SendAlert(6038, "A problem occurred displaying image [" + barcode.Attachment + "]", e);
			}

			string text = barcode.Barcode;

			if (m_accumulate)
			{
				text = barcode.Count.ToString() + " * " + text;
			}

			if (barcode.Note != null && barcode.Note != "")
			{
				string note = barcode.Note;
				// Notes over 20 characters are cut to 17 plus "...", keeping the total at 20.
				if (note.Length > 20)
				{
					note = note.Substring(0, 17) + "...";
				}
				text = text + " (" + note + ")";
			}

			label.SetText(text, TextView.BufferType.Normal);
			label.SetTextColor(Color.Black);
			label.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);

			view.SetBackgroundColor(Color.White);

			return view;
		}

		private View GetAttachmentView(int position, View convertView, ViewGroup parent)
		{

			Attachment item = m_attachments[position];

			View view = convertView;
			if (convertView == null || !(convertView is Android.Widget.LinearLayout))
			{
				view = m_activity.LayoutInflater.Inflate(Resource.Layout.GalleryListItem, parent, false);
			}

			ImageView imageView = view.FindViewById(Resource.Id.GalleryListItemPortrait) as ImageView;
			TextView label = view.FindViewById(Resource.Id.GalleryListItemLabel) as TextView;

			try
			{
				Bitmap thumbnail;
				// Portrait and landscape thumbnails are cached separately, since m_thumbnailWidth
				// depends on orientation.
				if (m_isPortrait)
				{
					if (item.ThumbnailImagePortrait == null)
					{
						thumbnail = GetThumbnail(item);
						item.ThumbnailImagePortrait = thumbnail;
					}
					else
					{
						thumbnail = item.ThumbnailImagePortrait;
					}
				}
				else
				{
					if (item.ThumbnailImageLandscape == null)
					{
						thumbnail = GetThumbnail(item);
						item.ThumbnailImageLandscape = thumbnail;
					}
					else
					{
						thumbnail = item.ThumbnailImageLandscape;
					}
				}

				imageView.SetImageBitmap(thumbnail);
			}
			catch (Exception e)
			{
				Toast.MakeText(m_activity, "A problem occurred displaying an image. Please contact support.", ToastLength.Long).Show();
				AlertHandler.SendAlert(6038, "A problem occurred displaying image [" + m_attachments[position].FileName + "]", e);
			}

			string txt = "";
			string itemText;
			// A GUID-style name is generated internally, so it is hidden from the caption in
			// favour of the file type.
			bool guidIsPresent = IsGUIDPresentInFilename(item.FileName);

			if (!item.IsImage())
			{
				txt = GetFileType(item.GetExtension());
			}

			// The filename can be too confusing for the users when it has no underscores (is not our filename), so do not make it visible.
			// Aggregate with filetype, e.g. fileType PDF * fileName txt if fileName available, otherwise just serve PDF as fileName

			if (item.FileNotes != null && item.FileNotes != "")
			{
				itemText = item.FileNotes;

				// Notes over 40 characters are cut to 37 plus "...", keeping the total at 40.
				if (itemText.Length > 40)
				{
					itemText = itemText.Substring(0, 37) + "...";
				}
			}
			else
			{
				itemText = "";
				if (!guidIsPresent)
				{
					itemText = item.FileName;
				}
				else if (txt != "")
				{
					itemText = txt;
				}

				// Dates on or before 2010-01-01 are treated as unset, for example
				// DateTime.MinValue, and are not shown.
				if (item.DT > new DateTime(2010, 1, 1))
				{
					if (itemText != "")
					{
						itemText = itemText + ", ";
					}
					itemText = itemText + "Added on " + item.DT.ToString("dd MMM HH:mm");
				}
			}

			// Fallback: the name after the last "/". If there is no "/", LastIndexOf gives -1 and
			// the whole name is used.
			if (itemText == "")
			{
				itemText = item.FileName.Substring(item.FileName.LastIndexOf("/") + 1);
			}

			// An item not flagged SendToServer is taken to come from an earlier job, so it gets
			// the full date and a marker.
			if (!item.SendToServer)
			{
				if (item.DT > new DateTime(2010, 1, 1))
				{
					itemText = item.DT.ToString("dd/MM/yyyy") + ", " + itemText;
				}

				// itemText cannot be empty here, because the fallback above always fills it from
				// the file name.
				if (itemText == "")
				{
					itemText += " from a previous job";
				}
				else
				{
					itemText += " (from a previous job)";
				}
			}
			label.SetText(itemText, TextView.BufferType.Normal);
			label.SetTextColor(Color.Black);
			label.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);

			view.SetBackgroundColor(Color.White);

			return view;
		}

		/// <summary>
		/// We dont want to show the filename if it's not ours - the user may get confused otherwise.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		private bool IsGUIDPresentInFilename(string fileName)
		{
			bool isGUIDPresent = false;
			try
			{
				// A GUID has exactly four hyphens, so any other count rules it out early.
				if (TextFuncs.GetIndicesOfCharWithinString(fileName, '-').Count != 4)
				{
					return false;
				}

				string[] array = fileName.Split('-');

				//if there is an underscore, it might mean it's one of our files! Extract the part of the filename with the GUID:
				if (array[0].Contains("_"))
				{
					array[0] = array[0].Substring(array[0].LastIndexOf("_") + 1);
				}

				if (array[4].Contains("_"))
				{
					array[4] = array[4].Substring(0, array[4].IndexOf("_"));
				}

				// Example: "photo_3f2a1b4c-1a2b-3c4d-5e6f-0123456789ab_1.jpg" splits into groups
				// of 8,4,4,4,12 after trimming, so it counts as a GUID.
				isGUIDPresent = array[0].Length == 8 && array[1].Length == 4 && array[2].Length == 4 && array[3].Length == 4 && array[4].Length == 12;
				//This above is the G U I D pattern: {8,4,4,4,12}.
			}

			catch (Exception e)
			{
				Log.WriteLog("A problem occurred working out whether a GUID was present in filename [" + fileName + "]", ELogType.logERROR);
				Log.WriteErrorLog(e);
			}

			return isGUIDPresent;
		}

		private Bitmap GetThumbnail(Attachment item)
		{
			Bitmap thumbnail;

			// ThumbnailWidth may change if user changes device orientation
			string itemPath = item.FileName;

			// File names may be stored either relative or already prefixed with the attachments
			// folder. The prefix is added only when the folder is missing from the name.
			if (!itemPath.Contains(TSetupBase.Dirs.AttachmentsFolder_))
			{
				itemPath = TSetupBase.Dirs.AttachmentsFolder_ + itemPath;
			}

			thumbnail = VIEWFuncs.GetThumbnailByWidth(itemPath, m_thumbnailWidth);

			// A null result means the file could not be decoded as an image, so an icon for the
			// file type is used instead.
			if (thumbnail == null)
			{
				//If the thumbnail is null, it's not an image file, so use the big XML green downward arrow as the icon instead (overkill of ressources!)
				thumbnail = GetThumbnailForOtherFileType(item.GetExtension(), m_thumbnailWidth, m_activity);
			}

			return thumbnail;
		}




		private string GetFileType(string extension)
		{
			string fileType;
			try
			{
				switch (extension)
				{
					case ".doc":
					case ".docx":
						fileType = "Word file";
						break;
					case ".pdf":
						fileType = "PDF file";
						break;
					case ".xls":
					case ".xlsx":
						fileType = "Excel file";
						break;
					default:
						// Unknown extensions drop their leading dot, so ".txt" becomes "txt file".
						// An empty extension makes Substring throw, and the raw extension is then
						// used.
						fileType = extension.Substring(1) + " file";
						break;
				}
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(6695, "A problem occurred getting the filetype from extension [" + extension + "]", e);
				fileType = extension;
			}

			return fileType;
		}



		public static Bitmap GetThumbnailForOtherFileType(string extension, int width, Activity activity)
		{
			// Matching is case-insensitive here, unlike GetFileType.
			extension = extension.ToLower();

			Bitmap resizedBitmap;
			switch (extension)
			{
				case ".doc":
				case ".docx":
					// This returns a high resolution drawable which is already too large and preserved in memory for entire app session!
					resizedBitmap = BitmapFactory.DecodeResource(activity.Resources, Resource.Drawable.ABC_XML_Word_bianco_big_3);
					break;
				case ".pdf":
					resizedBitmap = BitmapFactory.DecodeResource(activity.Resources, Resource.Drawable.ABC_XML_PDF_bianco_big_3);
					break;
				case ".xls":
				case ".xlsx":
					resizedBitmap = BitmapFactory.DecodeResource(activity.Resources, Resource.Drawable.ABC_XML_Excel_bianco_big_3);
					break;
				case ".mp3":
				case ".3gpp":
					resizedBitmap = BitmapFactory.DecodeResource(activity.Resources, Resource.Drawable.AudioThumbnail);
					break;
				case ".mp4":
					resizedBitmap = BitmapFactory.DecodeResource(activity.Resources, Resource.Drawable.ABC_XML_Video_bianco_big_3);
					break;
				default:
					resizedBitmap = BitmapFactory.DecodeResource(activity.Resources, Resource.Drawable.ABC_XML_Grey_down_arrow_big);
					break;
			}

			//Resize this image for the listview
			return VIEWFuncs.GetThumbnailByWidth(resizedBitmap, width);
		}



		public override long GetItemId(int position)
		{
			return position;
		}

		public void ClearResources()
		{

		}

		private class ImageSizeContainer
		{
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public int GetNumberVideos()
		{
			// Counts only .mp4 files that will be sent, so videos from earlier jobs are excluded.
			// The match is case-sensitive.
			return Attachments.Count(i => i.SendToServer && i.GetExtension() == ".mp4");
		}
	}
}
