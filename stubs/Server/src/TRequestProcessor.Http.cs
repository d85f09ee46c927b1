// Stand-in for the back-office server's plain HTTP endpoints: file upload (/sendfile) and
// download (/file), the status page, the panic alarm, the company-controller look-up and the
// document-library (portal) handlers.
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace Aldator.ServerStandIn
{
    public partial class TRequestProcessor
    {
        /// <summary>
        /// POST /sendfile?filename=&amp;compress=&amp;company=&amp;user=&amp;hhid=[&amp;job=&amp;atdescription=]:
        /// keeps the file and answers its new id.
        /// </summary>
        public THttpAnswer ReceiveFile(NameValueCollection aQuery, byte[] aBody)
        {
            lock (m_lock)
            {
                m_store.Refresh();
                XmlElement user = CheckLevel1(aQuery);
                if (user == null)
                {
                    Log(aQuery["user"], "sendfile " + aQuery["filename"], "refused (unknown user or company)");
                    return THttpAnswer.Status(403, "Unknown user or company");
                }
                if (aBody.Length == 0)
                {
                    return THttpAnswer.Status(400, "No file content");
                }
                string jobID = aQuery["job"] ?? "";
                string kind = jobID != "" ? "attachment" : "upload";
                int id = m_store.AddFile(aQuery["filename"] ?? "file", aBody, kind, user.GetAttribute("id"), jobID,
                    aQuery["atdescription"] ?? "", (aQuery["compress"] ?? "n").ToLower() == "y");
                Log(user.GetAttribute("id"), "sendfile " + aQuery["filename"] + (jobID != "" ? " job " + jobID : ""), "kept as file " + id);
                return THttpAnswer.Text(id.ToString());
            }
        }

        /// <summary>
        /// GET /file?id=&amp;compress=y|n&amp;encrypt=n&amp;company=&amp;user=&amp;hhid=: the file's bytes,
        /// gzipped when compress=y, with its original name in x-connect-file-name.
        /// </summary>
        public THttpAnswer SendFile(NameValueCollection aQuery)
        {
            lock (m_lock)
            {
                m_store.Refresh();
                XmlElement user = CheckLevel1(aQuery);
                if (user == null)
                {
                    return THttpAnswer.Status(403, "Unknown user or company");
                }
                if ((aQuery["encrypt"] ?? "n").ToLower() == "y")
                {
                    return THttpAnswer.Status(400, "Encrypted downloads are not offered");
                }
                XmlElement file = m_store.GetFile(aQuery["id"] ?? "");
                if (file == null || !MayDownload(user, file))
                {
                    return THttpAnswer.Status(404, "No file " + aQuery["id"]);
                }
                byte[] content = m_store.ReadFile(file);
                if ((aQuery["compress"] ?? "n").ToLower() == "y")
                {
                    content = GZip(content);
                }
                Log(user.GetAttribute("id"), "file " + aQuery["id"] + " (" + file.GetAttribute("name") + ")", content.Length + " bytes");
                return THttpAnswer.Bytes(content, file.GetAttribute("name"));
            }
        }

        /// <summary>
        /// A user may fetch the files made for them and the files of the jobs they hold.
        /// </summary>
        private bool MayDownload(XmlElement aUser, XmlElement aFile)
        {
            string owner = aFile.GetAttribute("user");
            if (owner == "" || string.Equals(owner, aUser.GetAttribute("id"), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            XmlElement entry = m_store.GetJobEntry(aFile.GetAttribute("jobid"));
            return entry != null && string.Equals(entry.GetAttribute("assignee"), aUser.GetAttribute("id"), StringComparison.OrdinalIgnoreCase);
        }

        private static byte[] GZip(byte[] aContent)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress))
                {
                    zip.Write(aContent, 0, aContent.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// GET /status on either port: the page the app shows and probes for "Server is running".
        /// </summary>
        public THttpAnswer Status(int aPort)
        {
            lock (m_lock)
            {
                m_store.Refresh();
                string name = aPort == m_port ? "Server is running" : "Connect File Server (" + TConnectReply.ServerVersion + ") is running";
                StringBuilder page = new StringBuilder();
                page.Append("<html><head><title>Connect Server</title></head><body>");
                page.Append("<h1>" + (aPort == m_port ? name + " (" + TConnectReply.ServerVersion + ")" : name) + "</h1>");
                page.Append("<p>Company: " + Escape(m_store.CompanyID) + "</p>");
                page.Append("<p>Users: " + m_store.Users.SelectNodes("user").Count + ", open jobs: " +
                            m_store.Jobs.SelectNodes("entry[@status='open']").Count + "</p>");
                page.Append("<p>Server time: " + TConnectReply.FormatDT(DateTime.Now) + "</p>");
                page.Append("</body></html>");
                return THttpAnswer.Html(page.ToString());
            }
        }

        /// <summary>
        /// GET /PANIC?user=&amp;company=: records the alarm and acknowledges it.
        /// </summary>
        public THttpAnswer Panic(NameValueCollection aQuery)
        {
            lock (m_lock)
            {
                m_store.Refresh();
                XmlElement user = CheckLevel1(aQuery);
                if (user == null)
                {
                    return THttpAnswer.Status(403, "Unknown user or company");
                }
                XmlDocument doc = m_store.Doc("received");
                XmlElement panic = doc.CreateElement("panic");
                panic.SetAttribute("user", user.GetAttribute("id"));
                panic.SetAttribute("dt", TConnectReply.FormatDT(DateTime.Now));
                doc.DocumentElement.AppendChild(panic);
                m_store.Save("received");
                Log(user.GetAttribute("id"), "PANIC", "alarm recorded");
                return THttpAnswer.Text("Panic alarm received for " + user.GetAttribute("fullname") + " at " + TConnectReply.FormatDT(DateTime.Now));
            }
        }

        /// <summary>
        /// GET /getserveraddress?companyid=&amp;admincode=: the company controller's answer, the
        /// address of this server for its company ("error: ..." for any other company).
        /// </summary>
        public THttpAnswer GetServerAddress(NameValueCollection aQuery)
        {
            lock (m_lock)
            {
                m_store.Refresh();
                if (!string.Equals(aQuery["companyid"] ?? "", m_store.CompanyID, StringComparison.OrdinalIgnoreCase))
                {
                    return THttpAnswer.Text("error: company " + aQuery["companyid"] + " is not known");
                }
                return THttpAnswer.Text("http://127.0.0.1:" + m_port);
            }
        }

        #region Document library (portal)

        /// <summary>
        /// The portal user: the Authorization header is base64 of "UserID:HandheldID".
        /// </summary>
        private XmlElement PortalUser(string aAuthorization)
        {
            try
            {
                string decoded = Encoding.UTF8.GetString(Convert.FromBase64String((aAuthorization ?? "").Trim()));
                return m_store.GetUser(decoded.Split(':')[0]);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// GET DocumentLibraryHandler.ashx?lastupdateddt=: the directories and files changed
        /// since that time.
        /// </summary>
        public THttpAnswer DocumentLibrary(NameValueCollection aQuery, string aAuthorization)
        {
            lock (m_lock)
            {
                m_store.Refresh();
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("documentlibrary");
                doc.AppendChild(root);
                XmlElement status = doc.CreateElement("status");
                root.AppendChild(status);
                XmlElement user = PortalUser(aAuthorization);
                AddText(doc, status, "succeeded", user != null ? "true" : "false");
                AddText(doc, status, "message", user != null ? "" : "Unknown user");
                AddText(doc, status, "serverlastupdateddt", TConnectReply.FormatDT(DateTime.Now));
                XmlElement files = doc.CreateElement("files");
                XmlElement directories = doc.CreateElement("directories");
                root.AppendChild(files);
                root.AppendChild(directories);
                if (user != null)
                {
                    DateTime since;
                    if (!DateTime.TryParse(aQuery["lastupdateddt"] ?? "", System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.None, out since))
                    {
                        since = DateTime.MinValue;
                    }
                    foreach (XmlElement directory in m_store.Company.SelectNodes("documentlibrary/directory"))
                    {
                        if (ChangedSince(directory, since))
                        {
                            XmlElement item = doc.CreateElement("directory");
                            AddText(doc, item, "id", directory.GetAttribute("id"));
                            AddText(doc, item, "displayname", directory.GetAttribute("displayname"));
                            AddText(doc, item, "parentid", Attr(directory, "parentid", "-1"));
                            AddText(doc, item, "deleted", Attr(directory, "deleted", "false"));
                            directories.AppendChild(item);
                        }
                    }
                    foreach (XmlElement file in m_store.Company.SelectNodes("documentlibrary/file"))
                    {
                        if (ChangedSince(file, since))
                        {
                            XmlElement item = doc.CreateElement("file");
                            AddText(doc, item, "id", file.GetAttribute("id"));
                            AddText(doc, item, "filename", file.GetAttribute("filename"));
                            AddText(doc, item, "directoryid", file.GetAttribute("directoryid"));
                            AddText(doc, item, "deleted", Attr(file, "deleted", "false"));
                            files.AppendChild(item);
                        }
                    }
                }
                return THttpAnswer.Xml(doc.OuterXml);
            }
        }

        private static bool ChangedSince(XmlElement aItem, DateTime aSince)
        {
            DateTime updated;
            if (!DateTime.TryParse(aItem.GetAttribute("updateddt"), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out updated))
            {
                return true;
            }
            return updated > aSince;
        }

        /// <summary>
        /// GET Handlers/Public/FileRequestHandler.ashx?fileid=: a document of the library.
        /// </summary>
        public THttpAnswer PortalFile(NameValueCollection aQuery, string aAuthorization)
        {
            lock (m_lock)
            {
                m_store.Refresh();
                if (PortalUser(aAuthorization) == null)
                {
                    return THttpAnswer.Status(403, "Unknown user");
                }
                foreach (XmlElement file in m_store.Company.SelectNodes("documentlibrary/file"))
                {
                    if (file.GetAttribute("id") == (aQuery["fileid"] ?? ""))
                    {
                        return THttpAnswer.Bytes(Encoding.UTF8.GetBytes(file.InnerText), file.GetAttribute("filename"));
                    }
                }
                return THttpAnswer.Status(404, "No document " + aQuery["fileid"]);
            }
        }

        private static void AddText(XmlDocument aDoc, XmlElement aParent, string aName, string aText)
        {
            XmlElement node = aDoc.CreateElement(aName);
            node.InnerText = aText;
            aParent.AppendChild(node);
        }

        private static string Escape(string aText)
        {
            return System.Security.SecurityElement.Escape(aText);
        }

        #endregion
    }
}
