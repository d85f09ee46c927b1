/*
 * Builds the OOSTOCK messages that move stock between the device, the office and other users, and
 * handles the replies that carry stock data back. Every class derives from OOStockRequest, whose
 * constructor fixes the module word. The shared WriteChanges helper turns a list of pending
 * changes into the "items" element used by USED, WRITEOFF|REQUEST and every CONFIRM. Classes are
 * filled through their argument constructors before sending. Their parameterless constructors
 * leave empty defaults so ServerCommunicationRequestList can register one instance per full
 * command. Replies are passed to PendingChangeList, OOStockHelpers or OOStockTransferOutItem, and
 * classes without a Process override get only the base handling.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.OneOfficeStock;

// Requests of the OOSTOCK module (One Office stock), grouped in namespaces by their first
// command word: OOStock.Data, OOStock.Return, OOStock.Receipt, OOStock.WriteOff and
// OOStock.Availability. Stock lines go in an "items" element, one "item" per pending change.
namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock
{
    public abstract class OOStockRequest : ServerCommunicationRequest
    {
        /// <summary>
        /// Only the three command words below the module vary, and unused words are passed as "",
        /// as Init does with DATA|INIT|"".
        /// </summary>
        protected OOStockRequest(string aCommand1, string aCommand2, string aCommand3) : base("OOSTOCK", aCommand1, aCommand2, aCommand3) { }

        /// <summary>
        /// One "item" per change: code and qty, then what the change type adds (the id, line and
        /// order reference of a server line, or the line and id of a write-off return).
        /// </summary>
        protected static void WriteChanges(XmlDocument aXMLDoc, XmlNode aDataNode, List<PendingChange> aChanges)
        {
            // The items element is written before the loop, so an empty change list still sends an
            // empty items element.
            XmlNode itemsNode = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "items", "");
            foreach (PendingChange change in aChanges)
            {
                XmlNode item = XMLFuncs.WriteNode(aXMLDoc, itemsNode, "item", "");
                // Every item starts with code and qty whatever its type; the switch below only
                // appends fields after them.
                XMLFuncs.WriteNode(aXMLDoc, item, "code", change.Code);
                XMLFuncs.WriteNode(aXMLDoc, item, "qty", change.Qty.ToString());
                switch (change.ChangeType)
                {
                    // Server-led returns and receipt requests share the same three fields. A
                    // parsed ServerReturnExtraInfo already on the change is used, and one is built
                    // from the ExtraInfo text only when it is null.
                    case PendingChangeType.ServerReturn:
                    case PendingChangeType.ReceiptRequest:
                        ServerReturnExtraInfo serverInfo = change.ServerReturnExtraInfo ?? new ServerReturnExtraInfo(change.ExtraInfo);
                        XMLFuncs.WriteNode(aXMLDoc, item, "id", serverInfo.ID.ToString());
                        XMLFuncs.WriteNode(aXMLDoc, item, "lineno", serverInfo.LineNo.ToString());
                        XMLFuncs.WriteNode(aXMLDoc, item, "ooref", serverInfo.OORef);
                        break;
                    // Write-off returns always parse ExtraInfo afresh and write lineno before id,
                    // the reverse of the order used above.
                    case PendingChangeType.AwaitingWOReturn:
                        WriteOffExtraInfo writeOffInfo = new WriteOffExtraInfo(change.ExtraInfo);
                        XMLFuncs.WriteNode(aXMLDoc, item, "lineno", writeOffInfo.LineNo.ToString());
                        XMLFuncs.WriteNode(aXMLDoc, item, "id", writeOffInfo.ID.ToString());
                        break;
                    // Every other change type gets the misuse flag as Y or N and the resource
                    // name, with a null name written as an empty element.
                    default:
                        XMLFuncs.WriteNode(aXMLDoc, item, "misuse", change.UseAndMisuse ? "Y" : "N");
                        XMLFuncs.WriteNode(aXMLDoc, item, "usedforresource", change.UsedForResource ?? "");
                        break;
                }
            }
        }
    }

    //-Send|OOSTOCK|USED|  jobid = job; the stock used on the job when it closes
    public class Used : OOStockRequest
    {
        /// <summary>
        /// Empty defaults keep the registered parameterless instance usable; real values arrive
        /// only through the four-argument constructor.
        /// </summary>
        private string m_CustomerID = "";
        private string m_Ref3 = "";
        private List<PendingChange> m_Changes = new List<PendingChange>();

        public Used() : base("USED", "", "") { }

        public Used(string aCustomerID, string aRef3, int aJobID, List<PendingChange> aChanges) : this()
        {
            m_CustomerID = aCustomerID;
            m_Ref3 = aRef3;
            // The local job number is converted to the id the server knows, as ADMIN|JOBLIST does
            // for each of its job ids.
            JobID = JobData.IDManager.GetJobIDForServer(aJobID);
            m_Changes = aChanges;
        }

        public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            base.CreateMessageData(aXMLDoc, aDataNode);
            // customerid and ref3 come after the base data and before the items element.
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "customerid", m_CustomerID);
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "ref3", m_Ref3);
            WriteChanges(aXMLDoc, aDataNode, m_Changes);
        }
    }
}

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Data
{
    //-Send|OOSTOCK|DATA|INIT|  (reply: receipts, serverreturns and hhreturns waiting for the user)
    public class Init : OOStockRequest
    {
        /// <summary>
        /// Sends nothing beyond the base data; the reply's data element is handed whole to
        /// OOStockHelpers.ProcessInitialData.
        /// </summary>
        public Init() : base("DATA", "INIT", "") { }

        protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
        {
            base.Process(cmResponse, cclResponse, sentMessage);
            // A reply without XML data gets only the base processing.
            if (cmResponse.CData.XMLData != null)
            {
                OOStockHelpers.ProcessInitialData(cmResponse.CData.XMLData);
            }
        }
    }
}

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Return
{
    //-Send|OOSTOCK|RETURN|REQUEST|  (reply: returns the office asks for)
    public class Request : OOStockRequest
    {
        /// <summary>
        /// Several classes in this file are named Request. Only the namespace and the full command
        /// RETURN|REQUEST tell this one apart, and the full command is what the request list
        /// matches on.
        /// </summary>
        public Request() : base("RETURN", "REQUEST", "") { }

        protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
        {
            base.Process(cmResponse, cclResponse, sentMessage);
            if (cmResponse.CData.XMLData != null)
            {
                // The whole data element is passed on, unlike WriteOff.Request, which passes only
                // its hhreturns child.
                PendingChangeList.ProcessReturnRequest(cmResponse.CData.XMLData);
            }
        }
    }

    //-Send|OOSTOCK|RETURN|CONFIRM|  (the server-led returns the user has made)
    public class Confirm : OOStockRequest
    {
        /// <summary>
        /// Starts as an empty list, so the registered instance writes an empty items element if
        /// asked for message data.
        /// </summary>
        private List<PendingChange> m_Changes = new List<PendingChange>();

        public Confirm() : base("RETURN", "CONFIRM", "") { }

        public Confirm(List<PendingChange> aChanges) : this()
        {
            // The caller's list is stored by reference, so changes made to it before the message
            // is built appear in the message.
            m_Changes = aChanges;
        }

        public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            base.CreateMessageData(aXMLDoc, aDataNode);
            WriteChanges(aXMLDoc, aDataNode, m_Changes);
        }
    }
}

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Receipt
{
    //-Send|OOSTOCK|RECEIPT|REQUEST|  (reply: receipts, transfers and transferdata)
    public class Request : OOStockRequest
    {
        /// <summary>
        /// Same shape as Return.Request, but RECEIPT|REQUEST replies go to ProcessReceiptRequest.
        /// </summary>
        public Request() : base("RECEIPT", "REQUEST", "") { }

        protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
        {
            base.Process(cmResponse, cclResponse, sentMessage);
            if (cmResponse.CData.XMLData != null)
            {
                PendingChangeList.ProcessReceiptRequest(cmResponse.CData.XMLData);
            }
        }
    }

    //-Send|OOSTOCK|RECEIPT|CONFIRM|  (the receipts the user has picked up)
    public class Confirm : OOStockRequest
    {
        private List<PendingChange> m_Changes = new List<PendingChange>();

        public Confirm() : base("RECEIPT", "CONFIRM", "") { }

        public Confirm(List<PendingChange> aChanges) : this()
        {
            m_Changes = aChanges;
        }

        public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            base.CreateMessageData(aXMLDoc, aDataNode);
            // Items here carry id, lineno and ooref only for changes of type ServerReturn or
            // ReceiptRequest; other types get the fields of their own case in WriteChanges.
            WriteChanges(aXMLDoc, aDataNode, m_Changes);
        }
    }
}

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.WriteOff
{
    //-Send|OOSTOCK|WRITEOFF|REQUEST|  (stock the user asks to return; reply: hhreturns, the
    // return lines to confirm once the stock has gone back)
    public class Request : OOStockRequest
    {
        /// <summary>
        /// This is the only class here that both sends a pending-change list and processes a reply.
        /// </summary>
        private List<PendingChange> m_Changes = new List<PendingChange>();

        public Request() : base("WRITEOFF", "REQUEST", "") { }

        public Request(List<PendingChange> aChanges) : this()
        {
            m_Changes = aChanges;
        }

        public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            base.CreateMessageData(aXMLDoc, aDataNode);
            WriteChanges(aXMLDoc, aDataNode, m_Changes);
        }

        protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
        {
            base.Process(cmResponse, cclResponse, sentMessage);
            // The XML data may be missing, and hhreturns is looked for only among its direct
            // children. Either case leaves hhReturns null, and nothing more is done.
            XmlNode hhReturns = cmResponse.CData.XMLData == null ? null : XMLFuncs.FindNodeNonRecursive("hhreturns", cmResponse.CData.XMLData);
            if (hhReturns != null)
            {
                PendingChangeList.ProcessHHReturnsInitRequest(hhReturns);
            }
        }
    }

    //-Send|OOSTOCK|WRITEOFF|CONFIRM|  (the user-led returns the user has made)
    public class Confirm : OOStockRequest
    {
        private List<PendingChange> m_Changes = new List<PendingChange>();

        public Confirm() : base("WRITEOFF", "CONFIRM", "") { }

        public Confirm(List<PendingChange> aChanges) : this()
        {
            m_Changes = aChanges;
        }

        public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            base.CreateMessageData(aXMLDoc, aDataNode);
            // Same items layout as the other confirms; WRITEOFF|CONFIRM in the full command is
            // what distinguishes it.
            WriteChanges(aXMLDoc, aDataNode, m_Changes);
        }
    }
}

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Availability
{
    /// <summary>
    /// Base of the requests about one stock item offered between users: code, description and
    /// qty, plus whatever the request adds.
    /// </summary>
    public abstract class AvailabilityRequest : OOStockRequest
    {
        /// <summary>
        /// Each subclass constructor fills these fields. A parameterless instance writes an empty
        /// code and description and a qty of 0.
        /// </summary>
        protected string m_Code = "";
        protected string m_Description = "";
        protected float m_Qty;

        protected AvailabilityRequest(string aCommand2) : base("AVAILABILITY", aCommand2, "") { }

        public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            base.CreateMessageData(aXMLDoc, aDataNode);
            // Every subclass calls this first, so code, description and qty always precede the
            // fields a subclass appends.
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "code", m_Code);
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "description", m_Description);
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "qty", m_Qty.ToString());
        }
    }

    //-Send|OOSTOCK|AVAILABILITY|REQUEST|  (reply: users/user{userid,code,availableqty,distance},
    // read by the caller)
    public class Request : AvailabilityRequest
    {
        public Request() : base("REQUEST") { }

        /// <summary>
        /// The argument order is code, qty, description, unlike Transfer, Donate and Abort, which
        /// take description before qty.
        /// </summary>
        public Request(string aCode, float aQty, string aDescription) : this()
        {
            m_Code = aCode;
            m_Qty = aQty;
            m_Description = aDescription;
        }
    }

    //-Send|OOSTOCK|AVAILABILITY|TRANSFER|  (stock handed over in person to userid)
    public class Transfer : AvailabilityRequest
    {
        private string m_UserID = "";

        public Transfer() : base("TRANSFER") { }

        /// <summary>
        /// The recipient's user id comes first here; it is written after the base fields, as
        /// userid.
        /// </summary>
        public Transfer(string aUserID, string aCode, string aDescription, float aQty) : this()
        {
            m_UserID = aUserID;
            m_Code = aCode;
            m_Description = aDescription;
            m_Qty = aQty;
        }

        public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            base.CreateMessageData(aXMLDoc, aDataNode);
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "userid", m_UserID);
        }
    }

    //-Send|OOSTOCK|AVAILABILITY|DONATE|  (stock offered to userid; reply: id and timeout of the
    // offer)
    public class Donate : AvailabilityRequest
    {
        private string m_UserID = "";

        public Donate() : base("DONATE") { }

        /// <summary>
        /// Same arguments and data as Transfer; only the command word differs, and Donate also
        /// processes its reply.
        /// </summary>
        public Donate(string aUserID, string aCode, string aDescription, float aQty) : this()
        {
            m_UserID = aUserID;
            m_Code = aCode;
            m_Description = aDescription;
            m_Qty = aQty;
        }

        public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            base.CreateMessageData(aXMLDoc, aDataNode);
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "userid", m_UserID);
        }

        /// <summary>
        /// The id lets the offer be aborted; the timeout is when it lapses.
        /// </summary>
        protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
        {
            base.Process(cmResponse, cclResponse, sentMessage);
            try
            {
                XmlElement data = cmResponse.CData.XMLData;
                XmlNode idNode = data == null ? null : XMLFuncs.FindNode("id", data);
                OOStockTransferOutItem item = OOStockTransferOutItem.Load();
                // A reply without XML data or an id node, or no stored transfer-out item, ends
                // processing with nothing saved.
                if (idNode == null || item == null)
                    return;

                item.ID = TConverting.ToInt(idNode.InnerText);
                XmlNode timeoutNode = XMLFuncs.FindNode("timeout", data);
                // With no timeout node, the offer lapses one day after the current time. For a
                // reply processed at 09:30, the stored timeout is 09:30 the next day.
                item.Timeout = timeoutNode == null ? TConverting.GetCurrentDT().AddDays(1) : TConverting.ToDateTime(timeoutNode.InnerText);
                item.Save();
                OOStockHelpers.UpdateTransferOutGUI();
            }
            catch (Exception ex)
            {
                // Any exception, including a failed parse or save, is reported as alert 7131 and
                // not rethrown.
                AlertHandler.SendAlert(7131, "A problem occurred processing a reply to OOSTOCK, AVAILABILITY, DONATE", ex, 2);
            }
        }
    }

    //-Send|OOSTOCK|AVAILABILITY|ABORT|  (withdraws offer id to recipient)
    public class Abort : AvailabilityRequest
    {
        private int m_ID;
        private string m_Recipient = "";

        public Abort() : base("ABORT") { }

        /// <summary>
        /// The recipient is taken last, after id, code, description and qty.
        /// </summary>
        public Abort(int aID, string aCode, string aDescription, float aQty, string aRecipient) : this()
        {
            m_ID = aID;
            m_Code = aCode;
            m_Description = aDescription;
            m_Qty = aQty;
            m_Recipient = aRecipient;
        }

        public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            base.CreateMessageData(aXMLDoc, aDataNode);
            // id and recipient follow the base code, description and qty. On the registered
            // instance, m_ID is 0.
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "id", m_ID.ToString());
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "recipient", m_Recipient);
        }
    }

    //-Send|OOSTOCK|AVAILABILITY|RECEIVED|  (the recipient has taken offer id from donor)
    public class Received : AvailabilityRequest
    {
        private int m_ID;
        private string m_Donor = "";

        public Received() : base("RECEIVED") { }

        /// <summary>
        /// The donor is second here, right after the id, whereas Abort takes its recipient last.
        /// </summary>
        public Received(int aID, string aDonor, string aCode, string aDescription, float aQty) : this()
        {
            m_ID = aID;
            m_Donor = aDonor;
            m_Code = aCode;
            m_Description = aDescription;
            m_Qty = aQty;
        }

        public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
            base.CreateMessageData(aXMLDoc, aDataNode);
            // The offer id and donor tell the server which offer was taken and from whom.
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "id", m_ID.ToString());
            XMLFuncs.WriteNode(aXMLDoc, aDataNode, "donor", m_Donor);
        }
    }
}
