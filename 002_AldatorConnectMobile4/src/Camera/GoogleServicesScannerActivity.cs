/*
 * Shows a live camera preview and returns the first barcode found by the vision library. OnCreate
 * builds a BarcodeDetector and feeds it from a CameraSource that draws into the cameraView
 * surface. It registers this activity as both the surface callback and the detector's processor.
 * The camera starts and stops with the surface, and ReceiveDetections puts the value in a
 * "barcode" extra and finishes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;


using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Util;

namespace Aldator.ConnectMobile4.Camera
{
    [Activity(Label = "Barcode Scanner")]
    public class GoogleServicesScannerActivity : BaseActivity, ISurfaceHolderCallback, Android.Gms.Vision.Detector.IProcessor
    {
        SurfaceView m_cameraView = null;
        CameraSource m_cameraSource = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // No format filter is set on the builder.
            BarcodeDetector detector =
              new BarcodeDetector.Builder(this)
                .Build();

            SetContentView(Resource.Layout.GoogleBarcodeScanner);

            // The preview size is a request; the camera source may choose a nearby size the camera
            // supports.
            m_cameraSource =
              new CameraSource.Builder(this, detector)
                  .SetRequestedPreviewSize(1600, 1024)
                  .SetAutoFocusEnabled(true)
                .Build();

            m_cameraView = FindViewById<SurfaceView>(Resource.Id.cameraView);
            m_cameraView.Holder.AddCallback(this);

            detector.SetProcessor(this);
        }

        public void ReceiveDetections(Android.Gms.Vision.Detector.Detections detections)
        {
            var qrcodes = detections.DetectedItems;
            // Empty batches are ignored, so scanning continues; when a frame holds several codes,
            // only the item at index 0 is returned.
            if (qrcodes.Size() != 0)
            {
                string barcodeResult = ((Android.Gms.Vision.Barcodes.Barcode)qrcodes.ValueAt(0)).DisplayValue;

                Bundle bundle = new Bundle();
                bundle.PutString("barcode", barcodeResult);

                Intent intent = new Intent();
                intent.PutExtras(bundle);
                SetResult(Result.Ok, intent);
                Finish();
            }
        }

        #region ISurfaceHolderCallback

        public void SurfaceChanged(Android.Views.ISurfaceHolder holder, [Android.Runtime.GeneratedEnum] Android.Graphics.Format format, int width, int height)
        {
        }

        public void SurfaceCreated(Android.Views.ISurfaceHolder holder)
        {
            // Starting here rather than in OnCreate ensures the holder has a surface to draw on.
            m_cameraSource.Start(m_cameraView.Holder);
        }

        public void SurfaceDestroyed(Android.Views.ISurfaceHolder holder)
        {
            // Stopping releases the camera while the surface is gone.
            m_cameraSource.Stop();
        }
        #endregion

        #region IProcessor

        /// <summary>
        /// Required by IProcessor; nothing is held here that needs releasing.
        /// </summary>
        public void Release()
        {
        }

        #endregion


    }
}
