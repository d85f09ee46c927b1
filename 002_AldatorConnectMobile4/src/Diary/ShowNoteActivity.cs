/*
 * Shows one diary note. The window title comes from the "title" extra and the text from the "note"
 * extra. When the "dt" extra parses as a date, the text is preceded by that date and two blank
 * lines.
 */
using System;
using Android.App;
using Android.OS;
using Aldator.Common;
using Android.Widget;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Diary
{
	[Activity(Label = "Diary Note")]
	public class ShowNoteActivity : BaseActivity
	{

		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);

				SetContentView(Resource.Layout.ShowNoteLayout);

				var note = this.Intent.GetStringExtra("note");
				DateTime messageDT;
				// A missing or unparseable "dt" extra leaves the prefix empty, so only the note is
				// shown.
				string dtColumn = DateTime.TryParse(this.Intent.GetStringExtra("dt"), out messageDT) 
                    ? messageDT.ToString("dd/MMM/yyyy HH:mm") + System.Environment.NewLine + System.Environment.NewLine : ""; ;
				var output = dtColumn + note;
                
				var noteText = FindViewById<TextView>(Resource.Id.noteText);
				noteText.SetText(output, TextView.BufferType.Normal);

				var title = this.Intent.GetStringExtra("title");
				Title = title;
			}
			catch (System.Exception exc)
			{
				// Failures during creation are sent as a warning alert instead of being thrown.
				AlertHandler.SendAlert(6548, "A problem occurred in ShowNoteActivity.OnCreate", exc, EAlertLevel.WARNING);
			}
		}
	}
}
