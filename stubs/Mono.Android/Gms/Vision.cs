// Stand-in for Google Play services Vision (Xamarin.GooglePlayServices.Vision): a barcode detector
// fed by the phone's camera. The camera sees nothing until the device shows it a barcode
// (`scan TEXT`), which the running camera source hands to its detector's processor.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Gms.Vision
{
    public abstract class Detector : Java.Lang.Object
    {
        internal IProcessor Processor;

        public void SetProcessor(IProcessor processor)
        {
            Processor = processor;
        }

        public interface IProcessor : Android.Runtime.IJavaObject
        {
            void ReceiveDetections(Detections detections);

            void Release();
        }

        public class Detections : Java.Lang.Object
        {
            internal Detections(SparseArray detectedItems)
            {
                DetectedItems = detectedItems;
            }

            public SparseArray DetectedItems { get; private set; }
        }
    }

    public class CameraSource : Java.Lang.Object
    {
        private static CameraSource s_running;
        private readonly Detector m_detector;

        private CameraSource(Detector detector)
        {
            m_detector = detector;
        }

        public CameraSource Start(ISurfaceHolder surfaceHolder)
        {
            // The surface holder is ignored in this stub, so nothing is previewed, unlike
            // Android's camera source, which draws the camera's picture into that surface.
            s_running = this;
            Android.Host.Phone.Say("camera: on (the device shows it a barcode with `scan TEXT`)");
            return this;
        }

        public void Stop()
        {
            if (s_running == this)
            {
                s_running = null;
            }
        }

        /// <summary>The camera sees a barcode: the running source's detector reports it; false when no camera runs.</summary>
        public static bool See(string barcode)
        {
            CameraSource source = s_running;
            if (source == null || source.m_detector.Processor == null)
            {
                return false;
            }
            var items = new SparseArray();
            items.Put(0, new Barcodes.Barcode(barcode));
            // Detections reach the processor on the caller's thread here, while the real camera
            // source delivers them from its own frame-processing thread.
            source.m_detector.Processor.ReceiveDetections(new Detector.Detections(items));
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Detector m_detector;

            public Builder(Context context, Detector detector)
            {
                m_detector = detector;
            }

            public Builder SetRequestedPreviewSize(int width, int height)
            {
                // The size is ignored in this stub, as is autofocus below, while the real builder
                // passes both to the camera.
                return this;
            }

            public Builder SetAutoFocusEnabled(bool autoFocusEnabled)
            {
                return this;
            }

            public CameraSource Build()
            {
                return new CameraSource(m_detector);
            }
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    public class BarcodeDetector : Detector
    {
        private BarcodeDetector()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public BarcodeDetector Build()
            {
                return new BarcodeDetector();
            }
        }
    }

    public class Barcode : Java.Lang.Object
    {
        internal Barcode(string value)
        {
            DisplayValue = value;
        }

        public string DisplayValue { get; private set; }
    }
}

namespace Android.Util
{
    /// <summary>Stand-in for Android: Android.Util.SparseArray, objects by int key in key order.</summary>
    public class SparseArray : Java.Lang.Object
    {
        private readonly SortedList<int, Java.Lang.Object> m_items = new SortedList<int, Java.Lang.Object>();

        public void Put(int key, Java.Lang.Object value)
        {
            m_items[key] = value;
        }

        public int Size()
        {
            return m_items.Count;
        }

        public Java.Lang.Object ValueAt(int index)
        {
            return m_items.Values[index];
        }
    }
}
