/*
 * Captures one photo for a job through an external camera app and returns the saved JPEG path to
 * the caller. OnCreate picks a temporary file, passes its URI to the camera and keeps the path in
 * instance state, so a recreated activity does not launch the camera twice. OnActivityResult reads
 * the temp file's EXIF into oldexif and decodes the photo scaled and upright. ProcessReturnedImage
 * then saves it to the attachments folder through SaveImageToAttachments and SaveImage. SaveImage
 * copies tags from oldexif, so it relies on OnActivityResult having set that field first, and the
 * temp file is deleted only once m_imageSaved is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Android.App;
using Android.Content;
using Android.Provider;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Media;

using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Support;

using Aldator.Common.DataStorage;
using Aldator.Common;
using Aldator.Connect.Common.GPS;

namespace Aldator.ConnectMobile4.Camera
{
    [Activity(Label = "Camera")]
    public class CameraAppActivity : BaseActivity
    {
        /// <summary>
        /// -1 means no job id was found in the intent or in saved state.
        /// </summary>
        int m_jobID = -1;
        /// <summary>
        /// Path given to the camera app as its output file; empty means no capture has been
        /// started, which OnCreate uses to decide whether to launch the camera.
        /// </summary>
        string m_tempFilePath = "";

        /// <summary>
        /// EXIF read from the camera's own file in OnActivityResult; SaveImage copies tags from it
        /// into the saved copy.
        /// </summary>
        Android.Media.ExifInterface oldexif;
        Android.Media.ExifInterface newexif;
        /// <summary>
        /// EXIF orientation of the camera's file; 0 when the tag is absent, which leaves the pixels
        /// unrotated.
        /// </summary>
        int orientation;
        /// <summary>
        /// Set only when ProcessReturnedImage saved without error; OnActivityResult deletes the
        /// temp file only when this is true.
        /// </summary>
        bool m_imageSaved = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            //If our job data hasn't been loaded from cache something has happened so we exit.
            if (this.IsJobDataLoaded == true && AppStorage.GetAppStorageInstance().JobDataReset == true)
            {
                Log.WriteLog("Exiting activity [" + this.ComponentName.ClassName + "] as cache has been reset and job data is not present");
                Finish();
                return;
            }

            //Get the Job ID from our intent or saved instance
            m_jobID = this.Intent.GetIntExtra("jobid", -1);
            // Saved state only supplies the id when the intent had none.
            if( (m_jobID == -1) && (savedInstanceState != null) )
            {
                m_jobID = savedInstanceState.GetInt("jobid", -1);
            }

            //Get the temp file from the intent (if this is a resume of us being destroyed) or the saved instance
            m_tempFilePath = this.Intent.GetStringExtra("tempfilepath");
            if( (m_tempFilePath == "") || (m_tempFilePath == null) && (savedInstanceState != null) )
            {
                m_tempFilePath = savedInstanceState.GetString("tempfilepath", "");
            }

            //If we didn't find a previous value...
            if( (m_tempFilePath == "") || (m_tempFilePath == null))
            {
                if( this.IsThereAnAppToTakePictures() == true)
                {
                    string tempDir = this.CreateTempDirectoryForPictures();

                    StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());
                    Intent intent = new Intent(MediaStore.ActionImageCapture);

                    if (intent.ResolveActivity(PackageManager) != null)
                    {
                        //There are a potential for issues on some devices for temp files in app directories if the camera runs as a different user
                        //So we stick our file here 
                        Java.IO.File tempFile = new Java.IO.File(tempDir, string.Format("img-{0}.jpg", System.Guid.NewGuid()));

                        //Get the full path for use later
                        m_tempFilePath = tempFile.AbsolutePath;

                        //Mark the intent to grant prefix URI permissions
                        intent.AddFlags( ActivityFlags.GrantPrefixUriPermission);

                        //Pass the intent the URI
                        intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, Android.Net.Uri.FromFile(tempFile));
                        // Request code 1 is the only one OnActivityResult treats as a capture;
                        // m_tempFilePath is already set, so OnSaveInstanceState can persist it
                        // while the camera runs.
                        StartActivityForResult(intent, 1);
                        
                        // Returning keeps the activity open, waiting for the camera result.
                        return;
                    }                
                }
                else
                {
                    // Without a camera app nothing is launched, and the activity is not finished
                    // here.
                    Toast.MakeText(this, "No Camera App Available", ToastLength.Long).Show();
                }

            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Both values are restored in OnCreate; keeping the temp path lets a recreated
            // instance skip relaunching the camera and still know which file the result refers to.
            outState.PutInt("jobid", m_jobID);
            outState.PutString("tempfilepath", m_tempFilePath);


            base.OnSaveInstanceState (outState);
        }

        /// <summary>
        /// Set up any directories we need so we can save camera files in a location that all processess can access
        /// </summary>
        /// <returns></returns>
        private string CreateTempDirectoryForPictures()
        {
            // The same Camera_temp folder is used by ClearTempDirectoryForPictures.
            Java.IO.File tempDir = new Java.IO.File(TSetupBase.Dirs.AttachmentsFolder_, "Camera_temp");

            if (tempDir.Exists() == false)
            {
                // Mkdirs also creates any missing parent folders.
                tempDir.Mkdirs();
            }

            return tempDir.AbsolutePath;
        }

        /// <summary>
        /// Removes any files from our Camera_temp dir
        /// </summary>
        private void ClearTempDirectoryForPictures()
        {
            Java.IO.File tempDir = new Java.IO.File(TSetupBase.Dirs.AttachmentsFolder_, "Camera_temp");
            
            if ( tempDir.Exists() == true)
            {
                // List returns bare names, so each one is joined back to the folder before
                // deleting; Delete on a non-empty subfolder fails and leaves it in place.
                string[] fileNames = tempDir.List();

                for( int i = 0; i < fileNames.Length ; i++)
                {
                    Java.IO.File tempFile = new Java.IO.File(tempDir, fileNames[i]);

                    tempFile.Delete();
                }
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                if (resultCode == Result.Ok)
                {
                    // The location is taken when the result arrives, not when the shutter fired,
                    // and is passed back with the image through ProcessReturnedImage.
                    TGPSReading gpsFromCamera = GPSManager.GetCurrentGPSLocation(300, false);

                    if (requestCode == 1)
                    {
                        Bitmap photo = null;   
                        Java.IO.File imageFile = new Java.IO.File(m_tempFilePath);

                        // The broadcast asks the media scanner to index the camera's temp file.
                        var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);

                        var contentUri = Android.Net.Uri.FromFile(imageFile);
                        mediaScanIntent.SetData(contentUri);

                        this.SendBroadcast(mediaScanIntent);

                        //Get the Camera Scaling...
                        Aldator.Connect.Common.Settings settings = Aldator.Connect.Common.Settings.GetSettings("OnActivityResult");
                        // Sample size for decoding; a missing setting gives 4.
                        int iScale = settings.GetSettingValueInt("NewCameraScaling", 4);
                        // Beta builds always decode at 4, so a setting of 2 becomes 4.
                        if (TSetupBase.GeneralInfo.IsBetaVersion == true && iScale != 4)
                        {
                            iScale = 4;
                        }

                        oldexif = new Android.Media.ExifInterface(m_tempFilePath);
                        // Read before decoding because BitmapFactory ignores EXIF orientation; the
                        // turn is applied by LoadAndResizeBitmap.
                        orientation = oldexif.GetAttributeInt(ExifInterface.TagOrientation, 0);

                        Android.Util.Log.Info("PHOTO", "Exif.GpsLatitude: " + oldexif.GetAttribute(ExifInterface.TagGpsLatitude));
                        Android.Util.Log.Info("PHOTO", "Exif.GpsLongitude: " + oldexif.GetAttribute(ExifInterface.TagGpsLongitude));
                        Android.Util.Log.Info("PHOTO", "Exif.GPSTimeStamp: " + oldexif.GetAttribute(ExifInterface.TagGpsTimestamp));
             
                        //Load the photo
                        photo = BitmapHelpers.LoadAndResizeBitmap(imageFile.Path, iScale, orientation);

                        Android.Util.Log.Info("PHOTO", "Scale:" + iScale.ToString() + ". Bitmap Size: H:" + photo.Height.ToString() + "xW: " + photo.Width.ToString() + ".");

                        //If we succeeded, we pass it back
                        if (photo != null)
                        {
                            // ProcessReturnedImage calls Finish, but Finish only schedules the
                            // close, so the cleanup below still runs.
                            this.ProcessReturnedImage(photo, gpsFromCamera);
                            // The temp file is kept when saving failed.
                            if (m_imageSaved && File.Exists(imageFile.Path))
                            {
                                File.Delete(imageFile.Path);
                                imageFile = null;
                            }

                            photo = null;
                        }
                    }
                    else // requestCode !=1
                    {
                        // Any other request code closes without setting a result, so the caller
                        // sees Canceled.
                        Finish();
                    }

                    //We clear up any garbage bitmaps now
                    GC.Collect();
                }
                else
                {
                    // A cancelled or failed capture closes with the default Canceled result and
                    // leaves the temp file in place.
                    Finish();
                }
            }
            catch( Exception e)
            {
                // Any exception also closes without a result, so the caller sees Canceled.
                Finish();
            }
        }

        private void ProcessReturnedImage(Bitmap imageBitmap, TGPSReading gpsReading = null)
        {
            string errorMessage;
            // Path of the saved JPEG, or null with errorMessage set when saving failed.
            string jpgFilePath = this.SaveImageToAttachments(out errorMessage, imageBitmap, m_jobID);

            //We pass back the full file path of the picture as an intent
            Bundle bundle = new Bundle();

            // The caller reads "filepath", which is null when saving failed.
            bundle.PutString("filepath", jpgFilePath != null ? jpgFilePath : null);

            string gpsReadingGUIDString = "";
            if (gpsReading != null)
            {
                // Only the key returned by ObjectStorer goes into the bundle; an empty string
                // means no reading was available.
                gpsReadingGUIDString = ObjectStorer.AddData(gpsReading);
            }
            bundle.PutString("gpsguid", gpsReadingGUIDString);
            
            Intent intent = new Intent();

            intent.PutExtras(bundle);

            // A null error is the only success signal; on failure the same extras go back with
            // Canceled.
            if (errorMessage == null)
            {
                m_imageSaved = true;
                SetResult(Result.Ok, intent);
            }
            else
            {
                Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
                SetResult(Result.Canceled, intent);
            }

            Finish();
        }

        /// <summary>
        /// Uses "img.jpg" as the base name.
        /// </summary>
        public string GetUniqueFilename(int jobId)
        {
            return GetUniqueFilename(jobId, "img.jpg");
        }
        public string GetUniqueFilename(int jobId, string baseFileName)
        {
            //We start the count at 0 and keep increasing until we get a filename
            string uniqueFileName = null;
            string path = TSetupBase.Dirs.AttachmentsFolder_;

            //Create a sensible limit in case we are unable to find a unique filename....
            int retryLimit = 100;
            bool foundUniqueFilename = false;
            // Each attempt asks IOFuncs for a name and keeps the first that does not exist yet;
            // after 100 taken names the alert fires and null is returned.
            for( int i = 0 ; i < retryLimit ; i++ )
            {
                // The folder path is joined directly in front of the generated name, with no
                // separator added here.
                uniqueFileName = path + IOFuncs.GetUniqueFileName(baseFileName, jobId);

                if (File.Exists(uniqueFileName) == false)
                {
                    foundUniqueFilename = true;
                    break;
                }
            }

            if( foundUniqueFilename == false )
            {
                AlertHandler.SendAlert(5497, "Could not generate a unique filename for a camera image", ELogType.Critical);
                uniqueFileName = null;
            }

            return uniqueFileName;
        }

        //Saves the image to the attachments folder and returns the full path of the file
        public string SaveImageToAttachments(out string error, Bitmap imageBitmap, int jobID)
        {
            // error stays null on success; ProcessReturnedImage tests it rather than the returned
            // path.
            error = null;
            string path = "";

            //First we get a unique filename to save this photo as
            try
            { 
                path = this.GetUniqueFilename(jobID);
                // Null means every one of the 100 name attempts was already taken.
                if( path == null )
                {
                    error = "A problem occurred saving the image";
                    return null;
                }

                SaveImage(path, imageBitmap);
            }
            catch (Java.IO.FileNotFoundException e)
            {
	            // FileNotFoundException derives from IOException, so its catch must come first,
	            // and each sends its own alert code; other exception types pass up to
	            // OnActivityResult, which finishes the activity.
	            error = "A problem occurred saving the image";
	            AlertHandler.SendAlert(6120, "A IO problem occurred saving a camera image to [" + path + "]", e, ELogType.Critical);
	            return null;
            }
            catch (Java.IO.IOException e)
            {
	            error = "A problem occurred saving the image";
	            AlertHandler.SendAlert(6121, "A IO problem occurred saving a camera image to [" + path + "]", e, ELogType.Critical);
	            return null;
            }

            //Return the full path of the saved file
            return path;
        }
        public void SaveImage(String path, Bitmap imageBitmap)
        {
            Java.IO.FileOutputStream fos = new Java.IO.FileOutputStream(path);

            byte[] bitmapdata;
            using (MemoryStream stream = new MemoryStream())
            {

                // Quality 100 is the highest JPEG setting; the whole image is buffered in memory
                // before being written.
                imageBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                bitmapdata = stream.ToArray();
            }

            fos.Write(bitmapdata);
            // The stream is closed before ExifInterface opens the same file below.
            fos.Close();

            // Add exif data
            newexif = new ExifInterface(path);

            // Tags are copied only on API levels that define them, and only when the camera's file
            // had them, so no tag is written as null; this depends on oldexif having been set by
            // OnActivityResult.
            Android.OS.BuildVersionCodes build = Android.OS.Build.VERSION.SdkInt;

            // API level 11 tags
            if (build >= Android.OS.BuildVersionCodes.Honeycomb)
            {
                if (oldexif.GetAttribute(ExifInterface.TagFNumber) != null)
                {
                    newexif.SetAttribute(ExifInterface.TagFNumber, oldexif.GetAttribute(ExifInterface.TagFNumber));
                }

                if (oldexif.GetAttribute(ExifInterface.TagExposureTime) != null)
                {
                    newexif.SetAttribute(ExifInterface.TagExposureTime, oldexif.GetAttribute(ExifInterface.TagExposureTime));
                }

                if (oldexif.GetAttribute(ExifInterface.TagIsoSpeedRatings) != null)
                {
                    newexif.SetAttribute(ExifInterface.TagIsoSpeedRatings, oldexif.GetAttribute(ExifInterface.TagIsoSpeedRatings));
                }
            }

            // API Level 9 tags
            if (build >= Android.OS.BuildVersionCodes.Gingerbread)
            {
                if (oldexif.GetAttribute(ExifInterface.TagGpsAltitude) != null)
                {
                    newexif.SetAttribute(ExifInterface.TagGpsAltitude, oldexif.GetAttribute(ExifInterface.TagGpsAltitude));
                }

                if (oldexif.GetAttribute(ExifInterface.TagGpsAltitudeRef) != null)
                {
                    newexif.SetAttribute(ExifInterface.TagGpsAltitudeRef, oldexif.GetAttribute(ExifInterface.TagGpsAltitudeRef));
                }
            }

            // API Level 8 tags
            if (build >= Android.OS.BuildVersionCodes.Froyo)
            {
                if (oldexif.GetAttribute(ExifInterface.TagFocalLength) != null)
                {
                    newexif.SetAttribute(ExifInterface.TagFocalLength, oldexif.GetAttribute(ExifInterface.TagFocalLength));
                }

                if (oldexif.GetAttribute(ExifInterface.TagGpsDatestamp) != null)
                {
                    newexif.SetAttribute(ExifInterface.TagGpsDatestamp, oldexif.GetAttribute(ExifInterface.TagGpsDatestamp));
                }

                if (oldexif.GetAttribute(ExifInterface.TagGpsProcessingMethod) != null)
                {
                    newexif.SetAttribute(ExifInterface.TagGpsProcessingMethod, oldexif.GetAttribute(ExifInterface.TagGpsProcessingMethod));
                }

                if (oldexif.GetAttribute(ExifInterface.TagGpsTimestamp) != null)
                {
                    newexif.SetAttribute(ExifInterface.TagGpsTimestamp, oldexif.GetAttribute(ExifInterface.TagGpsTimestamp)??"");
                }
            }

            if (oldexif.GetAttribute(ExifInterface.TagDatetime) != null)
            {
                newexif.SetAttribute(ExifInterface.TagDatetime, oldexif.GetAttribute(ExifInterface.TagDatetime));
            }

            if (oldexif.GetAttribute(ExifInterface.TagFlash) != null)
            {
                newexif.SetAttribute(ExifInterface.TagFlash, oldexif.GetAttribute(ExifInterface.TagFlash));
            }

            if (oldexif.GetAttribute(ExifInterface.TagGpsLatitude) != null)
            {
                newexif.SetAttribute(ExifInterface.TagGpsLatitude, oldexif.GetAttribute(ExifInterface.TagGpsLatitude));
            }

            if (oldexif.GetAttribute(ExifInterface.TagGpsLatitudeRef) != null)
            {
                newexif.SetAttribute(ExifInterface.TagGpsLatitudeRef, oldexif.GetAttribute(ExifInterface.TagGpsLatitudeRef));
            }

            if (oldexif.GetAttribute(ExifInterface.TagGpsLongitude) != null)
            {
                newexif.SetAttribute(ExifInterface.TagGpsLongitude, oldexif.GetAttribute(ExifInterface.TagGpsLongitude));
            }

            if (oldexif.GetAttribute(ExifInterface.TagGpsLongitudeRef) != null)
            {
                newexif.SetAttribute(ExifInterface.TagGpsLongitudeRef, oldexif.GetAttribute(ExifInterface.TagGpsLongitudeRef));
            }

            // Dimensions come from the saved bitmap, not the original: a 4000x3000 photo at scale
            // 4 turned 90 degrees is written as width 750 and length 1000.
            newexif.SetAttribute(ExifInterface.TagImageLength, imageBitmap.Height.ToString());
            newexif.SetAttribute(ExifInterface.TagImageWidth, imageBitmap.Width.ToString());

            if (oldexif.GetAttribute(ExifInterface.TagMake) != null)
            {
                newexif.SetAttribute(ExifInterface.TagMake, oldexif.GetAttribute(ExifInterface.TagMake));
            }

            if (oldexif.GetAttribute(ExifInterface.TagModel) != null)
            {
                newexif.SetAttribute(ExifInterface.TagModel, oldexif.GetAttribute(ExifInterface.TagModel));
            }

            // The pixels were already rotated, so the orientation tag is set to normal (1).
            if (oldexif.GetAttribute(ExifInterface.TagOrientation) != null)
            {
                newexif.SetAttribute(ExifInterface.TagOrientation, "1");
            }

            if (oldexif.GetAttribute(ExifInterface.TagWhiteBalance) != null)
            {
                newexif.SetAttribute(ExifInterface.TagWhiteBalance, oldexif.GetAttribute(ExifInterface.TagWhiteBalance));
            }

              // None of the tags set above reach the file until SaveAttributes rewrites it.
              newexif.SaveAttributes();

            Android.Util.Log.Info("PHOTO", "Exif.GpsLatitude: " + newexif.GetAttribute(ExifInterface.TagGpsLatitude));
            Android.Util.Log.Info("PHOTO", "Exif.GpsLongitude: " + newexif.GetAttribute(ExifInterface.TagGpsLongitude));
            Android.Util.Log.Info("PHOTO", "Exif.GPSTimeStamp: " + newexif.GetAttribute(ExifInterface.TagGpsTimestamp));

            //Request the media scanner process this file so it appears in Android image galleries
            MediaScannerConnection.ScanFile(this, new string[] { path }, null, null);
        }


        private bool IsThereAnAppToTakePictures()
        {
            // MatchDefaultOnly limits the query to activities that accept the default category,
            // which are the ones an implicit start can reach.
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            IList<Android.Content.PM.ResolveInfo> availableActivities =
                PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }
    }
}
