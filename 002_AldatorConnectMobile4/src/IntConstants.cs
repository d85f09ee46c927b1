/*
 * Holds shared integer constants: request codes for starting activities and matching their
 * results, menu group and item ids, notification ids, and limits for image size, timing and
 * swipes. As const fields, their values are copied into calling code at compile time, so a caller
 * compiled in another assembly keeps the old number until it is rebuilt.
 */
namespace Aldator.ConnectMobile4
{
    public static class IntConstants
    {
        private const int START_NO = 1;//Somtimes codes don't add reliably which caused a problem.
        public const int ADD_NOTE_REQUEST_CODE = 1;

        public const int SELECT_TASK = 2;

        public const int BASE_MENU_GROUP_ID = 3;

        public const int CHANGE_RATE_MENU_GROUP_ID = 4;
        public const int SET_REFERENCE_MENU_GROUP_ID = 5;

        public const int AMALG_ABOVE_MENU_ITEM_ID = 6;
        public const int AMALG_BELOW_MENU_ITEM_ID = 7;

        public const int STARTED_TRAVELLING_CODE = 8;
        public const int ARRIVED_CODE = 9;

        public const int DIARYDAY_TRAVEL_HOME_CONTEXT_GROUPID = 10;
        public const int DIARYDAY_TRAVEL_HOME_CONTEXT_ITEMID = 11;

        public const int OPEN_JOB_CONTEXT_GROUPID = 12;
        public const int OPEN_JOB_CONTEXT_ITEMID = 13;

        /// <summary>
        /// 50 and 51 sit outside the otherwise ascending run of menu ids.
        /// </summary>
        public const int ADD_NEW_SCHEDULED_JOB_CONTEXT_GROUPID = 50;
        public const int ADD_NEW_SCHEDULED_JOB_CONTEXT_ITEMID = 51;

        public const int DIARYWEEK_TRAVEL_HOME_CONTEXT_GROUPID = 14;
        public const int DIARYWEEK_TRAVEL_HOME_CONTEXT_ITEMID = 15;

        public const int ADD_CODE = 16;
        public const int EDIT_CODE = 17;

        /// <summary>
        /// An Android notification id identifies one notification; posting again with the same id
        /// replaces it rather than adding a second one.
        /// </summary>
        public const int STOCK_STATUS_NOTIFICATIONID = 18;
        public const int STOCK_NOTIFICATION_ID =19;
        public const int	STOCK_NEEDS_TRANSFERRING_NOTIFICATION_ID = 20;
        public const int MESSAGES_NOTIFICATION_ID =21;
        public const int PANIC_NOTIFICATION_ID = 47;
        public const int JOB_UPDATED_NOTIFICATION_ID =22;
        public const int NEW_JOB_NOTIFICATION_ID =	23;
        public const int	JOB_REMOVED_NOTIFICATION_ID = 24;
        public const int	TRANSFERRED_STOCK_TO_PICK_UP_NOTIFICATION_ID =25;
        public const int	USER_PROTECTION_NOTIFICATION_ID = 26;

        public const int ADD_FROM_TEMPLATE = 27;
        /// <summary>
        /// Lies far outside the small range used by the other codes.
        /// </summary>
        public const int ADD_FROM_TEMPLATE_FINISH_SHIFT = 22349;
        public const int EDIT_FROM_TEMPLATE = 28;

        public const int JOB_TEMPLATE_FORM_ARRIVED_CODE = 29;
        public const int JOB_TEMPLATE_FORM_START_TRAVEL_CODE = 30;

        public const int SIGNATURE_REQUEST_CODE = 31;

        public const int CLEAR_ALERT_REQUEST_CODE = 32;
        public const int RESCHEDULE_JOB_REQUEST_CODE = 48;

        public const int BARCODE_ADD_NOTE_REQUEST_CODE_NEW_ITEM = 33;

        public const int ATTACHMENTS_ADD_NOTE_REQUEST_CODE_NEW_ITEM = 34;

        public const int ATTACHMENTS_COPY_AS_GET_FILENAME = 48;

        public const int ADD_SKETCH_KEY = 35;
        public const int EDIT_SKETCH_KEY = 36;


        public const int ADD_AUDIO_KEY = 71;
        public const int ADD_VIDEO_KEY = 72;

        public const int EDIT_PHOTO_KEY = 46;

        public const int GET_ATTACHMENTS_ADVANCED_KEY = 37;
        public const int GET_FILE_FROM_EXPLORER_KEY = 47;

        public const int ADMIN_CODE_ACTIVITY_REQUESTCODE = 38;

        public const int PROTECTION_STOP_ON_CLOSE_CODE = 39;
        public const int LOG_OUT_ON_CLOSE_CODE = 40;

        public const int TEST_BARCODE_CODE = 41;

        public const int DISPLAY_SETUP_KEY = 42;

        public const int DISPLAY_EULA_KEY = 43;

        public const int DISPLAY_ADMINCODE_KEY = 44;

        public const int RESET_SYSTEMDB_KEY = 45;

        public const int RESET_DOC_PORTAL_DATA = 46;

        public const int SEARCH_DOC_PORTAL_DATA = 47;

		public const int GET_SITE_HISTORY = 48;

		public const int ADD_AVAILABILITY_GROUPID = 49;

        /// <summary>
        /// Width and height limits share the same value, 300.
        /// </summary>
        public const int MAX_SAVED_IMAGE_WIDTH = 300;
        public const int MAX_SAVED_IMAGE_HEIGHT = 300;

        /// <summary>
        /// Names ending in MS hold millisecond values.
        /// </summary>
        public const int TIMEOUT_MS = 500;

        public const int MIN_TIME_BETWEEN_EDIT_TEXT_TOASTS_MS = 3000;

        /// <summary>
        /// -16777216 is 0xFF000000 as a signed int, which as an ARGB colour is fully opaque black.
        /// </summary>
        public const int BLACK = -16777216;

        /// <summary>
        /// Minimum gap between two accepted clicks, 1.5 seconds.
        /// </summary>
        public const int MIN_TIME_BETWEEN_CLICKS_MS = 1500;

        public const int SWIPE_MIN_DISTANCE = 120;
        public const int SWIPE_MAX_OFF_PATH = 250;
        public const int SWIPE_THRESHOLD_VELOCITY = 200;
        public const int MAX_NO_ADJACENT_BLOCKS = 10;
    }
}
