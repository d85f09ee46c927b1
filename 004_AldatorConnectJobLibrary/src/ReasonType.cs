/*
 * Models a reason type as a named list of code and description pairs. The list can be filled from
 * an XML element, written to the reasons table of the system SQLite database, or read back from
 * that table. SaveToDatabase replaces every stored row for the type, so the table then mirrors the
 * in-memory list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Aldator.Connect.Common;
namespace Aldator.Connect.JobLibrary
{
    /// <summary>
    /// ToString returns only the description, so a displayed list of reasons shows their
    /// descriptions.
    /// </summary>
    public class Reason
    {
        public String ReasonCode { get; set; } = "";
        public String ReasonDesc { get; set; } = "";

        public override string ToString()
        {
            return ReasonDesc;
        }


    }

    public class ReasonType
    {
        public String ReasonTypeS { get; set; } = "";
        public List<Reason> Reasons { get; set; } = new List<Reason>();


        public void LoadXML(XmlElement eReasonType)
        {
            // The element's own tag name becomes the type name, and each child element becomes one
            // Reason built from its code and description children.
            this.ReasonTypeS = eReasonType.Name;
            foreach (XmlElement e in eReasonType.ChildNodes)
            {
                Reason r = new Reason();
                this.Reasons.Add(r);
                // Unknown child names are ignored, and a repeated code or description overwrites
                // the earlier value. A missing one leaves the empty-string default.
                foreach (XmlElement ee in e.ChildNodes)
                {
                    switch(ee.Name)
                    {
                        case "code":
                            r.ReasonCode = ee.InnerText;
                            break;
                        case "description":
                            r.ReasonDesc = ee.InnerText;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// For example, type Delay with descriptions A and B gives "Reason type = Delay, A, B";
        /// with no reasons it gives just "Reason type = Delay".
        /// </summary>
        public override string ToString()
        {
            String s = "";
            foreach (Reason r in this.Reasons)
                s = s + ", " + r;
            return "Reason type = " + this.ReasonTypeS + s;
        }

        public void SaveToDatabase()
        {
            // Deleting first makes the save a replacement, so stored rows for this type that are
            // not in Reasons are gone afterwards. Each value passes through Sanitize before being
            // quoted into the SQL.
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, 
                String.Format("delete from reasons where reasontype = '{0}'", DatabaseSQLite.Sanitize(ReasonTypeS)));
            foreach (Reason r in this.Reasons)
            {
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                    String.Format("insert into reasons (reasontype, reasoncode, reasondesc) values ('{0}', '{1}', '{2}');",
                    DatabaseSQLite.Sanitize(this.ReasonTypeS), DatabaseSQLite.Sanitize(r.ReasonCode), DatabaseSQLite.Sanitize(r.ReasonDesc)));
            }
        }
        /// <summary>
        /// Rows are appended to the current Reasons list, which is not cleared first.
        /// </summary>
        public void OpenReasonType(String aReasonType)
        {
            this.ReasonTypeS = aReasonType;
            
            DataTable reasons = 
                DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                String.Format("select * from reasons where reasontype = '{0}'", DatabaseSQLite.Sanitize(ReasonTypeS)));
            foreach (DataRow reasonrow in reasons.Rows)
                {
                Reason r = new Reason();
                this.Reasons.Add(r);
                // DBNull columns are skipped, leaving that Reason field at its empty-string
                // default.
                if (!(reasonrow["reasoncode"] is DBNull))
                    r.ReasonCode = (String)reasonrow["reasoncode"];
                if (!(reasonrow["reasondesc"] is DBNull))
                    r.ReasonDesc = (String)reasonrow["reasondesc"];
                
            }

        }
    }
}
