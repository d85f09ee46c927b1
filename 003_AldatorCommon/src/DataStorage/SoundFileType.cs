/*
 * Names sound file kinds; the later members are aliases of Protection or Barcode.
 */
namespace Aldator.Common.DataStorage
{
    public enum SoundFileType
    {
        Protection, Barcode, Undefined,
        /// <summary>
        /// Aliases share values, so for example External == Protection is true.
        /// </summary>
        ProtectionTripAlert = Protection, External = Protection,
        TripThatBarcodeAudio = Barcode, Internal = Barcode
    }
}
