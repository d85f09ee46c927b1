/*
 * Plays a sound from the app's assets through MediaPlayer on the music stream, first setting that
 * stream to a remembered level for the sound type given at construction. When playback stops or
 * completes, the stream's current volume is read back and saved to shared preferences, so a change
 * the user makes during playback is kept for the next play. GetVolume picks the level: if the
 * configured percentage in the volume settings cache differs from the one last stored, a fresh
 * level is derived from it; otherwise the saved level or a per-type default is used. Protection
 * trip alert levels are never saved below their configured minimum percentage of the maximum
 * volume.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using Aldator.Connect.Common;
using Aldator.Common;
using Android.Media;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.StartUpCloseRoutines;

namespace Aldator.ConnectMobile4.Support
{
	/// <summary>
	/// Implements the completion listener so MediaPlayer calls OnCompletion on this instance when a
	/// file finishes.
	/// </summary>
	public class SoundSupport : Java.Lang.Object, MediaPlayer.IOnCompletionListener
	{
		private Context m_context;
		private SoundFileType m_fileType;
		private MediaPlayer m_player;
        /// <summary>
        /// Keys under KEY_PREFIX hold the last played stream level; keys under SETTING_KEY_PREFIX
        /// hold the setting percentage last seen, which is used to detect setting changes.
        /// </summary>
        private const string KEY_PREFIX = "volumelevel.";
        private const string SETTING_KEY_PREFIX = "volumelevel.setting.";
        
		public SoundSupport(Context context, SoundFileType fileType)
		{
			try
			{
				m_context = context;
				m_fileType = fileType;
			}
			catch(Exception ex)
			{
				AlertHandler.SendAlert(6156, "A problem occurred in the constructor for SoundSupport", ex, EConnectAlertType.Error);
			}
		}
        
		public void PlayFile(String fileName)
		{
			try
			{
                AudioManager am = (AudioManager)m_context.GetSystemService(Context.AudioService);
                VolumeSettingsCache vsCache = GetVolumeSettings();
                int currVolume = GetVolume();

                // Falls back to the cache's maximum if GetVolume yields -1, the shared preferences
                // default for an absent key.
                if (currVolume == -1)
                {
                    currVolume = vsCache.MaxVolume;
                }
                am.SetStreamVolume(Stream.Music, currVolume, VolumeNotificationFlags.ShowUi);

                Android.Content.Res.AssetFileDescriptor fileDescriptor;
                // fileName is opened as an asset path, and the player reads only the descriptor's
                // offset and length range.
                fileDescriptor = m_context.Assets.OpenFd(fileName);
                
                m_player = new MediaPlayer();
                m_player.SetDataSource(fileDescriptor.FileDescriptor, fileDescriptor.StartOffset, fileDescriptor.Length);
				// Registering the listener before Start makes sure the finished player is released
				// and its volume saved in OnCompletion.
				m_player.SetOnCompletionListener(this);
				m_player.Prepare();
				m_player.Start();
			
			}
			catch(Exception ex)
			{
				Log.WriteLog("A problem occurred playing the user protection alert", ELogType.Error);
				Log.WriteErrorLog(ex);
			}
        }

		public void StopPlayer()
		{
			try
			{
                if(m_player != null)
				{
					m_player.Pause();
					m_player.Stop();
					m_player.Release();
					m_player = null;

                    // Runs after release so the volume the user may have changed while the sound
                    // played is stored.
                    DetectAndSaveVolume();
				}
			}
			catch(Exception ex)
			{
                AlertHandler.SendAlert(6154, "An error occurred stopping the music player", ex, EConnectAlertType.Error);
			}
		}
        
		public void OnCompletion (MediaPlayer mp)
		{
			try
			{
                DetectAndSaveVolume();
                mp.Release();
                // m_player is cleared only if it is this player, because a later PlayFile call may
                // already have replaced it.
                if (m_player == mp)
                {
                    m_player = null;
                }
            }
			catch(Exception ex)
			{
                AlertHandler.SendAlert(6155, "An error occurred in OnCompletion in Sound support", ex, EConnectAlertType.Error);
			}
		}

        private void DetectAndSaveVolume()
        {
            AudioManager am = (AudioManager)m_context.GetSystemService(Context.AudioService);
            int currVolume = am.GetStreamVolume(Stream.Music);
            SaveVolume(currVolume);
        }
        
		public void SaveVolume(int volLevel)
		{
			//Get the key to save
			string KEY = GetKey();
			
			AppStorage app_storage = AppStorage.GetAppStorageInstance();

			if (m_fileType == SoundFileType.ProtectionTripAlert)
			{
				//Get the protection trip setting
				VolumeSettingsCache vsCache = GetVolumeSettings();
                // For example, with a 20% minimum and a maximum of 15, minValue is (int)(0.2 * 15)
                // = 3, so a level of 2 is stored as 3.
                float minPercentage = vsCache.ProtectionAlertMinVolumePercentage / (float)100;
                int minValue = (int)(minPercentage * vsCache.MaxVolume);
                
				if(volLevel < minValue)
				{
                    volLevel = minValue;
				}
			}
			
			app_storage.SharedPreferencesManager.PutInt(KEY, volLevel);
		}
        private VolumeSettingsCache GetVolumeSettings()
        {
            VolumeSettingsCache vsCache = AppStorage.GetAppStorageInstance().VolumeSettingsCache;
            if (vsCache == null)
            {
                Log.WriteLog("ReloadEntireCache called from GetVolumeSettings", ELogType.Verbose);
                // A null cache triggers a full reload, after which the cache is read again.
                DataCacheManager.ReloadEntireCache(m_context);
                vsCache = AppStorage.GetAppStorageInstance().VolumeSettingsCache;
            }
            return vsCache;
        }
		public int GetVolume()
		{
            AppStorage app_storage = AppStorage.GetAppStorageInstance();
            VolumeSettingsCache vsCache = GetVolumeSettings();
            
			int volLevel = app_storage.SharedPreferencesManager.GetInt(GetKey(), -1);
            int overrideVal = app_storage.SharedPreferencesManager.GetInt(GetSettingRegKey(), -1);
            int settingVal = vsCache.GetSettingVolume(m_fileType);
            
            // The setting changed since it was last stored: the new percentage is recorded and the
            // saved level is ignored, e.g. 60% of a maximum of 15 gives 9.
            if(overrideVal != -1 && overrideVal != settingVal)
            {
                app_storage.SharedPreferencesManager.PutInt(GetSettingRegKey(), settingVal);
                volLevel = (int)((settingVal / (float)100) * vsCache.MaxVolume);
                return volLevel;
            }

            // On the first call no setting is stored yet, so it is recorded and the saved level is
            // still used.
            if(overrideVal == -1)
            {
                app_storage.SharedPreferencesManager.PutInt(GetSettingRegKey(), settingVal);
            }
            // With no saved level, a per-type default applies, e.g. a 40% barcode setting with a
            // maximum of 15 gives (int)(0.4 * 15) = 6.
            if (volLevel == -1)
            {
                switch(m_fileType)
                {
                    case SoundFileType.ProtectionTripAlert:
                        volLevel = (int)((vsCache.ProtectionAlertVolumePercentage / (float)100) * vsCache.MaxVolume);
                        break;
                    case SoundFileType.TripThatBarcodeAudio:
                        volLevel = (int)((vsCache.BarcodeBeepVolumePercentage / (float)100) * vsCache.MaxVolume);
                        break;
                    default:
                        volLevel = vsCache.MaxVolume;
                        break;
                }
            }
			
			return volLevel;
		}

		/// <summary>
		/// Sound types other than the two named ones share the "undefined" key.
		/// </summary>
		private string GetKey()
		{
			switch(m_fileType)
			{
				case SoundFileType.ProtectionTripAlert:
					return KEY_PREFIX + "protection";
				case SoundFileType.TripThatBarcodeAudio:
					return KEY_PREFIX + "barcode";
				default:
					return KEY_PREFIX + "undefined";
			}
		}
        private string GetSettingRegKey()
        {
            switch (m_fileType)
            {
                case SoundFileType.ProtectionTripAlert:
                    return SETTING_KEY_PREFIX + "protection";
                case SoundFileType.TripThatBarcodeAudio:
                    return SETTING_KEY_PREFIX + "barcode";
                default:
                    return SETTING_KEY_PREFIX + "undefined";
            }
        }
    }
}
