// Stand-in for the back-office server's ADMIN and DATABASE messages: user validation, the
// system database, the company logo, settings, templates, custom files, error reports and
// debug logs, the synchronise and job-list checks, and the initial data a device asks for.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Aldator.ServerStandIn
{
    public partial class TRequestProcessor
    {
        private void RegisterAdmin()
        {
            Register("admin|validate||", AdminValidate);
            Register("database|file|system|", DatabaseFileSystem);
            Register("database|file|custom|all", DatabaseFileCustomAll);
            Register("admin|companylogo||", AdminCompanyLogo);
            Register("admin|settings|updates|", AdminSettingsUpdates);
            Register("admin|templates|all|", AdminTemplatesAll);
            Register("admin|templates|single|", AdminTemplatesSingle);
            Register("admin|templates|single|asset", AdminTemplatesSingle);
            Register("admin|file|custom|", AdminFileCustom);
            Register("admin|errorreport||", c => RecordAndAcknowledge(c, "errorreport"));
            Register("admin|debuglog||", c => RecordAndAcknowledge(c, "debuglog"));
            Register("admin|synchronise||", AdminSynchronise);
            Register("admin|joblist||", AdminJobList);
            Register("admin|ntsddata|all|", AdminNTSDDataAll);
            Register("admin|diarynotes|initialise|", AdminDiaryNotesInitialise);
            Register("admin|availability|initialise|", AdminAvailabilityInitialise);
        }

        /// <summary>
        /// ADMIN|VALIDATE: a user of this company who may use a handheld (external) is validated;
        /// the company and user were checked before this.
        /// </summary>
        private void AdminValidate(TRequestContext aContext)
        {
            if (Attr(aContext.User, "external", "Y") != "Y")
            {
                aContext.Reply.NotOK(TRespondCode.NOT_EXTERNAL_USER, "User " + aContext.UserID + " is not a handheld user");
                aContext.Reply.Display = true;
                return;
            }
            XmlNode timeZone = m_store.Company.SelectSingleNode("timezone");
            if (timeZone != null && timeZone.InnerText != "")
            {
                aContext.Reply.Add(null, "timezone", timeZone.InnerText);
            }
            aContext.Reply.Result = "User " + aContext.UserID + " validated";
        }

        /// <summary>
        /// DATABASE|FILE|SYSTEM, reference = schema version: system.db is built for the user, its
        /// settings from the company's plus the master settings the app sends, and kept as a
        /// file; the result text is its id.
        /// </summary>
        private void DatabaseFileSystem(TRequestContext aContext)
        {
            int version;
            if (int.TryParse(aContext.Request.Reference, out version) && version > TDatabaseFiles.SYSTEM_DATABASE_VERSION)
            {
                aContext.Reply.NotOK(108, "The server builds system database version " + TDatabaseFiles.SYSTEM_DATABASE_VERSION +
                                          ", the app asks for " + version);
                aContext.Reply.Display = true;
                return;
            }
            XmlNodeList sentSettings = aContext.Request.Data == null ? null : aContext.Request.Data.SelectNodes(".//group");
            byte[] database = TDatabaseFiles.BuildSystemDatabase(m_store, aContext.User, sentSettings);
            int fileID = m_store.AddFile("system.db", database, "systemdb", aContext.UserID, "", "System database", false);
            // The new database holds the user's messages and diary and no jobs: the device's record
            // follows.
            aContext.Device.RemoveAll();
            aContext.Device.SetAttribute("user", aContext.UserID.ToLower());
            aContext.Device.SetAttribute("hhid", aContext.Request.HHID);
            aContext.Device.SetAttribute("systemdb", fileID.ToString());
            aContext.Device.SetAttribute("availabilitysync", LatestDiaryChange("availability", aContext.UserID));
            aContext.Device.SetAttribute("diarynotessync", LatestDiaryChange("diarynote", aContext.UserID));
            foreach (XmlElement message in m_store.Messages.SelectNodes("message"))
            {
                if (string.Equals(message.GetAttribute("to"), aContext.UserID, StringComparison.OrdinalIgnoreCase))
                {
                    Delivered(aContext.Device, message.GetAttribute("id"));
                }
            }
            aContext.Reply.Result = fileID.ToString();
        }

        /// <summary>
        /// DATABASE|FILE|CUSTOM|ALL: the company databases the store describes (name and the id
        /// of the file built from its tables; the same id while the description is unchanged).
        /// </summary>
        private void DatabaseFileCustomAll(TRequestContext aContext)
        {
            XmlElement dbs = aContext.Reply.Add(null, "dbs", null);
            foreach (XmlElement db in m_store.Company.SelectNodes("companydbs/db"))
            {
                XmlElement item = aContext.Reply.Add(dbs, "db", null);
                item.SetAttribute("name", db.GetAttribute("name"));
                item.SetAttribute("file", CompanyDatabaseFile(db));
            }
        }

        /// <summary>
        /// The id of the file holding a company database, built from its description in the store
        /// unless a file was built from the same description before.
        /// </summary>
        private string CompanyDatabaseFile(XmlElement aDB)
        {
            string signature;
            using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
            {
                signature = Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(aDB.OuterXml)));
            }
            foreach (XmlElement file in m_store.Files.SelectNodes("file[@kind='companydb']"))
            {
                if (file.GetAttribute("signature") == signature)
                {
                    return file.GetAttribute("id");
                }
            }
            int fileID = m_store.AddFile(aDB.GetAttribute("name") + ".db", TDatabaseFiles.BuildCompanyDatabase(aDB), "companydb", "", "",
                "Company database " + aDB.GetAttribute("name"), false);
            m_store.GetFile(fileID.ToString()).SetAttribute("signature", signature);
            m_store.Save("files");
            return fileID.ToString();
        }

        /// <summary>
        /// ADMIN|COMPANYLOGO: the logo, base64, as the data's text.
        /// </summary>
        private void AdminCompanyLogo(TRequestContext aContext)
        {
            XmlNode logo = m_store.Company.SelectSingleNode("logo");
            if (logo == null || logo.InnerText.Trim() == "")
            {
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "The company has no logo");
                return;
            }
            aContext.Reply.Data.InnerText = logo.InnerText.Trim();
        }

        /// <summary>
        /// ADMIN|SETTINGS|UPDATES: the settings the device added (its master settings the system
        /// database lacked) are kept under received.xml; the company's settings stay as set.
        /// </summary>
        private void AdminSettingsUpdates(TRequestContext aContext)
        {
            XmlElement record = m_store.Record("settingsupdate", aContext.Request, aContext.Request.Data);
            aContext.Reply.Result = record.SelectNodes(".//group/*").Count + " settings received";
        }

        /// <summary>
        /// ADMIN|TEMPLATES|ALL: every template of the company.
        /// </summary>
        private void AdminTemplatesAll(TRequestContext aContext)
        {
            XmlElement templates = aContext.Reply.Add(null, "templates", null);
            foreach (XmlElement template in m_store.Templates.SelectNodes("template"))
            {
                if (!TDatabaseFiles.IsAssetTemplate(template))
                {
                    aContext.Reply.Copy(templates, template);
                }
            }
        }

        /// <summary>
        /// ADMIN|TEMPLATES|SINGLE[|ASSET], reference = template name.
        /// </summary>
        private void AdminTemplatesSingle(TRequestContext aContext)
        {
            XmlElement template = m_store.GetTemplate(aContext.Request.Reference);
            bool asset = aContext.Request.Command3.ToLower() == "asset";
            XmlNode type = template == null ? null : template.SelectSingleNode("templatetype");
            bool isAsset = type != null && type.InnerText.ToLower() == "asset";
            if (template == null || asset != isAsset)
            {
                aContext.Reply.NotOK(TRespondCode.THERE_IS_NO_TEMPLATE, "There is no " + (asset ? "asset " : "") + "template " + aContext.Request.Reference);
                return;
            }
            aContext.Reply.Copy(aContext.Reply.Add(null, "templates", null), template);
        }

        /// <summary>
        /// ADMIN|FILE|CUSTOM, reference = file name: the id of a custom file the company
        /// publishes. The server holds no licence or SDK keys, so none is ever offered.
        /// </summary>
        private void AdminFileCustom(TRequestContext aContext)
        {
            foreach (XmlElement file in m_store.Company.SelectNodes("customfiles/file"))
            {
                if (string.Equals(file.GetAttribute("name"), aContext.Request.Reference, StringComparison.OrdinalIgnoreCase))
                {
                    aContext.Reply.Result = file.GetAttribute("file");
                    return;
                }
            }
            aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "There is no custom file " + aContext.Request.Reference);
        }

        /// <summary>
        /// Keeps what the app sent under received.xml and acknowledges it.
        /// </summary>
        private void RecordAndAcknowledge(TRequestContext aContext, string aKind)
        {
            m_store.Record(aKind, aContext.Request, aContext.Request.Data);
            aContext.Reply.Result = "Received";
        }

        /// <summary>
        /// ADMIN|SYNCHRONISE: keeps the GPS readings and pushes what the device is missing: new
        /// and changed jobs, jobs no longer the user's, messages, changed stock order lines, stock
        /// transferred to the user at the depot and a changed diary (availability, diary notes).
        /// </summary>
        private void AdminSynchronise(TRequestContext aContext)
        {
            XmlNode gps = aContext.Request.Data == null ? null : aContext.Request.Data.SelectSingleNode("gps");
            if (gps != null && gps.HasChildNodes)
            {
                m_store.Record("gps", aContext.Request, aContext.Request.Data);
            }
            XmlNode latest = m_store.Company.SelectSingleNode("latestappversion");
            if (latest != null && latest.InnerText != "")
            {
                aContext.Reply.Add(null, "latestversion", latest.InnerText);
            }
            PushJobChanges(aContext, null);
            PushMessages(aContext);
            PushStockOrderLines(aContext);
            PushStockTransfers(aContext);
            PushDiaryChanges(aContext);
        }

        /// <summary>
        /// ADMIN|JOBLIST: the ids of the jobs on the device; the reply pushes the differences.
        /// </summary>
        private void AdminJobList(TRequestContext aContext)
        {
            List<string> held = new List<string>();
            if (aContext.Request.Data != null)
            {
                foreach (XmlNode id in aContext.Request.Data.SelectNodes("jobs/jobid"))
                {
                    held.Add(id.InnerText.Trim());
                }
            }
            PushJobChanges(aContext, held);
            aContext.Reply.Result = held.Count + " jobs checked";
        }

        /// <summary>
        /// ADMIN|NTSDDATA|ALL: the data that is not time sensitive, each part as the rows of the
        /// query the app would otherwise run (stock locations: the user's van and the depots, the
        /// "Stores" locations). The device starts over, so all the user's stock order lines are
        /// pushed again.
        /// </summary>
        private void AdminNTSDDataAll(TRequestContext aContext)
        {
            aContext.Device.RemoveAttribute("stocksync");
            PushStockOrderLines(aContext);
            AddQueryResults(aContext.Reply, aContext.Reply.Add(null, "companyaddress", null),
                "SELECT sysval FROM sysdir WHERE syskey = 'company.postaladdress'");
            AddQueryResults(aContext.Reply, aContext.Reply.Add(null, "tasks", null),
                "SELECT contract, code, description, uom, skillset, smv, labour, material, priority, meta, altdescription, contractor, custom, custval1, custval2, custval3, updateddt, validfrom, validto, tasktype, vatcode, expensecode, price FROM tasks");
            AddQueryResults(aContext.Reply, aContext.Reply.Add(null, "assettypes", null),
                "SELECT id, assettype, assetsubtype, make, model, category, subcategory, updateddt FROM assettypes");
            AddQueryResults(aContext.Reply, aContext.Reply.Add(null, "stockproducts", null),
                "SELECT * FROM products ORDER BY updateddt");
            AddQueryResults(aContext.Reply, aContext.Reply.Add(null, "stocklocations", null),
                "SELECT id, locationtype, description FROM stocklocations WHERE assigneduser = @user OR lower(locationtype) = 'stores'",
                new Dictionary<string, object> { { "user", aContext.UserID } });
        }

        /// <summary>
        /// Runs a query on the back-office tables and adds &lt;results&gt;&lt;row&gt;... under aParent.
        /// </summary>
        private void AddQueryResults(TConnectReply aReply, XmlElement aParent, string aSQL, Dictionary<string, object> aParameters = null)
        {
            XmlElement results = aReply.Add(aParent, "results", null);
            foreach (List<KeyValuePair<string, string>> row in TDatabaseFiles.Query(m_store, aSQL, aParameters))
            {
                XmlElement rowNode = aReply.Add(results, "row", null);
                foreach (KeyValuePair<string, string> column in row)
                {
                    aReply.Add(rowNode, column.Key, column.Value);
                }
            }
        }

        /// <summary>
        /// ADMIN|DIARYNOTES|INITIALISE: the user's diary notes.
        /// </summary>
        private void AdminDiaryNotesInitialise(TRequestContext aContext)
        {
            AddDiaryNotes(aContext.Reply, aContext.UserID);
            aContext.Device.SetAttribute("diarynotessync", LatestDiaryChange("diarynote", aContext.UserID));
        }

        private void AddDiaryNotes(TConnectReply aReply, string aUserID)
        {
            XmlElement items = aReply.Add(aReply.Add(null, "diarynotes", null), "items", null);
            foreach (XmlElement note in m_store.Diary.SelectNodes("diarynote[@user='" + aUserID.ToLower() + "']"))
            {
                XmlElement item = aReply.Add(items, "item", null);
                item.SetAttribute("updateddt", note.GetAttribute("updateddt"));
                aReply.Add(item, "id", note.GetAttribute("id"));
                aReply.Add(item, "diarydate", note.GetAttribute("diarydate"));
                aReply.Add(item, "updateduser", note.GetAttribute("updateduser"));
                aReply.Add(item, "note", note.InnerText);
                aReply.Add(item, "duration", note.GetAttribute("duration"));
                aReply.Add(item, "deleted", Attr(note, "deleted", "N"));
            }
        }

        /// <summary>
        /// ADMIN|AVAILABILITY|INITIALISE: the user's availability periods and the types.
        /// </summary>
        private void AdminAvailabilityInitialise(TRequestContext aContext)
        {
            AddAvailability(aContext.Reply, aContext.UserID);
            aContext.Device.SetAttribute("availabilitysync", LatestDiaryChange("availability", aContext.UserID));
        }

        private void AddAvailability(TConnectReply aReply, string aUserID)
        {
            XmlElement availability = aReply.Add(null, "availability", null);
            XmlElement items = aReply.Add(availability, "items", null);
            foreach (XmlElement period in m_store.Diary.SelectNodes("availability[@user='" + aUserID.ToLower() + "']"))
            {
                XmlElement item = aReply.Add(items, "item", null);
                item.SetAttribute("updateddt", period.GetAttribute("updateddt"));
                foreach (string name in new[] { "id", "fromdt", "todt", "type", "deleted", "weekday" })
                {
                    aReply.Add(item, name, period.GetAttribute(name));
                }
            }
            XmlElement types = aReply.Add(availability, "types", null);
            foreach (XmlElement type in m_store.Company.SelectNodes("availabilitytypes/type"))
            {
                // The id as an attribute, the colour as RRGGBB (AvailabilityType.LoadXML).
                XmlElement item = aReply.Add(types, "type", null);
                item.SetAttribute("id", type.GetAttribute("id"));
                aReply.Add(item, "name", type.GetAttribute("name"));
                int colour;
                int.TryParse(type.GetAttribute("colour"), out colour);
                aReply.Add(item, "colour", (colour & 0xFFFFFF).ToString("X6"));
            }
        }

        /// <summary>
        /// The latest updateddt of the user's diary entries of one kind (availability or
        /// diarynote), "" when there are none.
        /// </summary>
        private string LatestDiaryChange(string aKind, string aUserID)
        {
            string latest = "";
            foreach (XmlElement item in m_store.Diary.SelectNodes(aKind + "[@user='" + aUserID.ToLower() + "']"))
            {
                if (string.CompareOrdinal(item.GetAttribute("updateddt"), latest) > 0)
                {
                    latest = item.GetAttribute("updateddt");
                }
            }
            return latest;
        }

        /// <summary>
        /// Pushes ADMIN|AVAILABILITY|INITIALISE and ADMIN|DIARYNOTES|INITIALISE parts (as their
        /// replies) when the user's availability or diary notes changed since the device had them.
        /// </summary>
        private void PushDiaryChanges(TRequestContext aContext)
        {
            string latest = LatestDiaryChange("availability", aContext.UserID);
            if (string.CompareOrdinal(latest, aContext.Device.GetAttribute("availabilitysync")) > 0)
            {
                TConnectReply part = TConnectReply.Push("ADMIN", "AVAILABILITY", "INITIALISE", "", "", "");
                AddAvailability(part, aContext.UserID);
                aContext.Pushes.Add(part);
                aContext.Device.SetAttribute("availabilitysync", latest);
            }
            latest = LatestDiaryChange("diarynote", aContext.UserID);
            if (string.CompareOrdinal(latest, aContext.Device.GetAttribute("diarynotessync")) > 0)
            {
                TConnectReply part = TConnectReply.Push("ADMIN", "DIARYNOTES", "INITIALISE", "", "", "");
                AddDiaryNotes(part, aContext.UserID);
                aContext.Pushes.Add(part);
                aContext.Device.SetAttribute("diarynotessync", latest);
            }
        }
    }
}
