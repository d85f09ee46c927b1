/*
 * Holds one start-screen panel's caption, image resources, click handler and cached-image file
 * name, plus the views PanelLayout creates for it. It derives from Java.Lang.Object so PanelLayout
 * can store it as a view's Tag. DoDispose releases those references and the Java peer.
 */
using Android.Widget;
using System;

namespace Aldator.ConnectMobile4.Support
	{
	public class StartPanel : Java.Lang.Object
		{
		public string Text { get; private set; }
		public int ImageResource { get; private set; }
		/// <summary>
		/// -1 means there is no disabled image; SetDisabled and SetEnabled then leave the panel
		/// unchanged.
		/// </summary>
		public int DisabledImageResource { get; set; }
		public EventHandler ClickEvent { get; private set; }
		public string FileName { get; private set; }
		public ImageButton ImageButton { get; set; }
		public TextView TextView { get; set; }
		public int ImageWidth { get; set; }

		public StartPanel(string text, int imageResource, EventHandler clickEvent, string fileName)
			{
			Text = text;
			ImageResource = imageResource;
			ClickEvent = clickEvent;
			FileName = fileName;
			DisabledImageResource = -1;
			}

		/// <summary>
		/// Used when the runtime wraps an existing Java handle. It only logs, so all properties
		/// keep their defaults.
		/// </summary>
		public StartPanel(IntPtr a, Android.Runtime.JniHandleOwnership b)
			: base(a, b)
			{
			//Log the fact this obscure constructor has been invoked
			Aldator.Common.Log.WriteLog("Alternative StartPanel constructor called", Aldator.Common.ELogType.lcTouch);
			}

		public void DoDispose()
			{
			ClickEvent = null;
			ImageButton = null;
			TextView = null;
			// Clears the references first, then disposes the Java peer.
			Dispose();
			}
		}
	}
