/*
 * Keeps a job's stock order lines as an in-memory list that is loaded from and saved to the
 * stockorderlines table. It filters, splits and counts those lines for the pick-up, approval and
 * cancellation screens, and sends new orders and cancellations to the server. Database reads and
 * writes take the shared ThreadLockObject monitor, and static flags and caches are shared by every
 * instance. The usual path is: load from the database, narrow the list with the Remove or Get
 * methods, send or update the lines, then SaveToDB to persist quantity and flag changes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common.UserMessages;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.Connect.JobLibrary.ServerCommunication;
using System.Linq;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.Order;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin.NTSDData;

namespace Aldator.Connect.JobLibrary.Stock.OrderRequest
{
	/// <summary>
	/// A list of order lines that adds database, server and XML operations. The filter methods
	/// named Remove... change this list in place. The Get... and Split... methods build new lists
	/// that hold the same part objects.
	/// </summary>
	public class PartInProgressList : List<PartInProgress>
	{
		/// <summary>
		/// Callers append their own WHERE clause straight after the table name, so the constant
		/// must end with the table and have no clause of its own. PartInProgress(DataRow) builds
		/// each part from the row these columns produce.
		/// </summary>
		const string SELECT_FROM_DB = "SELECT P_Id, JobId, JobNo,JobTitle, ScheduledDate, Code, description, unitcode, supplier, supplierref, unitcost,linecost,OrderNo,LineID,LineNo,QtyToOrder,QtyOrdered,QtyPickedUp,QtyUsed,QtyCancelled,CompletedDT,hasnewordermsgbeengenerated,confirmed, updateddt,isspecialorder, CollectionRef, QtyCancelledPending, awaitingapproval from stockorderlines";
		/// <summary>
		/// This flag is static, so once one list sets it, SaveToDB does nothing for every list
		/// until AllowSavingStock clears it.
		/// </summary>
		static bool m_prohibitSavingStock;
		/// <summary>
		/// A static cache from template name to whether it has a parts page. It is created lazily
		/// in DoesTemplateSupportParts and is never emptied.
		/// </summary>
		static Dictionary<string, bool> m_whichTemplatesSupportParts;
		/// <summary>
		/// Guards only the null check and creation in ThreadLockObject. It is not the lock that
		/// protects the stock data itself.
		/// </summary>
		static readonly object m_threadLockCreationGuard = new object();

		string m_collectionRef;
		DateTime m_collectedDate = TConverting.GetInvalidDateTime();
		int m_noCompletedParts;

		public PartInProgressList()
		{
		}

		public string CollectionRef
		{
			get { return m_collectionRef; }
			// The new reference is copied onto every part already in the list. Parts added after
			// this assignment keep their own value.
			set 
			{ 
				m_collectionRef = value;
				foreach (PartInProgress partInProgress in this)
					partInProgress.OtherData.CollectionRef = m_collectionRef;
			}
		}

		/// <summary>
		/// Starts as TConverting's invalid date, so a list that was never collected can be told
		/// apart from a real date.
		/// </summary>
		public DateTime CollectedDate
		{
			get { return m_collectedDate; }
			set { m_collectedDate = value; }
		}

		/// <summary>
		/// Set only by ProcessPartsFromServerMessage, which resets it to zero and then counts the
		/// lines the server marked for deletion.
		/// </summary>
		public int NoCompletedParts
		{
			get { return m_noCompletedParts; }
			private set { m_noCompletedParts = value; }
		}

		/// <summary>
		/// The lock lives in the shared job cache and is created on first use, so every list and
		/// the static methods share one monitor. The null check and creation are guarded so only
		/// one object is created.
		/// </summary>
		public static object ThreadLockObject
		{
			get
			{
				lock (m_threadLockCreationGuard)
				{
					object lockObject = AppStorage.GetAppStorageInstance().JobCache.StockThreadLock;
					if (lockObject == null)
					{
						lockObject = new object();
						AppStorage.GetAppStorageInstance().JobCache.StockThreadLock = lockObject;
					}
					return lockObject;
				}
			}
		}

		/// <summary>
		/// Deletes only rows with JobID above zero, so order lines that have no job (JobID 0)
		/// survive. A failure raises an alert and is not rethrown.
		/// </summary>
		public static void DeleteAllJobLines()
		{
			try
			{
				System.Threading.Monitor.Enter(ThreadLockObject);
				Log.WriteLog("Deleting all stockorderlines related to a job", ELogType.Stock);
				string sql = "DELETE from stockorderlines WHERE JobID > " + DatabaseSQLite.Sanitize(0);
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(5649, "A problem occurred deleting the job stock order lines.", e, AlertHandler.eAlertLevels.Medium);
			}
			finally
			{
				System.Threading.Monitor.Exit(ThreadLockObject);
			}
		}

		/// <summary>
		/// Each part deletes its own row while the shared lock is held. The list itself is left
		/// unchanged.
		/// </summary>
		public void RemoveFromDatabase()
		{
			try
			{
				System.Threading.Monitor.Enter(ThreadLockObject);
				foreach (PartInProgress partInProgress in this)
					partInProgress.RemoveFromDatabase();
			}
			finally
			{
				System.Threading.Monitor.Exit(ThreadLockObject);
			}
		}

		/// <summary>
		/// Clears the list first, so repeated calls replace its contents instead of appending. This
		/// overload loads every order line for all jobs.
		/// </summary>
		public void PopulateFromDB()
		{
			try
			{
				System.Threading.Monitor.Enter(ThreadLockObject);
				Clear();
                System.Data.DataTable data = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SELECT_FROM_DB);
                foreach (System.Data.DataRow row in data.Rows)
					Add(new PartInProgress(row));
			}
			finally
			{
				System.Threading.Monitor.Exit(ThreadLockObject);
			}
		}

		/// <summary>
		/// Same as the parameterless load, but only for rows whose JobId equals jobId. The id goes
		/// through Sanitize before it is concatenated into the SQL.
		/// </summary>
		public void PopulateFromDB(int jobId)
		{
			try
			{
				System.Threading.Monitor.Enter(ThreadLockObject);
				Clear();
				string sql = SELECT_FROM_DB + " WHERE JobId = " + DatabaseSQLite.Sanitize(jobId);
                System.Data.DataTable data = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                foreach (System.Data.DataRow row in data.Rows)
					Add(new PartInProgress(row));
			}
			finally
			{
				System.Threading.Monitor.Exit(ThreadLockObject);
			}
		}

		/// <summary>
		/// Reopens saving after a SaveToDB call that passed prohibitSavingAfterThisSave = true.
		/// </summary>
		public static void AllowSavingStock()
		{
			m_prohibitSavingStock = false;
			Log.WriteLog("partinprogresslist prohibit saving flag is false", ELogType.Admin);
		}

		/// <summary>
		/// When prohibitSavingAfterThisSave is true, the flag is set in the finally block. This
		/// means it is set even if one of the part saves throws, and that exception still
		/// propagates. Later saves from any list are then skipped until AllowSavingStock runs. The
		/// flag is read before the lock is taken.
		/// </summary>
		public void SaveToDB(bool prohibitSavingAfterThisSave)
		{
			if (m_prohibitSavingStock)
			{
				Log.WriteLog("Not saving partinprogresslist as the prohibit flag is true", ELogType.Admin);
				return;
			}

			try
			{
				System.Threading.Monitor.Enter(ThreadLockObject);
				foreach (PartInProgress partInProgress in this)
					partInProgress.SaveToDatabase();
			}
			finally
			{
				if (prohibitSavingAfterThisSave)
				{
					m_prohibitSavingStock = true;
					Log.WriteLog("partinprogresslist prohibit saving flag is true", ELogType.Admin);
				}
				System.Threading.Monitor.Exit(ThreadLockObject);
			}
		}

		/// <summary>
		/// An interactive reset: it refuses with a message box while an admin sync message is
		/// queued. Otherwise it wipes every order line, including non-job lines, resets the
		/// stock.serversync.dt row and can start a sync. Unlike ResetStockData, it sends no reset
		/// request to the server.
		/// </summary>
		public static void Reset(bool syncAfterReset)
		{
			if (HttpFuncs.IsThereAdminSyncMessageAlreadyInQueue())
			{
				MessageBox.Show("Cannot reset stock data now - there is a pending stock message. Please synchronise then try again", "Unable to reset now.");
				return;
			}

			string sql = "DELETE from stockorderlines";
			DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
			UpdatedDTManager.ResetSysDirRow("stock.serversync.dt");
			if (syncAfterReset)
				BaseHttpFuncs.SynchronizeWithServer();
		}

		/// <summary>
		/// Returns its outcome instead of showing it. WasStockReset starts true and each early exit
		/// turns it off. The local lines are cleared before any server request is sent, so a later
		/// failure still leaves the table empty.
		/// </summary>
		public static ResetStockFeedback ResetStockData()
		{
			ResetStockFeedback feedback = new ResetStockFeedback();
			// set up flag
			feedback.WasStockReset = true;

			if (HttpFuncs.IsThereAdminSyncMessageAlreadyInQueue())
			{
				feedback.Feedback = "Cannot reset stock data now - there is a pending stock message. Please synchronise then try again";
				feedback.WasStockReset = false;
				return feedback;
			}

			// Refuses while a sync thread exists and reports that a server exchange is running, so
			// the reset does not race that exchange.
			if (BaseHttpFuncs.SyncThread != null && BaseHttpFuncs.ServerSynchroniseInProgress)
			{
				feedback.Feedback = "Cannot reset stock data now - Connect Mobile is already communicating with the server. Please try later";
				feedback.WasStockReset = false;
				return feedback;
			}

			Log.WriteLog("Resetting stock data", ELogType.Admin);
			ClearAllFromStockOrderLines();

			// Which server request is queued depends on the stock and data transfer setting. The
			// older NotUsed reset is sent when it is off, and the All request when it is on.
			if (!TSetupBase.IsNewStockAndDataTransferEnabled())
			{
				Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.NotUsed.Reset request = new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.NotUsed.Reset();
				request.SendMessage("Resetting Stock Not Used", false);
			}
			else
			{
				All request = new All();
				request.SendMessage("Resetting data", false);
			}

			// After the synchronise, an empty message queue is taken as proof that the reset
			// request reached the server.
			BaseHttpFuncs.DoServerSynchronise(new BaseHttpFuncs.TAdminSynchroniseParams(false, true, false)); 

			// Messages still queued mean the request was not delivered. The caller is told the
			// reset is pending (IsStockResetInQueue) rather than failed outright, and it is
			// retried at the next sync.
			if (!BaseHttpFuncs.IsMessageQueueEmpty())
			{
				feedback.Feedback = "The stock data could not be reset now, the connection with the server was lost. The data will be reset at the next sync.";
				feedback.WasStockReset = false;
				feedback.IsStockResetInQueue = true;
				Log.WriteLog("Resetting stock data failed - will happen at next sync", ELogType.Admin);
			}
			else
			{
				feedback.Feedback = "Stock successfully updated.";
				Log.WriteLog("Resetting stock data successful", ELogType.Admin);
			}
			return feedback;
		}

		/// <summary>
		/// Removes every row, job and non-job, and resets the stock.serversync.dt row kept by
		/// UpdatedDTManager. Unlike the instance methods, it takes no lock.
		/// </summary>
		public static void ClearAllFromStockOrderLines()
		{
			string sql = "DELETE from stockorderlines";
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
			UpdatedDTManager.ResetSysDirRow("stock.serversync.dt");
		}
		
		/// <summary>
		/// Walks backwards so RemoveAt never shifts an element that is still to be visited. The
		/// other in-place filters below use the same loop.
		/// </summary>
		public void RemoveCompletedParts()
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				if (this[i].IsPartCompleted())
					this.RemoveAt(i);
			}
		}

		public bool AreAnyItemsAwaitingApproval()
		{
			foreach (PartInProgress part in this)
			{
				if (part.OtherData.ApprovalStatus == ApprovalStatus.AwaitingApproval)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Lines count as awaiting processing when their approval state is NotYetSent or
		/// SentButNotAcknowledged. GetNoPartsAwaitingProcessing uses the same test.
		/// </summary>
		public bool AreAnyItemsAwaitingProcessing()
		{
			foreach (PartInProgress part in this)
			{
				ApprovalStatus status = part.OtherData.ApprovalStatus;
				if (status == ApprovalStatus.NotYetSent || status == ApprovalStatus.SentButNotAcknowledged)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps lines that were ordered but not yet fully accounted for. For example, ordered 5,
		/// picked up 2, cancelled 1 and pending cancel 0 gives 3, which is not 5, so the line is
		/// kept. Ordered 5 with 3 picked up and 2 cancelled is dropped, and so is any line with
		/// nothing ordered.
		/// </summary>
		public PartInProgressList GetPartsNotPickedUpOrCancelled()
		{
			PartInProgressList newList = new PartInProgressList();
			foreach (PartInProgress part in this)
			{
				if (part.Quantities.QtyOrdered > 0 && part.Quantities.QtyOrdered != (part.Quantities.QtyPickedUp + part.Quantities.QtyCancelled + part.Quantities.QtyCancelledTemp))
					newList.Add(part);
			}
			return newList;
		}

		/// <summary>
		/// Selects lines with a cancellation recorded locally (QtyCancelledTemp) that has not yet
		/// become part of QtyCancelled.
		/// </summary>
		public PartInProgressList GetPendingCancellations()
		{
			PartInProgressList newList = new PartInProgressList();
			foreach (PartInProgress part in this)
			{
				if (part.Quantities.QtyCancelledTemp > 0)
					newList.Add(part);
			}
			return newList;
		}

		/// <summary>
		/// Only special-order lines are touched. The outstanding amount is turned into a pending
		/// cancellation. For example, ordered 10, picked up 3, pending pick-up 2, cancelled 1 and
		/// pending cancel 0 gives diff 4, so QtyCancelledTemp becomes 4. A diff of zero or less
		/// leaves the line as it is, so running this twice adds nothing more.
		/// </summary>
		public void CancelOutstandingPickUps()
		{
			foreach (PartInProgress part in this)
			{
				if (part.OtherData.IsSpecialOrder)
				{
					Log.WriteLog("CancelOutstandingPickUps - processing part: " + part, ELogType.Stock);
					PartQuantities q = part.Quantities;
					float diff = q.QtyOrdered - (q.QtyPickedUp + q.QtyPickedUpTemp + q.QtyCancelled + q.QtyCancelledTemp);
					Log.WriteLog("CancelOutstandingPickUps - part: " + part.ItemData.Code + " gave diff of " + diff, ELogType.Stock);
					if (diff > 0)
						q.QtyCancelledTemp += diff;
				}
			}
		}

		/// <summary>
		/// Leaves only lines with JobID 0, meaning stock ordered without a job.
		/// </summary>
		public void RemovePartsInAJob()
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				if (this[i].JobData.JobID != 0)
					this.RemoveAt(i);
			}
		}

		public void RemovePartsNotFromGivenJobId(int jobId)
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				if (this[i].JobData.JobID != jobId)
					this.RemoveAt(i);
			}
		}

		/// <summary>
		/// Supplier names are compared exactly and case-sensitively here. HasOnlyOneSupplier
		/// lowercases them instead.
		/// </summary>
		public void RemovePartsNotFromGivenSupplier(string supplier)
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				if (this[i].ItemData.Supplier != supplier)
					this.RemoveAt(i);
			}
		}

		/// <summary>
		/// Distinct suppliers in the order they are first met, compared case-sensitively.
		/// </summary>
		public List<string> GetAllSuppliers()
		{
			List<string> suppliers = new List<string>();
			foreach (PartInProgress part in this)
			{
				if (!suppliers.Contains(part.ItemData.Supplier))
					suppliers.Add(part.ItemData.Supplier);
			}
			return suppliers;
		}

		/// <summary>
		/// Groups lines by OrderNo into a dictionary. SplitByOrderNo returns the same groups as a
		/// list in the order each number first appears.
		/// </summary>
		public Dictionary<string, PartInProgressList> DivideByOrderNo()
		{
			Dictionary<string, PartInProgressList> dictionary = new Dictionary<string, PartInProgressList>();
			foreach (PartInProgress part in this)
			{
				if (!dictionary.Keys.Contains(part.IdentityData.OrderNo))
					dictionary.Add(part.IdentityData.OrderNo, new PartInProgressList());
				dictionary[part.IdentityData.OrderNo].Add(part);
			}
			return dictionary;
		}

		/// <summary>
		/// An empty list counts as one supplier. Names are compared after ToLower, so "Acme" and
		/// "acme" match.
		/// </summary>
		public bool HasOnlyOneSupplier()
		{
			if (Count == 0)
				return true;

			string firstSupplierFound = this[0].ItemData.Supplier.ToLower();
			for (int i = 1; i < Count; i++)
			{
				string supplier = this[i].ItemData.Supplier.ToLower();
				if (supplier != firstSupplierFound)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Keeps only lines whose part reports that it can be picked up.
		/// </summary>
		public void RemoveNonPickUpItems()
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				if (!this[i].CanPartBePickedUp())
					this.RemoveAt(i);
			}
		}

		/// <summary>
		/// Lines with no scheduled date (default DateTime) are treated as 1 January 2100, so they
		/// sort after every real date instead of first. A failure during the sort raises an alert
		/// and leaves the list unsorted or partly sorted.
		/// </summary>
		public void SortByScheduleDT()
		{
			try
			{
				this.Sort(delegate(PartInProgress lhs, PartInProgress rhs)
				{
					DateTime lhsScheduleDate = lhs.JobData.ScheduledDate;
					if (lhsScheduleDate == default(DateTime))
						lhsScheduleDate = new DateTime(2100, 01, 01);
					DateTime rhsScheduleDate = rhs.JobData.ScheduledDate;
					if (rhsScheduleDate == default(DateTime))
						rhsScheduleDate = new DateTime(2100, 01, 01);

					return lhsScheduleDate.CompareTo(rhsScheduleDate);
				});
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(4501, "Error sorting stock orders", e, AlertHandler.eAlertLevels.Critical);
			}
		}

		/// <summary>
		/// Gathers the refresh status of every line whose status was set, skipping NotSet.
		/// Duplicates are kept, one entry per line.
		/// </summary>
		public List<StockRefreshStatus> GetChangedRefreshStatuses()
		{
			List<StockRefreshStatus> refreshStatuses = new List<StockRefreshStatus>();
			foreach (PartInProgress part in this)
			{
				StockRefreshStatus refreshStatus = part.RefreshStatus;
				if (refreshStatus != StockRefreshStatus.NotSet)
					refreshStatuses.Add(refreshStatus);
			}
			return refreshStatuses;
		}

		/// <summary>
		/// JobID 0 marks a line with no job. Every line goes into exactly one of the two new lists.
		/// </summary>
		public void SplitIntoJobAndNonJobParts(out PartInProgressList jobParts, out PartInProgressList nonJobParts)
		{
			jobParts = new PartInProgressList();
			nonJobParts = new PartInProgressList();
			foreach (PartInProgress part in this)
			{
				if (part.JobData.JobID != 0)
					jobParts.Add(part);
				else
					nonJobParts.Add(part);
			}
		}

		/// <summary>
		/// The index in orderNums matches the index of its group in newList, so a later line with a
		/// known order number joins its group. For example, order numbers A, B, A give two groups:
		/// [A, A] and [B].
		/// </summary>
		public List<PartInProgressList> SplitByOrderNo()
		{
			List<PartInProgressList> newList = new List<PartInProgressList>();
			List<string> orderNums = new List<string>();
			foreach (PartInProgress part in this)
			{
				int index = orderNums.IndexOf(part.IdentityData.OrderNo);
				if (index == -1)
				{
					orderNums.Add(part.IdentityData.OrderNo);
					PartInProgressList pipList = new PartInProgressList();
					pipList.Add(part);
					newList.Add(pipList);
				}
				else
				{
					newList[index].Add(part);
				}
			}
			return newList;
		}

		/// <summary>
		/// Keeps a line only when it is flagged for a server pick-up message and has a positive
		/// pending pick-up quantity.
		/// </summary>
		public void SelectPickedUpItemsToSendToServer()
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				PartInProgress part = this[i];
				if (!part.OtherData.SendToServerPickUp)
				{
					this.RemoveAt(i);
					continue;
				}
				if (part.Quantities.QtyPickedUpTemp <= 0)
				{
					this.RemoveAt(i);
					continue;
				}
			}
		}

		/// <summary>
		/// An error while grouping raises an alert and shows a message box, and the groups built so
		/// far are still returned.
		/// </summary>
		public Dictionary<string, PartInProgressList> DivideBySupplier()
		{
			Dictionary<string, PartInProgressList> dictionary = new Dictionary<string, PartInProgressList>();
			try
			{
				foreach (PartInProgress part in this)
				{
					string supplier = part.ItemData.Supplier;
					if (!dictionary.Keys.Contains(supplier))
						dictionary.Add(supplier, new PartInProgressList());
					dictionary[supplier].Add(part);
				}
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(5636, "An error occured dividing the parts by supplier", e, AlertHandler.eAlertLevels.High);
				MessageBox.Show("A problem occurred dividing the parts by supplier. Please contact support", "Problem sorting parts");
			}
			return dictionary;
		}

		/// <summary>
		/// A line counts as a new order when it has an amount to order, nothing ordered yet and no
		/// order message generated. SendOrdersToServer sets that last flag, so each line is sent
		/// only once.
		/// </summary>
		public PartInProgressList GetOrdersNotSentToServer()
		{
			PartInProgressList newList = new PartInProgressList();
			foreach (PartInProgress part in this)
			{
				if (part.Quantities.QtyToOrder > 0 && part.Quantities.QtyOrdered == 0 && !part.OtherData.HasNewOrderMsgBeenGenerated)
					newList.Add(part);
			}
			return newList;
		}

		/// <summary>
		/// The four IsThere... checks share one pattern. Each returns false when stock is off or
		/// the template has no parts page, and otherwise loads that job's lines fresh from the
		/// database and counts them.
		/// </summary>
		public static bool IsThereStockToPickUpForAJob(int jobId, string templateName)
		{
			if (!TStockManager.IsStockAvailable)
				return false;

			if (!DoesTemplateSupportParts(templateName))
				return false;

			PartInProgressList stockList = new PartInProgressList();
			stockList.PopulateFromDB(jobId);
			int noToPickUp = stockList.GetNoPartsToPickUp();
			if (noToPickUp > 0)
				return true;

			return false;
		}

		public static bool IsThereStockToApproveForAJob(int jobId, string templateName)
		{
			if (!TStockManager.IsStockAvailable)
				return false;

			if (!DoesTemplateSupportParts(templateName))
				return false;

			PartInProgressList stockList = new PartInProgressList();
			stockList.PopulateFromDB(jobId);

			int noToApprove = stockList.GetNoPartsAwaitingApproval();
			if (noToApprove > 0)
				return true;

			return false;
		}

		public static bool IsThereStockAwaitingSendingToServerForAJob(int jobId, string templateName)
		{
			if (!TStockManager.IsStockAvailable)
				return false;

			if (!DoesTemplateSupportParts(templateName))
				return false;

			PartInProgressList stockList = new PartInProgressList();
			stockList.PopulateFromDB(jobId);

			int noAwaitingProcessing = stockList.GetNoPartsAwaitingProcessing();
			if (noAwaitingProcessing > 0)
				return true;

			return false;
		}

		public static bool IsThereStockAwaitingSendingToSupplierForAJob(int jobId, string templateName)
		{
			if (!TStockManager.IsStockAvailable)
				return false;

			if (!DoesTemplateSupportParts(templateName))
				return false;

			PartInProgressList stockList = new PartInProgressList();
			stockList.PopulateFromDB(jobId);

			int noAwaitingSending = stockList.GetNoPartsAwaitingSendingToSupplier();
			if (noAwaitingSending > 0)
				return true;

			return false;
		}

		/// <summary>
		/// Sends one New request per supplier that holds unsent lines. The result turns true as
		/// soon as a request is built, even if sending it then throws, because send failures are
		/// alerted and not rethrown. An empty list sends nothing and returns false.
		/// </summary>
		public bool SendPendingOrdersToTheServer(int jobId)
		{
			bool anySent = false;
			if (Count == 0)
				return anySent;

			Dictionary<string, PartInProgressList> perSupplierStockList = DivideBySupplier();
			for (int i = 0; i < perSupplierStockList.Keys.Count; i++)
			{
				string supplier = perSupplierStockList.Keys.ElementAt(i);
				PartInProgressList perSupplierPartsNotDispatched = perSupplierStockList[supplier].GetOrdersNotSentToServer();
				if (perSupplierPartsNotDispatched.Count != 0)
				{
					New request = new New(perSupplierPartsNotDispatched, jobId, supplier);
					anySent = true;
					try
					{
						request.SendMessage("Requesting stock", false);
					}
					catch (Exception e)
					{
						AlertHandler.SendAlert(5132, "A problem occured when sending an order to the server", e, AlertHandler.eAlertLevels.High);
					}
				}
			}
			return anySent;
		}

		/// <summary>
		/// Reads straight from the database rather than from a list, and returns false when no row
		/// has a pending cancellation. After sending, the lines are saved back, and that save is
		/// skipped while the prohibit flag is set.
		/// </summary>
		public static bool SendPendingCancellations()
		{
			string sql = SELECT_FROM_DB;
			sql += " WHERE QtyCancelledPending > 0";
            System.Data.DataTable resultTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            if (resultTable.Rows.Count == 0)
				return false;
			PartInProgressList pendingCancellations = new PartInProgressList();
            foreach (System.Data.DataRow row in resultTable.Rows)
				pendingCancellations.Add(new PartInProgress(row));
			pendingCancellations.SendCancellations();
			pendingCancellations.SaveToDB(false);	// force the thing to update our stockorderlines

			return true;
		}

		/// <summary>
		/// Sends one Cancel request per order number, built from SplitByOrderNo.
		/// </summary>
		public void SendCancellations()
		{
			foreach (PartInProgressList ordersByOrderNum in SplitByOrderNo())
			{
				Cancel request = new Cancel(ordersByOrderNum);
				request.SendMessage("Cancelling stock parts", false);
			}
		}

		/// <summary>
		/// Appends one orderline element for each unsent new order, each with lineid, code and
		/// quantity (QtyToOrder) children. It then sets HasNewOrderMsgBeenGenerated and saves, so
		/// the same lines are not written into a later message.
		/// </summary>
		public void SendOrdersToServer(XmlNode xOrderstock, XmlDocument xDoc)
		{
			PartInProgressList partsToSend = GetOrdersNotSentToServer();
			for (int j = 0; j < partsToSend.Count; j++)
			{
				XmlElement xNewOrderline = xDoc.CreateElement("orderline");
				
				xOrderstock.AppendChild(xNewOrderline);
				XmlElement xLineId = xDoc.CreateElement("lineid");
				xLineId.InnerText = partsToSend[j].IdentityData.LineID;
				xNewOrderline.AppendChild(xLineId);

				XmlElement xCode = xDoc.CreateElement("code");
				xCode.InnerText = partsToSend[j].ItemData.Code;
				xNewOrderline.AppendChild(xCode);
				
				XmlElement xQuantity = xDoc.CreateElement("quantity");
				xQuantity.InnerText = partsToSend[j].Quantities.QtyToOrder.ToString();
				xNewOrderline.AppendChild(xQuantity);

				partsToSend[j].OtherData.HasNewOrderMsgBeenGenerated = true;
			}
			partsToSend.SaveToDB(false);
		}

		/// <summary>
		/// Builds a part from each item node found under dataElement. If a node fails to parse, an
		/// alert is raised and the parts read before it are returned.
		/// </summary>
		public static PartInProgressList LoadFromXml(XmlNode dataElement)
		{
			PartInProgressList pipList = new PartInProgressList();
			try
			{
				foreach (XmlNode itemXml in XMLFuncs.FindNodes("item", dataElement))
				{
					PartInProgress pip = new PartInProgress(itemXml);
					pipList.Add(pip);
				}
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(5640, "A problem occurred loading the parts from xml", e, AlertHandler.eAlertLevels.Medium);
			}
			return pipList;
		}

		/// <summary>
		/// Merges the server's lines into this list, matching them with IsPartTheSame. An unknown
		/// line is added as the same object unless it is marked for deletion. A known line is
		/// updated, or removed from both the list and the database when marked for deletion.
		/// noCancelled counts known lines whose server QtyCancelled went up.
		/// </summary>
		public void ProcessPartsFromServerMessage(PartInProgressList partsFromServer, out int noCancelled, out int noAdded)
		{
			noCancelled = 0;
			noAdded = 0;
			NoCompletedParts = 0;

			foreach (PartInProgress partFromServer in partsFromServer)
			{
				PartInProgress oldExistingPartInProgress = IsPartPresentInList(partFromServer);

				if (oldExistingPartInProgress == null)
				{
					if (!partFromServer.IsPartToBeDeleted())
					{
						this.Add(partFromServer);
						noAdded += 1;
					}
				}
				else
				{
					// The cancelled count is compared before UpdateWithServerPart overwrites the
					// local quantities. Done afterwards, the increase could no longer be seen.
					if (oldExistingPartInProgress.Quantities.QtyCancelled < partFromServer.Quantities.QtyCancelled)
						noCancelled += 1;

					if (!partFromServer.IsPartToBeDeleted())
					{
						oldExistingPartInProgress.UpdateWithServerPart(partFromServer);
					}
					else
					{
						this.Remove(oldExistingPartInProgress);
						oldExistingPartInProgress.RemoveFromDatabase();
						NoCompletedParts += 1;
					}
				}
			}
		}

		/// <summary>
		/// Despite the name, this returns the matching part, or null when there is none. Only the
		/// first match is returned.
		/// </summary>
		public PartInProgress IsPartPresentInList(PartInProgress partFromServer)
		{
			foreach (PartInProgress part in this)
			{
				if (part.IsPartTheSame(partFromServer))
					return part;
			}
			return null;
		}

		/// <summary>
		/// Starts from TConverting's invalid date. An empty list, or one whose dates are all no
		/// later than that, returns the invalid date itself.
		/// </summary>
		public DateTime GetMostRecentUpdateDT()
		{
			DateTime mostRecentDT = TConverting.GetInvalidDateTime();
			foreach (PartInProgress part in this)
			{
				DateTime dt = part.OtherData.UpdatedDT;
				if (dt.CompareTo(mostRecentDT) > 0)
					mostRecentDT = dt;
			}
			return mostRecentDT;
		}

		/// <summary>
		/// All three counts start at zero. If loading or counting throws, an alert is raised and
		/// any counts already set are kept.
		/// </summary>
		public static void GetNoPendingParts(int jobId, out int noPartsToPickUp, out int noPartsAwaitingProcessing, out int noPartsAwaitingApproval)
		{
			noPartsAwaitingApproval = 0;
			noPartsAwaitingProcessing = 0;
			noPartsToPickUp = 0;

			try
			{
				PartInProgressList stockList = new PartInProgressList();
				stockList.PopulateFromDB(jobId);

				noPartsToPickUp = stockList.GetNoPartsToPickUp();
				noPartsAwaitingProcessing = stockList.GetNoPartsAwaitingProcessing();
				noPartsAwaitingApproval = stockList.GetNoPartsAwaitingApproval();
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(5739, "A problem occurred detecting the number of pending parts", e, AlertHandler.eAlertLevels.Medium);
			}
		}

		/// <summary>
		/// A line counts only when something was ordered, it needs no approval (NoRequired) and
		/// GetQuantityToPickUp is positive.
		/// </summary>
		public int GetNoPartsToPickUp()
		{
			int numberPartsToPickUp = 0;
			foreach (PartInProgress part in this)
			{
				if (part.Quantities.QtyOrdered > 0 && part.OtherData.ApprovalStatus == ApprovalStatus.NoRequired)
				{
					if (part.Quantities.GetQuantityToPickUp() > 0)
						numberPartsToPickUp += 1;
				}
			}
			return numberPartsToPickUp;
		}

		public int GetNoUsedParts()
		{
			int noUsed = 0;
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].Quantities.QtyUsed > 0)
					noUsed++;
			}
			return noUsed;
		}

		/// <summary>
		/// The local variable name is shared with the other counters. This method counts the
		/// AwaitingSendingToSupplier state.
		/// </summary>
		public int GetNoPartsAwaitingSendingToSupplier()
		{
			int numberPartsAwaitingApproval = 0;
			foreach (PartInProgress part in this)
			{
				if (part.OtherData.ApprovalStatus == ApprovalStatus.AwaitingSendingToSupplier)
					numberPartsAwaitingApproval += 1;
			}
			return numberPartsAwaitingApproval;
		}

		public int GetNoPartsAwaitingProcessing()
		{
			int numberPartsAwaitingApproval = 0;
			foreach (PartInProgress part in this)
			{
				if (part.OtherData.ApprovalStatus == ApprovalStatus.NotYetSent || part.OtherData.ApprovalStatus == ApprovalStatus.SentButNotAcknowledged)
					numberPartsAwaitingApproval += 1;
			}
			return numberPartsAwaitingApproval;
		}

		public int GetNoPartsAwaitingApproval()
		{
			int numberPartsAwaitingApproval = 0;
			foreach (PartInProgress part in this)
			{
				if (part.OtherData.ApprovalStatus == ApprovalStatus.AwaitingApproval)
					numberPartsAwaitingApproval += 1;
			}
			return numberPartsAwaitingApproval;
		}

		/// <summary>
		/// The job's JobType is used as the template name. Ordering is allowed only when stock is
		/// available, the template has a parts page, the job is not completed and the job XML holds
		/// no signature.
		/// </summary>
		public static bool CanStockBeOrderedForAGivenJob(JobDetails jobDetails)
		{
			bool stockOrdersStillValid = false;
			try
			{
				if (!TStockManager.IsStockAvailable)
					return false;
				stockOrdersStillValid = DoesTemplateSupportParts(jobDetails.JobType);
				if (stockOrdersStillValid)
				{
					// stock can be ordered unless the job is completed or a signature has been taken
					if (jobDetails.JobCompleted)
						stockOrdersStillValid = false;
					if (stockOrdersStillValid)
						stockOrdersStillValid = !HasSignatureBeenTaken(jobDetails.JobID);
				}
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(5650, "A problem occurred working out if stock is available for a job", e, AlertHandler.eAlertLevels.Medium);
			}
			return stockOrdersStillValid;
		}

		/// <summary>
		/// Looks up the job's jobtype column and tests it as a template name. An unknown job id, or
		/// any exception, gives false.
		/// </summary>
		public static bool DoesAGivenJobSupportStock(int jobId)
		{
			bool stockOrdersStillValid = false;
			try
			{
				if (!TStockManager.IsStockAvailable)
					return false;

				string sql = "SELECT jobtype FROM jobs WHERE id = " + DatabaseSQLite.Sanitize(jobId);
                System.Data.DataTable result = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                if (result.Rows.Count == 0)
					return false;

				stockOrdersStillValid = DoesTemplateSupportParts(result.Rows[0][0].ToString());
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(5650, "A problem occurred working out if stock is available for a job", e, AlertHandler.eAlertLevels.Medium);
			}
			return stockOrdersStillValid;
		}

		/// <summary>
		/// True only when the stored XML has a top-level job element (name compared
		/// case-insensitively) with a direct signatures child that holds a signature child. A
		/// missing row, a missing node or a parse error returns false.
		/// </summary>
		static bool HasSignatureBeenTaken(int jobId)
		{
			bool signatureTaken = false;
			try
			{
				string sql = "SELECT jobxml FROM jobs WHERE id = " + DatabaseSQLite.Sanitize(jobId);
                System.Data.DataTable result = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                if (result.Rows.Count == 0)
					return false;

				XmlDocument xDoc = new XmlDocument();
				// Setting XmlResolver to null stops the XML parser from resolving external
				// resources while it parses the stored XML.
				xDoc.XmlResolver = null;
				xDoc.InnerXml = result.Rows[0][0].ToString();
				XmlNode xJob = null;
				foreach (XmlNode child in xDoc.ChildNodes)
				{
					if (child.Name.ToLower() == "job")
					{
						xJob = child;
						break;
					}
				}
				if (xJob == null)
					return false;
				XmlNode xSignatures = XMLFuncs.FindNodeNonRecursive("signatures", xJob);
				if (xSignatures == null)
					return false;
				XmlNode xSignature = XMLFuncs.FindNodeNonRecursive("signature", xSignatures);
				if (xSignature == null)
					return false;
				return true;
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(5653, "A problem occurred checking whether signatures have been taken for job [" + jobId.ToString() + "]", e, AlertHandler.eAlertLevels.Medium);
			}
			return signatureTaken;
		}

		/// <summary>
		/// Answers whether any page element under the template's top-level pages node has a direct
		/// parts child. Results are cached per template name. A template not found in the database
		/// and an exception are not cached, so they are checked again on the next call.
		/// </summary>
		public static bool DoesTemplateSupportParts(string templateName)
		{
			bool supported = false;
			if (m_whichTemplatesSupportParts == null)
				m_whichTemplatesSupportParts = new Dictionary<string, bool>();
			try
			{
				if (m_whichTemplatesSupportParts.ContainsKey(templateName))
					return m_whichTemplatesSupportParts[templateName];
				else
				{
					string sql = "SELECT templatexml from templates WHERE templatename = '" + DatabaseSQLite.Sanitize(templateName) + "'";
                    System.Data.DataTable resultTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                    if (resultTable.Rows.Count == 0)
						supported = false;
					else
					{
						XmlDocument xDoc = new XmlDocument();
						xDoc.XmlResolver = null;
						xDoc.InnerXml = resultTable.Rows[0][0].ToString();
						XmlNode xTemplate = null;
						foreach (XmlNode child in xDoc.ChildNodes)
						{
							if (child.Name.ToLower() == "template")
							{
								xTemplate = child;
								break;
							}
						}
						if (xTemplate == null)
							supported = false;
						else
						{
							XmlNode xPages = XMLFuncs.FindNodeNonRecursive("pages", xTemplate);
							if (xPages == null)
								supported = false;
							else
							{
								foreach (XmlNode xPage in xPages.ChildNodes)
								{
									if (xPage.Name.ToLower() != "page")
										continue;

									if (XMLFuncs.FindNodeNonRecursive("parts", xPage) != null)
									{
										supported = true;
										break;
									}
								}
							}
						}
						// The cache entry is added only inside this branch, where the template row
						// was found, so a template added to the database later is still picked up.
						if (!m_whichTemplatesSupportParts.ContainsKey(templateName))
							m_whichTemplatesSupportParts.Add(templateName, supported);
					}
				}
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(5651, "A problem occurred working out if template [" + templateName + "] supports parts.", e, AlertHandler.eAlertLevels.Medium);
				supported = false;
			}
			return supported;
		}

		/// <summary>
		/// Writes Parts (with a type attribute of "Parts"), then partsused, then items, with one
		/// item per line whose QtyUsed is positive. Nothing is written when no line was used.
		/// </summary>
		public void AddUsedPartsToJobXML(XmlNode parentNode, XmlDocument xDoc)
		{
			if (GetNoUsedParts() == 0)
				return;
			XmlElement xExternalData = xDoc.CreateElement("Parts");
			xExternalData.SetAttribute("type", "", "Parts");
			parentNode.AppendChild(xExternalData);
			WriteUsedPartsToXML(xExternalData, xDoc);
		}

		/// <summary>
		/// Each part moves itself to the not-used table and returns the moved entry, or null when
		/// there is nothing to move. When no part is moved, no stocknotused element is added.
		/// </summary>
		void MoveUnusedItemsToStockNotUsedTableAndAddToJobXml(XmlElement elem, XmlDocument xDoc, string jobDescription)
		{
			PartNotUsedList unUsedStockItems = new PartNotUsedList();
			foreach (PartInProgress pip in this)
			{
				PartNotUsed itemNotUsed = pip.MoveToStockNotUsedTable(jobDescription);
				if (itemNotUsed != null)
					unUsedStockItems.Add(itemNotUsed);
			}
			if (unUsedStockItems.Count == 0)
				return;

			XmlElement xExtData = xDoc.CreateElement("stocknotused");
			elem.AppendChild(xExtData);

			XmlElement xItems = xDoc.CreateElement("items");
			xExtData.AppendChild(xItems);
			for (int i = 0; i < unUsedStockItems.Count; i++)
			{
				XmlElement xItem = unUsedStockItems[i].CreateJobXML(ref xDoc);
				xItems.AppendChild(xItem);
			}
		}

		void WriteUsedPartsToXML(XmlElement elem, XmlDocument xDoc)
		{
			XmlElement xExternalData = xDoc.CreateElement("partsused");
			elem.AppendChild(xExternalData);
			XmlElement xItems = xDoc.CreateElement("items");
			xExternalData.AppendChild(xItems);
			for (int i = 0; i < this.Count; i++)
			{
				// Lines with no used quantity are skipped, so this matches the count that
				// GetNoUsedParts checks before this method is called.
				if (this[i].Quantities.QtyUsed > 0)
				{
					XmlElement xItem = this[i].CreateServerXml(ref xDoc);
					xItems.AppendChild(xItem);
				}
			}
		}

		public List<int> GetUniqueListJobIds()
		{
			List<int> returnList = new List<int>();
			foreach (PartInProgress part in this)
			{
				if (!returnList.Contains(part.JobData.JobID))
					returnList.Add(part.JobData.JobID);
			}
			return returnList;
		}

		/// <summary>
		/// The two lists run in parallel: titles[i] belongs to jobIds[i]. JobID 0 is labelled "No
		/// Job", and every other job takes the title of the first line seen for it.
		/// </summary>
		public void GetUniqueListJobIdsAndTitles(out List<int> jobIds, out List<string> titles)
		{
			jobIds = new List<int>();
			titles = new List<string>();
			foreach (PartInProgress part in this)
			{
				if (!jobIds.Contains(part.JobData.JobID))
				{
					if (part.JobData.JobID == 0)
						titles.Add("No Job");
					else
						titles.Add(part.JobData.JobTitle);
					jobIds.Add(part.JobData.JobID);
				}
			}
		}
	}
}
