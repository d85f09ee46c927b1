// Stand-in for the back-office server's own database: the store of one company (users, jobs,
// templates, settings, messages, stock, diaries) kept as XML files in the data folder the server
// is given, plus what the app has sent (received.xml), what each device holds (devices.xml) and
// the files it serves or was sent (files.xml and files/).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Aldator.ServerStandIn
{
    public class TStore
    {
        /// <summary>
        /// The files copied from the sample at the first start; the others are made empty.
        /// </summary>
        private static readonly string[] SAMPLE_FILES = { "company", "users", "jobs", "templates", "messages", "stock", "diary" };
        private static readonly string[] RUNTIME_FILES = { "received", "devices", "files" };

        private readonly string m_folder;
        private readonly Dictionary<string, XmlDocument> m_docs = new Dictionary<string, XmlDocument>();
        private readonly Dictionary<string, DateTime> m_stamps = new Dictionary<string, DateTime>();

        public string Folder { get { return m_folder; } }
        public string FilesFolder { get { return Path.Combine(m_folder, "files"); } }

        public XmlElement Company { get { return Doc("company").DocumentElement; } }
        public XmlElement Users { get { return Doc("users").DocumentElement; } }
        public XmlElement Jobs { get { return Doc("jobs").DocumentElement; } }
        public XmlElement Templates { get { return Doc("templates").DocumentElement; } }
        public XmlElement Messages { get { return Doc("messages").DocumentElement; } }
        public XmlElement Stock { get { return Doc("stock").DocumentElement; } }
        public XmlElement Received { get { return Doc("received").DocumentElement; } }
        public XmlElement Devices { get { return Doc("devices").DocumentElement; } }
        public XmlElement Files { get { return Doc("files").DocumentElement; } }
        public XmlElement Diary { get { return Doc("diary").DocumentElement; } }

        public string CompanyID { get { return Company.GetAttribute("id"); } }

        /// <summary>
        /// host:port of this server's document library, the PortalURL setting's value unless the
        /// company sets another.
        /// </summary>
        public string PortalAddress;

        private TStore(string aFolder)
        {
            m_folder = aFolder;
        }

        /// <summary>
        /// Opens the store in aDataFolder; an empty folder is first filled from the sample.
        /// </summary>
        public static TStore Open(string aDataFolder, string aSampleFolder)
        {
            Directory.CreateDirectory(aDataFolder);
            Directory.CreateDirectory(Path.Combine(aDataFolder, "files"));
            TStore store = new TStore(aDataFolder);
            if (!File.Exists(store.PathOf("company")))
            {
                store.SeedFromSample(aSampleFolder);
            }
            foreach (string name in SAMPLE_FILES)
            {
                store.Load(name);
            }
            foreach (string name in RUNTIME_FILES)
            {
                if (File.Exists(store.PathOf(name)))
                {
                    store.Load(name);
                }
                else
                {
                    XmlDocument doc = new XmlDocument();
                    doc.AppendChild(doc.CreateElement(name));
                    store.m_docs[name] = doc;
                    store.Save(name);
                }
            }
            return store;
        }

        private string PathOf(string aName)
        {
            return Path.Combine(m_folder, aName + ".xml");
        }

        private void Load(string aName)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = false;
            doc.Load(PathOf(aName));
            m_docs[aName] = doc;
            m_stamps[aName] = File.GetLastWriteTimeUtc(PathOf(aName));
        }

        /// <summary>
        /// Reads again each file changed outside the server (e.g. the office editing jobs.xml),
        /// so the next answer is made from it.
        /// </summary>
        public void Refresh()
        {
            foreach (string name in new List<string>(m_docs.Keys))
            {
                DateTime stamp;
                if (File.Exists(PathOf(name)) && m_stamps.TryGetValue(name, out stamp) && File.GetLastWriteTimeUtc(PathOf(name)) != stamp)
                {
                    Load(name);
                    Console.WriteLine("Store file " + name + ".xml changed on disk and was read again");
                }
            }
        }

        public XmlDocument Doc(string aName)
        {
            return m_docs[aName];
        }

        public void Save(string aName)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new System.Text.UTF8Encoding(false) };
            string tmp = PathOf(aName) + ".tmp";
            using (XmlWriter writer = XmlWriter.Create(tmp, settings))
            {
                m_docs[aName].Save(writer);
            }
            if (File.Exists(PathOf(aName)))
            {
                File.Delete(PathOf(aName));
            }
            File.Move(tmp, PathOf(aName));
            m_stamps[aName] = File.GetLastWriteTimeUtc(PathOf(aName));
        }

        /// <summary>
        /// Copies the sample files; "today+N" ("today-N") dates become the day N days from (before)
        /// now and each
        /// plain user password becomes the app's own hash of it.
        /// </summary>
        private void SeedFromSample(string aSampleFolder)
        {
            string today = DateTime.Now.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            foreach (string name in SAMPLE_FILES)
            {
                string text = File.ReadAllText(Path.Combine(aSampleFolder, name + ".xml"));
                text = Regex.Replace(text, @"today([+-]\d+)", m =>
                    DateTime.Now.Date.AddDays(int.Parse(m.Groups[1].Value)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(text);
                m_docs[name] = doc;
            }
            foreach (XmlElement user in Users.SelectNodes("user"))
            {
                XmlElement password = (XmlElement)user.SelectSingleNode("password");
                if (password != null)
                {
                    user.SetAttribute("passwordhash", PasswordHash.Make(password.InnerText));
                    user.RemoveChild(password);
                }
            }
            foreach (string name in SAMPLE_FILES)
            {
                Save(name);
            }
            Console.WriteLine("Store seeded from " + aSampleFolder + " (" + today + ")");
        }

        #region Look-ups

        public XmlElement GetUser(string aUserID)
        {
            foreach (XmlElement user in Users.SelectNodes("user"))
            {
                if (string.Equals(user.GetAttribute("id"), aUserID, StringComparison.OrdinalIgnoreCase))
                {
                    return user;
                }
            }
            return null;
        }

        public XmlElement GetJobEntry(string aJobID)
        {
            foreach (XmlElement entry in Jobs.SelectNodes("entry"))
            {
                if (entry.GetAttribute("jobid") == aJobID)
                {
                    return entry;
                }
            }
            return null;
        }

        public XmlElement GetTemplate(string aName)
        {
            foreach (XmlElement template in Templates.SelectNodes("template"))
            {
                XmlNode name = template.SelectSingleNode("name");
                if (name != null && string.Equals(name.InnerText, aName, StringComparison.OrdinalIgnoreCase))
                {
                    return template;
                }
            }
            return null;
        }

        /// <summary>
        /// The delivery state of one device of a user: the jobs and messages it holds.
        /// </summary>
        public XmlElement GetDevice(string aUserID, string aHHID)
        {
            foreach (XmlElement device in Devices.SelectNodes("device"))
            {
                if (device.GetAttribute("user") == aUserID.ToLower() && device.GetAttribute("hhid") == aHHID)
                {
                    return device;
                }
            }
            XmlElement newDevice = Devices.OwnerDocument.CreateElement("device");
            newDevice.SetAttribute("user", aUserID.ToLower());
            newDevice.SetAttribute("hhid", aHHID);
            Devices.AppendChild(newDevice);
            return newDevice;
        }

        #endregion

        #region Counters and records

        /// <summary>
        /// Takes the next number from a counter attribute of a store file's root element.
        /// </summary>
        public int NextID(XmlElement aRoot, string aAttribute, int aFirst)
        {
            int value;
            if (!int.TryParse(aRoot.GetAttribute(aAttribute), out value))
            {
                value = aFirst;
            }
            aRoot.SetAttribute(aAttribute, (value + 1).ToString());
            return value;
        }

        /// <summary>
        /// Appends what the app sent under received.xml, e.g. a travel event or a timesheet,
        /// with who sent it and when; the element is returned for extra attributes.
        /// </summary>
        public XmlElement Record(string aKind, TConnectRequest aRequest, XmlNode aContent)
        {
            XmlDocument doc = Doc("received");
            XmlElement record = doc.CreateElement(aKind);
            record.SetAttribute("user", aRequest.UserID);
            record.SetAttribute("hhid", aRequest.HHID);
            record.SetAttribute("dt", TConnectReply.FormatDT(DateTime.Now));
            record.SetAttribute("command", aRequest.FullCommand);
            if (aRequest.JobID != "")
            {
                record.SetAttribute("jobid", aRequest.JobID);
            }
            if (aRequest.Reference != "")
            {
                record.SetAttribute("reference", aRequest.Reference);
            }
            if (aContent != null)
            {
                foreach (XmlNode child in aContent.ChildNodes)
                {
                    record.AppendChild(doc.ImportNode(child, true));
                }
            }
            doc.DocumentElement.AppendChild(record);
            Save("received");
            return record;
        }

        /// <summary>
        /// Keeps a file under files/ and lists it in files.xml; returns its id (from 1).
        /// </summary>
        public int AddFile(string aName, byte[] aContent, string aKind, string aUserID, string aJobID, string aDescription, bool aCompressed)
        {
            int id = NextID(Files, "nextid", 1);
            File.WriteAllBytes(Path.Combine(FilesFolder, id.ToString() + ".bin"), aContent);
            XmlElement file = Files.OwnerDocument.CreateElement("file");
            file.SetAttribute("id", id.ToString());
            file.SetAttribute("name", aName);
            file.SetAttribute("kind", aKind);
            file.SetAttribute("user", aUserID);
            file.SetAttribute("jobid", aJobID);
            file.SetAttribute("description", aDescription);
            file.SetAttribute("compressed", aCompressed ? "Y" : "N");
            file.SetAttribute("dt", TConnectReply.FormatDT(DateTime.Now));
            file.SetAttribute("size", aContent.Length.ToString());
            Files.AppendChild(file);
            Save("files");
            return id;
        }

        public XmlElement GetFile(string aFileID)
        {
            foreach (XmlElement file in Files.SelectNodes("file"))
            {
                if (file.GetAttribute("id") == aFileID)
                {
                    return file;
                }
            }
            return null;
        }

        public byte[] ReadFile(XmlElement aFile)
        {
            return File.ReadAllBytes(Path.Combine(FilesFolder, aFile.GetAttribute("id") + ".bin"));
        }

        #endregion
    }
}
