using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;

using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Stock;
using Aldator.Connect.JobLibrary.Stock.Products;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.NotUsed;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin.NTSDData;
using Aldator.Connect.JobLibrary.Stock.Transfer;

namespace Aldator.Connect.JobLibrary.Stock.StockNotUsed
{
    /// <summary>
    /// List of PartNotUsed items
    /// </summary>
    public class PartNotUsedList: List<PartNotUsed>
    {
        #region Database

        internal const string SELECT_FROM_DB =  "SELECT " +
                                                      "P_Id, " +
                                                      "JobID," +
                                                      "JobNo," +
                                                      "JobDescription," +
                                                      "OrderNo," +
                                                      "LineNo ," +
                                                      "CollectionRef," +
                                                      "ProductCode," +
                                                      "ProductDescription," +
                                                      "supplier," +
                                                      "supplierref," +
                                                      "QtyNotUsed," +
                                                      "QtyKept," +
                                                      "QtyScrapped, " +
                                                      "QtyToReturn," +
                                                      "QtyPickedUp," +
                                                      "QtyUsed," +
                                                      "QtyUsedTemp, " +
                                                      "ClientID, " +
                                                      "outcome, " +
                                                      "confirmed, " +
                                                      "tobetransferred, " +
                                                      "topickupaftertransfer, " +
                                                      "location " +
                                                " from stocknotused";

        /// <summary>
        /// Default constructor
        /// </summary>
        public PartNotUsedList()
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public PartNotUsedList(IEnumerable<PartNotUsed> list)
            : base(list)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public PartNotUsedList(XmlElement xmlData)
        {
            XmlNode stocknotused = XMLFuncs.FindNodeNonRecursive("stocknotused", xmlData);
            if (stocknotused == null)
                return;

            XmlNode items = XMLFuncs.FindNodeNonRecursive("items", stocknotused);
            if (items == null)
                return;

            List<XmlNode> itemNodes = XMLFuncs.FindNodes("item", items);
            PartNotUsed item;
            foreach (XmlNode itemNode in itemNodes)
            {
                item = new PartNotUsed(itemNode);
                base.Add(item);
            }
        }

        /// <summary>
        /// Parses the whole server payload before clearing the table, so a parse failure raises
        /// before the delete and the existing rows stay. A failure while saving still leaves the
        /// table partly filled.
        /// </summary>
        public static void RecreateDBFromServerXML(XmlElement xmlData)
        {
            try
            {
                PartNotUsedList parts = new PartNotUsedList(xmlData);
                // Everything is deleted, not only this user's location, so the table afterwards
                // holds exactly what the server sent.
                ClearStockNotUsed();
                parts.SaveToDatabase();
            }
            catch(Exception e)
            {
                AlertHandler.SendAlert(5658, "A problem occurred resetting the stock not used table from the server xml", e);
            }
        }

        /// <summary>
        /// Clears the stocknotused table
        /// </summary>
        public static void ClearStockNotUsed()
        {
            string sql = "DELETE from stocknotused";

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

        }

        public static void AddTransferedStockFromServerXML(XmlElement xmlData)
        {
            try
            {
                PartNotUsedList parts = new PartNotUsedList(xmlData);
                // Transferred stock is flagged so that it stays hidden until it is picked up;
                // RemoveTransferredPartsAwaitingPickUp filters on this flag.
                parts.ForEach(p => p.OtherData.ToPickUpAfterTransfer = true);
                parts.SaveToDatabase();
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(5980, "A problem occurred saving transferred stock not used table from the server xml", e);
            }
        }

        /// <summary>
        /// Saves all the items in the list to the database. If it already exists it is updated.
        /// </summary>
        public void SaveToDatabase()
        {
            foreach (PartNotUsed item in this)
            {
                item.SaveToDatabase();
            }
        }

        /// <summary>
        /// Find parts in this list whose jobId is the parent of one of the new projects in the list
        /// Update these parts so that they're attached to the project rather than the parent job
        /// </summary>
        public static void UpdateJobIDForNewProjects(List<JobDetails> jobs)
        {
            foreach (JobDetails job in jobs)
            {
                UpdateJobIDForNewProject(job);
            }
        }

        /// <summary>
        /// Moves every stocknotused row from the project's parent job to the project. A job with
        /// ProjectParentJobID of zero or less is skipped. Errors are reported per job, so the
        /// remaining jobs in the list are still processed.
        /// </summary>
        private static void UpdateJobIDForNewProject(JobDetails job)
        {
            try
            {
                if (job.ProjectParentJobID <= 0)
                    return;//job not a project

                StringBuilder sql = new StringBuilder();

                sql.Append("UPDATE stocknotused SET JobID = ");
                sql.Append(job.JobID.ToString());
                sql.Append(" WHERE JobID = ");
                sql.Append(job.ProjectParentJobID.ToString());
                sql.Append(";");

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql.ToString());
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6789, "A problem occurred in UpdateJobIDForNewProject for jobid [" + job.JobID.ToString() + "]", ex);
            }
        }

        /// <summary>
        /// Populates the list with the items in the database taht need to be transfered to the mobile device
        /// </summary>
        public void PopulateFromDBDepotReservedOnly()
        {
            string sql = "SELECT " +
                                                      "P_Id, " +
                                                      "JobID," +
                                                      "JobNo," +
                                                      "JobDescription," +
                                                      "OrderNo," +
                                                      "LineNo ," +
                                                      "CollectionRef," +
                                                      "ProductCode," +
                                                      "ProductDescription," +
                                                      "supplier," +
                                                      "supplierref," +
                                                      "QtyNotUsed," +
                                                      "QtyKept," +
                                                      "QtyScrapped, " +
                                                      "QtyToReturn," +
                                                      "QtyPickedUp," +
                                                      "QtyUsed," +
                                                      "QtyUsedTemp, " +
                                                      "ClientID, " +
                                                      "outcome, " +
                                                      "confirmed, " +
                                                      "tobetransferred, " +
                                                      "topickupaftertransfer, " +
                                                      "location " +
                                                " from stocknotused " +
                                                "WHERE outcome = 'pendingtransfer'";

            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            foreach (DataRow dr in dt.Rows)
            {
                base.Add(new PartNotUsed(dr));
            }
        }

        /// <summary>
        /// Populates the list with the items in the database taht need to be transfered to the mobile device
        /// </summary>
        public void PopulateFromDBDepotOnly()
        {
            #region check a depot exists

            List<string> depotLocationIds = TStockProductsManager.GetAllDepotLocations()
                .Select(l => l.ID.ToString()).ToList();

            base.Clear();
            if (depotLocationIds.Count == 0)
                return;

            #endregion

            string sql = "SELECT " +
                                                      "P_Id, " +
                                                      "JobID," +
                                                      "JobNo," +
                                                      "JobDescription," +
                                                      "OrderNo," +
                                                      "LineNo ," +
                                                      "CollectionRef," +
                                                      "ProductCode," +
                                                      "ProductDescription," +
                                                      "supplier," +
                                                      "supplierref," +
                                                      "QtyNotUsed," +
                                                      "QtyKept," +
                                                      "QtyScrapped, " +
                                                      "QtyToReturn," +
                                                      "QtyPickedUp," +
                                                      "QtyUsed," +
                                                      "QtyUsedTemp, " +
                                                      "ClientID, " +
                                                      "outcome, " +
                                                      "confirmed, " +
                                                      "tobetransferred, " +
                                                      "topickupaftertransfer, " +
                                                      "location " +
                                                " from stocknotused "+
                                                "WHERE orderno = 'transfer'";


            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            foreach (DataRow dr in dt.Rows)
            {
                base.Add(new PartNotUsed(dr));
            }
        }

        /// <summary>
        /// Populates the list with the items in the database
        /// </summary>
        public void PopulateFromDB()
        {
            base.Clear();

            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SELECT_FROM_DB);
            foreach (DataRow dr in dt.Rows)
            {
                base.Add(new PartNotUsed(dr));
            }
        }

        /// <summary>
        /// Populates the list with the items in the database that have the given jobID
        /// </summary>
        /// <param name="jobId">The jobID to populate the parts</param>
        public void PopulateFromDB(int jobId)
        {
            base.Clear();
            string sql = SELECT_FROM_DB + " WHERE JobID = " + DatabaseSQLite.Sanitize(jobId);

            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            foreach (DataRow dr in dt.Rows)
            {
                base.Add(new PartNotUsed(dr));
            }
        }

        /// <summary>
        /// Updates the stock not used table with data from the server
        /// </summary>
        /// <param name="itemsNode">xml node data</param>
        public static void UpdateFromServer(XmlNode itemsNode)
        {
            PartNotUsed part;
            XmlNode resultsNode = XMLFuncs.FindNodeNonRecursive("results", itemsNode);
            List<XmlNode> partNodes = XMLFuncs.FindNodesNonRecursive("row", resultsNode);
            List<PartNotUsed> allPartsFromServer = new List<PartNotUsed>();

            string userstocklocation = TStockProductsManager.GetUsersStockLocation();

            // Rows for any location other than the user's are deleted first. Depot rows are then
            // rebuilt only from this server response.
            ClearAllDepotData(userstocklocation);

            #region existing parts

            //create list of parts at the depot already on the db (these create no parts additions, just update to reset the page) they will arrive in the update directly after the add
            PartNotUsedList existingParts = new PartNotUsedList();
            // This snapshot is taken after the depot rows are cleared. It therefore holds only
            // parts at the user's own location, and is used to avoid overwriting local rows that
            // already exist.
            existingParts.PopulateFromDB();
            #endregion

            foreach (XmlNode partNode in partNodes)
            {
                part = new PartNotUsed(partNode);

                #region depot parts
                // Parts at other locations (depots) are always saved. They are not added to
                // allPartsFromServer, so the delete below, which only touches the user's location,
                // never removes them.
                if (part.OtherData.Location.ToLower() != userstocklocation.ToLower())
                {
                    part.SaveToDatabase();
                    continue;
                }

                // A part at the user's location is saved only if its LineID is not already on the
                // device. This keeps local edits to existing rows, while the part is still
                // recorded as present on the server.
                if (existingParts.Count(c=> c.IdentityData.LineID == part.IdentityData.LineID) == 0)
                {
                    part.SaveToDatabase();
                }

                // Every user-location part the server returned is collected here, whether it was
                // saved or not, so that the delete below keeps it.
                allPartsFromServer.Add(part);
                #endregion
            }

            #region delete where not in list returned from server

            // This deletes the user's rows whose clientid the server did not return. If the server
            // returned none, the NOT IN clause is left out and every row at the user's location is
            // deleted. For example, with LineIDs a and b returned the condition becomes: AND
            // clientid NOT IN('a','b').
            string sql = "DELETE FROM stocknotused WHERE location = '" + DatabaseSQLite.Sanitize(userstocklocation) + "'";
            if (allPartsFromServer.Count > 0)
            {
                sql +=" AND clientid NOT IN(";
                for (int i = 0; i < allPartsFromServer.Count; i++)
                {
                    sql += "'" + DatabaseSQLite.Sanitize(allPartsFromServer[i].IdentityData.LineID) + "'";

                    if (i != allPartsFromServer.Count - 1)
                        sql += ",";
                }
                sql += ")";
            }
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            #endregion
        }

        /// <summary>
        /// Deletes rows where location differs from the given location. The user's own stock
        /// location is kept, and all depot rows are removed.
        /// </summary>
        private static void ClearAllDepotData(string stockLocation)
        {
            string sql = "DELETE FROM stocknotused WHERE location != '" + DatabaseSQLite.Sanitize(stockLocation) + "'";
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }
        
        /// <summary>
        /// Sends a message to the server telling it to syncronise its stock not used for this user with this one
        /// </summary>
        public static void ResetDBFromServer(bool showMessageIfPutInQueue)
        {
            // Servers older than 1.1.4.1133 are skipped entirely, and nothing is sent or queued
            // for them.
            if (TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, new Version(1, 1, 4, 1133)))
            {
                return;
            }

            // When new stock and data transfer is enabled, this method does nothing. That path
            // refreshes through the All message sent on job close instead.
            if (!TSetupBase.IsNewStockAndDataTransferEnabled())
            {
                Reset re = new Reset();

                //attempt to send the message a maximum of 5 times
                int attempts = 5;
                int count = 0;
                bool wasSentSuccesfully = false;
                // Each loop pass calls SendMessage with true. A Successful status ends the loop.
                // After five passes without it, the message is queued below instead.
                while (count < attempts)
                {
                    count++;
                    ServerResponseData m = re.SendMessage("Resetting Stock Not Used", true);
                    if (m.ResponseData.ResponseStatus == CommunicationStatus.Successful)
                    {
                        wasSentSuccesfully = true;
                        break;
                    }
                }

                //send message into queue
                if (!wasSentSuccesfully)
                {
                    Log.WriteLog("Sending stock.notused.reset in queue, could not send succesfully after 5 attempts", ELogType.LOG_ERROR);
                    if (showMessageIfPutInQueue)
                    { 
                        MessageBox.Show("Unable to reset stocknotused now. It will be done automatically later.", "Could not reset now");
                    }
                    // Passing false queues the message for later delivery rather than sending it
                    // now.
                    re.SendMessage("Resetting Stock Not Used", false);//put in queue
                }
            }
        }

        /// <summary>
        /// Removes all the parts in this list from the database
        /// </summary>
        public void RemoveFromDatabase()
        {
            foreach (PartNotUsed item in this)
            {
                item.RemoveFromDatabase();
            }
        }

        /// <summary>
        /// If the old job was a project (or was an job transfer project), this method will update the parts to now be associated with the confirmed job
        /// </summary>
        public static void ProcessWhenJobUnassigned(XmlElement cData, int newJobId)
        {
            try
            {
                // An oldjobid element takes priority. The rows are moved to the new job and the
                // "is not assigned to" text check is skipped.
                XmlNode oldjobid = XMLFuncs.FindNode("oldjobid", cData);
                if (oldjobid != null)
                {
                    //possibility parent job was changed to a project

                    ProcessWhenJobBecomesAProject(newJobId, oldjobid.InnerText.ToInt());
                    return;
                }

                // possibility that the job has now been given back and the user was transfering stock from it when the job was taken from the user

                if(cData.InnerText.ToLower().Contains("is not assigned to"))
                {
                    StockTransferMethods.ProcessWhenJobUnassignedConfirmed(newJobId);

                }

            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5837, "A problem occurred checking whether partsnotused jobid needs updating when a job has been unassigned", ex);
            }
        }

        /// <summary>
        /// Take all the parts for the old job id and changes them to the new (job) job id
        /// </summary>
        private static void ProcessWhenJobBecomesAProject(int newJobId, int oldJobId)
        {
            string sql = "UPDATE stocknotused SET JobID = " + DatabaseSQLite.Sanitize(newJobId) + " where JobID = " + DatabaseSQLite.Sanitize(oldJobId);
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }

        /// <summary>
        /// Checks whether all the parts in this list are valid
        /// </summary>
        /// <returns>True if all the parts are specified</returns>
        public bool IsDataValid()
        {
            foreach (PartNotUsed item in this)
            {
                if (!item.OtherData.Confirmed)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Get the number of parts that still need to be confirmed by the user
        /// </summary>
        public int GetNoOfPartsToConfirm()
        {
            int count = 0;
            foreach (PartNotUsed part in this)
            {
                if (!part.OtherData.Confirmed && part.QuantityData.GetQuantityStillToAssignWithTempValues() > 0)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Sorts all the parts in the list by their item description.
        /// </summary>
        private void SortByItemDescription()
        {
            // Insertion sort into a new list. Scanning from the end, each item goes after the last
            // entry whose description is strictly smaller. Equal descriptions therefore land
            // before existing equal ones, so among equal descriptions the original order is
            // reversed. For example, B1 then B2 gives B2, B1. String.Compare is culture-sensitive.
            if (this.Count == 0)
                return;

            //create list to store sorted items
            PartNotUsedList sortedList = new PartNotUsedList();
            sortedList.Add(this[0]);

            int position;
            for (int i = 1; i < this.Count; i++)
            {
                position = 0;
                for (int j = sortedList.Count - 1; j >= 0; j--)
                {
                    if (String.Compare(this[i].ItemData.Description, sortedList[j].ItemData.Description) > 0)
                    {
                        //item description is greater - insert it after this one
                        position = j + 1;
                        break;
                    }
                }

                sortedList.Insert(position, this[i]);
            }

            //copy list back to this
            this.Clear();
            foreach (PartNotUsed item in sortedList)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// Sorts all the parts in the list for the purposes of display. Parts will be grouped by their job number and
        /// then each group will be sorted by the item description
        /// </summary>
        public void SortForUnusedDisplay()
        {
            // The list must not be empty here: SortByJobNo reads element 0 of the dictionary
            // without checking.
            if (this.Count == 0)
                return;

            //sort by job ID
            Dictionary<string, PartNotUsedList> sortedByJob = this.SortByJob();

            //sort the jobs by job number
            List<PartNotUsedList> allSortedByJobAndJobNo = SortByJobNo(sortedByJob);


            //sort by item description
            foreach (PartNotUsedList list in allSortedByJobAndJobNo)
            {
                list.SortByItemDescription();
            }

            //copy all the sorted items to this list
            this.Clear();
            foreach (PartNotUsedList list in allSortedByJobAndJobNo)
            {
                this.AddRange(list);
            }
        }

        /// <summary>
        /// Insertion sort over the keys from SortByJob. An item goes after the last kept key that
        /// is greater than it, which gives descending order by job number. For example, keys 1, 3,
        /// 2 give 3, 2, 1. Keys and lists are inserted at the same position so that they stay
        /// paired. The caller must supply at least one entry.
        /// </summary>
        private List<PartNotUsedList> SortByJobNo(Dictionary<string, PartNotUsedList> sortedByJob)
        {
            List<PartNotUsedList> sortedByJobNoList = new List<PartNotUsedList>();
            List<string> partJobNos = new List<string>();

            sortedByJobNoList.Add((sortedByJob).Values.ElementAt(0));
            partJobNos.Add((sortedByJob).Keys.ElementAt(0));
            
            int position;
            for (int i = 1; i < (sortedByJob).Count; i++)
            {
                position = 0;
                for (int j = (partJobNos).Count-1; j >= 0; j--)
                {
                    if (String.Compare((sortedByJob).Keys.ElementAt(i), partJobNos[j]) < 0)
                    {
                        //job number is less - insert it after this one
                        position = j + 1;
                        break;
                    }
                }
                (partJobNos).Insert(position, (sortedByJob).Keys.ElementAt(i));
                (sortedByJobNoList).Insert(position, (sortedByJob).Values.ElementAt(i));
            }
            return sortedByJobNoList;
        }

        /// <summary>
        /// Sorts the parts in this list into groups by jobId
        /// </summary>
        /// <returns>A list of PartNotUsedLists where each list represents the parts that belong to the same job</returns>
        private Dictionary<string, PartNotUsedList> SortByJob()
        {
            // Groups parts by JobID, and the index in partJobIds matches the index in the
            // dictionary values. That pairing relies on Dictionary enumerating in insertion order,
            // which holds while nothing is removed. The key is JobNo, or JobID when JobNo is
            // empty.
            Dictionary<string, PartNotUsedList> sortedByJob = new Dictionary<string, PartNotUsedList>();
            List<int> partJobIds = new List<int>();
            int index;

            foreach (PartNotUsed part in this)
            {
                if (partJobIds.Contains(part.JobData.JobID))
                    index = partJobIds.IndexOf(part.JobData.JobID);
                else if (sortedByJob.ContainsKey(part.JobData.JobNo == "" ? part.JobData.JobID.ToString() : part.JobData.JobNo))
                {
                    //a group with the same job number already exists - add the part to it
                    sortedByJob[part.JobData.JobNo == "" ? part.JobData.JobID.ToString() : part.JobData.JobNo].Add(part);
                    continue;
                }
                else
                {
                    //add a new list to the list of lists
                    sortedByJob.Add(part.JobData.JobNo == "" ? part.JobData.JobID.ToString() : part.JobData.JobNo, new PartNotUsedList());
                    partJobIds.Add(part.JobData.JobID);

                    //get the index of the parts jobId
                    index = partJobIds.IndexOf(part.JobData.JobID);
                }

                //add the part to the subset
                (sortedByJob).Values.ElementAt(index).Add(part);
            }

            return sortedByJob;
        }

        /// <summary>
        /// Remove any parts that have not been given a qty to return. This method assumes that no parts with temporary
        /// values have already been stored and so uses the temporary values in its check
        /// </summary>
        public void SelectReturnedItemsToSendToServer()
        {
            // These filters walk backwards so that RemoveAt does not shift the indices still to be
            // visited.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (!this[i].OtherData.SendToServerReturn)
                {
                    this.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Remove any parts that do not have a returned set. This method assumes that no parts with temporary
        /// values have already been stored and so uses the temporary values in its check
        /// </summary>
        public void SelectNonReturnItemsToSendToTheServer()
        {
            PartNotUsedQuantities quantities;
            for (int i = this.Count - 1; i >= 0; i--)
            {
                quantities = this[i].QuantityData;
                // A part is kept if any temporary quantity is positive. Zero and negative values
                // both count as nothing assigned.
                if (quantities.TempQtyKept <= 0 &&
                    quantities.TempQtyScrapped <= 0 &&
                    quantities.TempQtyToReturn <= 0 &&
                    quantities.TempQtyUsed <= 0)
                {
                    this.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Checks whether all the parts in this list are from the same supplier
        /// </summary>
        /// <returns>True if all the parts in this list are from the same supplier</returns>
        public bool HasOnlyOneSupplier()
        {
            // Supplier comparison ignores case. An empty list or a single part always counts as
            // one supplier.
            if (this.Count < 2)
                return true;

            string supplier = this[0].ItemData.Supplier.ToLower();

            for (int i = 1; i < this.Count; i++)
            {
                if (this[i].ItemData.Supplier.ToLower() != supplier)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a list of suppliers for the parts in this list (no duplicates)
        /// </summary>
        public List<string> GetAllSuppliers()
        {
            // Unlike HasOnlyOneSupplier, this duplicate check is case-sensitive, so "Acme" and
            // "acme" are both listed.
            List<string> suppliers = new List<string>();

            foreach (PartNotUsed item in this)
            {
                if (!suppliers.Contains(item.ItemData.Supplier))
                    suppliers.Add(item.ItemData.Supplier);
            }

            return suppliers;
        }

        /// <summary>
        /// Remove parts from this list whose supplier is different from the specified supplier
        /// </summary>
        public void RemovePartsNotFromGivenSupplier(string supplier)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].ItemData.Supplier.ToLower() != supplier.ToLower())
                    this.RemoveAt(i);
            }
        }

        /// <summary>
        /// Remove parts from this list when any available stock has already been assigned
        /// </summary>
        public void RemovePartsWhoseAvailableQtyIs0()
        {
            PartNotUsedQuantities quantities;
            for (int i = this.Count - 1; i >= 0; i--)
            {
                quantities = this[i].QuantityData;
                // Only an exact zero removes a part. A negative remainder, where the temporary
                // used quantity exceeds what is still to assign, keeps the part in the list.
                if (quantities.GetQuantityStillToAssign() - quantities.TempQtyUsed == 0)
                    this.RemoveAt(i);
            }
        }

        /// <summary>
        /// Removes any parts that have been transfered but yet to be picked up
        /// </summary>
        public void RemoveTransferredPartsAwaitingPickUp()
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].OtherData.ToPickUpAfterTransfer)
                {
                    this.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes all items that are not kept on a mobile device (belong to a depot)
        /// </summary>
        public void RemovePartsAtDepotLocations()
        {
            string userStockLocation = TStockProductsManager.GetUsersStockLocation();
            for (int i = this.Count - 1; i >= 0; i--)
            {
                // This comparison is case-sensitive, while UpdateFromServer compares locations
                // ignoring case.
                if (this[i].OtherData.Location != userStockLocation)
                {
                    this.RemoveAt(i);
                }
            }
        }

        public void RemovePartsToBeReturned()
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].OtherData.Outcome.ToLower() == PartNotUsedOtherData.RETURN_OUTCOME.ToLower())
                {
                    this.RemoveAt(i);
                }
            }
        }

        public void RemovePartsNotToBeReturned()
        {           
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].OtherData.Outcome.ToLower() != PartNotUsedOtherData.RETURN_OUTCOME.ToLower())
                {
                    this.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Get a list of parts that have been marked as kept, scrapped or returned.
        /// </summary>
        /// <returns>A list of parts that have been marked as kept, scrapped or returned</returns>
        public PartNotUsedList GetChangedParts()
        {
            PartNotUsedList changedParts = new PartNotUsedList();
            foreach (PartNotUsed part in this)
            {
                // TempQtyUsed is not considered here. A part that only has used quantity is not
                // counted as changed.
                if (part.QuantityData.TempQtyKept > 0 || part.QuantityData.TempQtyScrapped > 0 || part.QuantityData.TempQtyToReturn > 0)
                {
                    changedParts.Add(part);
                }
            }
            return changedParts;
        }

        public List<PartNotUsed> Validate()
        {
            List<PartNotUsed> invalidData = new List<PartNotUsed>();
            foreach (PartNotUsed part in this)
            {
                if (!part.IsPartValid())
                    invalidData.Add(part);
            }

            return invalidData;
        }

        /// <summary>
        /// Send the parts marked as used on a job to the server
        /// </summary>
        public void SendPartsToServerOnJobClose()
        {
            //Select all the parts that need to be used
            SelectNonReturnItemsToSendToTheServer();
            if (this.Count == 0)
                return;

            //Send parts to the server
            Allocated stock = new Allocated(this, true);
            // The temporary quantities must still be in place here, because the Allocated message
            // is built from this list before they are merged into the stored totals.
            stock.SendMessage("Sending used stock on job close", false);

            if (TSetupBase.IsNewStockAndDataTransferEnabled())
            {
                All nTSDAll = new All();
                nTSDAll.SendMessage("Resetting data", false);             
            }

            //Update parts on device to account for any changes made on confirmation
            foreach (PartNotUsed part in this)
            {
                // SetAsToBeReturned is called before the merge, while TempQtyToReturn still holds
                // this job's value.
                if (part.QuantityData.TempQtyToReturn > 0)
                {
                    part.SetAsToBeReturned();
                }

                // Temporary values are added into the stored totals. Only TempQtyUsed is zeroed
                // here; the other temporary values are left on the object as they are.
                part.QuantityData.QtyKept += part.QuantityData.TempQtyKept;
                part.QuantityData.QtyToReturn += part.QuantityData.TempQtyToReturn;
                part.QuantityData.QtyScrapped += part.QuantityData.TempQtyScrapped;
                part.QuantityData.QtyUsed += part.QuantityData.TempQtyUsed;

                part.QuantityData.TempQtyUsed = 0;

                //Delete parts that have been fully allocated
                if (part.QuantityData.GetQuantityStillToAssign() == 0)
                    part.DeleteFromDatabase();
                else
                    part.SaveToDatabase();
            }

            // After sending, the list is emptied, so it cannot be used for anything else
            // afterwards.
            base.Clear();
        }

        /// <summary>
        /// Get the data in an xml format for this list
        /// </summary>
        /// <param name="xStockItems">Node to append this xml to</param>
        /// <param name="xDoc">Xml document that is being used to generate the xml data</param>
        /// <param name="includeTempUsed">The mobile device is allocated used stock ahead on used jobs so this should only be set for used jobs</param>
        public void GetServerXml(XmlNode xStockItems, XmlDocument xDoc, bool includeTempUsed)
        {
            foreach (PartNotUsed item in this)
            {
                XmlElement xItem = xDoc.CreateElement("item");
                xStockItems.AppendChild(xItem);

                XmlElement xOrderNo = xDoc.CreateElement("orderno");
                xOrderNo.InnerText = item.IdentityData.OrderNo;
                xItem.AppendChild(xOrderNo);

                XmlElement xLineNo = xDoc.CreateElement("lineno");
                xLineNo.InnerText = item.IdentityData.LineNo.ToString();
                xItem.AppendChild(xLineNo);

                XmlElement xCode = xDoc.CreateElement("code");
                xCode.InnerText = item.ItemData.Code;
                xItem.AppendChild(xCode);

                XmlElement xDescription = xDoc.CreateElement("description");
                xDescription.InnerText = item.ItemData.Description;
                xItem.AppendChild(xDescription);

                XmlElement xClientItemId = xDoc.CreateElement("clientitemid");
                xClientItemId.InnerText = item.IdentityData.LineID;
                xItem.AppendChild(xClientItemId);

                XmlElement xUsedQty = xDoc.CreateElement("usedqty");
                // Used quantity is written as zero unless includeTempUsed is set.
                xUsedQty.InnerText = includeTempUsed ? item.QuantityData.TempQtyUsed.ToString() : "0";
                xItem.AppendChild(xUsedQty);
                if (includeTempUsed && item.QuantityData.TempQtyUsed > 0)
                {
                    // Each positive quantity gets a new GUID in N format as its clientitemid.
                    // Calling this twice for the same data therefore produces different ids.
                    XMLFuncs.WriteAttribute(xDoc, xUsedQty, "clientitemid", Guid.NewGuid().ToString("N"));
                }

                XmlElement xkeptQty = xDoc.CreateElement("keptqty");
                xkeptQty.InnerText = item.QuantityData.TempQtyKept.ToString();
                xItem.AppendChild(xkeptQty);
                if (item.QuantityData.TempQtyKept > 0)
                {
                    XMLFuncs.WriteAttribute(xDoc, xkeptQty, "clientitemid", Guid.NewGuid().ToString("N"));
                }

                XmlElement xScrappedQty = xDoc.CreateElement("scrappedqty");
                xScrappedQty.InnerText = item.QuantityData.TempQtyScrapped.ToString();
                xItem.AppendChild(xScrappedQty);
                if (item.QuantityData.TempQtyScrapped > 0)
                {
                    XMLFuncs.WriteAttribute(xDoc, xScrappedQty, "clientitemid", Guid.NewGuid().ToString("N"));
                }

                XmlElement xReturnQty = xDoc.CreateElement("returnqty");
                xReturnQty.InnerText = item.QuantityData.TempQtyToReturn.ToString();
                xItem.AppendChild(xReturnQty);
                if (item.QuantityData.TempQtyToReturn > 0)
                {
                    // Only the return id is kept on the part, so that it can be referred to later.
                    // The ids for kept, scrapped and used quantities are written to the XML only.
                    item.OtherData.TempReturnedItemLineID = Guid.NewGuid().ToString("N");
                    XMLFuncs.WriteAttribute(xDoc, xReturnQty, "clientitemid", item.OtherData.TempReturnedItemLineID);
                }

                XmlElement xUnallocatedQty = xDoc.CreateElement("remainingunallocatedqty");

                // This writes the quantity still unassigned after the temporary values are taken
                // into account, not the stored remainder.
                xUnallocatedQty.InnerText = item.QuantityData.GetQuantityStillToAssignWithTempValues().ToString(); //for new stuff, put in total qty remaining
                
                xItem.AppendChild(xUnallocatedQty);


            }
        }

        public bool IsThereMoreThanOneDepot()
        {
            // Locations are compared exactly as stored, so values that differ only in case count
            // as separate depots.
            var locationsCount = this.Select(d => d.OtherData.Location).Distinct().ToList().Count;
            return locationsCount > 1;
        }

        #endregion
    }
}
