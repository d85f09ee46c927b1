// Stand-in for the back-office server's request handling: checks the company and user of
// each message, hands it to the handler of its commandlist and answers with the reply part
// (commandlist echoed) followed by the parts the server pushes. A message sent again with the
// same id gets the same answer without being applied twice; a different message under an id
// already used gets code 266, as the app expects.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Aldator.ServerStandIn
{
    /// <summary>
    /// Codes of EServerRespondCode (001) the stand-in answers with.
    /// </summary>
    public static class TRespondCode
    {
        public const int COMPANY_NOT_FOUND = 10;
        public const int THERE_IS_NO_TEMPLATE = 41;
        public const int MESSAGE_DOES_NOT_EXIST = 51;
        public const int THERE_IS_NO_USER = 109;
        public const int NOT_EXTERNAL_USER = 111;
        public const int JOB_DOES_NOT_EXIST = 137;
        public const int JOB_IS_NOT_ASSIGNED_TO = 139;
        public const int COULD_NOT_RECORD_DATA = 169;
        public const int UNKNOWN_COMMAND_LIST = 181;
        public const int DIFFERENT_MESSAGE_WITH_THIS_ID = 266;
        public const int NO_TRIAL_COMPANY_INFO = 5973;
    }

    /// <summary>
    /// What a handler works with: the request, the sending user and device, the reply to fill
    /// and the parts to push after it.
    /// </summary>
    public class TRequestContext
    {
        public TConnectRequest Request;
        public XmlElement User;
        public XmlElement Device;
        public TConnectReply Reply;
        public List<TConnectReply> Pushes = new List<TConnectReply>();

        public string UserID { get { return User.GetAttribute("id"); } }
    }

    public partial class TRequestProcessor
    {
        private readonly TStore m_store;
        private readonly int m_port;
        private readonly object m_lock = new object();
        private readonly Dictionary<string, Action<TRequestContext>> m_handlers = new Dictionary<string, Action<TRequestContext>>();

        /// <summary>
        /// Answers already given, by company, user, device and message id.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<string, string>> m_answered = new Dictionary<string, KeyValuePair<string, string>>();

        public TRequestProcessor(TStore aStore, int aPort)
        {
            m_store = aStore;
            m_port = aPort;
            XmlNode version = m_store.Company.SelectSingleNode("serverversion");
            if (version != null && version.InnerText.Trim() != "")
            {
                TConnectReply.ServerVersion = version.InnerText.Trim();
            }
            RegisterAdmin();
            RegisterJobs();
            RegisterRecords();
            RegisterMessages();
            RegisterStock();
            RegisterOOStock();
            RegisterData();
        }

        /// <summary>
        /// aFullCommand is module|command1|command2|command3 in lower case, or module|command1|*
        /// for every command2/3 (e.g. a mode name).
        /// </summary>
        private void Register(string aFullCommand, Action<TRequestContext> aHandler)
        {
            m_handlers[aFullCommand] = aHandler;
        }

        /// <summary>
        /// Answers a message; aFilePort tells that it came in on the file-server port, whose
        /// replies name the file server as their sender.
        /// </summary>
        public THttpAnswer ProcessMessage(byte[] aBody, bool aFilePort)
        {
            string text = THttpAnswer.BodyEncoding.GetString(aBody);
            TConnectRequest request;
            try
            {
                request = TConnectRequest.Parse(text);
            }
            catch (Exception ex)
            {
                Log("?", "?", "unreadable message: " + ex.Message);
                return THttpAnswer.Status(400, "The message could not be read: " + ex.Message);
            }

            lock (m_lock)
            {

                m_store.Refresh();
                string key = request.Company.ToLower() + "|" + request.UserID.ToLower() + "|" + request.HHID + "|" + request.MessageID;
                string content = request.CommandList.OuterXml + (request.Data == null ? "" : request.Data.OuterXml);
                KeyValuePair<string, string> earlier;
                if (request.MessageID != "" && m_answered.TryGetValue(key, out earlier))
                {
                    if (earlier.Key == content)
                    {
                        Log(request.UserID, request.FullCommand, "sent again, same answer");
                        return THttpAnswer.Xml(earlier.Value);
                    }
                    TConnectReply clash = TConnectReply.For(request).NotOK(TRespondCode.DIFFERENT_MESSAGE_WITH_THIS_ID,
                        "A different message has already been received with this message id");
                    Log(request.UserID, request.FullCommand, "notok 266 (message id used before)");
                    return THttpAnswer.Xml(clash.ToXml());
                }

                TRequestContext context = new TRequestContext { Request = request, Reply = TConnectReply.For(request) };
                Dispatch(context);
                List<TConnectReply> parts = new List<TConnectReply> { context.Reply };
                parts.AddRange(context.Pushes);
                foreach (TConnectReply part in parts)
                {
                    part.SenderName = aFilePort ? TConnectReply.FILE_SERVER_NAME : TConnectReply.SERVER_NAME;
                }
                string body = TConnectReply.Join(parts);
                if (request.MessageID != "" && context.Reply.ResultType != "error")
                {
                    m_answered[key] = new KeyValuePair<string, string>(content, body);
                }
                Log(request.UserID, request.FullCommand + (request.JobID != "" ? " job " + request.JobID : "") +
                    (request.Reference != "" ? " ref " + request.Reference : ""),
                    context.Reply.ResultType + (context.Reply.Code != "" ? " " + context.Reply.Code : "") +
                    (context.Reply.ResultType != "ok" ? " (" + context.Reply.Result + ")" : "") +
                    (context.Pushes.Count > 0 ? " + " + context.Pushes.Count + " pushed" : ""));
                return THttpAnswer.Xml(body);
            }
        }

        private void Dispatch(TRequestContext aContext)
        {
            TConnectRequest request = aContext.Request;
            if (!string.Equals(request.Company, m_store.CompanyID, StringComparison.OrdinalIgnoreCase))
            {
                aContext.Reply.NotOK(TRespondCode.COMPANY_NOT_FOUND, "Company " + request.Company + " is not on this server");
                aContext.Reply.Display = true;
                return;
            }
            if (request.FullCommand == "admin|demo||")
            {
                // This server holds no trial company and grants no demo or trial use.
                aContext.Reply.NotOK(TRespondCode.NO_TRIAL_COMPANY_INFO, "No demo or trial is offered by this server");
                return;
            }
            aContext.User = m_store.GetUser(request.UserID);
            if (aContext.User == null)
            {
                aContext.Reply.NotOK(TRespondCode.THERE_IS_NO_USER, "User " + request.UserID + " does not exist");
                aContext.Reply.Display = true;
                return;
            }
            aContext.Device = m_store.GetDevice(aContext.UserID, request.HHID);
            aContext.Device.SetAttribute("lastseen", TConnectReply.FormatDT(DateTime.Now));
            aContext.Device.SetAttribute("appversion", request.AppVersion);

            Action<TRequestContext> handler;
            if (!m_handlers.TryGetValue(request.FullCommand, out handler) &&
                !m_handlers.TryGetValue((request.Module + "|" + request.Command1).ToLower() + "|*", out handler))
            {
                aContext.Reply.NotOK(TRespondCode.UNKNOWN_COMMAND_LIST, "Unknown command list " + request.FullCommand);
                return;
            }
            try
            {
                handler(aContext);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                aContext.Reply.Data.RemoveAll();
                aContext.Reply.Error(TRespondCode.COULD_NOT_RECORD_DATA, "The server could not process " + request.FullCommand + ": " + ex.Message);
                aContext.Pushes.Clear();
            }
            finally
            {
                m_store.Save("devices");
            }
        }

        /// <summary>
        /// The level-one authorisation of the file URLs: a user of this company.
        /// </summary>
        private XmlElement CheckLevel1(System.Collections.Specialized.NameValueCollection aQuery)
        {
            if (!string.Equals(aQuery["company"] ?? "", m_store.CompanyID, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return m_store.GetUser(aQuery["user"] ?? "");
        }

        private static void Log(string aUser, string aWhat, string aOutcome)
        {
            Console.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss") + "] " + aUser + " " + aWhat + " -> " + aOutcome);
        }

        #region Small helpers

        private static string Attr(XmlElement aElement, string aName, string aDefault)
        {
            return aElement.HasAttribute(aName) ? aElement.GetAttribute(aName) : aDefault;
        }

        private static XmlElement Child(XmlElement aParent, string aName)
        {
            XmlElement child = (XmlElement)aParent.SelectSingleNode(aName);
            if (child == null)
            {
                child = aParent.OwnerDocument.CreateElement(aName);
                aParent.AppendChild(child);
            }
            return child;
        }

        private static void SetChildText(XmlElement aParent, string aName, string aText)
        {
            Child(aParent, aName).InnerText = aText;
        }

        #endregion
    }
}
