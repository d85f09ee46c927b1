/*
 * Creates Daily, Weekly and Monthly Check jobs on the device when the CreateChecksLocally setting
 * allows it and a template of that name exists. CheckCheckJobs is the entry point. At most once
 * every 30 minutes, unless told to ignore the time, it stores the current time as last checked and
 * runs the daily, weekly and monthly tests in that order. Each test compares the current time with
 * a last processed time kept in shared preferences. It adds a job from the template only if no job
 * of that type is already in the jobs table. UpdateJobDoneFlagIfAppropriate moves the last
 * processed times forward, and ClearAllFields resets all four stored times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Data;
using System.Text;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.Connect.JobLibrary.JobData
{
    public static class CheckJobManager
    {
        const string DAILY_CHECK_NAME = "Daily Check";
        const string WEEKLY_CHECK_NAME = "Weekly Check";
        const string MONTHLY_CHECK_NAME = "Monthly Check";
        const string DT_JOBS_LAST_CHECKED_KEY = "dt.mandatoryjobs.lastchecked";
        const string DT_DAILY_CHECK_PROCESSED_KEY = "dt.dailycheck.lastprocessed";
        const string DT_WEEKLY_CHECK_PROCESSED_KEY = "dt.weeklycheck.lastprocessed";
        const string DT_MONTHLY_CHECK_PROCESSED_KEY = "dt.monthlycheck.lastprocessed";

        /// <summary>
        /// Returns false when the CreateChecksLocally settings group is absent; otherwise returns
        /// its GenerateChecksLocally value, which defaults to false.
        /// </summary>
        public static bool CreateChecksLocally()
        {
            Settings checksTo3P = Settings.GetSettings("CreateChecksLocally");
            if (checksTo3P == null)
            {
                return false;
            }
            return checksTo3P.GetSettingValueBoolean("GenerateChecksLocally", false);            
        }

        /// <summary>
        /// Each check is generated only while a template with exactly that name is in the template
        /// list.
        /// </summary>
        static bool IsDailyCheckTemplatePresent()
        {
            return TemplateList.Contains(DAILY_CHECK_NAME);
        }

        static bool IsWeeklyCheckTemplatePresent()
        {
            return TemplateList.Contains(WEEKLY_CHECK_NAME);
        }

        static bool IsMonthlyCheckTemplatePresent()
        {
            return TemplateList.Contains(MONTHLY_CHECK_NAME);
        }

        /// <summary>
        /// Runs the check with the 30-minute limit in force.
        /// </summary>
        public static void CheckCheckJobs()
        {
            CheckCheckJobs(false);
        }
     

        public static void CheckCheckJobs(bool ignoreTimeCheck)
        {
            try
            {
                bool createChecksLocally = CreateChecksLocally();
                DateTime currentDT = TConverting.GetCurrentDT();
                // This date test holds until DTJobsLastChecked is updated below, and that update
                // happens only when local creation is on; with local creation off, the message is
                // written on every call.
                if (currentDT.Date != DTJobsLastChecked.Date)
                {
                    //This is to aid in problem determination - it will only log out once per day
                    Log.WriteLog("Create checks locally set to [" + createChecksLocally.ToString() + "]", ELogType.Debug);
                }
                if (createChecksLocally)
                {
                    if (currentDT.Date != DTJobsLastChecked.Date)
                    {
                        //This is to aid in problem determination - it will only log out once per day
                        Log.WriteLog("Create checks locally set to [" + createChecksLocally.ToString() + "]", ELogType.Debug);
                    }
                    // The non-short-circuit | evaluates both sides. The time is stored before the
                    // checks run, so a check that throws still waits 30 minutes before it is tried
                    // again. Example: last checked at 09:00 and now 09:31 gives 31 minutes, so the
                    // checks run; at 09:20 they do not. With the default stored time the gap is
                    // very large, so the first call runs them.
                    if ((currentDT - DTJobsLastChecked).TotalMinutes > 30 | ignoreTimeCheck)
                    {
                        DTJobsLastChecked = currentDT;
                        CheckDailyCheck(currentDT);
                        CheckWeeklyCheck(currentDT);
                        CheckMonthlyCheck(currentDT);
                    }
                }
                
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6275, "A problem occurred running CheckCheckJobs", ex, ConnectEnums.AlertType.Warning);
            }
        }

        private static void CheckMonthlyCheck(DateTime currentDT)
        {
            bool monthlyCheckPresent = IsMonthlyCheckTemplatePresent();
            Log.WriteLog("Create checks locally monthlyCheckPresent [" + monthlyCheckPresent.ToString() + "]", ELogType.Debug);
            if (monthlyCheckPresent)
            {
                CreateMonthlyCheckIfRequired(currentDT);
            }
        }

        private static void CheckWeeklyCheck(DateTime currentDT)
        {           
            bool weeklyCheckPresent = IsWeeklyCheckTemplatePresent();
            Log.WriteLog("Create checks locally weeklyCheckPresent [" + weeklyCheckPresent.ToString() + "]", ELogType.Debug);
            if (weeklyCheckPresent)
            {
                CreateWeeklyCheckIfRequired(currentDT);
            }
        }

        /// <summary>
        /// Logs whether the template exists and then hands over to the creation test; the weekly
        /// and monthly versions follow the same pattern.
        /// </summary>
        private static void CheckDailyCheck(DateTime currentDT)
        {
            bool dailyCheckPresent = IsDailyCheckTemplatePresent();
            Log.WriteLog("Create checks locally dailyCheckPresent [" + dailyCheckPresent.ToString() + "]", ELogType.Debug);
            if (dailyCheckPresent)
            {
                CreateDailyCheckIfRequired(currentDT);
            }
        }

        /// <summary>
        /// A monthly check is due when more than 31 days have passed since it was last processed,
        /// or when the calendar month differs. Example: last processed on the last day of one month
        /// and now the first day of the next gives one day but a new month, so a check is due.
        /// Because only Month is compared, the same month a year later qualifies only through the
        /// 31-day test.
        /// </summary>
        static void CreateMonthlyCheckIfRequired(DateTime currentDT)
        {
            bool createCheck = false;
            DateTime lastProcessed = DTMonthlyCheckLastProcessed;
            if ((currentDT - lastProcessed).TotalDays > 31)
            {
                createCheck = true;
            }
            else if (lastProcessed.Month != currentDT.Month)
            {
                createCheck = true;
            }
            if (createCheck)
            {

                // No second monthly job is added while one of that type is still in the database.
                if (!JobList.IsJobOfGivenTypeInDatabase(MONTHLY_CHECK_NAME))
                {
                    AddMonthlyCheckToDatabase();
                }
            }
        }

        /// <summary>
        /// A weekly check is due when it has not been processed today and either today is Monday or
        /// the last processed date falls before the most recent Monday. Example: on a Thursday the
        /// loop walks back three days to Monday. A last processed date on the Sunday before that
        /// Monday makes a check due; one on that Tuesday does not.
        /// </summary>
        static void CreateWeeklyCheckIfRequired(DateTime currentDT)
        {
            DateTime lastProcessed = DTWeeklyCheckLastProcessed;
            //If processed date is less than current date
            if (lastProcessed.Date < currentDT.Date)
            {
                bool createCheck = false;
                if (currentDT.DayOfWeek == DayOfWeek.Monday)
                {
                    createCheck = true;
                }
                else
                {
                    //Work backwards to Monday and see if lastProcessed is earlier            
                    DateTime previousMonday = currentDT;
                    // The loop starts one day back, so it never stops on the current day; Monday
                    // itself is handled above, and the loop ends within six steps.
                    do
                    {
                        previousMonday = previousMonday.AddDays(-1);
                    } while (previousMonday.DayOfWeek != DayOfWeek.Monday);

                    if (lastProcessed.Date < previousMonday.Date)
                    {
                        createCheck = true;
                    }
                }
                if (createCheck && !JobList.IsJobOfGivenTypeInDatabase(WEEKLY_CHECK_NAME))
                {              
                    AddWeeklyCheckToDatabase();                 
                }                
            }
        }
      

        /// <summary>
        /// A daily check is due once per calendar day, since any last processed date before today
        /// qualifies, including the default. The job is added only if no Daily Check with a
        /// positive process order is in the jobs table.
        /// </summary>
        static void CreateDailyCheckIfRequired(DateTime currentDT)
        {
            DateTime lastProcessed = DTDailyCheckLastProcessed;
            Log.WriteLog("Create checks locally DailyCheck last processed [" + lastProcessed.ToString("dd/MMM/yyyy HH:mm") + "]", ELogType.Debug);
            //If processed date is less than current date
            if (lastProcessed.Date < currentDT.Date)
            {                                    
                bool dailyCheckInJobsTable = IsJobOfGivenTypeInDatabase(DAILY_CHECK_NAME);
                Log.WriteLog("Create checks locally dailyCheckInJobsTable: [" + dailyCheckInJobsTable.ToString() + "]", ELogType.Debug);
                if (!dailyCheckInJobsTable)
                {
                    AddDailyCheckToDatabase();
                }
            }
        }

        /// <summary>
        /// Counts a job only if its process order is above zero; rows whose process order reads as
        /// zero or less are ignored.
        /// </summary>
        static bool IsJobOfGivenTypeInDatabase(string jobType)
        {
            return GetProcessOrdersOfJobsOfGivenTypeInDB(jobType).Count(p => p > 0) > 0;
        }

        private static List<int> GetProcessOrdersOfJobsOfGivenTypeInDB(string jobType)
        {
            List<int> processOrders = new List<int>();
            string processOrder;
            foreach (DataRow row in DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, 
                "select processorder from jobs where jobtype = '" + DatabaseSQLite.Sanitize(jobType) + "'").Rows)
            {
                processOrder = row[0].ToString();
                processOrders.Add(processOrder.ToInt(0));
            }
            return processOrders;
        }

        static void AddWeeklyCheckToDatabase()
        {
            AddCheckJobToDatabase(WEEKLY_CHECK_NAME);
        }

        public static void AddDailyCheckToDatabase()
        {
            AddCheckJobToDatabase(DAILY_CHECK_NAME);
        }

        public static void AddMonthlyCheckToDatabase()
        {
            AddCheckJobToDatabase(MONTHLY_CHECK_NAME);
        }
        
        /// <summary>
        /// Builds a job from the named template with a temporary ID and process order 10, then
        /// saves it. Next it rewrites the job's row so that processorder, jobtype, displayjobtype
        /// and title all match, and then forces a refresh of the job details list. Creation is
        /// skipped for one fixed server and user pair.
        /// </summary>
        public static void AddCheckJobToDatabase(string jobType)
        {
            //FOR TESTING PURPOSES
            if (Common.TSetupBase.User.ServerURL == "http://server.example" &&
                Common.TSetupBase.User.UserID == "testuser")
            {
                return;
            }

            try
            {
                Android.Content.Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
                XmlDocument templateDoc = TemplateList.GetTemplateXMLFromDatabase(jobType);
                Job checkJob = new Job();
                checkJob.Template = jobType;
                checkJob.JobID = IDManager.CreateTempJobID();
                bool isCreatedFromTemplate = true;
                TemplateForm templateForm = new TemplateForm(checkJob, isCreatedFromTemplate, null);
                Log.WriteLog("Loading template xml", ELogType.Debug);
                templateForm.LoadXml(templateDoc, context, true,false);               
                checkJob.TemplateForm = templateForm;
                checkJob.ProcessOrder = 10;
                // The row must exist before the UPDATE below, which finds it by the temporary
                // JobID.
                checkJob.SaveJobToDatabase();

                //Update Job Record with various data
                StringBuilder sqlQuery = new StringBuilder();
                sqlQuery.Append("update jobs set ");
                sqlQuery.Append("processorder = " + DatabaseSQLite.Sanitize(checkJob.ProcessOrder) + ",");
                sqlQuery.Append("jobtype = '" + DatabaseSQLite.Sanitize(jobType) + "',");
                sqlQuery.Append("displayjobtype = '" + DatabaseSQLite.Sanitize(jobType) + "',");
                sqlQuery.Append("title = '" + DatabaseSQLite.Sanitize(jobType) + "'");
                sqlQuery.Append(" WHERE id = " + DatabaseSQLite.Sanitize(checkJob.JobID));
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlQuery.ToString());

                JobList.DoUpdateJobDetailsListForced();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6276, "A problem occurred adding a Daily Check to the database.", ex, ConnectEnums.AlertType.Warning);
            }
        }
        
        /// <summary>
        /// Kept in shared preferences, so the 30-minute limit holds across restarts; a missing key
        /// reads as DateTime's default.
        /// </summary>
        static DateTime DTJobsLastChecked
        {
            get
            {
                return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetDateTime(DT_JOBS_LAST_CHECKED_KEY, new DateTime());
            }
            set
            {
                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutDateTime(DT_JOBS_LAST_CHECKED_KEY, value);
            }
        }


        /// <summary>
        /// Set by UpdateJobDoneFlagIfAppropriate when a Daily Check is processed, and read by
        /// CreateDailyCheckIfRequired.
        /// </summary>
        public static DateTime DTDailyCheckLastProcessed
        {
            get
            {
                return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetDateTime(DT_DAILY_CHECK_PROCESSED_KEY, new DateTime());
            }
            set
            {
                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutDateTime(DT_DAILY_CHECK_PROCESSED_KEY, value);
            }
        }

        /// <summary>
        /// Set when a Weekly Check is processed, and compared with today and the previous Monday by
        /// CreateWeeklyCheckIfRequired.
        /// </summary>
        public static DateTime DTWeeklyCheckLastProcessed
        {
            get
            {
                return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetDateTime(DT_WEEKLY_CHECK_PROCESSED_KEY, new DateTime());
            }
            set
            {
                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutDateTime(DT_WEEKLY_CHECK_PROCESSED_KEY, value);
            }
        }

        /// <summary>
        /// Set when a Monthly Check is processed, and compared by day gap and month by
        /// CreateMonthlyCheckIfRequired.
        /// </summary>
        public static DateTime DTMonthlyCheckLastProcessed
        {
            get
            {
                return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetDateTime(DT_MONTHLY_CHECK_PROCESSED_KEY, new DateTime());
            }
            set
            {
                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutDateTime(DT_MONTHLY_CHECK_PROCESSED_KEY, value);
            }
        }

        /// <summary>
        /// Compares the template name, ignoring case, with the three check names and stores dt as
        /// that check's last processed time; other templates are ignored. A null template throws in
        /// ToLower and is reported as a warning.
        /// </summary>
        public static void UpdateJobDoneFlagIfAppropriate(string template, DateTime dt)
        {
            try
            {
                if (template.ToLower() == DAILY_CHECK_NAME.ToLower())
                {                   
                    DTDailyCheckLastProcessed = dt;
                }
                else if (template.ToLower() == WEEKLY_CHECK_NAME.ToLower())
                {                    
                    DTWeeklyCheckLastProcessed = dt;
                }
                else if (template.ToLower() == MONTHLY_CHECK_NAME.ToLower())
                {
                    DTMonthlyCheckLastProcessed = dt;
                    
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6277, "A problem occurred running UpdateJobDoneFlagIfAppropriate", ex, ConnectEnums.AlertType.Warning);
            }
        }

        /// <summary>
        /// Resets all four stored times to the default, so the next CheckCheckJobs run passes the
        /// 30-minute limit and every check is due again, as long as its template exists and no job
        /// of that type is present.
        /// </summary>
        public static void ClearAllFields()
        {
            DTDailyCheckLastProcessed = new DateTime();
            DTWeeklyCheckLastProcessed = new DateTime();          
            DTMonthlyCheckLastProcessed = new DateTime();      
            DTJobsLastChecked = new DateTime();
        }
    }
    
}
