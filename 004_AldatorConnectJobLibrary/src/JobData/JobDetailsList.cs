using System;
using System.Collections.Generic;
using System.Linq;
using Aldator.Connect.Common;
using static Aldator.Connect.Common.TSetupBase;

namespace Aldator.Connect.JobLibrary.JobData
{
    public class JobDetailsList : List<JobDetails>
    {
        public JobDetailsList()
        {

        }

        public JobDetailsList(IEnumerable<JobDetails> seed)
            : base(seed)
        {

        }

        /// <summary>
        /// Returns null when the job is neither in this list nor in the jobs table. Otherwise it
        /// returns the not-done jobs with a larger ProcessOrder, in date order.
        /// </summary>
        public JobDetailsList GetHigherPriorityJobs(int jobId)
        {
            int higherPriority;
            JobDetails job = this.GetByJobID(jobId);
            if (job == null) // perhaps the job is not recieved yet so we must read the data from Database.
            {
                System.Data.DataTable jobResult = DatabaseSQLite.ExecuteQuery(Database.SystemDatabase.ConnectionString, "SELECT processorder FROM jobs WHERE id = " + DatabaseSQLite.Sanitize(jobId));
                if (jobResult.Rows.Count == 0)
                {
                    AlertHandler.SendAlert(5568, "Could not check for a higher priority job than id [" + jobId + "] as there were no job details for that job", 3);
                    return null;
                }
                // A value that does not parse counts as order 0, so every job with a positive
                // order qualifies.
                if (!int.TryParse(jobResult.Rows[0][0].ToString(), out higherPriority))
                {
                    higherPriority = 0;
                }
            }
            else // job is in the system 
            {
                higherPriority = job.ProcessOrder;
            }

            return this.GetJobsWithaHigherProcessingOrder(higherPriority);
        }

        public JobDetailsList GetJobsWithaHigherProcessingOrder(int processingOrder)
        {
            JobDetailsList returnValue = new JobDetailsList(); // add chronological all jobs thet have a higher processing order 

            foreach (JobDetails j in this)
            {
                // "Higher" means a strictly larger ProcessOrder value, so jobs with an equal order
                // are excluded.
                if (j.ProcessOrder > processingOrder)
                {
                    returnValue.AddChronologically(j);
                }
            }

            List<int> donelist = JobMessageManager.GetAllMessages().Where(m => m.MessageType == JobMessageType.Done).Select(j => j.JobID).ToList(); // get all nested done jobs as we do not care about higher priority jobs that are done

            // The scan runs backwards so RemoveAt does not shift entries that have not been
            // checked yet.
            for (int i = returnValue.Count - 1; i >= 0; i--)
            {
                if (donelist.Contains(returnValue[i].JobID))
                {
                    returnValue.RemoveAt(i);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Find job by JobID
        /// </summary>
        public JobDetails GetByJobID(Int32 aJobID)
        {
            foreach (JobDetails current in this)
            {
                if (current.JobID == aJobID)
                {
                    return current;
                }
            }
            return null;
        }

        public List<JobDetailsList> SplitbyProcessOrder()
        {
            List<JobDetailsList> jobslist = new List<JobDetailsList>();
            List<int> orderlist = new List<int>();
            foreach (JobDetails j in this)
            {
                if (!orderlist.Contains(j.ProcessOrder))
                {
                    orderlist.Add(j.ProcessOrder);
                }
            }

            // Groups come out in ascending ProcessOrder. Each group keeps the jobs in their
            // current list order.
            orderlist.Sort();
            for (int k = 0; k < orderlist.Count; k++)
            {
                jobslist.Add(new JobDetailsList());
            }

            foreach (JobDetails j in this)
            {
                // Every ProcessOrder was collected above, so the index is always valid.
                int index = orderlist.IndexOf(j.ProcessOrder);
                jobslist[index].Add(j);
            }

            return jobslist;
        }

        public JobDetailsList GetAllJobsOnGivenDate(DateTime date)
        {
            JobDetailsList returnError = new JobDetailsList();
            foreach (JobDetails j in this)
            {
                if (j.JobPeriods.Count > 0)
                {
                    foreach (var period in j.JobPeriods)
                    {
                        var day = period.ScheduledDT.Date.Date;
                        if (day.CompareTo(date.Date) == 0)
                        {
                            returnError.AddChronologically(j);
                            // Stops after the first matching period so a job is added at most
                            // once.
                            break;
                        }
                    }
                }
                else if (date == new DateTime())
                {
                    returnError.Add(j);
                }
            }                
            return returnError;
        }

        public List<JobDetailsList> SplitbyEarliestDay()
        {
            List<JobDetailsList> jobslist = new List<JobDetailsList>();
            List<DateTime> daylist = new List<DateTime>();
            foreach (JobDetails j in this)
            {
                DateTime day;
                if (j.JobPeriods.GetEarliestJobPeriod() != null)
                {
                    day = j.JobPeriods.GetEarliestJobPeriod().ScheduledDT.Date;
                }
                else
                {
                    day = new DateTime().Date;
                }

                if (!daylist.Contains(day))
                {
                    daylist.Add(day);
                }
            }

            // Groups come out in ascending day order, with undated jobs first under the default
            // date.
            daylist.Sort();
            for (int k = 0; k < daylist.Count; k++)
            {
                jobslist.Add(new JobDetailsList());
            }

            // The day is derived exactly as in the first pass, so IndexOf always finds it and
            // never returns -1.
            foreach (JobDetails j in this)
            {
                DateTime day;
                if (j.JobPeriods.GetEarliestJobPeriod() != null)
                {
                    day = j.JobPeriods.GetEarliestJobPeriod().ScheduledDT.Date;
                }
                else
                {
                    day = new DateTime().Date;
                }
                int index = daylist.IndexOf(day);
                jobslist[index].AddChronologically(j);
            }

            return jobslist;
        }


        /// <summary>
        //  this method split records of jobs info by day
        /// </summary>
        public Dictionary<DateTime, JobDetailsList> SplitbyDay()
        {
            Dictionary<DateTime, JobDetailsList> dayjoblist = new Dictionary<DateTime, JobDetailsList>(); // This will contains series of andriod jobDetailsLists.
            List<DateTime> daylist = new List<DateTime>(); // this holds all the days, the job get splited by it.

            //this section of code is to find all the days to split the jobs by, then it sorts them
            foreach (JobDetails j in this)
            {                
                if (j.JobPeriods.Count > 0)
                {
                    foreach (var period in j.JobPeriods)
                    {
                        var day = period.ScheduledDT.Date;
                        if (!daylist.Contains(day))
                        {
                            daylist.Add(day);
                        }
                    }
                }
                else
                {
                    DateTime day = new DateTime().Date;
                    if (!daylist.Contains(day))
                    {
                        daylist.Add(day);
                    }
                }                
            }

            daylist.Sort();

            // create android jobDetailsList collection for every day in days list
            for (int k = 0; k < daylist.Count; k++) // so splitlists will have same count of jobs to be split by.
            {
                // Keys come from the same period dates used below, so each dictionary lookup in
                // the next loop finds its key.
                dayjoblist.Add(daylist[k], new JobDetailsList());
            }

            // this section of code will split the joblist and put them in chronological order based on the split day
            foreach (JobDetails j in this) // for each jobDetail
            {
                if (j.JobPeriods.Count > 0)
                {
                    // A job is added once for each day it has periods on, so a job with periods on
                    // several days appears in each of those days' lists.
                    foreach (var period in j.JobPeriods)
                    {
                        var day = period.ScheduledDT.Date;
                        if (!dayjoblist[day].Contains(j))
                            dayjoblist[day].AddChronologically(j); // add the jobDetail Chornologically in the correct DateTime area                        
                    }
                }
                else
                {
                    // Jobs with no periods are grouped under the default DateTime date and
                    // appended in list order, not chronologically.
                    dayjoblist[new DateTime().Date].Add(j);
                }
            }
  
            
            return dayjoblist;
        }

        /// <summary>
        /// This is for adding a job details to Job Schedual in chronological order so we could be able to read them fast later on
        /// </summary>
        public void AddChronologically(JobDetails jobDetails)
        {
            DateTime date;
            var p = jobDetails.JobPeriods.GetEarliestJobPeriod();
            // A job with no periods is ordered as the default DateTime date.
            if (p == null)
            {
                date = new DateTime().Date;
            }
            else
            {
                date = p.ScheduledDT;
            }

            
            int insertPosition = 0;

            // Entries with no period never stop this scan, so a dated job goes before the first
            // entry with a later start and after everything else. Because the test is strictly
            // less-than, a job whose start equals an existing one goes after it. An undated job
            // compares as DateTime.MinValue, so it stops at the first dated entry.
            for (; insertPosition < this.Count; insertPosition++)
            {
                if (this[insertPosition].JobPeriods.GetEarliestJobPeriod() != null)
                {
                    var d = this[insertPosition].JobPeriods.GetEarliestJobPeriod().ScheduledDT;
                    if (date < d)
                        break;
                }
            }

            this.Insert(insertPosition, jobDetails);
        }
    }
}
