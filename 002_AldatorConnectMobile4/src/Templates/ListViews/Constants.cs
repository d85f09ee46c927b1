namespace Aldator.ConnectMobile4.Templates.ListViews
{
    /// <summary>
    /// Request codes of the screens the attachment list opens for a result, and the video length
    /// used when the settings give none.
    /// </summary>
    public static class Constants
    {
        public const int REQUEST_CODE_ADD_FROM_TEMPLATE = IntConstants.ADD_FROM_TEMPLATE;
        public const int REQUEST_CODE_ADD_NOTE = IntConstants.ATTACHMENTS_ADD_NOTE_REQUEST_CODE_NEW_ITEM;
        public const int REQUEST_CODE_SKETCH = IntConstants.ADD_SKETCH_KEY;
        public const int REQUEST_CODE_EDIT_SKETCH = IntConstants.EDIT_SKETCH_KEY;
        public const int REQUEST_CODE_GET_ATTACHMENTS_ADVANCED = IntConstants.GET_ATTACHMENTS_ADVANCED_KEY;
        public const int REQUEST_CODE_EDIT_PHOTO = IntConstants.EDIT_PHOTO_KEY;
        public const int REQUEST_CODE_ADD_FILE = IntConstants.GET_FILE_FROM_EXPLORER_KEY;
        public const int REQUEST_CODE_COPY_TO_DOWNLOADS = IntConstants.ATTACHMENTS_COPY_AS_GET_FILENAME;
        public const int REQUEST_CODE_ADD_AUDIO = IntConstants.ADD_AUDIO_KEY;
        public const int REQUEST_CODE_ADD_VIDEO = IntConstants.ADD_VIDEO_KEY;

        /// <summary>
        /// Seconds.
        /// </summary>
        public const int DEFAULT_VIDEO_RECORD_DURATION = 60;
    }

    /// <summary>
    /// Request codes of the screens the barcode list opens for a result.
    /// </summary>
    public enum CallerActivity
    {
        Camera = 1,
        Attachments = 2
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class EnumAlertLevel
    {
        public const int Error = 3;
    }
}
