/*
 * Maps a task record between XML elements, SQLite rows and SQL text, and keeps the local tasks
 * table in step with server updates. A task is built from an XML node or from a DataRow, then
 * turned into insert, update or delete statements keyed on contract, contractor and code. The
 * static methods drive a refresh: UpdateTasks saves the downloaded rows, moves the stored
 * tasks.updateddt stamp to the newest local updateddt, then removes invalid tasks. GetDataOpQuery
 * reads that same stamp to select only rows changed since the last refresh.
 */
using System.Data;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using System;
using System.Collections.Generic;
using System.Text;

namespace Aldator.Connect.JobLibrary
{
	public class Task
	{
		#region Class Vars

		/// <summary>
		/// The string fields start as empty strings, so any value the XML or row never supplies is
		/// written to SQL as '' rather than as null.
		/// </summary>
		string m_TaskCode = "";
		string m_TaskDesc = "";
        TaskType m_TaskType;
        string m_vatCode = "";
        string m_expenseCode = "";
        float m_Price;
		string m_Contract = "";
		string m_Code = "";
		string m_Description = "";
		string m_Custom = "";
		string m_Contractor = "";
		string m_Priority = "";
		string m_Meta = "";
		string m_AltDescription = "";
		string m_Uom = "";
		string m_SkillSet = "";
        DateTime m_UpdatedDt;

		#endregion
		#region Public Properties

		public string TaskCode
		{
			get { return m_TaskCode; }
			set { m_TaskCode = value; }
		}
		public string TaskDesc
		{
			get { return m_TaskDesc; }
			set { m_TaskDesc = value; }
		}
        public TaskType TaskType
        {
            get { return this.m_TaskType; }
            set { this.m_TaskType = value; }
        }
        public string VATCode
        {
            get { return m_vatCode; }
            set { m_vatCode = value; }
        }
        public string ExpenseCode
        {
            get { return this.m_expenseCode; }
            set { this.m_expenseCode = value; }
        }
        public float Price
        {
            get { return m_Price; }
            set { m_Price = value; }
        }
		/// <summary>
		/// Contract, Code and Contractor are private and form the key for update, delete and
		/// existence checks, so they can only be filled by the XML constructor or OpenFields.
		/// </summary>
		private string Contract 
		{
			get { return m_Contract; }
			set { m_Contract = value; }
		}
		private string Code 
		{
			get { return m_Code; }
			set { m_Code = value; }
		}
		private string Description 
		{
			get { return m_Description; }
			set { m_Description = value; }
		}
		private string Custom 
		{
			get { return m_Custom; }
			set { m_Custom = value; }
		}
		private string Contractor 
		{
			get { return m_Contractor; }
			set { m_Contractor = value; }
		}
		private string Priority 
		{
			get { return m_Priority; }
			set { m_Priority = value; }
		}
		private string Meta
		{
			get { return m_Meta; }
			set { m_Meta = value; }
		}
		private string AltDescription 
		{
			get { return m_AltDescription; }
			set { m_AltDescription = value; }
		}

		public string UOM
		{
			get { return m_Uom; }
			set { m_Uom = value; }
		}
		public string SkillSet
		{
			get { return m_SkillSet; }
			set { m_SkillSet = value; }
		}
        public DateTime UpdatedDt
        {
            get { return this.m_UpdatedDt; }
            set { this.m_UpdatedDt = value; }
        }
        public double Labour { get; set; }
        private double Material { get; set; }
        private int SMV { get; set; }
        public double CustVal1 { get; set; }
        private double CustVal2 { get; set; }
        private double CustVal3 { get; set; }
        /// <summary>
        /// Null means no validity bound was given; the XML constructor and OpenFields leave these
        /// null when the source text is empty.
        /// </summary>
        private DateTime? ValidFrom { get; set; }
        private DateTime? ValidTo { get; set; }

		#endregion

		#region Constructors / Destructors

		/// <summary>
		/// All numeric values start at zero and the validity dates at null, which is the state
		/// OpenFields relies on when a column is DBNull.
		/// </summary>
		public Task()
		{
			SMV = 0;
			CustVal2 = 0;
			Material = 0;
			CustVal1 = 0;
			Labour = 0;

            this.ValidFrom = null;
            this.ValidTo = null;
		}

		/// <summary>
		/// Child element names are matched case-insensitively and unknown elements are ignored, so
		/// element order does not matter and the last duplicate wins.
		/// </summary>
		public Task(XmlNode xmlNode)
		{
			try
			{
				foreach (XmlNode node in xmlNode.ChildNodes)
				{
					switch (node.Name.ToLower())
					{
						case "contract":
							Contract = node.InnerText;
							break;
						case "code":
							Code = node.InnerText;
							break;
						case "description":
							Description = node.InnerText;
							break;
						case "uom":
							UOM = node.InnerText;
							break;
						case "skillset":
							SkillSet = node.InnerText;
							break;
						case "smv":
							SMV = TConverting.ToInt(node.InnerText);
							break;
						case "labour":
							Labour = TConverting.ToDouble(node.InnerText);
							break;
						case "material":
							Material = TConverting.ToDouble(node.InnerText);
							break;
						case "priority":
							Priority = node.InnerText;
							break;
						case "meta":
							Meta = node.InnerText;
							break;
						case "altdescription":
							AltDescription = node.InnerText; 
							break;
						case "contractor":
							Contractor = node.InnerText;
							break;
						case "custom":
							Custom = node.InnerText;
							break;
						case "custval1":
							// An empty element becomes 0 here without calling TConverting, while
							// smv, labour and material pass their text straight to TConverting
							// even when it is empty.
							CustVal1 = node.InnerText == "" ? 0 : TConverting.ToDouble(node.InnerText);
							break;
						case "custval2":
							CustVal2 = node.InnerText == "" ? 0 : TConverting.ToDouble(node.InnerText);
							break;
						case "custval3":
							CustVal3 = node.InnerText == "" ? 0 : TConverting.ToDouble(node.InnerText);
							break;
                        case "updateddt":
                            UpdatedDt = TConverting.ToDateTime(node.InnerText);
                            break;
                        case "tasktype":
                            this.TaskType = ParseTaskType(node.InnerText);
                            break;
                        case "vatcode":
                            VATCode = node.InnerText;
                            break;
                        case "expensecode":
                            ExpenseCode = node.InnerText;
                            break;
                        case "price":
                            Price = node.InnerText.ToFloat();
                            break;
                        case "validfrom":
                            // Empty text leaves ValidFrom null, so a blank element means no start
                            // bound rather than a parsed date.
                            if (node.InnerText != "")
                                this.ValidFrom = node.InnerText.ToDateTime();
                            break;
                        case "validto":
                            if (node.InnerText != "")
                                this.ValidTo = node.InnerText.ToDateTime();
                            break;
					}
				}
			}
			catch (Exception ex)
			{
                // Parsing stops at the first failing element, so the task keeps whatever fields
                // were set before it; the exception is logged and alerted, not rethrown, and the
                // caller still receives the object.
                Log.WriteLog("A problem occurred creating a task from the following xml: " + xmlNode.InnerXml, ELogType.error);
                AlertHandler.SendAlert(5859, "A problem occurred creating a task from Xml", ex, ELogType.error);
			}
			
		}
        #endregion
        #region Public Methods

        /// <summary>
        /// Reads a tasks table row by column name, so the row must contain every column named here
        /// even when its value is DBNull. A DBNull column is skipped and the property keeps its
        /// current value, which after the default constructor is zero, null or an empty string. The
        /// code and description columns fill TaskCode and TaskDesc, not the private Code and
        /// Description used by the query builders.
        /// </summary>
        public void OpenFields(DataRow dRow)
        {
            if (!(dRow["code"] is DBNull))
                TaskCode = dRow["code"].ToString();
            if (!(dRow["description"] is DBNull))
                TaskDesc = dRow["description"].ToString();
            if (!(dRow["contract"] is DBNull))
                Contract = dRow["contract"].ToString();
            if (!(dRow["uom"] is DBNull))
                UOM = dRow["uom"].ToString();
            if (!(dRow["skillset"] is DBNull))
                SkillSet = dRow["skillset"].ToString();
            if (!(dRow["smv"] is DBNull))
                SMV = TConverting.ToInt(dRow["smv"].ToString());
            if (!(dRow["labour"] is DBNull))
                Labour = TConverting.ToDouble(dRow["labour"].ToString());
            if (!(dRow["material"] is DBNull))
                Material = TConverting.ToDouble(dRow["material"].ToString());
            if (!(dRow["custval1"] is DBNull))
                CustVal1 = TConverting.ToDouble(dRow["custval1"].ToString());
            if (!(dRow["custval2"] is DBNull))
                CustVal2 = TConverting.ToDouble(dRow["custval2"].ToString());
            if (!(dRow["custval3"] is DBNull))
                CustVal3 = TConverting.ToDouble(dRow["custval3"].ToString());
            if (!(dRow["tasktype"] is DBNull))
                TaskType = ParseTaskType(dRow["tasktype"].ToString());
            if (!(dRow["expensecode"] is DBNull))
                ExpenseCode = dRow["expensecode"].ToString();
            if (!(dRow["vatcode"] is DBNull))
                VATCode = dRow["vatcode"].ToString();
            if (!(dRow["price"] is DBNull))
                this.Price = dRow["price"].ToString().ToFloat();
            // The validity columns need two checks: DBNull skips the column, and an empty string
            // also leaves the date null instead of being parsed.
            if (!(dRow["validfrom"] is DBNull))
            {
                string validFrom = dRow["validfrom"].ToString();

                if (validFrom != "")
                    this.ValidFrom = validFrom.ToDateTime();
            }
            if (!(dRow["validto"] is DBNull))
            {
                string validto = dRow["validto"].ToString();

                if (validto != "")
                    this.ValidTo = validto.ToDateTime();
            }
        }

        /// <summary>
        /// The TaskType.SOR value and 6963 are passed to TConverting.EnumParse together with the
        /// raw text, and the result is cast to TaskType.
        /// </summary>
        private TaskType ParseTaskType(string val)
        {
            return (TaskType)TConverting.EnumParse(val, TaskType.SOR, 6963);
        }
		
		/// <summary>
		/// Uses TaskCode and TaskDesc, which OpenFields fills; a task built only from XML fills
		/// Code and Description instead, so this shows " - " with empty sides.
		/// </summary>
		public override string ToString()
		{
			return TaskCode + " - " + TaskDesc;
		}

        public static bool IsContractFilterEnabled(string aContract)
        {
            return TSetupBase.IsFirstServerVersionLessThanSecond(new Version(1, 1, 4, 888), TSetupBase.ConnectServerVersion, true) || aContract != "";
        }
		//Call this method if you already know the contract and the code for the task
		//I.E. from a work item, you know both contract and code because you have attached the task to it
		public static Task LoadFromDatabase(string aContract, string aCode)
		{
			// Stays null when the query returns no table or no rows, so callers must check for
			// null.
			Task rtnTask = null;
			string query;

			if(IsContractFilterEnabled(aContract))
				query = string.Format("SELECT * FROM tasks WHERE code='{0}' AND contract='{1}'", DatabaseSQLite.Sanitize(aCode), DatabaseSQLite.Sanitize(aContract));
			else
				query = string.Format("SELECT * FROM tasks WHERE code='{0}'", DatabaseSQLite.Sanitize(aCode));

			DataTable aTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
			// When the contract filter is off, the same code can exist under several contracts,
			// and only the first returned row is used.
			if(aTable != null && aTable.Rows.Count > 0)
			{
				rtnTask = new Task();
				rtnTask.OpenFields(aTable.Rows[0]);
			}

			return rtnTask;

		}

		/**Save To Database**/
		public string GetSaveToDatabaseQuery()
		{
			// Runs a COUNT query at call time, so the returned statement reflects whether the
			// contract, contractor and code key existed at that moment; the statement itself is
			// not executed here.
			return DoesTaskExistInDatabase() ? GetUpdateIntoDBQuery() : GetInsertIntoDBQuery();
		}

		
		/**Delete From Database**/
		
		public string GetDeleteFromDatabaseQuery()
		{
			// The WHERE clause uses the same three-column key as DoesTaskExistInDatabase and the
			// update statement, so a row saved through this class is matched by that same key
			// here.
			StringBuilder str = new StringBuilder();
			str.Append("DELETE FROM tasks WHERE code = '");
			str.Append(DatabaseSQLite.Sanitize(Code));
			str.Append("' AND contract = '");
			str.Append(DatabaseSQLite.Sanitize(Contract));
			str.Append("' AND contractor = '");
			str.Append(DatabaseSQLite.Sanitize(Contractor));
			str.Append("'");

			return str.ToString();
		}
		#endregion
		#region Private Methods


		/// <summary>
		/// Sets the descriptive, numeric, custom, validity and updateddt columns; tasktype,
		/// vatcode, expensecode and price are not among the columns it sets.
		/// </summary>
		private string GetUpdateIntoDBQuery()
        {
            StringBuilder str = new StringBuilder();

            str.Append("UPDATE tasks SET ");
            str.Append("description = '");
            str.Append(DatabaseSQLite.Sanitize(Description));
            str.Append("',");
            str.Append("uom = '");
            str.Append(DatabaseSQLite.Sanitize(UOM));
            str.Append("',");
            str.Append("skillset = '");
            str.Append(DatabaseSQLite.Sanitize(SkillSet));
            str.Append("',");
            // Numeric values are passed through Sanitize and wrapped in quotes like the text
            // values, so each column receives quoted text.
            str.Append("smv = '");
            str.Append(DatabaseSQLite.Sanitize(SMV));
            str.Append("',");
            str.Append("labour = '");
            str.Append(DatabaseSQLite.Sanitize(Labour));
            str.Append("',");
            str.Append("material = '");
            str.Append(DatabaseSQLite.Sanitize(Material));
            str.Append("',");
            str.Append("priority = '");
            str.Append(DatabaseSQLite.Sanitize(Priority));
            str.Append("',");
            str.Append("meta = '");
            str.Append(DatabaseSQLite.Sanitize(Meta));
            str.Append("',");
            str.Append("altdescription = '");
            str.Append(DatabaseSQLite.Sanitize(AltDescription));
            str.Append("',");
            str.Append("custom = '");
            str.Append(DatabaseSQLite.Sanitize(Custom));
            str.Append("',");
            str.Append("custval1 = '");
            str.Append(DatabaseSQLite.Sanitize(CustVal1));
            str.Append("',");
            str.Append("custval2 = '");
            str.Append(DatabaseSQLite.Sanitize(CustVal2));
            str.Append("',");
            str.Append("custval3 = '");
            str.Append(DatabaseSQLite.Sanitize(CustVal3));
            str.Append("',");
            str.Append("validfrom = '");
            str.Append(DatabaseSQLite.Sanitize(ValidFrom));
            str.Append("',");
            str.Append("validto = '");
            str.Append(DatabaseSQLite.Sanitize(ValidTo));
            str.Append("',");
            str.Append("updateddt = '");
            str.Append(DatabaseSQLite.Sanitize(UpdatedDt));
            // The key columns go into the WHERE clause, not the SET list, so the key values
            // themselves are never changed by this statement.
            str.Append("' WHERE code = '");
            str.Append(DatabaseSQLite.Sanitize(Code));
            str.Append("' AND contract = '");
            str.Append(DatabaseSQLite.Sanitize(Contract));
            str.Append("' AND contractor = '");
            str.Append(DatabaseSQLite.Sanitize(Contractor));
            str.Append("'");

            return str.ToString();
            
		}

		/// <summary>
		/// Column list and value list must stay in the same order; there are nineteen columns and
		/// nineteen quoted values, ending with updateddt, validfrom and validto.
		/// </summary>
		public string GetInsertIntoDBQuery()
        {
            StringBuilder str = new StringBuilder();

            str.Append("INSERT INTO tasks (contract, code, description, uom, skillset, smv, labour, material, priority, meta");
            str.Append(", altdescription, contractor, custom, custval1, custval2, custval3, updateddt,validfrom,validto) VALUES (");
            str.Append("'");
            str.Append(DatabaseSQLite.Sanitize(Contract));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(Code));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(Description));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(UOM));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(SkillSet));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(SMV));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(Labour));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(Material));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(Priority));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(Meta));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(AltDescription));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(Contractor));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(Custom));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(CustVal1));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(CustVal2));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(CustVal3));
            str.Append("','");
            // In the VALUES list updateddt comes before validfrom and validto, matching the column
            // list order declared above rather than the order used in the update statement.
            str.Append(DatabaseSQLite.Sanitize(UpdatedDt));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(ValidFrom));
            str.Append("','");
            str.Append(DatabaseSQLite.Sanitize(ValidTo));
            str.Append("')");

			return str.ToString();
		}

		/// <summary>
		/// Counts rows sharing this task's contract, contractor and code; any count of one or more
		/// means the row exists. Rows[0][0] is read directly, relying on COUNT returning exactly
		/// one row.
		/// </summary>
		private bool DoesTaskExistInDatabase()
		{
			StringBuilder str = new StringBuilder();

			str.Append("SELECT COUNT(*) FROM tasks WHERE contract = '");
			str.Append(DatabaseSQLite.Sanitize(Contract));
			str.Append("' AND contractor = '");
			str.Append(DatabaseSQLite.Sanitize(Contractor));
			str.Append("' AND code = '");
			str.Append(DatabaseSQLite.Sanitize(Code));
			str.Append("'");

			int count = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, str.ToString(), 
				false, ELogLevel.error).Rows[0][0].ToString().ToInt();
			if(count > 1)
				return true;
			else if(count == 1)
				return true;
			else
				return false;

		}

		/**Updates**/
		public static void UpdateTasks()
		{
			try
			{
				// Runs the refresh in a fixed order: save the downloaded data, move the stamp,
				// then remove invalid tasks.
				Log.WriteLog("Updating new tasks from the server of tasks update", ELogType.info);

				SaveTaskUpdateData aTaskUpdate = new SaveTaskUpdateData();
				// When the save reports failure the method returns before the stamp moves, so the
				// next refresh asks again for rows newer than the old stamp.
				if(!aTaskUpdate.Go())
					return;

				// Update the UpdatedDT for the next time we need to get the updates from the server.
				UpdatedDTManager.SetUpdatedDTInSysDir("tasks.updateddt", GetTasksUpdateDT());

				// Removal runs only after a successful save and stamp update; any exception from
				// the three steps is sent as alert 5798 and not rethrown.
				RemoveInvalidTasks aRemover = new RemoveInvalidTasks();
				aRemover.Go();
			}
			catch (Exception e)
			{
			    AlertHandler.SendAlert(5798, "A problem occurred updating the tasks", e, ELogType.error);
			}
		}
		/// <summary>
		/// True only when a child named results, in any letter case, has a row node found by
		/// XMLFuncs.FindNode; other children are skipped.
		/// </summary>
		public static bool AreThereTasksInServerResponse(ConnectMessage response)
		{
			foreach(XmlNode node in response.CData.XMLData.ChildNodes)
				if(node.Name.ToLower() == "results" && XMLFuncs.FindNode("row", node) != null)
					return true;

			return false;
		}
		/// <summary>
		/// Returns the row nodes of the first results child only, or null when the response has no
		/// results child at all.
		/// </summary>
		public static List<XmlNode> GetResultsNodes(ConnectMessage response)
		{
			foreach(XmlNode node in response.CData.XMLData.ChildNodes)
				if(node.Name.ToLower() == "results")
					return XMLFuncs.FindNodes("row", node);

			return null;
		}
		/// <summary>
		/// Deletes the given tasks in chunks of at most 100, each sent as one transaction whose
		/// WHERE clause ORs together one contract, contractor and code group per task. The list is
		/// copied first so the caller's list is not shortened by RemoveRange.
		/// </summary>
		public static void GetSQLDeleteQueriesTransactionFromServerResponse(List<Task> rows)
		{
			try
			{
				if (rows != null)
				{
					// divide the list into chunks of 100
					List<Task> subset;
					List<Task> rowsClone = new List<Task>(rows);
					int take;
				    int currentRow = 0;
				    int total = rows.Count;
					while(rowsClone.Count > 0)
					{
						// Example: 250 tasks give chunks of 100, 100 and 50, each taken from the
						// front of the copy and then removed from it so the loop ends when the
						// copy is empty.
						take = Math.Min(100, rowsClone.Count);
						subset = rowsClone.GetRange(0, take);
						rowsClone.RemoveRange(0, take);
						
						StringBuilder queryString = new StringBuilder();
						queryString.Append("BEGIN TRANSACTION;");
						queryString.Append("DELETE FROM tasks WHERE ");
						for (int j = 0; j < subset.Count; j++)
						{
						    Task t = subset[j];
						    // Chunks never exceed 100 entries, so this is true only for j = 0,
						    // giving one progress message per chunk; for 250 tasks the messages
						    // read 0, 100 and 200 of 250.
						    if (j % 100 == 0)
						        Processing.Update("Building Delete Queries: " + currentRow + " of " + total);

							queryString.Append("(code = '");
							queryString.Append(DatabaseSQLite.Sanitize(t.Code));
							queryString.Append("' AND contract = '");
							queryString.Append(DatabaseSQLite.Sanitize(t.Contract));
							queryString.Append("' AND contractor = '");
							queryString.Append(DatabaseSQLite.Sanitize(t.Contractor));
							queryString.Append("')");
							// The last group is closed with a semicolon instead of OR, so the
							// DELETE statement ends before COMMIT is appended.
							if (j != subset.Count - 1)
								queryString.Append(" OR ");
							else
								queryString.Append(";");
						}
						queryString.Append("COMMIT TRANSACTION;");

						DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, 
							queryString.ToString(), false, ELogLevel.info);
					    // Advances by a full 100 even after a shorter final chunk, so it counts
					    // chunk starts, not deleted rows.
					    currentRow += 100;
					}
				}	
			}
			catch (Exception e)
			{
                // Any failure in building or running a chunk stops the remaining chunks and is
                // sent as alert 5956; chunks already committed stay deleted.
                AlertHandler.SendAlert(5956, "A problem occurred processing the server response (getting delete queries) to a Tasks update", e, ELogType.error);
			}
		}
		/// <summary>
		/// Inserts the given tasks through SqlLiteBulkInserter with the column list from
		/// GetColumnNames and one value list per task from GetBulkDataRow. A null or empty list
		/// does nothing.
		/// </summary>
		public static void GetSQLQueriesTransactionFromServerResponse(List<Task> rows)
		{
			try
			{
				if (rows != null && rows.Count > 0)
				{
				    List<string> colNames = GetColumnNames();
				    List<List<string>> dataRows = GetBulkInsertData(rows);

                    SqlLiteBulkInserter queryBuilder = new SqlLiteBulkInserter(colNames, dataRows, "tasks");
				    // MaxNoRowsInOneInsert is given 500 before GenerateQueries runs.
				    queryBuilder.MaxNoRowsInOneInsert = 500;
				    queryBuilder.GenerateQueries();
                    string connStr = TSetupBase.Database.SystemDatabase.ConnectionString;

                    // The generated statements are run one at a time in list order; a failure is
                    // sent as alert 5958 and not rethrown, so statements after it are not run.
                    for (int i = 0; i < queryBuilder.Queries.Count; i ++ )
					   DatabaseSQLite.ExecuteNonQuery(connStr, queryBuilder.Queries[i], false, ELogLevel.error);
				}
			}
			catch (Exception e)
			{
                AlertHandler.SendAlert(5958, "A problem occurred processing the server response to a Tasks update", e, ELogType.error);
			}
		}

        /// <summary>
        /// Produces one value list per task, in the same order as the input list.
        /// </summary>
        private static List<List<string>> GetBulkInsertData(List<Task> rows)
        {
            List<List<string>> ret = new List<List<string>>();

            for(int i = 0; i < rows.Count; i++)
            {
                ret.Add(GetBulkDataRow(rows[i]));
            }

            return ret;
        }

        /// <summary>
        /// Values must appear in exactly the order of GetColumnNames; both lists hold 23 entries,
        /// and moving or adding an entry in one without the other shifts every later value into the
        /// wrong column.
        /// </summary>
        private static List<string> GetBulkDataRow(Task t)
        {
            return new List<string>
                       {
                           DatabaseSQLite.Sanitize(t.Contract), 
                           DatabaseSQLite.Sanitize(t.Code),
                           DatabaseSQLite.Sanitize(t.TaskType.ToString()),
                           DatabaseSQLite.Sanitize(t.Description), 
                           DatabaseSQLite.Sanitize(t.UOM), 
                           DatabaseSQLite.Sanitize(t.SkillSet), 
                           DatabaseSQLite.Sanitize(t.SMV), 
                           DatabaseSQLite.Sanitize(t.Labour), 
                           DatabaseSQLite.Sanitize(t.Material), 
                           DatabaseSQLite.Sanitize(t.VATCode), 
                           DatabaseSQLite.Sanitize(t.ExpenseCode), 
                           DatabaseSQLite.Sanitize(t.Price), 
                           DatabaseSQLite.Sanitize(t.Priority), 
                           DatabaseSQLite.Sanitize(t.Meta), 
                           DatabaseSQLite.Sanitize(t.AltDescription), 
                           DatabaseSQLite.Sanitize(t.Contractor), 
                           DatabaseSQLite.Sanitize(t.Custom), 
                           DatabaseSQLite.Sanitize(t.CustVal1), 
                           DatabaseSQLite.Sanitize(t.CustVal2), 
                           DatabaseSQLite.Sanitize(t.CustVal3), 
                           DatabaseSQLite.Sanitize(t.ValidFrom), 
                           DatabaseSQLite.Sanitize(t.ValidTo),
                           DatabaseSQLite.Sanitize(t.UpdatedDt)
                       };      
        }

	    /// <summary>
	    /// Unlike the single-row insert, this list includes tasktype, vatcode, expensecode and
	    /// price, and places validfrom and validto before updateddt.
	    /// </summary>
	    private static List<string> GetColumnNames()
	    {
            return new List<string>
                       {
                           "contract", 
                           "code",
                           "tasktype",
                           "description",	
                           "uom",
                           "skillset", 
                           "smv", 
                           "labour", 
                           "material", 
                           "vatcode", 
                           "expensecode", 
                           "price", 
                           "priority", 
                           "meta", 
                           "altdescription", 
                           "contractor",
                           "custom",
                           "custval1",
                           "custval2",
                           "custval3",
		                   "validfrom",
		                   "validto",
                           "updateddt"
                       }; 
	    }

	    /**Get Queries**/
		public static string GetSaveToDatabaseQueryFromXml(XmlNode xmlData)
		{
			// Builds a task from the XML and returns its insert or update statement; the choice
			// depends on a database lookup made during this call.
			Task t = new Task(xmlData);
			return t.GetSaveToDatabaseQuery();
		}
		/// <summary>
		/// Always returns an insert, whatever is already stored for that key.
		/// </summary>
		public static string GetInsertQueryFromXml(XmlNode xmlData)
		{
			Task t = new Task(xmlData);
			return t.GetInsertIntoDBQuery();
		}
		
		/// <summary>
		/// The delete matches on the contract, code and contractor elements of the XML; elements
		/// that are missing leave those values as empty strings in the WHERE clause.
		/// </summary>
		public static string GetDeleteFromDatabaseQueryFromXml(XmlNode xmlData)
		{
			Task t = new Task(xmlData);
			return t.GetDeleteFromDatabaseQuery();
		}

		/// <summary>
		/// Builds a SELECT for tasks changed after the stored tasks.updateddt stamp. When no stamp
		/// is stored yet, the newest local updateddt is used and saved as the stamp, so the first
		/// request after installation asks only for rows newer than what the table already holds.
		/// </summary>
		public static string GetDataOpQuery()
		{
			StringBuilder query = new StringBuilder();

			DateTime lastUpdatedDT = UpdatedDTManager.GetUpdatedDTFromSysDir("tasks.updateddt");
			if (lastUpdatedDT == TConverting.GetInvalidDateTime())
			{
				// First download since installing.
				lastUpdatedDT = GetTasksUpdateDT();
                UpdatedDTManager.SetUpdatedDTInSysDir("tasks.updateddt", lastUpdatedDT);
			}

			// There is no space between priority, and meta; the comma alone separates the names,
			// so the column list stays valid.
			query.Append("SELECT contract, code, description, uom, skillset, smv, labour, material, priority,");
			query.Append("meta,altdescription,contractor,custom,custval1,custval2,custval3,updateddt");

            // The validity columns are requested only from servers that support them; otherwise
            // those fields stay null on the tasks built from the reply.
            if(DoesServerSupportValidFromToColumns())
                query.Append(",validfrom,validto");

			// Strictly greater than, so rows carrying exactly the stamp value are not selected
			// again.
			query.Append(" FROM tasks WHERE updateddt > '");
			query.Append(DatabaseSQLite.Sanitize(lastUpdatedDT));
			query.Append("'");

			return query.ToString();
		}

        /// <summary>
        /// True unless the call reports the connected server version as older than 1.1.4.1157.
        /// </summary>
        public static bool DoesServerSupportValidFromToColumns()
        {
            return !TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, new Version(1,1,4,1157), true);
        }

		public static DateTime GetLabourRatesUpdateDT()
		{
			return GetUpdatedDT("SELECT MAX(updateddt) FROM labourrates");
		}

		public static DateTime GetTasksUpdateDT()
		{
			return GetUpdatedDT("SELECT MAX(updateddt) FROM tasks");
		}
		/// <summary>
		/// Returns a default DateTime when the query gives no table, no rows or a DBNull value, and
		/// also when the value's text does not parse, which adds a warning to the log.
		/// </summary>
		public static DateTime GetUpdatedDT(string query)
		{
			DataTable dtLastDT = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
			if (dtLastDT == null || dtLastDT.Rows.Count == 0 || dtLastDT.Rows[0][0] is DBNull)
				return new DateTime();

			DateTime updatedDt;
			// The value is parsed from its string form because the column value is not handled as
			// a DateTime here.
			if (!DateTime.TryParse(dtLastDT.Rows[0][0].ToString(), out updatedDt))
			{
				Log.WriteLog("Could not parse tasks updateddt of [" + dtLastDT.Rows[0][0].ToString() + "]", ELogType.warning);
				updatedDt = new DateTime();
			}

			return updatedDt;
		}
		#endregion
	}

}
