/*
 * Represents one survey task line, with its code, description, sequence, quantity, recharge flag,
 * notes and unit of measure, and the group that owns it. An item can be filled from a database
 * row, from a task-code lookup in the group's table, from an "item" XML node or from a list-view
 * entry. SaveXML writes the element names that LoadXML reads. Net and VAT totals are computed on
 * each read from the task code's unit cost and the quantity.
 */
using System;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl {
    public class SurveyTaskItem : ICloneable
    {	

		#region Fields (6) 
		private bool m_recharge;
		private SurveyTaskGroup m_group;
		private string m_TaskCode = "";
		private string m_TaskDesc = "";
		private string m_UOM = "";
		private string m_Notes = ""; 

		#endregion Fields 	

		#region Properties (6) 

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

        public int Sequence { get; set; }

        public double Quantity { get; set; }

        public string UOM
        {
            get { return m_UOM; }
            set { m_UOM = value; }
        }

        public string Notes
        {
            get { return m_Notes; }
            set { m_Notes = value; }
        }

		public bool Recharge
		{
			get { return m_recharge; }
			set { m_recharge = value; }
		}
	
		public SurveyTaskGroup Group
		{
			get { return m_group; }
			set { m_group = value; }
		}
		
		#endregion Properties 

		#region Constructors (2) 

        /// <summary>
        /// Group must be set for LoadFromDB, which reads the table name through Group.TaskList.
        /// </summary>
        public SurveyTaskItem(SurveyTaskGroup group)
        {		
			Recharge = false;
			Quantity = 0.0;
			Sequence = 0;
            Group = group;
        }

		#endregion Constructors

        #region Methods

        /// <summary>
        /// Columns holding DBNull leave the current values in place. "code" and "descr" are cast
        /// straight to string, while "seq" goes through ToString and TConverting.ToInt.
        /// </summary>
        public void OpenFields(System.Data.DataRow dRow)
        {
            if (!(dRow["code"] is System.DBNull))
            {
                TaskCode = (string)dRow["code"];
            }

            if (!(dRow["descr"] is System.DBNull))
            {
                TaskDesc = (string)dRow["descr"];
            }

            if (!(dRow["seq"] is System.DBNull))
            {
                string lSequenceString = dRow["seq"].ToString();
                Sequence = TConverting.ToInt(lSequenceString);
            }
        }

        /// <summary>
        /// Returns true only when at least one row matches the code; with several matches, the one
        /// with the lowest seq is used.
        /// </summary>
        public bool LoadFromDB(string aTaskCode)
        {
            string tableName = Group.TaskList.GetTableName();
            try
            {
                string sql = "SELECT code, descr, seq FROM " + tableName + " WHERE code=\"" + DatabaseSQLite.Sanitize(aTaskCode) + "\"" + " ORDER BY seq";

                System.Data.DataTable result = Aldator.Connect.Common.DatabaseSQLite.ExecuteQuery(
                                                                                TSetupBase.Database.CompanyDatabases.CompanyDBConnectionString(TSetupBase.User.CompanyID), sql);

                if (result != null && result.Rows.Count > 0)
                {
                    OpenFields(result.Rows[0]);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(4537, "Unable to load data from '" + tableName + "' table", e, 5);
                return false;
            }
        }

		/// <summary>
		/// Child elements that are absent leave their constructor defaults, such as Quantity 0 and
		/// Recharge false.
		/// </summary>
		public void LoadXML(XmlNode nTaskItem)
		{
			foreach (XmlNode node in nTaskItem.ChildNodes)
			{
				switch (node.Name)
				{
                    // "groupfieldvalue" is accepted and ignored so that it does not reach the
                    // unknown-node alert.
                    case "groupfieldvalue":
                        break;
                    case "code":
                        TaskCode = node.InnerText;
                        break;
                    case "description":
                        TaskDesc = node.InnerText;
                        break;
                    case "sequence":
                        Sequence = TConverting.ToInt(node.InnerText);
                        break;
                    case "quantity":
                        Quantity = TConverting.ToDouble(node.InnerText);
                        break;
                    case "recharge":
                        Recharge = TConverting.ToBoolean(node.InnerText);
                        break;
                    case "notes":
                        Notes = node.InnerText;
                        break;
                    case "uom":
                        UOM = node.InnerText;
                        break;
					// Unknown elements are ignored, and an alert is raised only on beta versions.
					default:                        
						if (TSetupBase.GeneralInfo.IsBetaVersion)
						{
						    AlertHandler.SendAlert(4236, "Unknown node for SurveyTask: [" + node.Name
								+ "], value of [" + node.InnerText + "]", 1);
						}
						break;
				}
			}

		}

		/// <summary>
		/// Writes the fields that LoadXML reads, with Recharge as "Y" or "N", in a fixed order:
		/// code, sequence, description, quantity, recharge, notes and uom.
		/// </summary>
		public XmlElement SaveXML(XmlDocument doc)
		{
			XmlElement lItemNode = doc.CreateElement("item");

            XMLFuncs.WriteNode(doc, lItemNode, "code", TaskCode);
            XMLFuncs.WriteNode(doc, lItemNode, "sequence", Sequence.ToString());
			XMLFuncs.WriteNode(doc, lItemNode, "description", TaskDesc);
			XMLFuncs.WriteNode(doc, lItemNode, "quantity", Quantity.ToString());
			XMLFuncs.WriteNode(doc, lItemNode, "recharge", Recharge ? "Y" : "N");
			XMLFuncs.WriteNode(doc, lItemNode, "notes", Notes);
            XMLFuncs.WriteNode(doc, lItemNode, "uom", UOM);

			return lItemNode;
		}

		#endregion Methods

		public override string ToString()
		{
			return "Task: " + TaskCode;
		}

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same Group object.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }


        /// <summary>
        /// Worked out on every read as NETTotal times the rate returned by
        /// TemplateControlTaskListItem.VatRate().
        /// </summary>
        public double VATTotal
        {
            get
            {
                return NETTotal * TemplateControlTaskListItem.VatRate();
            }
        }

        /// <summary>
        /// Unit cost times Quantity; a unit cost of 12.5 and a Quantity of 2 give 25.
        /// </summary>
        public double NETTotal
        {
            get
            {
                return GetUnitCost()*Quantity;
            }
        }

        private double GetUnitCost()
        {
            return TemplateControlTaskListItem.GetUnitCost(TaskCode);
        }

        /// <summary>
        /// Each named detail must occur exactly once, or Single throws. TaskDesc and UOM are not
        /// read from the entry and stay empty.
        /// </summary>
        public static SurveyTaskItem LoadFromListView(TemplateControlDataListItem item, SurveyTaskGroup taskGroup)
        {
            SurveyTaskItem task =  new SurveyTaskItem(taskGroup)
            {
                Notes = item.Detail.Single(s => s.Name == "notes").Value,
                TaskCode = item.Detail.Single(s => s.Name == "code").Value,
                Sequence = TConverting.ToInt(item.Detail.Single(s => s.Name == "sequence").Value),
                Recharge = TConverting.ToBoolean(item.Detail.Single(s => s.Name == "recharge").Value),
                Quantity = TConverting.ToDouble(item.Detail.Single(s => s.Name == "quantity").Value)
            };
            return task;
        }
	}
}
