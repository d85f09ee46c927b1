/*
 * Holds the shared string literals the app uses as preference names, intent extra names, on-screen
 * captions, SQL fragments and connection defaults, grouped by the feature that uses them. Every
 * member is a const, so its value is compiled into each place that uses it. Renaming one that
 * serves as a stored key stops values saved earlier under the old text from being found. Several
 * entries are only prefixes or fragments, and callers must complete them.
 */
namespace Aldator.ConnectMobile4
{
    public static class StringConstants
    {
        //preferences key names:
        public const string LAST_VIEWED_ACTIVITY = "Activity.LastViewed"; //The name of the Extra which defines which the Diary activity to start with.
        /// <summary>
        /// This is the LAST_VIEWED_ACTIVITY text with .DT added, so it names a separate entry from
        /// that key.
        /// </summary>
        public const string LAST_VIEWED_ACTIVITY_DT = "Activity.LastViewed.DT";
        public const string EXTRA_DEBUGGING_MENU_ON_KEY = "Extra.Debugging.Menu.On";

        //intent keys:
        public const string RESET_CACHE_TITLE = "Reset Cache";
        public const string GET_GPS_TITLE = "Get GPS Reading";
        public const string IS_BARCODE_MODE_KEY = "IsBarcodeMode";
        public const string EDIT_TEXT_HEIGHT_KEY = "EditText.Height";
        /// <summary>
        /// These two use a lower-case connect. prefix, unlike the other dotted keys here; reads
        /// must use exactly the text the value was saved under.
        /// </summary>
        public const string CONTEXT_LAST_VEHICLE = "connect.last_vehicle";
        public const string CONTEXT_LAST_MILEAGE = "connect.last_mileage";

        //sys dir keys:
        public const string SYS_DIR_HOME_ADDRESS_KEY = "Home.Address.SatNav";

        //Diary Activities:
        public const string NO_PIXELS_PER_HOUR_KEY = "PIXELSPERHOUR";
        public const string DIARYDAYACTIVITY_DISPLAY_WEEKENDS_KEY = "DisplayWeekends";
        public const string VIEWED_DAY_KEY = "ViewedDay";
        /// <summary>
        /// Holds the same text as DIARYDAYACTIVITY_DISPLAY_WEEKENDS_KEY, so where both are kept in
        /// one store the day and week views share a single weekends entry.
        /// </summary>
        public const string DIARYWEEKACTIVITY_DISPLAY_WEEKENDS_KEY = "DisplayWeekends";
        public const string VIEWED_WEEK_KEY = "ViewedWeek";

        //command strings:
        public const string PLEASE_SELECT = "<Please Select>";
        /// <summary>
        /// Marker entries in angle brackets; code that tests a chosen item must compare against
        /// these exact strings, brackets and case included.
        /// </summary>
        public const string NO_DATA = "<N/A>";
        public const string SKIP = "<Skip>";
        /// <summary>
        /// A single space, not an empty string, so string.IsNullOrEmpty returns false for it and a
        /// test against string.Empty does not match it.
        /// </summary>
        public const string EMPTY = " ";
        public const string ALL_USERS = "<All Users>";
        public const string EVERYONE_IN_GROUP = "<Everyone In Group>";
        public const string SAT_NAV_BUTTON_TEXT = "Use Sat Nav for Journey";
        public const string DO_NOT_CHECK_IDLE_TIME = "<Do Not Check Idle Time>";

        //menu option strings:
        public const string SELECT_ALL_SUPPLIERS_MENU_OPTION = "Select all suppliers";

        //Notifications table:
        public const string NOTIFICATIONSTABLE_SELECT_QUERY = "SELECT P_Id, type, jobid, message, entereddt FROM notifications";
        /// <summary>
        /// Only a prefix that ends at the opening parenthesis. The caller appends values for type,
        /// jobid, message and entereddt in that order, then the closing parenthesis. P_Id, which
        /// the select above reads, is not in this column list.
        /// </summary>
        public const string NOTIFICATIONSTABLE_INSERT_QUERY = "INSERT INTO notifications (type, jobid, message, entereddt) VALUES (";

        //intent keys:
        public const string LOGGED_IN_USERID_KEY = "LoggedInUser";
        public const string READMESSAGE_LAST_TEXT_KEY = "LastTextReadMsg"; //to remember what the user last typed into the text message box.
        public const string NEWMESSAGE_LAST_TEXT_KEY = "LastText"; //to remember what the user last typed into the text message box.
        public const string LAST_TO_INDEX = "LastToIndex";
        public const string LAST_GROUP_INDEX = "LastGroupIndex";

        //Job Processing:
        public const string START_TRAVELLING = "Started Travelling";
        public const string CLOSE = "Close";
        public const string ARRIVED = "Arrived";
        public const string DONE = "Done"; 
        public const string FINISH_VISIT = "Finish Visit";
        public const string SIGN = "Sign";
        public const string VIEW_ALERTS = "View Alerts";
        public const string BARCODE_SHAREDPREFERENCES_KEY = "BarcodeEditTextGUID";
        public const string DISPLAY_HISTORIC_ITEMS = "Show Historic Items";
        public const string HIDE_HISTORIC_ITEMS = "Hide Historic Items";

        //Intent stuff:
        public const string ADD_MODE_KEY = "IsAddModeKey";

        //Settings preferences keys;
        public const string PREVIOUS_TEXT_KEY = "CrashDumpPreviousText";
        public const string SHOW_EULA_SHARED_PREFERENCES_KEY = "Show.EULA";
        public const string JOB_VERIFICATION_LASTTIMESENT_KEY = "Job.Verification.DTLastSent";

        //logon stuff
        public const string DEFAULT_URL = "http://connect.example";
        /// <summary>
        /// Same host as DEFAULT_URL but with the https scheme; both go with DEFAULT_PORT.
        /// </summary>
        public const string DEFAULT_URL_HTTPS = "https://connect.example";
        /// <summary>
        /// Ports are kept as strings, matching the string ServerPort of IStartUpInterface, so any
        /// numeric use needs parsing, for example "19876" to 19876.
        /// </summary>
        public const string DEFAULT_PORT = "19876";
        public const string DEMO_URL = "http://connectdemo.example";
        /// <summary>
        /// DEMO_URL, DEMO_COMPANYID and DEMO_PORT form one set, matching the ServerAddress,
        /// CompanyID and ServerPort members of IStartUpInterface.
        /// </summary>
        public const string DEMO_COMPANYID = "democorp";
        public const string DEMO_PORT = "59876";

        //start up:
        public const string LOG_IN_INPROGRESS_KEY = "LOG_IN_INPROGRESS";
        public const string DO_LOG_IN_KEY = "LogIn.DoLogIn";

        public const string APP_STATUS_PREFERENCES_KEY = "App.Status";

        //protection:
        public const string PROTECTION_NO_PANELS_LANDSCAPE_KEY = "protection.landscape.nopanels";
        public const string PROTECTION_NO_PANELS_PORTRAIT_KEY = "protection.portrait.nopanels";
        /// <summary>
        /// Ends in a dot because it is only a prefix: callers append their own suffix to form the
        /// full key. The landscape key below works the same way.
        /// </summary>
        public const string CAMERA_DIMENSION_PORTRAIT = "camera.dimension.portrait.";
        public const string CAMERA_DIMENSION_LANDSCAPE = "camera.dimension.landscape.";

        //carry across stuff:
        public const string ACTIVITIES_TEMPLATE_KEY = "TemplateName";

        //customers:
        public const string CUSTOMER_SEARCH_MODE_KEY = "CustomerSearchMode";

        //messages:
        public const string MESSAGES_READ_RECEIPT_KEY = "ReadReceipt";
        public const string MESSAGES_REPLY_REQUIRED_KEY = "ReplyRequired";

        //stuff remembered on templates:

        //ActivitiesTemplateForm:
        public const string ACTIVITIES_SELECTED_ID_KEY = "SelectedIndex";

        //FileSystemBrowser:
        public const string PORTAL_DATA_CURRENT_DIR = "CurrentDir";
        public const string PORTAL_DATA_SEARCH_TEXT = "SearchText";

        //TakePhoto:
        public const string CAMERA_LAST_FLASH_MODE_KEY = "CameraFlashMode";


        //job tab:
        public const string JOB_TAB_CURRENT_INDEX_KEY = "JobTabCurrentIndex";
        public const string JOB_TAB_CURRENT_INDEX_TEMPLATE = "JobTabCurrentTemplate";
        public const string JOB_TAB_CURRENT_INDEX_JOBID = "JobTabCurrentJobID";

        //non job tab:
        public const string NONJOB_TAB_CURRENT_INDEX_KEY = "NonJobTabCurrentIndex";
        /// <summary>
        /// The NONJOB_TAB keys use different text from the JOB_TAB keys, so where both sets go into
        /// one store the job and non-job tabs keep separate index, template and job ID entries.
        /// </summary>
        public const string NONJOB_TAB_CURRENT_INDEX_TEMPLATE = "NonJobTabCurrentTemplate";
        public const string NONJOB_TAB_CURRENT_INDEX_JOBID = "NonJobTabCurrentJobID";

        //Signature
        public const string SKETCH_COLOUR = "Sketch.Colour";
        public const string SKETCH_WIDTH = "Sketch.Width";

        //Task Survey
        public const string TASK_SURVEY_CURRENT_MODE = "Task.Survey.Current.Mode";
    }
}
