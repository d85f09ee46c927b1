/*
 * Decodes a barcode from a bitmap with ZXing, limited to the given formats, and can crop to the
 * middle of the image first. The outcome is wrapped in BarcodeResult: text and format on success,
 * a not-found flag otherwise.
 */
using System;
using System.Collections.Generic;

using Android.Graphics;

using ZXing;


using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Barcode {
    public static class BarcodeWrapper {
        /// <summary>
        /// Read from settings on the first call and then cached for the life of the process; null
        /// means not yet loaded.
        /// </summary>
        static bool? m_cropImage = null;

        public static BarcodeResult ReadBarcode(Bitmap bMap, List<BarcodeFormat> formats) {

            if (m_cropImage == null) {
                m_cropImage = Settings.GetSettings("ReadBarcode").GetSettingValueBoolean("BarcodeCropImage", false);
            }

            Bitmap barcodeBMP;

            // Keeps the central half in each dimension: a 1000x800 image gives w2=250 and h2=200,
            // so a 500x400 region starting at (250,200).
            if (m_cropImage.Value) {
                var w1 = bMap.Width;
                var h1 = bMap.Height;
                var w2 = (int)(w1 * .25);
                var h2 = (int)(h1 * .25);
                barcodeBMP = Bitmap.CreateBitmap(bMap, (int)(w2), (int)(h2), (int)(w2 * 2), (int)(h2 * 2));
                // When cropping is on, the caller's bitmap is recycled and disposed, so the caller
                // must not use it after this call; when cropping is off, it is decoded as is.
                bMap.Recycle();
                bMap.Dispose();
            }
            else {
                barcodeBMP = bMap;
            }

			BarcodeReader barcodeReader = new BarcodeReader();

			// Unlike the crop flag, this is read afresh on every call and defaults to true.
			barcodeReader.Options.TryHarder = Settings.GetSettings("ReadBarcode").GetSettingValueBoolean("BarcodeTryHarder",true);

            barcodeReader.Options.PossibleFormats = formats;

            Result theResult = barcodeReader.Decode(barcodeBMP);

            if (theResult != null) {
                return new BarcodeResult(theResult.Text, theResult.BarcodeFormat.ToString());
            }

            return new BarcodeResult(false);
        }

    }

    public class BarcodeResult {
        bool m_resultFound = false;
        Exception m_exception = null;
        string m_format = "";
        string m_barcode = "";

        public bool ResultFound {
            get { return m_resultFound; }
            private set { m_resultFound = value; }
        }

        public Exception Exception {
            get { return m_exception; }
            private set { m_exception = value; }
        }

        public string Format {
            get { return m_format; }
            private set { m_format = value; }
        }

        public string Barcode {
            get { return m_barcode; }
            private set { m_barcode = value; }
        }

        /// <summary>
        /// Leaves ResultFound false and Barcode and Format empty.
        /// </summary>
        public BarcodeResult(System.Exception ex) {
            this.Exception = ex;
        }

        public BarcodeResult(bool resultFound) {
            this.ResultFound = resultFound;
        }

        public BarcodeResult(string barcode, string format) : this(true) {
            this.Barcode = barcode;
            this.Format = format;
        }
    }
}
