/*
 * Builds outgoing "STOCK" server requests and handles their replies. Each nested class fixes its
 * command path through constructor chaining: STOCK, then a group such as STOCKTAKE or ORDER, then
 * an action, then "". Outgoing requests override CreateMessageData and add their XML under the
 * data node after the base has written its part. Reply handlers override Process; they read
 * cmResponse.CData.XMLData and update the local SQLite stock tables, sysdir values or stock lists.
 * OrderLinesSummary.Refresh owns static "about to be updated" and "has been updated" events, and
 * Stock owns a static pick-up event. Refresh and Order.New raise these after saving so that
 * listeners can reload.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Common;
using Aldator.Connect.JobLibrary.Stock;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.ServerCommunication;
using StockTakeData = Aldator.Connect.JobLibrary.Stock.StockTake;
using StockPickUpData = Aldator.Connect.JobLibrary.Stock.StockPickUp;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    /// <summary>
    /// Root of the request tree. It supplies the first command, "STOCK". Each abstract group below
    /// adds the second command and each concrete leaf the third, and every leaf shown passes "" as
    /// the last one.
    /// </summary>
    public abstract class Stock : ServerCommunicationRequest
    {
        /// <summary>
        /// Static, so every subscriber is reached whichever request instance raises it. It is
        /// raised only through the two Refresh.ProcessStockHasBeenUpdatedForPickUp overloads.
        /// </summary>
        public static event EventHandler<StockPickUpData.StockPickUpUpdatedArgs> StockHasBeenUpdatedForPickUp;
        public Stock(string aCommand1, string aCommand2, string aCommand3)
            : base("STOCK", aCommand1, aCommand2, aCommand3)
        {
        }

        /// <summary>
        /// Groups the stock take requests under the second command "STOCKTAKE"; Accept and Submit
        /// share the stocktakeitems data that Accept's reply fills.
        /// </summary>
        public abstract class StockTake : Stock
        {
            public StockTake(string aCommand2, string aCommand3) : base ("STOCKTAKE", aCommand2, aCommand3)
            {
            }

            public class Check : Stock.StockTake
            {
                public Check() : base ("CHECK", "")
                {
                }

                /// <summary>
                /// Runs the base processing first. It then collects the text of the location child,
                /// looked up with FindNodeNonRecursive, from every "item" node and skips items that
                /// have none. All locations are saved in a single SaveToDB call. For example, three
                /// items of which one lacks a location give two saved locations. Exceptions are
                /// turned into an alert and not rethrown.
                /// </summary>
                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    try
                    {
                        base.Process(cmResponse, cclResponse, sentMessage);

                        List<XmlNode> items = XMLFuncs.FindNodes("item", cmResponse.CData.XMLData);

                        // Built fresh for each reply, so only the locations in this reply reach
                        // SaveToDB.
                        StockTakeData.StockTakeLocations locations = new StockTakeData.StockTakeLocations();
                        foreach(XmlNode item in items)
                        {
                            XmlNode location = XMLFuncs.FindNodeNonRecursive("location", item);
                            if(location != null)
                            {
                                locations.Add(location.InnerText);
                            }
                        }

                        locations.SaveToDB();
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(5703, "A problem occurred processing a Stock.StockTake.Check message", ex);
                    }
                }
            }

            public class Accept : Stock.StockTake
            {
                /// <summary>
                /// Location sent with the ACCEPT request; it stays null when the parameterless
                /// constructor is used.
                /// </summary>
                private string m_location;

                public Accept() : base ("ACCEPT", "")
                {
                }

                public Accept(string location) : base("ACCEPT", "")
                {
                    m_location = location;
                }

                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);
                    XMLFuncs.WriteNode(aXMLDoc, aDataNode, "location", m_location);
                }

                /// <summary>
                /// The stocktakeitems table is emptied before the mode is checked, so both the
                /// "unavailable" path and the normal path start from no stored items. If an
                /// exception is thrown after the delete, the table stays empty and the sysdir flag
                /// is left as it was.
                /// </summary>
                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    try
                    {
                        base.Process(cmResponse, cclResponse, sentMessage);                      

                        DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE from stocktakeitems");

                        XmlNode mode = XMLFuncs.FindNode("mode", cmResponse.CData.XMLData);
                        // The comparison is trimmed and case-insensitive, so " Unavailable " also
                        // matches. In that case the stored locations are cleared and the method
                        // returns without resetting the AcceptMsgInProgress flag.
                        if(mode != null && mode.InnerText.Trim().ToLower() == "unavailable")
                        {
                            StockTakeData.StockTakeLocations.ClearDB();
                            return;
                        }
                        

                        // The item list is parsed from the whole reply XML and saved only on the
                        // available path.
                        StockTakeData.StockTakeItemList list = new StockTakeData.StockTakeItemList(cmResponse.CData.XMLData);

                        list.SaveToDB();
                        // Reached only after the items have been saved, so the flag drops to "n"
                        // only when an accept reply has been stored in full.
                        SysDirManager.SaveSysdirValue("Stock.StockTake.AcceptMsgInProgress", "n");
                    }
                    catch(Exception ex)
                    {
                        AlertHandler.SendAlert(5694, "A problem occurred processing a Stock.StockTake.Items message", ex);
                    }
                }
            }

            public class Submit : Stock.StockTake
            {
                /// <summary>
                /// Items sent in the submission. The stocktake header attributes are all read from
                /// the first entry.
                /// </summary>
                private StockTakeData.StockTakeItemList m_items;
                /// <summary>
                /// Signature whose XML is appended as the last child of the data node.
                /// </summary>
                private Signature m_signature;

                public Submit() : base ("SUBMIT", "")
                {
                }

                public Submit(StockTakeData.StockTakeItemList items, Signature signature) : base("SUBMIT", "")
                  {
                      m_items = items;
                      m_signature = signature;
                  }

                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    // An empty list sends only what the base wrote: no stocktake, items or
                    // signature nodes.
                    if (m_items.Count == 0)
                    {
                        return;
                    }

                    // Holds only attributes. The item nodes are written to a separate "items" node
                    // that sits beside this one under the data node, not inside it.
                    XmlNode stockTakeItems = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "stocktake", "");

                    // The timestamp is taken when the message is built, not when the items were
                    // counted.
                    XMLFuncs.WriteAttribute(aXMLDoc, stockTakeItems, "dt", TConverting.GetCurrentDT());
                    // Location, mode and stock take id come from the first item only, so every
                    // item is sent under those values.
                    XMLFuncs.WriteAttribute(aXMLDoc, stockTakeItems, "stocklocation", m_items[0].MiscData.Location);
                    XMLFuncs.WriteAttribute(aXMLDoc, stockTakeItems, "mode", m_items[0].MiscData.Mode.ToString());
                    XMLFuncs.WriteAttribute(aXMLDoc, stockTakeItems, "stocktakeid", m_items[0].IdentityData.StockTakeID);

                    XmlNode itemsNode = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "items", "");
                    foreach (StockTakeData.StockTakeItem item in m_items)
                    {
                        item.CreateServerXml(aXMLDoc, itemsNode);
                    }

                    // SaveXML is given the document so that the returned node can be appended to
                    // this data node.
                    XmlNode signatureNode = m_signature.SaveXML(aXMLDoc);
                    aDataNode.AppendChild(signatureNode);
                }
            }
        }



        /// <summary>
        /// Groups the requests for parts that were not used, under the second command "NOTUSED".
        /// </summary>
        public abstract class NotUsed : Stock
        {
            public NotUsed(string aCommand2, string aCommand3) : base("NOTUSED", aCommand2, aCommand3)
            {
            }

            public class Allocated : Stock.NotUsed
            {
                /// <summary>
                /// Passed unchanged to PartNotUsedList.GetServerXml, which decides how it affects
                /// the item list.
                /// </summary>
                private bool m_includeTempUsed;
                private PartNotUsedList m_partsNotUsed;

                public Allocated() : base("ALLOCATED", "")
                {
                }

                /// <summary>
                /// Sets the list through the property. The parameterless constructor leaves the
                /// list null and the flag false.
                /// </summary>
                public Allocated(PartNotUsedList partList, bool includeTempUsed): base("ALLOCATED", "")
                  {
                      PartsNotUsed = partList;
                      m_includeTempUsed = includeTempUsed;
                  }

                public PartNotUsedList PartsNotUsed
                {
                    get
                    {
                        return m_partsNotUsed;
                    }
                    set
                    {
                        m_partsNotUsed = value;
                    }
                }

                /// <summary>
                /// Writes the data as stocknotused/items. The item nodes themselves are produced by
                /// the part list.
                /// </summary>
                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    XmlNode stockNotUsedNode = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "stocknotused", "");
                    XmlNode itemsNode = XMLFuncs.WriteNode(aXMLDoc, stockNotUsedNode, "items", "");

                    PartsNotUsed.GetServerXml(itemsNode, aXMLDoc, m_includeTempUsed);
                }
            }

            public class Reset : Stock.NotUsed
            {
                public Reset() : base("RESET", "")
                {
                }

                /// <summary>
                /// Unlike Check and Accept, this handler has no try/catch, so exceptions from the
                /// base or from rebuilding the table reach the caller. The local not-used table is
                /// rebuilt from the reply after the base processing has run.
                /// </summary>
                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    base.Process(cmResponse, cclResponse, sentMessage);

                    PartNotUsedList.RecreateDBFromServerXML(cmResponse.CData.XMLData);
                }
            }

            public class SetOutcome : Stock.NotUsed
            {
                private PartNotUsedList m_partsNotUsed;

                public SetOutcome() : base("SETOUTCOME", "")
                {
                }

                public SetOutcome(PartNotUsedList partsNotUsed): base("SETOUTCOME", "")
                  {
                      PartsNotUsed = partsNotUsed;
                  }

                public PartNotUsedList PartsNotUsed
                {
                    get
                    {
                        return m_partsNotUsed;
                    }
                    set
                    {
                        m_partsNotUsed = value;
                    }
                }

                /// <summary>
                /// Writes one item per part with its LineID as clientitemid, the fixed outcome
                /// "Returned" and the part's ReturnedRef. An empty list produces an empty items
                /// node.
                /// </summary>
                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    XmlNode stockNotUsedNode = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "stocknotused", "");
                    XmlNode itemsNode = XMLFuncs.WriteNode(aXMLDoc, stockNotUsedNode, "items", "");

                    foreach (PartNotUsed part in PartsNotUsed)
                    {
                        XmlNode item = XMLFuncs.WriteNode(aXMLDoc, itemsNode, "item", "");

                        XMLFuncs.WriteNode(aXMLDoc, item, "clientitemid", part.IdentityData.LineID);
                        XMLFuncs.WriteNode(aXMLDoc, item, "outcome", "Returned");
                        XMLFuncs.WriteNode(aXMLDoc, item, "outcomeref", part.OtherData.ReturnedRef);
                    }
                }
            }
        }

        /// <summary>
        /// Groups the transfer requests under the second command "TRANSFER"; DropOff and PickUp add
        /// no body of their own.
        /// </summary>
        public abstract class Transfer : Stock
        {
            public Transfer(string aCommand2, string aCommand3) : base("TRANSFER", aCommand2, aCommand3)
            {
            }

            public class DepotCancel : Stock.Transfer
            {
                private PartNotUsed m_partCancelled;
                public DepotCancel() : base("DEPOTCANCEL", "")
                {
                }
                public DepotCancel(PartNotUsed partCancelled) : base("DEPOTCANCEL", "")
                {
                    m_partCancelled = partCancelled;
                }

                /// <summary>
                /// Sends one itemtocancel node. The quantity is QtyPickedUp formatted with one
                /// decimal place, so 3 becomes "3.0" and 1.5 stays "1.5".
                /// </summary>
                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    XmlNode itemToCancel = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "itemtocancel", "");

                    XMLFuncs.WriteNode(aXMLDoc, itemToCancel, "clientid", m_partCancelled.IdentityData.LineID);
                    XMLFuncs.WriteNode(aXMLDoc, itemToCancel, "qty", m_partCancelled.QuantityData.QtyPickedUp.ToString("0.0"));
                }
            }

            public class DepotCollect : Stock.Transfer
            {
                private PartNotUsedList m_partsCollected;
                public DepotCollect() : base("DEPOTCOLLECT", "")
                {

                }
                public DepotCollect(PartNotUsedList partsCollected) : base("DEPOTCOLLECT", "")
                {
                    m_partsCollected = partsCollected;

                }

                /// <summary>
                /// Each part adds a clientid node and a qty node directly under the single
                /// itemscollected node, with no wrapper per item. The pairing of id and quantity
                /// therefore rests on document order: two parts give clientid, qty, clientid, qty.
                /// </summary>
                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    XmlNode itemToCollect = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "itemscollected", "");

                    foreach (PartNotUsed b in m_partsCollected)
                    {
                        XMLFuncs.WriteNode(aXMLDoc, itemToCollect, "clientid", b.IdentityData.LineID);
                        XMLFuncs.WriteNode(aXMLDoc, itemToCollect, "qty", b.QuantityData.QtyPickedUp.ToString("0.0"));
                    }
                }
            }

            public class DepotCollection : Stock.Transfer
            {
                private PartNotUsed m_partToCollect;
                private PartInProgress m_partLookedUp;

                public DepotCollection() : base("DEPOTCOLLECTION", "")
                {
                }

                /// <summary>
                /// Chains to this() so that the command path is defined only in the parameterless
                /// constructor.
                /// </summary>
                public DepotCollection(PartNotUsed partToCollect, PartInProgress partLookedUp) : this()
                {
                    m_partToCollect = partToCollect;
                    m_partLookedUp = partLookedUp;
                }

                /// <summary>
                /// Depot and code come from the not-used part, but the quantity comes from the
                /// looked-up in-progress part's QtyToOrder, with one decimal place.
                /// </summary>
                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    XmlNode itemToCollect = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "itemtocollect", "");

                    XMLFuncs.WriteNode(aXMLDoc, itemToCollect, "depot", m_partToCollect.OtherData.Location);
                    XMLFuncs.WriteNode(aXMLDoc, itemToCollect, "code", m_partToCollect.ItemData.Code);
                    XMLFuncs.WriteNode(aXMLDoc, itemToCollect, "qty", m_partLookedUp.Quantities.QtyToOrder.ToString("0.0"));
                }
            }

            public class DepotReservation : Stock.Transfer
            {
                private PartNotUsed m_partToReserve;

                public DepotReservation() : base("DEPOTRESERVATION", "")
                {
                }

                public DepotReservation(PartNotUsed partToReserve) : this()
                {
                    m_partToReserve = partToReserve;
                }

                /// <summary>
                /// Sends the part's LineID and its picked-up quantity with one decimal place under
                /// itemtoreserve.
                /// </summary>
                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    XmlNode itemToReserve = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "itemtoreserve", "");

                    XMLFuncs.WriteNode(aXMLDoc, itemToReserve, "clientid", m_partToReserve.IdentityData.LineID);
                    XMLFuncs.WriteNode(aXMLDoc, itemToReserve, "qty", m_partToReserve.QuantityData.QtyPickedUp.ToString("0.0"));
                }
            }

            public class DepotDropOff : Stock.Transfer
            {
                /// <summary>
                /// Stock order request that supplies the code, supplier and quantity sent.
                /// </summary>
                private StockOrderRequest m_item;
                /// <summary>
                /// When set, it marks the transfer as a special order and supplies the order
                /// number, line number and client id.
                /// </summary>
                private PartNotUsed m_original;
                private string m_depot;              

                public DepotDropOff() : base("DEPOTDROPOFF", "")
                {
                }

                public DepotDropOff(StockOrderRequest item, string depot) : this()
                {
                    m_item = item;
                    m_depot = depot;
                }

                /// <summary>
                /// Chains through this(item, depot) and then this(), so the item and depot are set
                /// before the original part.
                /// </summary>
                public DepotDropOff(StockOrderRequest item, PartNotUsed original, string depot) : this(item, depot)
                {
                    m_original = original;
                }

                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    XmlNode item = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "itemtotransfer", "");

                    // "Y" exactly when an original part was given. The branch below picks the
                    // client id on the same test.
                    XMLFuncs.WriteNode(aXMLDoc, item, "isspecialorder", m_original == null ? "N" : "Y");
                    XMLFuncs.WriteNode(aXMLDoc, item, "depot", m_depot);
                    XMLFuncs.WriteNode(aXMLDoc, item, "code", m_item.Code);
                    XMLFuncs.WriteNode(aXMLDoc, item, "supplier", m_item.Supplier);
                    // Formatted with the default ToString, unlike the one-decimal "0.0" quantities
                    // in the other transfer messages.
                    XMLFuncs.WriteNode(aXMLDoc, item, "qty", m_item.Quantity.ToString());

                    if (m_original != null)
                    {
                        XMLFuncs.WriteNode(aXMLDoc, item, "orderno", m_original.IdentityData.OrderNo);
                        XMLFuncs.WriteNode(aXMLDoc, item, "lineno", m_original.IdentityData.LineNo);
                        XMLFuncs.WriteNode(aXMLDoc, item, "clientid", m_original.IdentityData.LineID);
                    }
                    else
                    {
                        // Without an original part, a new GUID in "N" format (32 hex digits, no
                        // hyphens) becomes the client id. Each call therefore yields a different
                        // id.
                        XMLFuncs.WriteNode(aXMLDoc, item, "clientid", Guid.NewGuid().ToString("N"));
                    }
                }
            }

            public class DropOff : Stock.Transfer
            {
                public DropOff() : base("DROPOFF", "")
                {
                }

                /// <summary>
                /// Stores the job id as text in the base JobID, so 42 is sent as "42". There is no
                /// CreateMessageData override, so the base writes the whole body.
                /// </summary>
                public DropOff(int jobId) : this()
                {
                    JobID = jobId.ToString();
                }
            }

            public class PickUp : Stock.Transfer
            {
                public PickUp() : base("PICKUP", "")
                {
                }

                /// <summary>
                /// Same as DropOff: only the command and the job id, converted to text, distinguish
                /// this request.
                /// </summary>
                public PickUp(int jobId) : this()
                {
                    JobID = jobId.ToString();
                }
            }

            public class In : Stock.Transfer
            {
                public In() : base("IN", "")
                {
                }

                /// <summary>
                /// Has no try/catch. After the base processing, the transferred stock in the reply
                /// is added to the not-used table. A TransferredStockToPickUp notification with
                /// null data is raised only after that add returns without throwing.
                /// </summary>
                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    base.Process(cmResponse, cclResponse, sentMessage);
                    PartNotUsedList.AddTransferedStockFromServerXML(cmResponse.CData.XMLData);

                    NotificationReceiver.DoProcessNotification(NotificationType.TransferredStockToPickUp, null);
                }
            }
        }

        public abstract class Order : Stock
        {
            public Order(string aCommand2, string aCommand3) : base("ORDER", aCommand2, aCommand3)
            {
            }

            /// <summary>
            /// Sends new stock order lines. Its reply writes the server's order and line numbers
            /// back to the matching local lines.
            /// </summary>
            public class New : Stock.Order
            {
                private PartInProgressList m_StockOrderRequest;
                private string m_Supplier = "";

                public New() : base("NEW", "")
                {
                }

                /// <summary>
                /// Chains to this(), then stores the part list, the job id as text and the
                /// supplier.
                /// </summary>
                public New(PartInProgressList partList, int aJobID, string aSupplier): this()
                {
                    m_StockOrderRequest = partList;
                    JobID = aJobID.ToString();
                    Supplier = aSupplier;
                }

                public string Supplier
                {
                    get
                    {
                        return m_Supplier;
                    }
                    set
                    {
                        m_Supplier = value;
                    }
                }

                public PartInProgressList StockOrderRequest
                {
                    get
                    {
                        return m_StockOrderRequest;
                    }
                    set
                    {
                        m_StockOrderRequest = value;
                    }
                }

                /// <summary>
                /// The part list writes the order lines itself under the orderstock node.
                /// </summary>
                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    XmlNode orderStockNode = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "orderstock", "");

                    m_StockOrderRequest.SendOrdersToServer(orderStockNode, aXMLDoc);
                }

                /// <summary>
                /// Each orderline node needs lineid, orderno and lineno. Missing names are
                /// collected in errorMsg: a node without orderno and lineno gives " orderno
                /// lineno". That line is skipped with an alert while the other lines are still
                /// handled. The reused lineId, orderNo and lineNo variables are read only when all
                /// three were found in the current pass, so values from an earlier line never reach
                /// the SQL.
                /// </summary>
                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    try
                    {
                        List<XmlNode> orderLines = XMLFuncs.FindNodes("orderline", cmResponse.CData.XMLData);
                        string lineId = "";
                        string orderNo = "";
                        int lineNo = -1;
                        string sqlCommand;
                        XmlNode curOrderLineNode;
                        string errorMsg;
                        bool nodesOk;
                        List<string> sqlCommands = new List<string>();

                        foreach (XmlNode orderLineNode in orderLines)
                        {
                            errorMsg = "";
                            nodesOk = true;

                            curOrderLineNode = XMLFuncs.FindNode("lineid", orderLineNode);
                            if (curOrderLineNode == null)
                            {
                                errorMsg += "lineId";
                                nodesOk = false;
                            }
                            else
                            {
                                lineId = curOrderLineNode.InnerText;
                            }

                            curOrderLineNode = XMLFuncs.FindNode("orderno", orderLineNode);
                            if (curOrderLineNode == null)
                            {
                                errorMsg += " orderno";
                                nodesOk = false;
                            }
                            else
                            {
                                orderNo = curOrderLineNode.InnerText;
                            }

                            curOrderLineNode = XMLFuncs.FindNode("lineno", orderLineNode);
                            if (curOrderLineNode == null)
                            {
                                errorMsg += " lineno";
                                nodesOk = false;
                            }
                            else
                            {
                                // The line number text is converted with TConverting.ToInt.
                                lineNo = TConverting.ToInt(curOrderLineNode.InnerText);
                            }

                            if (nodesOk)
                            {
                                // Sets the order and line numbers and the SentButNotAcknowledged
                                // approval character on the row whose LineID matches. Each value
                                // goes through DatabaseSQLite.Sanitize before it is concatenated.
                                sqlCommand = "UPDATE stockorderlines SET OrderNo = '" + DatabaseSQLite.Sanitize(orderNo) +
                                    "',LineNo = " + DatabaseSQLite.Sanitize(lineNo) + ",awaitingapproval = '" +
                                    DatabaseSQLite.Sanitize(PartMiscellaneous.ConvertApprovalStatusToDBChar(ApprovalStatus.SentButNotAcknowledged)) +
                                    "' WHERE LineID = '" + DatabaseSQLite.Sanitize(lineId) + "'";

                                sqlCommands.Add(sqlCommand);
                            }
                            else
                            {
                                AlertHandler.SendAlert(5638, "The following nodes were missing from a Stock,Order,New reply: [" + errorMsg + "]. Not processing the reply", (int)(Log.Level.Intermediate));
                            }

                        }

                        //if we've been sent some changed for this particular item
                        if (sqlCommands.Count > 0)
                        {
                            // A one-element list holding -1 is passed as the job id list instead
                            // of job ids taken from the reply.
                            List<int> dummyList = new List<int> { -1 };

                            try
                            {
                                //lock the stock list so no other process might interfere with the saving
                                System.Threading.Monitor.Enter(PartInProgressList.ThreadLockObject);

                                // All collected updates run while the stock list lock is held. The
                                // finally block releases the lock even if one of them throws.
                                foreach (string sqlString in sqlCommands)
                                {
                                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlString);
                                }
                            }
                            finally
                            {
                                //allow locking
                                System.Threading.Monitor.Exit(PartInProgressList.ThreadLockObject);
                            }

                            //process the messages
                            Stock.OrderLinesSummary.Refresh.ProcessStockHasBeenUpdated(this, dummyList);
                            // Both update events are raised only when at least one line was
                            // written, and after the lock is released. Handler exceptions fall
                            // into the outer catch and become an alert.
                            Stock.OrderLinesSummary.Refresh.ProcessStockHasBeenUpdatedForPickUp(this);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception here does not skip base.Process, which sits outside the
                        // try.
                        AlertHandler.SendAlert(5637, "A problem occurred processing a Stock, Order, New message", ex, (int)Log.Level.Intermediate);
                    }
                   

                    // Unlike the other handlers, this one runs the base processing last, after the
                    // order lines have been updated or the error reported.
                    base.Process(cmResponse, cclResponse, sentMessage);
                }
            }

            public class Collected : Stock.Order
            {
                private PartInProgressList m_CollectedItems;

                public Collected() : base("COLLECTED", "")
                {
                }

                public Collected(PartInProgressList aCollectedItems) : base("COLLECTED", "")
                  {
                      CollectedItems = aCollectedItems;
                  }

                /// <summary>
                /// The collected lines and the shared collection reference and date sent with them.
                /// </summary>
                public PartInProgressList CollectedItems
                {
                    get
                    {
                        return m_CollectedItems;
                    }
                    set
                    {
                        m_CollectedItems = value;
                    }
                }

                /// <summary>
                /// Splits the collected items by order number and writes one stockorder per order.
                /// Every group repeats the same collection reference and collected date, formatted
                /// as "yyyy-MM-ddTHH:mm:ss". Each line sends its line number and QtyPickedUpTemp
                /// cast to double.
                /// </summary>
                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    Dictionary<string, PartInProgressList> divideIntoOrderNumbers = CollectedItems.DivideByOrderNo();

                    XmlNode stockCollectedNode = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "stockcollected", "");


                    foreach (string orderNo in divideIntoOrderNumbers.Keys)
                    {
                        XmlNode stockOrder = XMLFuncs.WriteNode(aXMLDoc, stockCollectedNode, "stockorder", "");
                        XMLFuncs.WriteNode(aXMLDoc, stockOrder, "orderno", orderNo);
                        XMLFuncs.WriteNode(aXMLDoc, stockOrder, "collectionref", CollectedItems.CollectionRef);
                        XMLFuncs.WriteNode(aXMLDoc, stockOrder, "collecteddt", CollectedItems.CollectedDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                        XmlNode linesNode = XMLFuncs.WriteNode(aXMLDoc, stockOrder, "lines", "");

                        foreach (PartInProgress item in divideIntoOrderNumbers[orderNo])
                        {
                            XmlNode lineNode = XMLFuncs.WriteNode(aXMLDoc, linesNode, "line", "");
                            XMLFuncs.WriteNode(aXMLDoc, lineNode, "lineno", item.IdentityData.LineNo);
                            XMLFuncs.WriteNode(aXMLDoc, lineNode, "collectedquantity", (double)item.Quantities.QtyPickedUpTemp);

                            // Lines with a job id other than 0 are moved to the not-used stock
                            // table while the message is built. The new part's LineID is then sent
                            // as stocknotusedclientid, so building this message changes local
                            // data, not only the XML.
                            if (item.JobData.JobID != 0)
                            {
                                PartNotUsed newPart = item.MoveToStockNotUsedTable(item.JobData.JobTitle);
                                XMLFuncs.WriteNode(aXMLDoc, lineNode, "stocknotusedclientid", newPart.IdentityData.LineID);
                            }
                        }
                    }
                }
            }

            public class Cancel : Stock.Order
            {
                private PartInProgressList m_CancelledItems;

                public Cancel() : base("CANCEL", "")
                {
                }

                /// <summary>
                /// Wraps the single item in a new list and uses its order number as the request
                /// reference.
                /// </summary>
                public Cancel(PartInProgress aCancelledItem) : base("CANCEL", "")
                  {
                      CancelledItems = new PartInProgressList();
                      CancelledItems.Add(aCancelledItem);
                      Reference = aCancelledItem.IdentityData.OrderNo;
                  }

                /// <summary>
                /// An empty list raises an alert and returns with CancelledItems set to that empty
                /// list and Reference left unset. Otherwise the first item's order number becomes
                /// the reference.
                /// </summary>
                public Cancel(PartInProgressList aCancelledItems) : base("CANCEL", "")
                  {
                      CancelledItems = aCancelledItems;
                      if (CancelledItems.Count == 0)
                      {
                          AlertHandler.SendAlert(5664, "Trying to cancel a list of items whose count is 0");
                          return;
                      }
                      Reference = aCancelledItems[0].IdentityData.OrderNo;
                  }

                public PartInProgressList CancelledItems
                {
                    get
                    {
                        return m_CancelledItems;
                    }
                    set
                    {
                        m_CancelledItems = value;
                    }
                }

                /// <summary>
                /// For each line, the pending QtyCancelledTemp is written before it is folded into
                /// QtyCancelled and zeroed, and the line is then saved. Example: cancelled 1 and
                /// pending 2 sends "2" and leaves cancelled 3, pending 0. A second build of the
                /// same message would therefore send 0.
                /// </summary>
                public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
                {
                    base.CreateMessageData(aXMLDoc, aDataNode);

                    XmlNode cancelOrderNode = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "cancelorder", "");

                    XmlNode linesNode = XMLFuncs.WriteNode(aXMLDoc, cancelOrderNode, "lines", "");

                    XmlNode lineNode;
                    foreach (PartInProgress line in CancelledItems)
                    {
                        lineNode = XMLFuncs.WriteNode(aXMLDoc, linesNode, "line", "");
                        XMLFuncs.WriteNode(aXMLDoc, lineNode, "lineno", line.IdentityData.LineNo.ToString());
                        XMLFuncs.WriteNode(aXMLDoc, lineNode, "qty", line.Quantities.QtyCancelledTemp.ToString());

                        line.Quantities.QtyCancelled += line.Quantities.QtyCancelledTemp;
                        line.Quantities.QtyCancelledTemp = 0;

                        line.SaveToDatabase();
                    }
                }
            }
        }

        /// <summary>
        /// Groups the order-lines-summary requests under the second command "ORDERLINESSUMMARY".
        /// Its Refresh class also owns the static stock update events.
        /// </summary>
        public abstract class OrderLinesSummary : Stock
        {
            public OrderLinesSummary(string aCommand2, string aCommand3) : base("ORDERLINESSUMMARY", aCommand2, aCommand3)
            {
            }

            public class Refresh : Stock.OrderLinesSummary
            {
                /// <summary>
                /// The JobIDs list starts empty and non-null. ProcessStockHasBeenUpdated and
                /// ProcessStockAboutToBeUpdated replace it with the caller's list.
                /// </summary>
                public class StockUpdatedArgs : EventArgs
                {
                    public List<int> JobIDs { get; set; }

                    public StockUpdatedArgs()
                    {
                        JobIDs = new List<int>();
                    }
                }

                public Refresh()
                    : base("REFRESH", "")
                {
                }

                /// <summary>
                /// The base processing runs first, outside the try. The steps are: parse the
                /// downloaded lines, raise "about to be updated" before any change, load the stored
                /// lines and merge the server changes into them, save, record the sync time, show
                /// notifications, then raise the updated events. The finally block calls
                /// AllowSavingStock whether the steps succeed or throw.
                /// </summary>
                protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
                {
                    base.Process(cmResponse, cclResponse, sentMessage);
                    try
                    {
                        Aldator.Common.Processing.Update("Updating stock order lines");

                        PartInProgressList downloadedList = PartInProgressList.LoadFromXml(cmResponse.CData.XMLData);
                        List<int> aJobIDList = downloadedList.GetUniqueListJobIds();
                        // Kept as a floor for the sync time recorded below.
                        DateTime mostRecentDateDownloaded = downloadedList.GetMostRecentUpdateDT();

                        //we notify each job individually (some will get as many as two refreshes)
                        //so that they can get the latest stock when they enter the job sheet.  We
                        //notify them before we carry out any updates, in case they're on the non-UI thread
                        //and enter their job sheet thread in between ending the UI thread and starting the
                        //background thread
                        ProcessStockAboutToBeUpdated(this, aJobIDList);

                        // haven't saved it to the database, so we'll just worry about the items that have been
                        // changed by the server
                        PartInProgressList refreshedStockList = new PartInProgressList();
                        refreshedStockList.PopulateFromDB();
                        int cancelledCount;
                        int newCount;
                        // The merge reports through out parameters how many lines were cancelled
                        // and how many were new.
                        refreshedStockList.ProcessPartsFromServerMessage(downloadedList, out cancelledCount, out newCount);


                        //save our list of changes
                        refreshedStockList.SaveToDB(true);

                        // Read after the save, from the merged list.
                        DateTime mostRecentDateSaved = refreshedStockList.GetMostRecentUpdateDT();

                        //just in case something funny happens
                        if (mostRecentDateSaved.CompareTo(mostRecentDateDownloaded) < 0)
                        {
                            // The later of the two times wins. If the newest stored line is older
                            // than the newest downloaded line, the downloaded time is recorded.
                            mostRecentDateSaved = mostRecentDateDownloaded;
                        }

                        // The invalid-date value from TConverting is never stored, which happens
                        // when neither list has a valid time.
                        if (mostRecentDateSaved != TConverting.GetInvalidDateTime())
                        {
                            UpdatedDTManager.SetUpdatedDTInSysDir("stock.serversync.dt", mostRecentDateSaved);
                        }

                        List<StockRefreshStatus> updatedStatuses = refreshedStockList.GetChangedRefreshStatuses();

                        // The wording follows the count: 1 gives "1 item has been cancelled" and 3
                        // gives "3 items have been cancelled".
                        if (cancelledCount > 0)
                        {
                            StockNotificationData stockData = new StockNotificationData(cancelledCount.ToString() +
                                " item" + (cancelledCount > 1 ? "s have" : " has") + " been cancelled", "Stock Cancelled");
                            NotificationReceiver.DoProcessNotification(NotificationType.Stock, stockData);
                        }

                        if (newCount > 0)
                        {
                            StockNotificationData stockData = new StockNotificationData(newCount.ToString() +
                                " item" + (newCount > 1 ? "s have" : " has") + " arrived from the server", "Stock Arrived");
                            NotificationReceiver.DoProcessNotification(NotificationType.Stock, stockData);
                        }

                        // Each of the six statuses notifies on its own, and only when at least one
                        // changed status matches it.
                        if (updatedStatuses.Count > 0)
                        {
                            ShowStockNotification(updatedStatuses, StockRefreshStatus.ToOrder, "to order", "Stock to order");
                            ShowStockNotification(updatedStatuses, StockRefreshStatus.ToCollect, "to collect", "Stock to collect");
                            ShowStockNotification(updatedStatuses, StockRefreshStatus.ToReturn, "to return", "Stock to return");
                            ShowStockNotification(updatedStatuses, StockRefreshStatus.ToUse, "to use", "Stock to use");
                            ShowStockNotification(updatedStatuses, StockRefreshStatus.Used, "used", "Stock used");
                            ShowStockNotification(updatedStatuses, StockRefreshStatus.Completed, "completed", "Stock completed");
                      
                        }

                        // Both events follow the save. The job ids and the pick-up list come from
                        // the downloaded lines, not from the merged list.
                        ProcessStockHasBeenUpdated(this, aJobIDList);
                        ProcessStockHasBeenUpdatedForPickUp(this, downloadedList);
                    }
                    catch (Exception ex)
                    {
                        // The error is reported as an alert. The base processing has already run,
                        // and the finally block still allows stock saving again.
                        AlertHandler.SendAlert(4491, "Error processing StockOrderRefresh message", ex, 5);
                    }
                    finally
                    {
                        // reallow the saving of stock to the database
                        PartInProgressList.AllowSavingStock();
                    }
                }

                /// <summary>
                /// Counts the statuses that PartInProgress.MatchingStockOrderRefreshStatus accepts
                /// for the status checked, so the match rule lives there. For example, two matches
                /// for ToCollect give "2 items to collect" titled "Stock to collect". Zero matches
                /// notify nothing.
                /// </summary>
                private void ShowStockNotification(List<StockRefreshStatus> statuses, StockRefreshStatus statusToCheck, string description, string title)
                {
                   int count =  statuses.FindAll(x => PartInProgress.MatchingStockOrderRefreshStatus(statusToCheck, x)).Count;

                    if (count > 0)
                    {
                        StockNotificationData stockData = new StockNotificationData(count.ToString() +
                            " item" + (count > 1 ? "s " : " ") + description, title);
                        NotificationReceiver.DoProcessNotification(NotificationType.Stock, stockData);
                    }
                }

                /// <summary>
                /// Builds one summary of all counts, in this order: arrived, cancelled, then the
                /// six statuses. The header is inserted at the start afterwards. With entries it
                /// ends in ":" and a newline, otherwise it is "Stock has been updated.". Example:
                /// one cancelled and one to order give the header, then "1 item cancelled", then "1
                /// item to order", each on its own line.
                /// </summary>
                private string GetStockRefreshedNotificationString(List<StockRefreshStatus> statuses, int noCancelled, int noAdded)
                {
                    //try to compress it down by removing statuses where they are 0
                    StringBuilder stockRefreshMessage = new StringBuilder();
                    bool linesAdded = false;

                    AddStockTypeToMessage(ref stockRefreshMessage, ref linesAdded, noAdded, " arrived from the server");
                    AddStockTypeToMessage(ref stockRefreshMessage, ref linesAdded, noCancelled, "cancelled");
                    AddStockTypeToMessage(ref stockRefreshMessage, ref linesAdded, StockRefreshStatus.ToOrder, statuses, "to order");
                    AddStockTypeToMessage(ref stockRefreshMessage, ref linesAdded, StockRefreshStatus.ToCollect, statuses, "to collect");
                    AddStockTypeToMessage(ref stockRefreshMessage, ref linesAdded, StockRefreshStatus.ToReturn, statuses, "to return");
                    AddStockTypeToMessage(ref stockRefreshMessage, ref linesAdded, StockRefreshStatus.ToUse, statuses, "to use");
                    AddStockTypeToMessage(ref stockRefreshMessage, ref linesAdded, StockRefreshStatus.Used, statuses, "used");
                    AddStockTypeToMessage(ref stockRefreshMessage, ref linesAdded, StockRefreshStatus.Completed, statuses, "completed");

                    stockRefreshMessage.Insert(0, "Stock has been updated" + (linesAdded ? ":" + Environment.NewLine  : "."));

                    return stockRefreshMessage.ToString();
                }

                /// <summary>
                /// Counts the statuses matching refreshStatus with the same rule as
                /// ShowStockNotification, then passes the count to the overload below.
                /// </summary>
                private void AddStockTypeToMessage(ref StringBuilder sb, ref bool linesAdded, StockRefreshStatus refreshStatus, List<StockRefreshStatus> statuses, string displayStatus)
                {
                    int count = statuses.FindAll(x => PartInProgress.MatchingStockOrderRefreshStatus(refreshStatus, x)).Count;

                    AddStockTypeToMessage(ref sb, ref linesAdded, count, displayStatus);
                }

                /// <summary>
                /// A zero count appends nothing. The shared linesAdded flag puts a newline only
                /// before the second and later entries, and it tells the caller afterwards whether
                /// any entry was written.
                /// </summary>
                private void AddStockTypeToMessage(ref StringBuilder sb, ref bool linesAdded, int count, string displayStatus)
                {
                    if (count > 0)
                    {
                        sb.Append(linesAdded ? Environment.NewLine : "");
                        sb.Append(count);
                        sb.Append(count == 1 ? " item " : " items ");
                        sb.Append(displayStatus);
                        linesAdded = true;
                    }
                }

                /// <summary>
                /// Raised through ProcessStockHasBeenUpdated. Subscribers should register through
                /// AddStockHasBeenUpdatedMethod to get its duplicate check.
                /// </summary>
                public static event EventHandler<StockUpdatedArgs> StockHasBeenUpdated;

                /// <summary>
                /// The duplicate check compares the caller-supplied target with each existing
                /// delegate's Target, not the handler passed in. Any handler already registered for
                /// that object blocks a new one, even for a different method. A null target matches
                /// existing static handlers.
                /// </summary>
                public static void AddStockHasBeenUpdatedMethod(EventHandler<StockUpdatedArgs> handler, object target)
                {
                    bool addNewHandler = true;

                    if (StockHasBeenUpdated != null)
                    {
                        //prevent multiple event handlers of the same type being added
                        foreach (Delegate del in StockHasBeenUpdated.GetInvocationList())
                        {
                            if (del.Target == target)
                            {
                                addNewHandler = false;
                                break;
                            }
                        }
                    }

                    if (addNewHandler)
                    {
                        StockHasBeenUpdated += handler;
                    }
                }

                /// <summary>
                /// Removing a handler that is not registered leaves the event unchanged.
                /// </summary>
                public static void RemoveStockHasBeenUpdatedMethod(EventHandler<StockUpdatedArgs> handler)
                {
                    if (StockHasBeenUpdated != null)
                    {
                        StockHasBeenUpdated -= handler;
                    }
                }

                /// <summary>
                /// Calls the handlers one by one from the invocation list with shared args. The try
                /// is around the whole loop, so an exception from one handler is logged and the
                /// handlers after it are not called.
                /// </summary>
                public static void ProcessStockHasBeenUpdated(object sender, List<int> jobIds)
                {
                    try
                    {
                        if (StockHasBeenUpdated != null)
                        {
                            StockUpdatedArgs args = new StockUpdatedArgs();
                            args.JobIDs = jobIds;
                            foreach (EventHandler<StockUpdatedArgs> del in StockHasBeenUpdated.GetInvocationList())
                            {
                                del(sender, args);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog(ex);
                    }
                }

                /// <summary>
                /// No try/catch here. A handler exception reaches the caller, which is
                /// Refresh.Process for this overload, whose catch turns it into an alert.
                /// </summary>
                public static void ProcessStockHasBeenUpdatedForPickUp(object sender, PartInProgressList parts)
                {
                    if (Stock.StockHasBeenUpdatedForPickUp != null)
                    {
                        StockPickUpData.StockPickUpUpdatedArgs args = new StockPickUpData.StockPickUpUpdatedArgs(parts);
                        Stock.StockHasBeenUpdatedForPickUp(sender, args);
                    }
                }

                /// <summary>
                /// Used by Order.New. The args carry no part list because that reply does not
                /// produce one.
                /// </summary>
                public static void ProcessStockHasBeenUpdatedForPickUp(object sender)
                {
                    if (Stock.StockHasBeenUpdatedForPickUp != null)
                    {
                        StockPickUpData.StockPickUpUpdatedArgs args = new StockPickUpData.StockPickUpUpdatedArgs();
                        Stock.StockHasBeenUpdatedForPickUp(sender, args);
                    }
                }


                /// <summary>
                /// Raised before Refresh changes any stored stock, so that handlers see the jobs
                /// about to change first.
                /// </summary>
                public static event EventHandler<StockUpdatedArgs> StockAboutToBeUpdated;

                /// <summary>
                /// Applies the same duplicate check by caller-supplied target as
                /// AddStockHasBeenUpdatedMethod.
                /// </summary>
                public static void AddStockAboutToBeUpdatedMethod(EventHandler<StockUpdatedArgs> handler, object target)
                {
                    bool addNewHandler = true;

                    if (StockAboutToBeUpdated != null)
                    {
                        //prevent multiple event handlers of the same type being added
                        foreach (Delegate del in StockAboutToBeUpdated.GetInvocationList())
                        {
                            if (del.Target == target)
                            {
                                addNewHandler = false;
                                break;
                            }
                        }
                    }

                    if (addNewHandler)
                    {
                        StockAboutToBeUpdated += handler;
                    }
                }

                /// <summary>
                /// Removing a handler that is not registered leaves the event unchanged.
                /// </summary>
                public static void RemoveStockAboutToBeUpdatedMethod(EventHandler<StockUpdatedArgs> handler)
                {
                    if (StockAboutToBeUpdated != null)
                    {
                        StockAboutToBeUpdated -= handler;
                    }
                }

                /// <summary>
                /// Invokes all handlers in one multicast call with no catch. An exception stops
                /// Refresh.Process before the stored lines are loaded, so nothing is merged or
                /// saved for that reply.
                /// </summary>
                public static void ProcessStockAboutToBeUpdated(object sender, List<int> jobIds)
                {
                    if (StockAboutToBeUpdated != null)
                    {
                        StockUpdatedArgs args = new StockUpdatedArgs();
                        args.JobIDs = jobIds;
                        StockAboutToBeUpdated(sender, args);
                    }
                }
            }
        }
    }
}
