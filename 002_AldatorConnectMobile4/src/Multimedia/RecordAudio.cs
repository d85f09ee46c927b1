/*
 * Records microphone audio into a file in the attachments folder, named from the job ID, then lets
 * the user play it back, keep it or discard it; keeping it returns the file path to the caller as
 * the activity result. OnCreate fixes the output path and lays out the buttons for the current
 * orientation, OnResume creates a fresh MediaRecorder and OnPause releases it. The microphone
 * button toggles between StartRecording and StopRecording. When a positive maximum length is
 * configured, a background thread checks elapsed time and hands a stop back through
 * ActivitySupport.RunOnActivityThread. After a stop the microphone button is swapped for the
 * play/save/retake row, and discarding swaps it back.
 */
using System;
using System.Threading;
using System.IO;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Media;

using Aldator.Connect.Common;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;
using J = Java;
using Aldator.ConnectMobile4.Templates.ListViews;
using static Android.Media.MediaRecorder;

namespace Aldator.ConnectMobile4.Multimedia
{
	/// <summary>
	/// Provides the ability for the user to record audio and send it as an attachment to the work order.
	/// </summary>
	[Activity(Label = "Audio Recorder")]
	public class RecordAudio : BaseActivity
	{
		ImageButton m_imgButton;
		ImageButton m_playButton;
		ImageButton m_saveButton;
		ImageButton m_discardButton;
		MediaRecorder m_recorder;
		string m_path;
		/// <summary>
		/// True from StartRecording until StopRecording, a failed start or OnResume clears it; it
		/// decides what the microphone button does and blocks back navigation.
		/// </summary>
		bool m_isRecording;
		bool m_isLandscape;
		/// <summary>
		/// Set only by a successful StopRecording and cleared by discard; it gates the save button
		/// and triggers the quit confirmation.
		/// </summary>
		bool m_hasFileBeenRecorded = false;

		LinearLayout m_decisionLLayout;
		RelativeLayout m_parentRLayout;
		Android.OS.PowerManager.WakeLock m_wakeLock;
		const string WAKE_LOCK = "AudioWakeLock";
		/// <summary>
		/// Zero or negative disables the limit: no toast is shown and no monitor thread is started.
		/// </summary>
		int m_maxRecordingLengthSecs;
		/// <summary>
		/// Written on the UI thread after Start and read by the monitor thread to measure elapsed
		/// time.
		/// </summary>
		DateTime m_dtStart;
		Thread m_monitorThread;
		/// <summary>
		/// Serialises StopRecording so that a user tap and the timeout stop cannot both run its
		/// body.
		/// </summary>
		object m_threadLock = new object();

		public RecordAudio() : base()
		{
			IsJobDataLoaded = true;
		}

		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				// Orientation is resolved before the layout is set up, so that
				// SetUpImageViewButtons can pick the landscape or portrait sizing from
				// m_isLandscape.
				RequestedOrientation = ViewSupport.GetOrientation(this);
				m_isLandscape = RequestedOrientation == Android.Content.PM.ScreenOrientation.ReverseLandscape
					|| RequestedOrientation == Android.Content.PM.ScreenOrientation.Landscape;

				// A missing "jobid" extra yields 0; the path is fixed for the life of the
				// activity, so a retake records into the same file.
				int jobID = Intent.GetIntExtra("jobid", 0);
				m_path = GetFileName(jobID);

				base.OnCreate(bundle);
				SetContentView(Resource.Layout.RecordAudio);
				SetUpImageViewButtons();

				// Falls back to 60 seconds when the setting is absent.
				m_maxRecordingLengthSecs = Aldator.Connect.Common.Settings.GetSettings("OnCreate").GetSettingValueInt("MaxAudioLengthSecs", 60);
				if(m_maxRecordingLengthSecs > 0)
				{
					Toast.MakeText(this, "The length of sound recordings is limited to " + m_maxRecordingLengthSecs.ToString() + " seconds", ToastLength.Long).Show();
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_GeneralFailure, "A problem occurred setting up the record audio activity", ex, AlertHandler.AlertSendType.ASYNC);
				Toast.MakeText(this, "A problem occurred setting up the record audio activity, please contact support", ToastLength.Long).Show();
			}
		}

		void m_saveButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Without a completed recording no result is set, and the activity stays open.
				if (!m_hasFileBeenRecorded)
				{
					Toast.MakeText(this, "Nothing has been recorded", ToastLength.Long).Show();
					return;
				}

				// The caller receives the recording location under the "filepath" key together
				// with Result.Ok.
				Bundle bundle = new Bundle();
				bundle.PutString("filepath", m_path);
				Intent intent = new Intent();
				intent.PutExtras(bundle);

				SetResult(Result.Ok, intent);
				Finish();
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_ClickOKFailure, "A problem occurred clicking ok in the record audio activity", ex, AlertHandler.AlertSendType.ASYNC);
				Toast.MakeText(this, "A problem occurred clicking ok, please contact support", ToastLength.Long).Show();
			}
		}

		/// <summary>
		/// Opens the recorded audio for playback.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void m_playButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Wraps the recorded path in a Java file and passes it to FileOpen.openFile for
				// playback.
				J.IO.File file = new J.IO.File(m_path);
				FileOpen.openFile(this, file);
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_PlaybackFailure, "A problem occurred playing back some audio", ex);
				Toast.MakeText(this, "A problem playing the audio, please contact support", ToastLength.Long).Show();
			}
		}

		void StopRecording()
		{
			bool lockTaken = false;

			try
			{
				// Passing lockTaken by reference lets the finally block exit the monitor only if
				// it was actually entered.
				Monitor.Enter(m_threadLock, ref lockTaken);

				// A second call after recording has stopped, such as a timeout arriving after a
				// user tap, returns here and changes nothing.
				if (!m_isRecording)
				{
					return;
				}

				if (m_monitorThread != null)
				{
					// The monitor thread is aborted only while it is running or sleeping; its
					// ThreadAbortException handler swallows the abort.
					if (m_monitorThread.ThreadState == ThreadState.Running || m_monitorThread.ThreadState == ThreadState.WaitSleepJoin)
					{
						m_monitorThread.Abort();
					}
				}

				// Stop ends the recording, and Reset afterwards returns the recorder to its idle
				// state so StartRecording can configure it again.
				m_recorder.Stop();
				m_monitorThread = null;
				m_isRecording = false;
				m_hasFileBeenRecorded = true;
				m_imgButton.SetBackgroundResource(Resource.Drawable.MicrophoneStart);
				m_playButton.Enabled = true;
				m_playButton.Visibility = ViewStates.Visible;
				m_recorder.Reset();
				ReleaseWakeLock();
				DisplayDecisionButtons();
				Toast.MakeText(this, "Stopped recording", ToastLength.Long).Show();
			}
			catch (Exception ex)
			{
				// On failure the recording state is cleared but m_hasFileBeenRecorded stays false,
				// so save will refuse; resetting the recorder lets a later start reconfigure it.
				m_monitorThread = null;
				m_isRecording = false;
				m_imgButton.SetBackgroundResource(Resource.Drawable.MicrophoneStart);
				ResetRecorderAfterFailure();
				ReleaseWakeLock();
				AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_StopRecordingFailure, "A problem occurred stopping recording some audio", ex);
				Toast.MakeText(this, "A problem stopping the recording, please contact support", ToastLength.Long).Show();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(m_threadLock);
				}
			}
		}

		void DisplayDecisionButtons()
		{
			m_parentRLayout.RemoveView(m_imgButton); //it's on the screen in some landscape views because the layout is relative
			// UserChoseToDiscard reverses this swap.
			m_parentRLayout.AddView(m_decisionLLayout);
		}

		void ReleaseWakeLock()
		{
			try
			{
				// The null check lets several callers, including OnDestroy, release the lock
				// without a double release.
				if (m_wakeLock != null)
				{
					m_wakeLock.Release();
					m_wakeLock = null;
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_ReleaseWakeLockFailure, "A problem occurred releasing the audio wake lock", ex);
			}
		}

		void ResetRecorderAfterFailure()
		{
			try
			{
				if (m_recorder != null)
				{
					// Best-effort cleanup called from catch blocks, so its own exceptions are
					// swallowed rather than raised over the original error.
					m_recorder.Reset();
				}
			}
			catch (Exception)
			{ }
		}

		protected override void OnDestroy()
		{
			// Frees the wake lock if the activity is destroyed mid-recording.
			ReleaseWakeLock();
			base.OnDestroy();
		}

		void StartRecording()
		{
			try
			{
				Android.OS.PowerManager pm = (Android.OS.PowerManager)GetSystemService(Context.PowerService);
				// A full wake lock keeps the screen and CPU on while recording; OnAfterRelease
				// turns the screen on when the lock is released.
				m_wakeLock = pm.NewWakeLock(Android.OS.WakeLockFlags.Full | Android.OS.WakeLockFlags.OnAfterRelease, WAKE_LOCK);
				m_wakeLock.Acquire();

				// The flag is set before the recorder is configured; if any step throws, the catch
				// block puts it back to false.
				m_isRecording = true;
				m_imgButton.SetBackgroundResource(Resource.Drawable.MicrophoneStop);
				m_recorder.SetAudioSamplingRate(44100);
				m_recorder.SetAudioEncodingBitRate(96000);
				// MediaRecorder requires the source before the output format, and the format
				// before the encoder and output file; Prepare must follow all of them and come
				// before Start, or an IllegalStateException is thrown.
				m_recorder.SetAudioSource(AudioSource.Mic);
				m_recorder.SetOutputFormat(GetAudioFileFormat());
				m_recorder.SetAudioEncoder(AudioEncoder.Aac);
				m_recorder.SetOutputFile(m_path);
				m_recorder.Prepare();
				m_recorder.Start();
				Toast.MakeText(this, "Starting recording", ToastLength.Long).Show();

				// Timing starts after Start succeeds, so set-up time does not count toward the
				// limit.
				m_dtStart = DateTime.Now;

				if (m_maxRecordingLengthSecs > 0)
				{
					m_monitorThread = new Thread(AudioLengthMonitor);
					m_monitorThread.Start();
				}
			}
			catch (Exception ex)
			{
				m_isRecording = false;
				m_imgButton.SetBackgroundResource(Resource.Drawable.MicrophoneStart);
				ResetRecorderAfterFailure();
				ReleaseWakeLock();
				AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_StartRecordingAudioFailure, "A problem occurred starting to record some audio", ex);
				Toast.MakeText(this, "A problem occurred starting to record some audio, please contact support", ToastLength.Long).Show();
			}
		}

		void AudioLengthMonitor()
		{
			try
			{
				do
				{
					// Checks once a second, so the stop lands at the first check past the limit;
					// with a limit of 60 that is after about 61 seconds, when elapsed first
					// exceeds 60.
					Thread.Sleep(1000);
					TimeSpan tsSpan = DateTime.Now - m_dtStart;
					if(tsSpan.TotalSeconds > m_maxRecordingLengthSecs)
					{
						break;
					}

				} while (true);

				// Reached only after the loop breaks on the limit; an abort skips it.
				StopRecordingDueToTimeout();
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_AudioLengthMonitorFailure, "A problem occurred in the AudioLengthMonitor", ex);
			}
		}

		void StopRecordingDueToTimeout()
		{
			// The toast and StopRecording run inside the callback given to
			// ActivitySupport.RunOnActivityThread rather than directly on the monitor thread;
			// StopRecording's lock and flag check make it a no-op if the user already stopped.
			ActivitySupport.RunOnActivityThread(this, () =>
			 {
				 Toast.MakeText(this, "Stopping recording as it has exceeded " + m_maxRecordingLengthSecs.ToString() + " seconds", ToastLength.Long).Show();
				 StopRecording();
			 });
		}

		void m_imgButton_Click(object sender, EventArgs e)
		{
			if (!m_isRecording)
			{
				StartRecording();
			}
			else
			{
				StopRecording();
			}
		}

		void SetUpImageViewButtons()
		{
			m_imgButton = FindViewById<ImageButton>(Resource.Id.microphone);
			m_playButton = FindViewById<ImageButton>(Resource.Id.microphonePlay);
			m_saveButton = FindViewById<ImageButton>(Resource.Id.microphoneSave);
			m_saveButton.Click += m_saveButton_Click;
			m_discardButton = FindViewById<ImageButton>(Resource.Id.microphoneRetake);
			m_discardButton.Click += m_discardButton_Click;

			m_imgButton.Click += m_imgButton_Click;
			// Playback stays disabled until StopRecording enables it.
			m_playButton.Enabled = false;
			m_playButton.Click += m_playButton_Click;

			m_decisionLLayout = FindViewById<LinearLayout>(Resource.Id.ok_retake_lLayout);
			m_parentRLayout = FindViewById<RelativeLayout>(Resource.Id.record_audio_main_rLayout);

			if (m_isLandscape == true)
			{
				SetUpImageViewButtonsLandscape();
			}
			else
			{
				SetUpImageViewButtonsPortrait();
			}
		}

		void m_discardButton_Click(object sender, EventArgs e)
		{
			// UserChoseToDiscard is passed as the dialog callback.
			AndroidDialogBox.ShowDialogBox(this, "Discard Recording", "Do you wish to delete this recording?", "Yes", "No", UserChoseToDiscard);
		}

		void UserChoseToDiscard(object sender, DialogClickEventArgs e)
		{
			// Deletes the file and clears the recorded flag so save refuses again; the play button
			// is disabled but stays visible.
			if (File.Exists(m_path))
			{
				File.Delete(m_path);
			}

			m_hasFileBeenRecorded = false;
			m_playButton.Enabled = false;

			m_parentRLayout.RemoveView(m_decisionLLayout);
			m_parentRLayout.AddView(m_imgButton);
			m_imgButton.SetBackgroundResource(Resource.Drawable.MicrophoneStart);
		}

		void SetUpImageViewButtonsLandscape()
		{
			SizePixels sz = ViewSupport.GetScreenSizePixels(this);
			// For a 1920x1080 screen the button side is 1920 * 0.25 = 480 pixels; the 0.9 *
			// short-side cap applies only when a quarter of the long side exceeds the short side,
			// for example 1000x200 gives 250, capped to 180.
			int screenMax = Math.Max(sz.Width, sz.Height);
			int screenMin = Math.Min(sz.Width, sz.Height);
			int smallestHorizontalDimension = (int)((double)screenMax * .25);

			if (smallestHorizontalDimension > screenMin)
			{
				smallestHorizontalDimension = (int)((double)screenMin * .9);
			}

			RelativeLayout.LayoutParams rparams = new RelativeLayout.LayoutParams(smallestHorizontalDimension, smallestHorizontalDimension);

			rparams.AddRule(LayoutRules.CenterInParent);
			m_imgButton.LayoutParameters = rparams;
			m_imgButton.SetBackgroundResource(Resource.Drawable.MicrophoneStart);

			LinearLayout.LayoutParams lparams = new LinearLayout.LayoutParams(smallestHorizontalDimension, smallestHorizontalDimension);
			m_playButton.LayoutParameters = lparams;
			m_playButton.SetBackgroundResource(Resource.Drawable.Play);

			lparams = new LinearLayout.LayoutParams(smallestHorizontalDimension, smallestHorizontalDimension);
			// Landscape spaces the row's buttons with left margins; the portrait routine uses top
			// margins instead.
			lparams.LeftMargin = 20;
			m_saveButton.LayoutParameters = lparams;
			m_saveButton.SetBackgroundResource(Resource.Drawable.MicrophoneOk);

			lparams = new LinearLayout.LayoutParams(smallestHorizontalDimension, smallestHorizontalDimension);
			lparams.LeftMargin = 20;
			m_discardButton.LayoutParameters = lparams;
			m_discardButton.SetBackgroundResource(Resource.Drawable.MicrophoneRetake);

			rparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			rparams.AddRule(LayoutRules.CenterInParent);
			m_decisionLLayout.LayoutParameters = rparams;

			// The decision row starts detached and is attached by DisplayDecisionButtons after a
			// recording stops.
			m_parentRLayout.RemoveView(m_decisionLLayout);
		}

		void SetUpImageViewButtonsPortrait()
		{
			// Same square sizing rule as the landscape routine.
			SizePixels sz = ViewSupport.GetScreenSizePixels(this);
			int screenMax = Math.Max(sz.Width, sz.Height);
			int screenMin = Math.Min(sz.Width, sz.Height);
			int smallestHorizontalDimension = (int)((double)screenMax * .25);

			if (smallestHorizontalDimension > screenMin)
			{
				smallestHorizontalDimension = (int)((double)screenMin * .9);
			}

			RelativeLayout.LayoutParams rparams = new RelativeLayout.LayoutParams(smallestHorizontalDimension, smallestHorizontalDimension);

			rparams.AddRule(LayoutRules.CenterInParent);
			m_imgButton.LayoutParameters = rparams;
			m_imgButton.SetBackgroundResource(Resource.Drawable.MicrophoneStart);

			LinearLayout.LayoutParams lparams = new LinearLayout.LayoutParams(smallestHorizontalDimension, smallestHorizontalDimension);
			lparams.TopMargin = 20;
			m_playButton.LayoutParameters = lparams;
			m_playButton.SetBackgroundResource(Resource.Drawable.Play);

			lparams = new LinearLayout.LayoutParams(smallestHorizontalDimension, smallestHorizontalDimension);
			lparams.TopMargin = 20;
			m_saveButton.LayoutParameters = lparams;
			m_saveButton.SetBackgroundResource(Resource.Drawable.MicrophoneOk);

			lparams = new LinearLayout.LayoutParams(smallestHorizontalDimension, smallestHorizontalDimension);
			lparams.TopMargin = 20;
			m_discardButton.LayoutParameters = lparams;
			m_discardButton.SetBackgroundResource(Resource.Drawable.MicrophoneRetake);

			rparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			rparams.AddRule(LayoutRules.CenterInParent);
			m_decisionLLayout.LayoutParameters = rparams;

			m_parentRLayout.RemoveView(m_decisionLLayout);
		}

		OutputFormat GetAudioFileFormat()
		{
			// GetBaseFileName maps this format to the file extension.
			return OutputFormat.Mpeg4;
		}

		protected override void OnResume()
		{
			try
			{
				base.OnResume();

				// A new recorder is created on every resume because OnPause releases and disposes
				// the previous one.
				m_recorder = new MediaRecorder();

				// If the activity was paused mid-recording, the UI and flag return to idle without
				// marking a file as recorded.
				if (m_isRecording == true)
				{
					m_playButton.Enabled = false;
					m_playButton.Visibility = ViewStates.Invisible;
					m_imgButton.SetBackgroundResource(Resource.Drawable.MicrophoneStart);
					m_isRecording = false;
					ReleaseWakeLock();
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_ResumeFailure, "A problem occurred in OnResume in the audio recorder", ex);
				Finish();
				return;
			}
		}

		protected override void OnPause()
		{
			try
			{
				base.OnPause();

				// Release then Dispose, and null the field so nothing touches the freed instance
				// before OnResume replaces it.
				m_recorder.Release();
				m_recorder.Dispose();
				m_recorder = null;
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_PauseFailure, "A problem occurred in OnPause in the audio recorder", ex);
			}
		}

		public override void OnBackPressed()
		{
			// Back is refused while recording so the recorder is never abandoned mid-capture from
			// here.
			if (m_isRecording)
			{
				Toast.MakeText(this, "Cannot quit while sound is being recorded.", ToastLength.Long).Show();
				return;
			}

			// A completed but unsaved recording needs confirmation, because UserChoseToQuit
			// deletes the file.
			if (m_hasFileBeenRecorded)
			{
				AndroidDialogBox.ShowDialogBox(this, "Quit?", "Your recording will not be saved. Do you wish to proceed?", "Yes", "No", UserChoseToQuit);
			}
			else
			{
				base.OnBackPressed();
			}
		}

		void UserChoseToQuit(object sender, DialogClickEventArgs e)
		{
			try
			{
				// A failed delete is reported but does not prevent leaving the activity.
				if (File.Exists(m_path))
				{
					File.Delete(m_path);
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_QuitDeleteFileFailure, "A problem occurred deleting an orphaned audio file at [" + m_path + "]", ex);
			}

			base.OnBackPressed();
		}

		string GetFileName(int jobID)
		{
			string name = GetBaseFileName();
			// Prefixes the attachments folder to a unique name built from the base file name and
			// the job ID.
			return TSetupBase.Dirs.AttachmentsFolder_ + IOFuncs.GetUniqueFileName(name, jobID);
		}

		string GetBaseFileName()
		{
			OutputFormat format = GetAudioFileFormat();

			switch (format)
			{
				case OutputFormat.Mpeg4:
					return "audio.mp3";
				case OutputFormat.ThreeGpp:
					return "audio.3gpp";
				case OutputFormat.AmrWb:
					return "audio.amr";
				default:
					// Reached only if GetAudioFileFormat returns a format not listed above; the
					// activity then finishes with an empty path.
					AlertHandler.SendAlert((int)AlertErrorID.RecordAudio_UnsupportedAudioFormat, "Unsupported file format for audio: [" + format.ToString() + "]", AlertHandler.AlertSendType.ASYNC);
					Toast.MakeText(this, "Unsupported file format for audio: [" + format.ToString() + "], please contact support.", ToastLength.Long).Show();
					Finish();
					return "";
			}
		}
	}
}
