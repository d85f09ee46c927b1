/*
 * Diagnostic screen with three buttons that dump stored data into one scrolling text view. One
 * button lists every key and value in the default shared preferences and in a second named
 * preferences file. Another lists every application setting and then checks the FileServerPort
 * entry. The third runs a SQLite WAL checkpoint on the system database and shows the result. The
 * first two also write what they list to a fresh text file in the log folder.
 */
using Android.App;
using System;
using System.Linq;
using IO = System.IO;
using Android.OS;
using Android.Widget;
using Android.Preferences;
using Android.Content;
using Java.Lang;
using Android.Text;
using Android.Util;
using Aldator.Connect.Common;
using Android.Content.PM;
using System.Data;

namespace Aldator.ConnectMobile4.Support
{
    [Activity(Label = "Display Activity")]
    public class DisplayActivity : BaseActivity
    {
        #region private fields
        TextView tvtext;
        Button b1;
        Button b2;
        Button b3;
        #endregion

        #region protected methods
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Create your application here
            SetContentView(Resource.Layout.PreferencesLayout);

            this.tvtext = FindViewById<TextView>(Resource.Id.prefs);
            // The scrolling movement method lets the text view scroll its content, and horizontal
            // scrolling keeps long lines from wrapping.
            tvtext.MovementMethod = new Android.Text.Method.ScrollingMovementMethod();
            tvtext.SetHorizontallyScrolling(true);

            this.b1 = FindViewById<Button>(Resource.Id.LoadPreferences);
            b1.Click += (object sender, EventArgs e) =>
            {
                ShowPreferences();
            };
            this.b2 = FindViewById<Button>(Resource.Id.ShowSettings);
            b2.Click += (object sender, EventArgs e) =>
            {
                ShowSettings();
            };
            this.b3 = FindViewById<Button>(Resource.Id.Misc);
            b3.Click += (object sender, EventArgs e) =>
            {
                Checkpoint();
            };
        }
        #endregion

        #region private methods
        void ShowPreferences()
        {
            tvtext.Text = "";
            string message = "";

            string filePath = TSetupBase.Dirs.LogFolder + "/preferences.txt";

            // The old file is deleted first, so even though the writer opens in append mode, each
            // run starts with an empty file.
            if (IO.File.Exists(filePath)) IO.File.Delete(filePath);
            IO.TextWriter tw = new IO.StreamWriter(filePath, true);

            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            tw.WriteLine("DefaultSharedPreferences");
            // Each entry is written as "key: value" both to the screen and to the file; the
            // heading line goes to the file only.
            foreach (var pref in prefs.All)
            {
                message = $"{pref.Key}: {pref.Value}";
                tvtext.Append(message + System.Environment.NewLine);
                tw.WriteLine(message);
            }
            tvtext.Append(System.Environment.NewLine);
            tw.WriteLine("");

            tw.WriteLine("CMFORANDROID_PREFERENCES");
            prefs = GetSharedPreferences("CMFORANDROID_PREFERENCES", FileCreationMode.Private);
            foreach (var pref in prefs.All)
            {
                message = $"{pref.Key}: {pref.Value}";
                tvtext.Append(message + System.Environment.NewLine);
                tw.WriteLine(message);
            }

            // Closing flushes the buffered lines to the file.
            tw.Close();
            tw.Dispose();
        }
        #endregion


        void ShowSettings()
        {
            tvtext.Text = "";
            string message = "";

            string filePath = TSetupBase.Dirs.LogFolder + "/settings.txt";

            if (IO.File.Exists(filePath)) IO.File.Delete(filePath);
            IO.TextWriter tw = new IO.StreamWriter(filePath, true);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("All Settings");

            // Every setting is listed as name=value in the file and on screen; the text view was
            // cleared first, so only this run's output shows.
            var settings = Aldator.Connect.Common.Settings.GetSettings("ShowSettings");
            foreach (Setting setting in settings.AllSettings)
            {
                message = setting.SettingName + "=" + setting.SettingValue;
                sb.AppendLine(message);
                tw.WriteLine(message);
                tvtext.Append(message + System.Environment.NewLine);
            }
            sb.AppendLine("");
            tw.WriteLine("");

            //Port
            var settingName = "FileServerPort";
            message = "Setting: " + settingName;
            sb.AppendLine(message);
            tw.WriteLine(message + System.Environment.NewLine);

            // Matches the setting name case-insensitively, so "fileserverport" and
            // "FileServerPort" both count. The lines below about this setting go to the file and
            // the builder, not to the text view.
            var settingList = settings.AllSettings.Where(s => s.SettingName.ToLower() == settingName.ToLower()).ToList();
            if (settingList.Count == 1)
            {
                message = settingName + " found OK with value of [" + settingList[0].SettingValue + "]";
                sb.AppendLine(message);
                tw.WriteLine(message + System.Environment.NewLine);

                // An entry that exists but is empty adds a note that the user's server port is
                // used instead.
                if (settingList[0].SettingValue == "")
                {
                    message = "But because not set, " + TSetupBase.User.ServerPort + " used instead";
                    sb.AppendLine(message);
                    tw.WriteLine(message + System.Environment.NewLine);
                }
            }
            else if (settingList.Count > 1)
            {
                // With two or more matches the first one's value is reported; with none, nothing
                // is written for this setting.
                message = "There are [" + settingList.Count.ToString() + "] entries of the setting [" + settingName + "]. Using first item with value of [" + settingList[0].SettingValue + "]";
                sb.AppendLine(message);
                tw.WriteLine(message + System.Environment.NewLine);
            }

            tw.Close();
            tw.Dispose();
        }

        void Checkpoint()
        {
            var sql = "PRAGMA wal_checkpoint";
            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            // A null table or a table with no rows leaves the text view unchanged.
            if (dt != null && dt.Rows.Count > 0)
            {
                var col1val = dt.Rows[0][0].ToString();
                var col2val = dt.Rows[0][1].ToString();
                var col3val = dt.Rows[0][2].ToString();
                string msg = "col1: " + col1val + ", col2: " + col2val + ", col3: " + col3val + System.Environment.NewLine;
                tvtext.Append("WAL info: " + msg);
            }
        }
    }
}
