using System;
using System.Data;
using System.IO;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS.Internal;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common.Support;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.JobData.Assets;
using Aldator.Connect.JobLibrary.Stock.Products;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    /// <summary>
    /// Requests of the ADMIN module. Each nested class fixes the first command word and may add
    /// message data or handle the reply. The classes with no body of their own answer the admin
    /// messages sent directly through BaseHttpFuncs, whose replies are read where they are sent.
    /// </summary>
    public abstract class Admin : ServerCommunicationRequest
    {
        protected Admin(string aCommand1, string aCommand2, string aCommand3) : base("ADMIN", aCommand1, aCommand2, aCommand3) { }

        /// <summary>
        /// Raised after a synchronise, when new user messages may have arrived, so the screens
        /// showing messages or their count refresh. It may be raised off the UI thread.
        /// </summary>
        public static event EventHandler RefreshMessagesList;

        public static void DoRefreshMessagesList()
        {
            try
            {
                if (RefreshMessagesList != null)
                    RefreshMessagesList(null, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7121, "A problem occurred refreshing the messages list", ex, 2);
            }
        }

        //-Send|ADMIN|SYNCHRONISE|  (queued, one at a time; carries the GPS readings)
        public class Synchronise : Admin
        {
            private bool m_SendGPSReadings;

            public Synchronise() : base("SYNCHRONISE", "", "") { }

            public Synchronise(bool aSendGPSReadings) : this()
            {
                m_SendGPSReadings = aSendGPSReadings;
            }

            /// <summary>
            /// The stored GPS readings go in a "gps" element, one "raw" line per reading.
            /// </summary>
            public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
            {
                base.CreateMessageData(aXMLDoc, aDataNode);
                if (m_SendGPSReadings)
                {
                    XmlElement eGPS = TGPSReadingsStorage.Instance.SaveReadingsToXML(aXMLDoc);
                    if (eGPS != null)
                    {
                        aDataNode.AppendChild(eGPS);
                    }
                }
            }

            /// <summary>
            /// The reply may name the latest app version; after it, the messages shown are
            /// refreshed.
            /// </summary>
            protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
            {
                base.Process(cmResponse, cclResponse, sentMessage);
                if (cmResponse.CData.XMLData != null)
                {
                    LatestVersionChecker.SaveLatestVersion(cmResponse.CData.XMLData);
                }
                DoRefreshMessagesList();
            }
        }

        //-Send|ADMIN|JOBLIST|  (the ids of the jobs on the device, for the server to check
        // against its own list; it answers differences with JOB|UPDATED / JOB|UNASSIGNED parts)
        public class JobList : Admin
        {
            public JobList() : base("JOBLIST", "", "") { }

            public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
            {
                base.CreateMessageData(aXMLDoc, aDataNode);
                XmlNode jobsNode = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "jobs", "");
                DataTable jobs = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT id FROM jobs");
                foreach (DataRow row in jobs.Rows)
                {
                    XMLFuncs.WriteNode(aXMLDoc, jobsNode, "jobid", JobData.IDManager.GetJobIDForServer(TConverting.ToInt(row[0].ToString())));
                }
            }
        }

        public abstract class NTSDData : Admin
        {
            protected NTSDData(string aCommand2, string aCommand3) : base("NTSDDATA", aCommand2, aCommand3) { }

            //-Send|ADMIN|NTSDDATA|ALL|  (the data that is not time sensitive, in one reply)
            public class All : NTSDData
            {
                public All() : base("ALL", "") { }

                /// <summary>
                /// Each part of the reply holds a "results" node, as a DATAOPERATION|QUERY reply
                /// does: companyaddress, tasks, assettypes, stockproducts and stocklocations.
                /// Parts that are missing are left alone.
                /// </summary>
                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    base.Process(cmResponse, cclResponse, sentMessage);
                    try
                    {
                        XmlElement data = cmResponse.CData.XMLData;
                        if (data == null)
                            return;

                        XmlNode node = XMLFuncs.FindNodeNonRecursive("companyaddress", data);
                        if (node != null)
                            CompanyAddressManager.SaveFromServer(node);

                        node = XMLFuncs.FindNodeNonRecursive("tasks", data);
                        if (node != null)
                            new SaveTaskUpdateData().ProcessAdminSyncUpdate(node);

                        node = XMLFuncs.FindNodeNonRecursive("assettypes", data);
                        if (node != null)
                            AssetDataManager.ProcessAdminSyncUpdate(node);

                        node = XMLFuncs.FindNodeNonRecursive("stockproducts", data);
                        if (node != null)
                            TStockProductsManager.ProcessAdminSyncUpdate(node);

                        node = XMLFuncs.FindNodeNonRecursive("stocklocations", data);
                        if (node != null)
                            TStockProductsManager.UpdateStockLocation(node);
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(7122, "A problem occurred processing ADMIN|NTSDDATA|ALL", ex, 2);
                    }
                }
            }
        }

        public abstract class Diarynotes : Admin
        {
            protected Diarynotes(string aCommand2, string aCommand3) : base("DIARYNOTES", aCommand2, aCommand3) { }

            //-Send|ADMIN|DIARYNOTES|INITIALISE|  (reply: all the user's diary notes)
            public class Initialise : Diarynotes
            {
                public Initialise() : base("INITIALISE", "") { }

                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    base.Process(cmResponse, cclResponse, sentMessage);
                    DiaryNotesManager.UpdateDiaryNotes(cmResponse);
                }
            }
        }

        public abstract class Availability : Admin
        {
            protected Availability(string aCommand2, string aCommand3) : base("AVAILABILITY", aCommand2, aCommand3) { }

            //-Send|ADMIN|AVAILABILITY|INITIALISE|  (reply: the user's availability and its types)
            public class Initialise : Availability
            {
                public Initialise() : base("INITIALISE", "") { }

                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    base.Process(cmResponse, cclResponse, sentMessage);
                    AvailabilityManager.UpdateAvailability(cmResponse);
                }
            }
        }

        //-Send|ADMIN|FILE|CUSTOM|<name>  (reply: result text = id of the file to download; it is
        // stored in the files folder as the name without dots plus ".txt")
        public class FileCustom : Admin
        {
            public FileCustom() : base("FILE", "CUSTOM", "") { }

            public FileCustom(string aFileName) : this()
            {
                Reference = aFileName;
            }

            protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
            {
                base.Process(cmResponse, cclResponse, sentMessage);
                try
                {
                    int fileID = TConverting.ToInt(cmResponse.CHeader.Result, 0);
                    if (cmResponse.CHeader.ResultType != ConnectMessageHeader.EResultType.ok || fileID <= 0)
                    {
                        Log.WriteLog("No custom file [" + cclResponse.Reference + "] was offered by the server", ELogType.Info);
                        return;
                    }
                    string fileName = TSetupBase.Dirs.FilesFolder + "/" + cclResponse.Reference.ToLower().Replace(".", "") + ".txt";
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                    BaseHttpFuncs.DownloadFile(fileID, fileName, false, false);
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(7123, "A problem occurred downloading the custom file [" + cclResponse.Reference + "]", ex, 2);
                }
            }
        }

        public abstract class Customer : Admin
        {
            protected Customer(string aCommand2, string aCommand3) : base("CUSTOMER", aCommand2, aCommand3) { }

            //-Send|ADMIN|CUSTOMER|NEW|  (a customer added on the device, under its temporary id)
            public class New : Customer
            {
                private CustomerProperty m_Property;

                public New() : base("NEW", "") { }

                public New(CustomerProperty aProperty) : this()
                {
                    m_Property = aProperty;
                }

                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);
                    aDataNode.AppendChild(m_Property.SaveXML(aXMLDoc, "customer"));
                }
            }
        }

        public abstract class Templates : Admin
        {
            protected Templates(string aCommand2, string aCommand3) : base("TEMPLATES", aCommand2, aCommand3) { }

            //-Send|ADMIN|TEMPLATES|ALL|
            public class All : Templates
            {
                public All() : base("ALL", "") { }

                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    base.Process(cmResponse, cclResponse, sentMessage);
                    TemplateList.UpdateAllTemplatesFromServer(cmResponse);
                }
            }

            //-Send|ADMIN|TEMPLATES|SINGLE|[ASSET]  reference = template name
            public class Single : Templates
            {
                public Single() : base("SINGLE", "") { }
                protected Single(string aCommand3) : base("SINGLE", aCommand3) { }

                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    base.Process(cmResponse, cclResponse, sentMessage);
                    TemplateList.UpdateTemplateFromServer(cmResponse, cclResponse.Command3.ToLower() == "asset");
                }

                public class Asset : Single
                {
                    public Asset() : base("ASSET") { }
                }
            }
        }

        // Admin messages built directly by BaseHttpFuncs and the set-up code: their replies are
        // read where they are sent, so here they need only be known.
        public class Validate : Admin { public Validate() : base("VALIDATE", "", "") { } }
        public class Demo : Admin { public Demo() : base("DEMO", "", "") { } }
        public class SettingsUpdates : Admin { public SettingsUpdates() : base("SETTINGS", "UPDATES", "") { } }
        public class CompanyLogo : Admin { public CompanyLogo() : base("COMPANYLOGO", "", "") { } }
        public class ErrorReport : Admin { public ErrorReport() : base("ERRORREPORT", "", "") { } }
        public class DebugLog : Admin { public DebugLog() : base("DEBUGLOG", "", "") { } }
    }
}
