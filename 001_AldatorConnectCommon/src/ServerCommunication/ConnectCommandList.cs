/*
 * Models a server command address: a module, up to three command levels, a reference, a job ID and
 * a custom flag. It is read from and written to a "commandlist" XML element. Three string forms
 * exist: GetFullCommand keeps every slot, while GetDisplayCommand and ToString drop empty
 * commands. Equality has two forms: CompareCommandList ignores case and treats empty and "0" job
 * IDs as the same, while Equals compares exactly and also includes Custom.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common.ServerCommunication
{
    public class ConnectCommandList
    {
        /// <summary>
        /// Every string field starts as "", so comparisons and concatenation do not meet null
        /// unless a caller assigns null through a setter.
        /// </summary>
        protected string m_module = "";
        protected string m_command1 = "";
        protected string m_command2 = "";
        protected string m_command3 = "";
        protected string m_reference = "";
        protected string m_jobID = "";
        protected bool m_Custom = false;

        public ConnectCommandList() { }

        /// <summary>
        /// Searches the whole document and loads only the first "commandlist" element found. If
        /// there is none, every field keeps its default.
        /// </summary>
        public ConnectCommandList(XmlDocument xDoc)
        {
            XmlNodeList xnl = xDoc.GetElementsByTagName("commandlist");

            if (xnl.Count > 0)
                LoadFromXML(xnl[0]);
        }

        public ConnectCommandList(XmlNode nCommandList)
        {
            LoadFromXML(nCommandList);
        }

        public string GetFullCommand()
        {
            // Always emits all four slots, even empty ones. For example, Module "INV" with only
            // Command1 "GET" gives "INV|GET||".
            return Module + "|" + Command1 + "|" + Command2 + "|" + Command3;
        }

        public string GetDisplayCommand()
        {
            // Empty commands are skipped, so gaps close up. For example, Module "INV", Command1 ""
            // and Command2 "X" give "INV|X", not "INV||X".
            System.Text.StringBuilder fullCommandList = new System.Text.StringBuilder();
            fullCommandList.Append(Module);

            if (Command1 != "")
            {
                fullCommandList.Append("|" + Command1);
            }

            if (Command2 != "")
            {
                fullCommandList.Append("|" + Command2);
            }

            if (Command3 != "")
            {
                fullCommandList.Append("|" + Command3);
            }

            return fullCommandList.ToString();
        }
        /// <summary>
        /// Compares this command list with another one, ignoring case; empty and "0" job IDs are treated as equal
        /// </summary>
        /// <param name="cCommandList"></param>
        /// <returns></returns>
        public bool CompareCommandList(ConnectCommandList cCommandList)
        {
            // Because && binds tighter than ||, the job ID test is "equal ignoring case" OR "both
            // are empty or 0". So "" against "0" matches, while "" against "5" does not. A null
            // argument throws NullReferenceException.
            if (m_module.ToUpper() == cCommandList.m_module.ToUpper() && m_command1.ToUpper() == cCommandList.m_command1.ToUpper() && m_command2.ToUpper() == cCommandList.m_command2.ToUpper() && m_command3.ToUpper() == cCommandList.m_command3.ToUpper() && m_reference.ToUpper() == cCommandList.m_reference.ToUpper() && (m_jobID.ToUpper() == cCommandList.m_jobID.ToUpper() || (m_jobID == "" || m_jobID == "0") && (cCommandList.m_jobID == "" || cCommandList.m_jobID == "0")))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public string Module
        {
            get { return m_module; }
            set { m_module = value; }
        }

        public string Command1
        {
            get { return m_command1; }
            set { m_command1 = value; }

        }

        public string Command2
        {
            get { return m_command2; }
            set { m_command2 = value; }
        }

        public string Command3
        {
            get { return m_command3; }
            set { m_command3 = value; }
        }

        public string Reference
        {
            get { return m_reference; }
            set { m_reference = value; }
        }

        public string JobID
        {
            get { return m_jobID; }
            set { m_jobID = value; }
        }

        public bool Custom
        {
            get { return m_Custom; }
            set { m_Custom = value; }
        }

        public override string ToString()
        {
            // Builds the same text as GetDisplayCommand, but separates the parts with " | ".
            string strCommandList = Module;
            if (Command1 != "")
            {
                strCommandList = strCommandList + " | " + Command1;
            }

            if (Command2 != "")
            {
                strCommandList = strCommandList + " | " + Command2;
            }

            if (Command3 != "")
            {
                strCommandList = strCommandList + " | " + Command3;
            }

            return strCommandList;
        }


        public void LoadFromXML(XmlNode nCommandList)
        {
            XmlNode nCustom = null;
            if (nCommandList.Attributes.Count > 0)
            {
               nCustom = nCommandList.Attributes.GetNamedItem("custom");
            }

            // A missing attribute sets Custom back to false. The check ignores case, so both "y"
            // and "Y" turn it on.
            if (nCustom != null  && nCustom.InnerText.ToString().ToUpper() == "Y")
            {
                Custom = true;
            }
            else
            {
                Custom = false;
            }

            // Child names are matched without regard to case, and unknown children are ignored. A
            // missing child leaves its field unchanged, so loading into a used instance can keep
            // earlier values.
            foreach (XmlNode xItem in nCommandList.ChildNodes)
            {
                switch (xItem.Name.ToLower())
                {
                    case "module":
                        m_module = xItem.InnerText;
                        break;
                    case "command1":
                        m_command1 = xItem.InnerText;
                        break;
                    case "command2":
                        m_command2 = xItem.InnerText;
                        break;
                    case "command3":
                        m_command3 = xItem.InnerText;
                        break;
                    case "reference":
                        m_reference = xItem.InnerText;
                        break;
                    case "jobid":
                        m_jobID = xItem.InnerText;
                        break;
                }
            }
        }

        public XmlElement SaveToXML(XmlDocument xDoc)
        {
            XmlElement eCommandList = xDoc.CreateElement("commandlist");

            // Module and command1 are always written, even when empty. The other parts are written
            // only when not blank. All values are trimmed, so a round trip through LoadFromXML
            // drops surrounding whitespace.
            XMLFuncs.WriteNode(xDoc, eCommandList, "module", Module.Trim());
            XMLFuncs.WriteNode(xDoc, eCommandList, "command1", Command1.Trim());
            if (Command2.Trim() != "")
                XMLFuncs.WriteNode(xDoc, eCommandList, "command2", Command2.Trim());
            if (Command3.Trim() != "")
                XMLFuncs.WriteNode(xDoc, eCommandList, "command3", Command3.Trim());
            if (Reference.Trim() != "")
                XMLFuncs.WriteNode(xDoc, eCommandList, "reference", Reference.Trim());
            if (JobID.Trim() != "")
                XMLFuncs.WriteNode(xDoc, eCommandList, "jobid", JobID.Trim());
            if (Custom)
                XMLFuncs.WriteAttribute(xDoc, eCommandList, "custom", "Y");

            // This method creates the element through xDoc but does not insert it into the
            // document itself. The caller has to append it.
            return eCommandList;
        }
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is ConnectCommandList))
                return false;

            var that = (ConnectCommandList)obj;

            // Unlike CompareCommandList, this check is case-sensitive and includes Custom. So
            // "inv" and "INV", or JobID "" and "0", match there but are not equal here.
            return
                this.Command1 == that.Command1 &&
                this.Command2 == that.Command2 &&
                this.Command3 == that.Command3 &&
                this.Custom == that.Custom &&
                this.JobID == that.JobID &&
                this.Module == that.Module &&
                this.Reference == that.Reference;
        }
        public override int GetHashCode()
        {
           // The hash is built from the same seven fields that Equals compares, so objects that
           // are equal under Equals get equal hashes.
           return (Command1 + Command2 + Command3 + Custom.ToString() + JobID + Module + Reference).GetHashCode();
         }
    }
}
