/*
 * Represents one task line on a job, with quantities, unit cost and completion time, and works out
 * its net and VAT totals. NETTotal uses the done quantity and NETTotalForTasksSurvey uses the
 * required quantity. The matching VAT totals multiply these by the rate from settings, then
 * truncate or round to two places according to another setting. LoadXML and SaveXML move an item
 * to and from an "item" element, and both fill a zero unit cost from the tasks table's labour
 * column through GetUnitCost. A loaded completion time after the cut-off in LoadXML marks the item
 * complete.
 */
using System;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// This is a task that has been added to a job via the template manager.
    /// </summary>
    public class TemplateControlTaskListItem
    {
        public Task GetTask()
        {
            // Maps Code, Description, UOM and UnitCost onto a new Task, with UnitCost going to
            // Labour. Quantities, notes and dates are not carried over.
            return new Task() { TaskCode = Code, TaskDesc = Description, UOM = UOM, Labour = UnitCost };
        }
        public int Sequence { get; set; }

        private string m_Code = "";
        public string Code
        {
            get { return m_Code; }
            set { m_Code = value; }
        }

        private string m_Description = "";
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value;
        }
        }

        private string m_UOM = "";
        public string UOM
        {
            get { return m_UOM; }
            set { m_UOM = value;
        }
        }

        public float RequiredQty { get; set;}

        public float DoneQty { get; set; }

        private double m_unitCost = 0;
        public double UnitCost
        {
            get { return m_unitCost; }
            set { m_unitCost = value; }
        }

        public double VATTotal
        {
            get
            {
                // Uses DoneQty through NETTotal. For example, NETTotal 13.39 at a 20% rate gives
                // about 2.678; truncation gives 2.67 and rounding gives 2.68.
                double vatVal = NETTotal * VatRate();

                if (VatValueTrucate())
                {
                    // Multiplies as a decimal before flooring, so the cut at two places works on a
                    // decimal value rather than on the double's binary form.
                    decimal vatDec = (decimal)vatVal * 100;
                    return (double)(Math.Floor(vatDec) / 100);
                }
                else
                {
                    return Math.Round(vatVal, 2);
                }
            }
        }

        public double VATTotalForTasksSurvey
        {
            get
            {
                // Same rules as VATTotal, but based on RequiredQty. The truncation here scales and
                // floors the double directly instead of converting to decimal.
                double vatVal = NETTotalForTasksSurvey * VatRate();

                if (VatValueTrucate())
                {
                    vatVal *= 100;
                    return Math.Floor(vatVal) / 100;
                }
                else
                {
                    return Math.Round(vatVal, 2);
                }
            }
        }

        /// <summary>
        /// Get the VAT rate. Return it as a decimal(-- IE. 17.5% = 0.175).
        /// </summary>
        public static double VatRate()
        {
            Settings setting = Settings.GetSettings("VatRate");
            // Read from settings on each call and stored as a percentage, so 20 becomes 0.2. A
            // missing setting gives 0, which makes every VAT total 0.
            return setting.GetSettingValueDouble("VATRate", 0) / 100;
        }

        /// <summary>
        /// Used when calculating the vat amount(controls rounding).
        /// If true, only the first 2 decimal places are kept.
        /// </summary>
        private bool VatValueTrucate()
        {
            Settings setting = Settings.GetSettings("VatValueTrucate");
            // Also read on each call. A missing setting falls back to false, which selects
            // rounding.
            return setting.GetSettingValueBoolean("VATValueTruncate", false);
        }

        public double NETTotal
        {
            get 
            {
                // Based on the done quantity, so it is 0 until DoneQty is set. The float DoneQty
                // is widened to double for the product.
                return UnitCost * DoneQty;
            }
        }

        public double NETTotalForTasksSurvey
        {
            get
            {
                // Same as NETTotal, but using the required quantity.
                return UnitCost * RequiredQty;
            }
        }

        private string m_Notes = "";
        public string Notes
        {
            get { return m_Notes; }
            set { m_Notes = value;
            }
        }

        public bool Recharged { get; set;}

        public bool AddedOnHH { get; set; }

        public double DSPRate { get; set; }

        public DateTime DoneDT { get; set; }

        public bool Complete { get; set; }

        public TemplateControlTaskListItem()
        {
            UnitCost = 0;
            DoneQty = 0;
            RequiredQty = 0;
            Sequence = 0;
            DSPRate = 0;
            // new DateTime() equals DateTime.MinValue, which LoadXML treats as not done.
            DoneDT = new DateTime();
            Complete = false;
            Recharged = false;
            AddedOnHH = false;
        }

        // Server completed is set true when a completed task is loaded from the server
        public bool ServerCompleted { get; set; }

        public XmlElement SaveXML(XmlDocument xDoc)
        {
            XmlElement el = xDoc.CreateElement("item");
            XmlElement es = xDoc.CreateElement("seq");
            XmlElement ec = xDoc.CreateElement("code");
            XmlElement ed = xDoc.CreateElement("descr");
            XmlElement eu = xDoc.CreateElement("uom");
            XmlElement er = xDoc.CreateElement("requiredqty");
            XmlElement ed2 = xDoc.CreateElement("doneqty");
            XmlElement en = xDoc.CreateElement("notes");
            XmlElement eunitcost = xDoc.CreateElement("unitcost");
            XmlElement evattotal = xDoc.CreateElement("vattotal");
            XmlElement enettotal = xDoc.CreateElement("nettotal");
            XmlElement erecharged = xDoc.CreateElement("recharged");
            XmlElement eaddedonhh = xDoc.CreateElement("addedonhh");
            XmlElement eCompleteddt = xDoc.CreateElement("completeddt");
            XmlElement edonedt = xDoc.CreateElement("donedt");            

            // A zero Sequence is written as empty text.
            es.InnerText = Sequence == 0 ? "" : Sequence.ToString();
            ec.InnerText = Code;
            ed.InnerText = Description;
            eu.InnerText = UOM;
            er.InnerText = RequiredQty.ToString("0.00");
            ed2.InnerText = DoneQty.ToString("0.00");
            en.InnerText = Notes;
            // donedt keeps only minutes, while completeddt below keeps seconds. LoadXML reads both
            // into DoneDT, and because donedt comes later in the element, its value is the one
            // kept after a reload.
            edonedt.InnerText = DoneDT.ToString("yyyy-MM-ddTHH:mm");

            // Saving can change the item: a zero UnitCost is looked up in the database and stored
            // before the totals are written, so VATTotal and NETTotal use the looked-up cost.
            if (UnitCost == 0)
                UnitCost = TemplateControlTaskListItem.GetUnitCost(Code);

            eunitcost.InnerText = UnitCost.ToString("0.00");
            evattotal.InnerText = VATTotal.ToString("0.00");
            enettotal.InnerText = NETTotal.ToString("0.00");
            erecharged.InnerText = Recharged ? "Y" : "N";
            eaddedonhh.InnerText = AddedOnHH ? "Y" : "N";
            eCompleteddt.InnerText = DoneDT.ToString("yyyy-MM-ddTHH:mm:ss");

            el.AppendChild(es);
            el.AppendChild(ec);
            el.AppendChild(ed);
            el.AppendChild(eu);
            el.AppendChild(er);
            el.AppendChild(ed2);
            el.AppendChild(en);
            el.AppendChild(eunitcost);
            el.AppendChild(evattotal);
            el.AppendChild(enettotal);
            el.AppendChild(erecharged);
            el.AppendChild(eaddedonhh);
            el.AppendChild(eCompleteddt);
            el.AppendChild(edonedt);            

            // DSPRate is written under the name "custval1" through WriteNodeNotZero, and LoadXML
            // reads it back from that name.
            XMLFuncs.WriteNodeNotZero(xDoc, el, "custval1", DSPRate);

            return el;
        }

        public static string GetUOM(string code)
        {
            string uom = "";

            try
            {
                // Code is passed through DatabaseSQLite.Sanitize before it is placed in the query.
                // If several rows match, only the first row's value is used.
                string query = "SELECT uom FROM tasks WHERE code = '" + DatabaseSQLite.Sanitize(code) + "'";
                System.Data.DataTable res = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (res.Rows.Count > 0)
                {
                    uom = res.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through AlertHandler and the method returns empty text
                // instead of throwing. No match also gives empty text.
                AlertHandler.SendAlert(5723, "A problem occurred looking up the uom for task [" + code + "]", ex, EAlertLevel.Error);
            }

            return uom;
        }

        public static double GetUnitCost(string code)
        {
            double unitCost = 0;

            try
            {
                string query = "SELECT labour FROM tasks WHERE code = '" + DatabaseSQLite.Sanitize(code) + "'";
                System.Data.DataTable res = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (res.Rows.Count > 0)
                {
                    // No match or any error gives 0, so callers can't tell an unknown code from a
                    // zero labour cost.
                    unitCost = TConverting.ToDouble(res.Rows[0][0].ToString());
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5724, "A problem occurred looking up the unit cost (labour) for task [" + code + "]", ex, EAlertLevel.Error);
            }

            return unitCost;
        }

        public void LoadXML(XmlNode eTaskItem)
        {
            // Children are applied in document order. Unknown names are ignored without logging,
            // and absent ones leave the current values.
            foreach (XmlNode item in eTaskItem.ChildNodes)
            {
                switch (item.Name)
                {
                    case "seq":
                        Sequence = TConverting.ToInt(item.InnerText);
                        break;
                    case "code":
                        Code = item.InnerText;
                        break;
                    case "descr":
                        Description = item.InnerText;
                        break;
                    case "uom":
                        UOM = item.InnerText;
                        break;
                    case "requiredqty":
                        RequiredQty = TConverting.ToFloat(item.InnerText, 0f);
                        break;
                    case "doneqty":
                        DoneQty = TConverting.ToFloat(item.InnerText, 0f);
                        break;
                    case "notes":
                        Notes = item.InnerText;
                        break;
                    case "unitcost":
                        UnitCost = TConverting.ToDouble(item.InnerText);
                        break;
                    case "recharged":
                        Recharged = TConverting.ToBoolean(item.InnerText);
                        break;
                    case "addedonhh":
                        AddedOnHH = TConverting.ToBoolean(item.InnerText);
                        break;
                    case "completeddt":
                        DoneDT = TConverting.ToDateTime(item.InnerText);
                        break;
                    case "custval1" :
                        DSPRate = TConverting.ToDouble(item.InnerText, 0d);
                        break;
                    case "donedt":
                        DoneDT = TConverting.ToDateTime(item.InnerText, default(DateTime));
                        break;
                }
            }

            // Same lookup as in SaveXML. It runs after all children are read, so Code is already
            // set.
            if (UnitCost == 0)
                UnitCost = TemplateControlTaskListItem.GetUnitCost(Code);

            // Both the default-value check and the 1990 cut-off must pass to set the two flags. An
            // empty or earlier date leaves both flags as they were, so this step never clears
            // them.
            if ((DoneDT != default(DateTime)) && (DoneDT > new DateTime(1990, 1, 1)))
            {
                ServerCompleted = true;
                Complete = true;
            }
        }
    }
}
