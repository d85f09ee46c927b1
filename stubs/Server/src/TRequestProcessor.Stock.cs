// Stand-in for the back-office server's stock handling: stock takes, part orders for jobs,
// transfers between van and depot, parts not used, and One Office Stock (levels file, stock
// used, returns, receipts, write-offs and transfers between users). Quantities are kept per
// stock location in stock.xml, so a later request sees the change.
using System;
using System.Globalization;
using System.Xml;

namespace Aldator.ServerStandIn
{
    public partial class TRequestProcessor
    {
        private void RegisterStock()
        {
            Register("stock|stocktake|check|", StockTakeCheck);
            Register("stock|stocktake|accept|", StockTakeAccept);
            Register("stock|stocktake|submit|", StockTakeSubmit);
            Register("stock|order|new|", StockOrderNew);
            Register("stock|order|collected|", StockOrderCollected);
            Register("stock|order|cancel|", StockOrderCancel);
            Register("stock|notused|allocated|", c => RecordAndAcknowledge(c, "stocknotused"));
            Register("stock|notused|reset|", c => RecordAndAcknowledge(c, "stocknotused"));
            Register("stock|notused|setoutcome|", c => RecordAndAcknowledge(c, "stocknotused"));
            Register("stock|transfer|depotdropoff|", c => StockTransfer(c, "itemtotransfer", true));
            Register("stock|transfer|depotcollect|", c => StockTransfer(c, "itemscollected", false));
            Register("stock|transfer|depotcollection|", c => RecordAndAcknowledge(c, "stocktransfer"));
            Register("stock|transfer|depotreservation|", c => RecordAndAcknowledge(c, "stocktransfer"));
            Register("stock|transfer|depotcancel|", c => RecordAndAcknowledge(c, "stocktransfer"));
            Register("stock|transfer|dropoff|", StockTransferDropOff);
            Register("stock|transfer|pickup|", StockTransferPickUp);
        }

        private void RegisterOOStock()
        {
            Register("database|file|custom|oostock", DatabaseFileCustomOOStock);
            Register("oostock|used||", c => OOStockChange(c, -1));
            Register("oostock|data|init|", OOStockDataInit);
            Register("oostock|return|request|", c => AddOOStockLines(c, "return", "returns"));
            Register("oostock|receipt|request|", c => { AddOOStockLines(c, "receipt", "receipts"); AddTransferData(c); });
            Register("oostock|return|confirm|", c => { OOStockConfirmLines(c, "return"); OOStockChange(c, -1); });
            Register("oostock|receipt|confirm|", c => { OOStockConfirmLines(c, "receipt"); OOStockChange(c, 1); });
            Register("oostock|writeoff|request|", OOStockWriteOffRequest);
            Register("oostock|writeoff|confirm|", c => { OOStockConfirmLines(c, "writeoff"); OOStockChange(c, -1); });
            Register("oostock|availability|request|", OOStockAvailabilityRequest);
            Register("oostock|availability|transfer|", OOStockTransfer);
            Register("oostock|availability|donate|", OOStockDonate);
            Register("oostock|availability|abort|", OOStockAbort);
            Register("oostock|availability|received|", OOStockReceived);
        }

        #region Levels

        private string LocationOf(XmlElement aUser)
        {
            return aUser.GetAttribute("stocklocation");
        }

        private XmlElement Level(string aLocation, string aCode)
        {
            XmlElement levels = Child(m_store.Stock, "levels");
            foreach (XmlElement level in levels.SelectNodes("level"))
            {
                if (level.GetAttribute("location") == aLocation && level.GetAttribute("code") == aCode)
                {
                    return level;
                }
            }
            XmlElement newLevel = m_store.Stock.OwnerDocument.CreateElement("level");
            newLevel.SetAttribute("location", aLocation);
            newLevel.SetAttribute("code", aCode);
            newLevel.SetAttribute("qty", "0");
            levels.AppendChild(newLevel);
            return newLevel;
        }

        private double LevelQty(string aLocation, string aCode)
        {
            foreach (XmlElement level in m_store.Stock.SelectNodes("levels/level"))
            {
                if (level.GetAttribute("location") == aLocation && level.GetAttribute("code") == aCode)
                {
                    return Qty(level.GetAttribute("qty"));
                }
            }
            return 0;
        }

        private static double Qty(string aText)
        {
            double value;
            return double.TryParse(aText, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private void AddToLevel(string aLocation, string aCode, double aQty)
        {
            if (aLocation == "" || aCode == "")
            {
                return;
            }
            XmlElement level = Level(aLocation, aCode);
            level.SetAttribute("qty", (Qty(level.GetAttribute("qty")) + aQty).ToString(CultureInfo.InvariantCulture));
            level.SetAttribute("updateddt", TConnectReply.FormatDT(DateTime.Now));
        }

        private void MoveStock(string aFrom, string aTo, string aCode, double aQty)
        {
            AddToLevel(aFrom, aCode, -aQty);
            AddToLevel(aTo, aCode, aQty);
        }

        private string DepotLocation
        {
            get
            {
                XmlElement depot = (XmlElement)m_store.Stock.SelectSingleNode("locations/location[@locationtype='Stores']");
                return depot == null ? "" : depot.GetAttribute("id");
            }
        }

        #endregion

        #region Stock takes

        /// <summary>
        /// STOCK|STOCKTAKE|CHECK: the locations of the user with a stock take waiting.
        /// </summary>
        private void StockTakeCheck(TRequestContext aContext)
        {
            XmlElement items = aContext.Reply.Add(null, "items", null);
            foreach (XmlElement stockTake in m_store.Stock.SelectNodes("stocktakes/stocktake[@status='open']"))
            {
                if (stockTake.GetAttribute("location") == LocationOf(aContext.User))
                {
                    aContext.Reply.Add(aContext.Reply.Add(items, "item", null), "location", stockTake.GetAttribute("location"));
                }
            }
        }

        /// <summary>
        /// STOCK|STOCKTAKE|ACCEPT, &lt;location&gt;: the stock take's items with the quantities the
        /// server holds, or mode "unavailable" when none is waiting there.
        /// </summary>
        private void StockTakeAccept(TRequestContext aContext)
        {
            string location = aContext.Request.DataValue("location", "");
            XmlElement stockTake = null;
            foreach (XmlElement candidate in m_store.Stock.SelectNodes("stocktakes/stocktake"))
            {
                if (candidate.GetAttribute("location") == location && candidate.GetAttribute("status") != "submitted")
                {
                    stockTake = candidate;
                }
            }
            if (stockTake == null || location != LocationOf(aContext.User))
            {
                aContext.Reply.Add(null, "mode", "unavailable");
                return;
            }
            stockTake.SetAttribute("status", "accepted");
            stockTake.SetAttribute("accepteddt", TConnectReply.FormatDT(DateTime.Now));
            aContext.Reply.Add(null, "mode", Attr(stockTake, "mode", "count"));
            aContext.Reply.Add(null, "stocktakeid", stockTake.GetAttribute("id"));
            aContext.Reply.Add(null, "location", location);
            foreach (XmlElement product in m_store.Stock.SelectNodes("products/product"))
            {
                XmlElement item = aContext.Reply.Add(null, "item", null);
                aContext.Reply.Add(item, "code", product.GetAttribute("code"));
                aContext.Reply.Add(item, "description", product.GetAttribute("description"));
                aContext.Reply.Add(item, "supplier", product.GetAttribute("supplier"));
                aContext.Reply.Add(item, "systemqty", LevelQty(location, product.GetAttribute("code")).ToString(CultureInfo.InvariantCulture));
            }
            m_store.Save("stock");
        }

        /// <summary>
        /// STOCK|STOCKTAKE|SUBMIT: the counted quantities become the location's levels.
        /// </summary>
        private void StockTakeSubmit(TRequestContext aContext)
        {
            XmlElement sent = aContext.Request.Data == null ? null : (XmlElement)aContext.Request.Data.SelectSingleNode("stocktake");
            if (sent == null)
            {
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "No stock take");
                return;
            }
            string location = sent.GetAttribute("stocklocation");
            XmlElement stockTake = (XmlElement)m_store.Stock.SelectSingleNode("stocktakes/stocktake[@id='" + sent.GetAttribute("stocktakeid").Replace("'", "") + "']");
            if (stockTake == null || stockTake.GetAttribute("location") != location)
            {
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "No stock take " + sent.GetAttribute("stocktakeid") + " at " + location);
                return;
            }
            foreach (XmlElement item in aContext.Request.Data.SelectNodes("items/item"))
            {
                XmlElement level = Level(location, item.SelectSingleNode("code").InnerText);
                level.SetAttribute("qty", Qty(item.SelectSingleNode("qty").InnerText).ToString(CultureInfo.InvariantCulture));
                level.SetAttribute("updateddt", TConnectReply.FormatDT(DateTime.Now));
            }
            stockTake.SetAttribute("status", "submitted");
            stockTake.SetAttribute("submitteddt", TConnectReply.FormatDT(DateTime.Now));
            stockTake.SetAttribute("submittedby", aContext.UserID);
            m_store.Record("stocktake", aContext.Request, aContext.Request.Data);
            m_store.Save("stock");
        }

        #endregion

        #region Orders

        /// <summary>
        /// STOCK|ORDER|NEW, jobid: each order line gets an order number and line number.
        /// </summary>
        private void StockOrderNew(TRequestContext aContext)
        {
            XmlElement orders = Child(m_store.Stock, "orders");
            string orderNo = m_store.NextID(m_store.Stock, "nextorderno", 5001).ToString();
            int lineNo = 0;
            foreach (XmlElement line in aContext.Request.Data.SelectNodes("orderstock/orderline"))
            {
                lineNo++;
                XmlElement order = m_store.Stock.OwnerDocument.CreateElement("orderline");
                order.SetAttribute("orderno", orderNo);
                order.SetAttribute("lineno", lineNo.ToString());
                order.SetAttribute("lineid", line.SelectSingleNode("lineid").InnerText);
                order.SetAttribute("code", line.SelectSingleNode("code").InnerText);
                order.SetAttribute("qty", line.SelectSingleNode("quantity").InnerText);
                order.SetAttribute("jobid", aContext.Request.JobID);
                order.SetAttribute("user", aContext.UserID);
                order.SetAttribute("status", "ordered");
                order.SetAttribute("updateddt", TConnectReply.FormatDT(DateTime.Now));
                orders.AppendChild(order);

                XmlElement reply = aContext.Reply.Add(null, "orderline", null);
                aContext.Reply.Add(reply, "lineid", order.GetAttribute("lineid"));
                aContext.Reply.Add(reply, "orderno", orderNo);
                aContext.Reply.Add(reply, "lineno", lineNo.ToString());
            }
            m_store.Save("stock");
        }

        /// <summary>
        /// Pushes a STOCK|ORDERLINESSUMMARY|REFRESH part with the user's order lines changed since
        /// the device last had them (the device's "stocksync" time). An order made on the phone
        /// that the office has processed (given a collectionref) ends the phone's line, which the
        /// reply to STOCK|ORDER|NEW left unacknowledged, by its clientlineid and a completeddt;
        /// the store's line follows without it, as a new line the app takes as approved.
        /// </summary>
        private void PushStockOrderLines(TRequestContext aContext)
        {
            string since = aContext.Device.GetAttribute("stocksync");
            string latest = since;
            TConnectReply refresh = TConnectReply.Push("STOCK", "ORDERLINESSUMMARY", "REFRESH", "", "", "");
            XmlElement items = refresh.Add(null, "items", null);
            foreach (XmlElement order in m_store.Stock.SelectNodes("orders/orderline"))
            {
                string updated = order.GetAttribute("updateddt");
                if (!string.Equals(order.GetAttribute("user"), aContext.UserID, StringComparison.OrdinalIgnoreCase) ||
                    string.CompareOrdinal(updated, since) <= 0)
                {
                    continue;
                }
                if (string.CompareOrdinal(updated, latest) > 0)
                {
                    latest = updated;
                }
                bool processed = order.GetAttribute("lineid") != "" && order.GetAttribute("collectionref") != "";
                if (processed)
                {
                    XmlElement request = refresh.Add(items, "item", null);
                    request.SetAttribute("updateddt", updated);
                    refresh.Add(request, "clientlineid", order.GetAttribute("lineid"));
                    refresh.Add(request, "completeddt", updated);
                }
                XmlElement product = Product(order.GetAttribute("code"));
                XmlElement item = refresh.Add(items, "item", null);
                item.SetAttribute("updateddt", updated);
                refresh.Add(item, "orderno", order.GetAttribute("orderno"));
                refresh.Add(item, "jobid", order.GetAttribute("jobid"));
                refresh.Add(item, "lineno", order.GetAttribute("lineno"));
                refresh.Add(item, "product", order.GetAttribute("code"));
                refresh.Add(item, "description", product == null ? "" : product.GetAttribute("description"));
                refresh.Add(item, "unitcode", product == null ? "" : product.GetAttribute("unitcode"));
                refresh.Add(item, "supplier", product == null ? "" : product.GetAttribute("supplier"));
                refresh.Add(item, "supplierref", product == null ? "" : product.GetAttribute("supplierref"));
                refresh.Add(item, "orderedqty", order.GetAttribute("qty"));
                refresh.Add(item, "cancelledqty", Attr(order, "cancelledqty", "0"));
                refresh.Add(item, "collectedqty", Attr(order, "collectedqty", "0"));
                refresh.Add(item, "usedqty", Attr(order, "usedqty", "0"));
                double cost = product == null ? 0 : Qty(product.GetAttribute("cost"));
                refresh.Add(item, "unitcost", cost.ToString(CultureInfo.InvariantCulture));
                refresh.Add(item, "linecost", (cost * Qty(order.GetAttribute("qty"))).ToString(CultureInfo.InvariantCulture));
                refresh.Add(item, "collectionref", order.GetAttribute("collectionref"));
                refresh.Add(item, "clientlineid", processed ? "" : order.GetAttribute("lineid"));
            }
            if (items.HasChildNodes)
            {
                aContext.Pushes.Add(refresh);
                aContext.Device.SetAttribute("stocksync", latest);
            }
        }

        private XmlElement OrderLine(string aOrderNo, string aLineNo)
        {
            return (XmlElement)m_store.Stock.SelectSingleNode("orders/orderline[@orderno='" + aOrderNo.Replace("'", "") +
                                                              "' and @lineno='" + aLineNo.Replace("'", "") + "']");
        }

        /// <summary>
        /// STOCK|ORDER|COLLECTED: collected quantities move from the depot to the user's van; the
        /// lines keep the GRN typed at pick-up (collectionref) and when (collecteddt).
        /// </summary>
        private void StockOrderCollected(TRequestContext aContext)
        {
            foreach (XmlElement stockOrder in aContext.Request.Data.SelectNodes("stockcollected/stockorder"))
            {
                string orderNo = stockOrder.SelectSingleNode("orderno").InnerText;
                foreach (XmlElement line in stockOrder.SelectNodes("lines/line"))
                {
                    XmlElement order = OrderLine(orderNo, line.SelectSingleNode("lineno").InnerText);
                    if (order == null)
                    {
                        continue;
                    }
                    double qty = Qty(line.SelectSingleNode("collectedquantity").InnerText);
                    order.SetAttribute("collectedqty", (Qty(order.GetAttribute("collectedqty")) + qty).ToString(CultureInfo.InvariantCulture));
                    order.SetAttribute("status", "collected");
                    order.SetAttribute("collectionref", stockOrder.SelectSingleNode("collectionref").InnerText);
                    order.SetAttribute("collecteddt", stockOrder.SelectSingleNode("collecteddt").InnerText);
                    order.SetAttribute("updateddt", TConnectReply.FormatDT(DateTime.Now));
                    MoveStock(DepotLocation, LocationOf(aContext.User), order.GetAttribute("code"), qty);
                }
            }
            m_store.Save("stock");
        }

        /// <summary>
        /// STOCK|ORDER|CANCEL: the cancelled quantities are taken off the order lines.
        /// </summary>
        private void StockOrderCancel(TRequestContext aContext)
        {
            foreach (XmlElement cancel in aContext.Request.Data.SelectNodes("cancelorder"))
            {
                XmlNode orderNoNode = cancel.SelectSingleNode("orderno");
                foreach (XmlElement line in cancel.SelectNodes("lines/line"))
                {
                    XmlElement order = orderNoNode == null ? null : OrderLine(orderNoNode.InnerText, line.SelectSingleNode("lineno").InnerText);
                    if (order == null)
                    {
                        foreach (XmlElement candidate in m_store.Stock.SelectNodes("orders/orderline[@user='" + aContext.UserID + "']"))
                        {
                            if (candidate.GetAttribute("lineno") == line.SelectSingleNode("lineno").InnerText)
                            {
                                order = candidate;
                            }
                        }
                    }
                    if (order != null)
                    {
                        order.SetAttribute("cancelledqty", (Qty(order.GetAttribute("cancelledqty")) + Qty(line.SelectSingleNode("qty").InnerText)).ToString(CultureInfo.InvariantCulture));
                        order.SetAttribute("status", "cancelled");
                        order.SetAttribute("updateddt", TConnectReply.FormatDT(DateTime.Now));
                    }
                }
            }
            m_store.Record("stockcancel", aContext.Request, aContext.Request.Data);
            m_store.Save("stock");
        }

        #endregion

        #region Transfers

        /// <summary>
        /// A van / depot transfer naming code and qty: to the depot (drop-off) or from it.
        /// </summary>
        private void StockTransfer(TRequestContext aContext, string aItemName, bool aToDepot)
        {
            foreach (XmlElement item in aContext.Request.Data.SelectNodes(aItemName))
            {
                XmlNode code = item.SelectSingleNode("code");
                XmlNode qty = item.SelectSingleNode("qty");
                XmlNode depot = item.SelectSingleNode("depot");
                string depotID = depot != null && depot.InnerText != "" ? depot.InnerText : DepotLocation;
                if (code != null && qty != null)
                {
                    if (aToDepot)
                    {
                        MoveStock(LocationOf(aContext.User), depotID, code.InnerText, Qty(qty.InnerText));
                    }
                    else
                    {
                        MoveStock(depotID, LocationOf(aContext.User), code.InnerText, Qty(qty.InnerText));
                    }
                }
            }
            m_store.Record("stocktransfer", aContext.Request, aContext.Request.Data);
            m_store.Save("stock");
        }

        /// <summary>
        /// STOCK|TRANSFER|DROPOFF, jobid: the stock the user collected for a job taken from them is
        /// back at the depot, where it waits for the job's new holder (PushStockTransfers).
        /// </summary>
        private void StockTransferDropOff(TRequestContext aContext)
        {
            string jobID = aContext.Request.JobID.Trim();
            XmlElement transfer = m_store.Stock.OwnerDocument.CreateElement("transfer");
            transfer.SetAttribute("jobid", jobID);
            transfer.SetAttribute("from", aContext.UserID);
            transfer.SetAttribute("depot", DepotLocation);
            transfer.SetAttribute("status", "atdepot");
            transfer.SetAttribute("updateddt", TConnectReply.FormatDT(DateTime.Now));
            foreach (XmlElement order in m_store.Stock.SelectNodes("orders/orderline[@status='collected']"))
            {
                double qty = Qty(Attr(order, "collectedqty", "0")) - Qty(Attr(order, "usedqty", "0"));
                if (order.GetAttribute("jobid") != jobID || qty <= 0 ||
                    !string.Equals(order.GetAttribute("user"), aContext.UserID, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                MoveStock(LocationOf(aContext.User), transfer.GetAttribute("depot"), order.GetAttribute("code"), qty);
                order.SetAttribute("status", "transferred");
                XmlElement item = m_store.Stock.OwnerDocument.CreateElement("item");
                item.SetAttribute("clientitemid", Guid.NewGuid().ToString("N"));
                item.SetAttribute("orderno", order.GetAttribute("orderno"));
                item.SetAttribute("lineno", order.GetAttribute("lineno"));
                item.SetAttribute("collectionref", order.GetAttribute("collectionref"));
                item.SetAttribute("code", order.GetAttribute("code"));
                item.SetAttribute("qty", qty.ToString(CultureInfo.InvariantCulture));
                transfer.AppendChild(item);
            }
            if (transfer.HasChildNodes)
            {
                Child(m_store.Stock, "transfers").AppendChild(transfer);
            }
            m_store.Record("stocktransfer", aContext.Request, aContext.Request.Data);
            m_store.Save("stock");
        }

        /// <summary>
        /// Pushes a STOCK|TRANSFER|IN part for each transfer waiting at the depot for a job that is
        /// now the user's: its stock as stock not used, to pick up there.
        /// </summary>
        private void PushStockTransfers(TRequestContext aContext)
        {
            foreach (XmlElement transfer in m_store.Stock.SelectNodes("transfers/transfer[@status='atdepot' and not(@to)]"))
            {
                XmlElement entry = m_store.GetJobEntry(transfer.GetAttribute("jobid"));
                if (entry == null || entry.GetAttribute("status") != "open" ||
                    !string.Equals(entry.GetAttribute("assignee"), aContext.UserID, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                TConnectReply transferIn = TConnectReply.Push("STOCK", "TRANSFER", "IN", "", "", transfer.GetAttribute("jobid"));
                XmlElement items = transferIn.Add(transferIn.Add(null, "stocknotused", null), "items", null);
                foreach (XmlElement line in transfer.SelectNodes("item"))
                {
                    XmlElement product = Product(line.GetAttribute("code"));
                    XmlElement item = transferIn.Add(items, "item", null);
                    transferIn.Add(item, "clientitemid", line.GetAttribute("clientitemid"));
                    transferIn.Add(item, "jobid", transfer.GetAttribute("jobid"));
                    transferIn.Add(item, "jobno", entry.SelectSingleNode("job/foreignref") == null ? "" : entry.SelectSingleNode("job/foreignref").InnerText);
                    transferIn.Add(item, "jobtitle", entry.SelectSingleNode("job/jobtitle") == null ? "" : entry.SelectSingleNode("job/jobtitle").InnerText);
                    transferIn.Add(item, "orderno", line.GetAttribute("orderno"));
                    transferIn.Add(item, "lineno", line.GetAttribute("lineno"));
                    transferIn.Add(item, "collectedref", line.GetAttribute("collectionref"));
                    transferIn.Add(item, "product", line.GetAttribute("code"));
                    transferIn.Add(item, "description", product == null ? "" : product.GetAttribute("description"));
                    transferIn.Add(item, "qty", line.GetAttribute("qty"));
                    transferIn.Add(item, "supplier", product == null ? "" : product.GetAttribute("supplier"));
                    transferIn.Add(item, "supplierref", product == null ? "" : product.GetAttribute("supplierref"));
                    transferIn.Add(item, "location", LocationOf(aContext.User));
                }
                transfer.SetAttribute("to", aContext.UserID);
                aContext.Pushes.Add(transferIn);
                m_store.Save("stock");
            }
        }

        /// <summary>
        /// STOCK|TRANSFER|PICKUP, jobid: the user has collected from the depot the stock
        /// transferred to them for the job.
        /// </summary>
        private void StockTransferPickUp(TRequestContext aContext)
        {
            foreach (XmlElement transfer in m_store.Stock.SelectNodes("transfers/transfer[@status='atdepot']"))
            {
                if (transfer.GetAttribute("jobid") != aContext.Request.JobID.Trim() ||
                    !string.Equals(transfer.GetAttribute("to"), aContext.UserID, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (XmlElement line in transfer.SelectNodes("item"))
                {
                    MoveStock(transfer.GetAttribute("depot"), LocationOf(aContext.User), line.GetAttribute("code"), Qty(line.GetAttribute("qty")));
                }
                transfer.SetAttribute("status", "collected");
                transfer.SetAttribute("collecteddt", TConnectReply.FormatDT(DateTime.Now));
            }
            m_store.Record("stocktransfer", aContext.Request, aContext.Request.Data);
            m_store.Save("stock");
        }

        /// <summary>The store's product of the code, or null.</summary>
        private XmlElement Product(string aCode)
        {
            return (XmlElement)m_store.Stock.SelectSingleNode("products/product[@code='" + aCode.Replace("'", "") + "']");
        }

        #endregion

        #region One Office Stock

        /// <summary>
        /// DATABASE|FILE|CUSTOM|OOSTOCK: oostock.db with the levels at the user's location.
        /// </summary>
        private void DatabaseFileCustomOOStock(TRequestContext aContext)
        {
            byte[] database = TDatabaseFiles.BuildOOStockDatabase(m_store, aContext.User);
            int fileID = m_store.AddFile("oostock.db", database, "oostock", aContext.UserID, "", "One Office Stock levels", false);
            // The levels in the file have the stock taken from the user in person off already.
            foreach (XmlElement transfer in m_store.Stock.SelectNodes("transfers/transfer[@status='taken' and @donor='" + aContext.UserID.Replace("'", "") + "']"))
            {
                transfer.SetAttribute("donornotified", "Y");
            }
            m_store.Save("stock");
            aContext.Reply.Add(null, "database", null).SetAttribute("file", fileID.ToString());
        }

        /// <summary>
        /// OOSTOCK|DATA|INIT: the receipts and returns the office has set up for the user and the
        /// user has not confirmed yet.
        /// </summary>
        private void OOStockDataInit(TRequestContext aContext)
        {
            AddOOStockLines(aContext, "receipt", "receipts");
            AddOOStockLines(aContext, "return", "serverreturns");
            AddHHReturns(aContext, m_store.Stock.SelectNodes("oostock/writeoff/product[not(@confirmed='Y')]"));
        }

        /// <summary>
        /// OOSTOCK|WRITEOFF|REQUEST: the stock the user asks to send back becomes a write-off of
        /// stock.xml's oostock; the reply gives each line its id and line number (hhreturns), which
        /// the user confirms once the stock has gone back.
        /// </summary>
        private void OOStockWriteOffRequest(TRequestContext aContext)
        {
            XmlElement oostock = Child(m_store.Stock, "oostock");
            XmlElement writeOff = m_store.Stock.OwnerDocument.CreateElement("writeoff");
            writeOff.SetAttribute("id", m_store.NextID(oostock, "nextid", 100).ToString());
            writeOff.SetAttribute("user", aContext.UserID);
            writeOff.SetAttribute("dt", TConnectReply.FormatDT(DateTime.Now));
            int lineNo = 0;
            foreach (XmlElement item in aContext.Request.Data.SelectNodes("items/item"))
            {
                XmlElement line = m_store.Stock.OwnerDocument.CreateElement("product");
                line.SetAttribute("lineno", (++lineNo).ToString());
                line.SetAttribute("code", item.SelectSingleNode("code").InnerText);
                line.SetAttribute("qty", item.SelectSingleNode("qty").InnerText);
                writeOff.AppendChild(line);
            }
            oostock.AppendChild(writeOff);
            m_store.Save("stock");
            AddHHReturns(aContext, writeOff.SelectNodes("product"));
        }

        /// <summary>
        /// hhreturns: one return (code, qty, lineno, id) per write-off line given, for the user's.
        /// </summary>
        private void AddHHReturns(TRequestContext aContext, XmlNodeList aLines)
        {
            XmlElement returns = aContext.Reply.Add(null, "hhreturns", null);
            foreach (XmlElement line in aLines)
            {
                XmlElement writeOff = (XmlElement)line.ParentNode;
                if (!string.Equals(writeOff.GetAttribute("user"), aContext.UserID, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                XmlElement item = aContext.Reply.Add(returns, "return", null);
                aContext.Reply.Add(item, "code", line.GetAttribute("code"));
                aContext.Reply.Add(item, "qty", line.GetAttribute("qty"));
                aContext.Reply.Add(item, "lineno", line.GetAttribute("lineno"));
                aContext.Reply.Add(item, "id", writeOff.GetAttribute("id"));
            }
        }

        /// <summary>
        /// Adds under aParentName each open receipt or return (aKind) of stock.xml's oostock for
        /// the user, with its product lines not confirmed yet.
        /// </summary>
        private void AddOOStockLines(TRequestContext aContext, string aKind, string aParentName)
        {
            XmlElement parent = aContext.Reply.Add(null, aParentName, null);
            foreach (XmlElement order in m_store.Stock.SelectNodes("oostock/" + aKind))
            {
                if (!string.Equals(order.GetAttribute("user"), aContext.UserID, StringComparison.OrdinalIgnoreCase) ||
                    order.SelectNodes("product[not(@confirmed='Y')]").Count == 0)
                {
                    continue;
                }
                XmlElement item = aContext.Reply.Add(parent, aKind, null);
                aContext.Reply.Add(item, "id", order.GetAttribute("id"));
                aContext.Reply.Add(item, "ooref", order.GetAttribute("ooref"));
                XmlElement products = aContext.Reply.Add(item, "products", null);
                foreach (XmlElement line in order.SelectNodes("product[not(@confirmed='Y')]"))
                {
                    XmlElement product = aContext.Reply.Add(products, "product", null);
                    aContext.Reply.Add(product, "lineno", line.GetAttribute("lineno"));
                    aContext.Reply.Add(product, "code", line.GetAttribute("code"));
                    aContext.Reply.Add(product, "qty", line.GetAttribute("qty"));
                }
            }
        }

        /// <summary>
        /// RECEIPT|CONFIRM, RETURN|CONFIRM and WRITEOFF|CONFIRM: each item names the line (id,
        /// lineno) the user has received or sent back; the line is marked confirmed.
        /// </summary>
        private void OOStockConfirmLines(TRequestContext aContext, string aKind)
        {
            if (aContext.Request.Data == null)
            {
                return;
            }
            foreach (XmlElement item in aContext.Request.Data.SelectNodes("items/item"))
            {
                string id = item.SelectSingleNode("id") == null ? "" : item.SelectSingleNode("id").InnerText;
                string lineNo = item.SelectSingleNode("lineno") == null ? "" : item.SelectSingleNode("lineno").InnerText;
                foreach (XmlElement line in m_store.Stock.SelectNodes("oostock/" + aKind + "/product"))
                {
                    if (((XmlElement)line.ParentNode).GetAttribute("id") == id && line.GetAttribute("lineno") == lineNo)
                    {
                        line.SetAttribute("confirmed", "Y");
                    }
                }
            }
        }

        /// <summary>
        /// One Office Stock lines (items/item with code and qty) change the user's levels by
        /// aSign times the quantity.
        /// </summary>
        private void OOStockChange(TRequestContext aContext, int aSign)
        {
            if (aContext.Request.Data != null)
            {
                foreach (XmlElement item in aContext.Request.Data.SelectNodes("items/item"))
                {
                    XmlNode code = item.SelectSingleNode("code");
                    XmlNode qty = item.SelectSingleNode("qty");
                    if (code != null && qty != null)
                    {
                        AddToLevel(LocationOf(aContext.User), code.InnerText, aSign * Qty(qty.InnerText));
                    }
                }
            }
            m_store.Record("oostock", aContext.Request, aContext.Request.Data);
            m_store.Save("stock");
        }

        /// <summary>
        /// OOSTOCK|AVAILABILITY|REQUEST, code and qty: the other users who hold the item.
        /// </summary>
        private void OOStockAvailabilityRequest(TRequestContext aContext)
        {
            m_store.Record("oostockrequest", aContext.Request, aContext.Request.Data);
            string code = aContext.Request.DataValue("code", "");
            XmlElement users = aContext.Reply.Add(null, "users", null);
            foreach (XmlElement user in m_store.Users.SelectNodes("user"))
            {
                double held = LevelQty(LocationOf(user), code);
                if (user == aContext.User || held <= 0)
                {
                    continue;
                }
                XmlElement item = aContext.Reply.Add(users, "user", null);
                aContext.Reply.Add(item, "userid", user.GetAttribute("id"));
                aContext.Reply.Add(item, "code", code);
                aContext.Reply.Add(item, "availableqty", held.ToString(CultureInfo.InvariantCulture));
                aContext.Reply.Add(item, "distance", "0");
            }
        }

        /// <summary>
        /// OOSTOCK|AVAILABILITY|TRANSFER (servers before 1.1.5.34): the user has picked up the stock
        /// from userid in person; it moves between the vans and waits to be told to the giver.
        /// </summary>
        private void OOStockTransfer(TRequestContext aContext)
        {
            XmlElement donor = m_store.GetUser(aContext.Request.DataValue("userid", ""));
            MoveStock(donor == null ? "" : LocationOf(donor), LocationOf(aContext.User), aContext.Request.DataValue("code", ""), Qty(aContext.Request.DataValue("qty", "0")));
            XmlElement transfer = (XmlElement)Child(m_store.Stock, "transfers").AppendChild(m_store.Stock.OwnerDocument.CreateElement("transfer"));
            transfer.SetAttribute("donor", donor == null ? "" : donor.GetAttribute("id"));
            transfer.SetAttribute("recipient", aContext.UserID);
            transfer.SetAttribute("code", aContext.Request.DataValue("code", ""));
            transfer.SetAttribute("qty", aContext.Request.DataValue("qty", "0"));
            transfer.SetAttribute("status", "taken");
            transfer.SetAttribute("dt", TConnectReply.FormatDT(DateTime.Now));
            RecordAndAcknowledge(aContext, "oostocktransfer");
            m_store.Save("stock");
        }

        /// <summary>
        /// OOSTOCK|AVAILABILITY|DONATE: offers stock to another user; the reply names the
        /// transfer and when the offer lapses.
        /// </summary>
        private void OOStockDonate(TRequestContext aContext)
        {
            string recipient = aContext.Request.DataValue("userid", "");
            if (m_store.GetUser(recipient) == null)
            {
                aContext.Reply.NotOK(TRespondCode.THERE_IS_NO_USER, "There is no user " + recipient);
                return;
            }
            XmlElement transfers = Child(m_store.Stock, "transfers");
            XmlElement transfer = m_store.Stock.OwnerDocument.CreateElement("transfer");
            transfer.SetAttribute("id", m_store.NextID(m_store.Stock, "nexttransferid", 1).ToString());
            transfer.SetAttribute("donor", aContext.UserID);
            transfer.SetAttribute("recipient", recipient.ToLower());
            transfer.SetAttribute("code", aContext.Request.DataValue("code", ""));
            transfer.SetAttribute("qty", aContext.Request.DataValue("qty", "0"));
            transfer.SetAttribute("description", aContext.Request.DataValue("description", ""));
            transfer.SetAttribute("status", "offered");
            transfer.SetAttribute("dt", TConnectReply.FormatDT(DateTime.Now));
            // The offer lapses after the company's transfer offer time (minutes, default 10).
            XmlNode minutes = m_store.Company.SelectSingleNode("transferofferminutes");
            int offerMinutes;
            if (minutes == null || !int.TryParse(minutes.InnerText, out offerMinutes))
            {
                offerMinutes = 10;
            }
            transfer.SetAttribute("timeout", TConnectReply.FormatDT(DateTime.Now.AddMinutes(offerMinutes)));
            transfers.AppendChild(transfer);
            m_store.Save("stock");
            aContext.Reply.Add(null, "id", transfer.GetAttribute("id"));
            aContext.Reply.Add(null, "timeout", transfer.GetAttribute("timeout"));
        }

        /// <summary>
        /// transferdata of a RECEIPT|REQUEST reply: the offer standing for the user (receive), and,
        /// once each, the donor's offer received (donated) and the recipient's offer withdrawn
        /// (aborted); and, once, the stock taken from the user in person (transfers).
        /// </summary>
        private void AddTransferData(TRequestContext aContext)
        {
            XmlElement data = aContext.Reply.Add(null, "transferdata", null);
            XmlElement taken = aContext.Reply.Add(null, "transfers", null);
            string now = TConnectReply.FormatDT(DateTime.Now);
            foreach (XmlElement transfer in m_store.Stock.SelectNodes("transfers/transfer"))
            {
                bool recipient = string.Equals(transfer.GetAttribute("recipient"), aContext.UserID, StringComparison.OrdinalIgnoreCase);
                bool donor = string.Equals(transfer.GetAttribute("donor"), aContext.UserID, StringComparison.OrdinalIgnoreCase);
                string status = transfer.GetAttribute("status");
                if (recipient && status == "offered" && string.CompareOrdinal(transfer.GetAttribute("timeout"), now) > 0 && data.SelectSingleNode("receive") == null)
                {
                    XmlElement receive = aContext.Reply.Add(data, "receive", null);
                    XmlElement from = m_store.GetUser(transfer.GetAttribute("donor"));
                    aContext.Reply.Add(receive, "fromlocation", from == null ? transfer.GetAttribute("donor") : from.GetAttribute("fullname"));
                    AddTransferItem(aContext.Reply, receive, transfer);
                    aContext.Reply.Add(receive, "timeout", transfer.GetAttribute("timeout"));
                    aContext.Reply.Add(receive, "id", transfer.GetAttribute("id"));
                }
                else if (donor && status == "received" && transfer.GetAttribute("donornotified") != "Y" && data.SelectSingleNode("donated") == null)
                {
                    AddTransferItem(aContext.Reply, aContext.Reply.Add(data, "donated", null), transfer);
                    transfer.SetAttribute("donornotified", "Y");
                }
                else if (recipient && status == "aborted" && transfer.GetAttribute("recipientnotified") != "Y" && data.SelectSingleNode("aborted") == null)
                {
                    AddTransferItem(aContext.Reply, aContext.Reply.Add(data, "aborted", null), transfer);
                    transfer.SetAttribute("recipientnotified", "Y");
                }
                else if (donor && status == "taken" && transfer.GetAttribute("donornotified") != "Y")
                {
                    AddTransferItem(aContext.Reply, aContext.Reply.Add(taken, "transfer", null), transfer);
                    transfer.SetAttribute("donornotified", "Y");
                }
            }
            m_store.Save("stock");
        }

        private static void AddTransferItem(TConnectReply aReply, XmlElement aParent, XmlElement aTransfer)
        {
            aReply.Add(aParent, "description", aTransfer.GetAttribute("description"));
            aReply.Add(aParent, "code", aTransfer.GetAttribute("code"));
            aReply.Add(aParent, "qty", aTransfer.GetAttribute("qty"));
        }

        private XmlElement Transfer(string aID)
        {
            return (XmlElement)m_store.Stock.SelectSingleNode("transfers/transfer[@id='" + aID.Replace("'", "") + "']");
        }

        /// <summary>
        /// OOSTOCK|AVAILABILITY|ABORT: the donor withdraws the offer.
        /// </summary>
        private void OOStockAbort(TRequestContext aContext)
        {
            XmlElement transfer = Transfer(aContext.Request.DataValue("id", ""));
            if (transfer == null || transfer.GetAttribute("status") != "offered")
            {
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "No open transfer " + aContext.Request.DataValue("id", ""));
                return;
            }
            transfer.SetAttribute("status", "aborted");
            m_store.Save("stock");
        }

        /// <summary>
        /// OOSTOCK|AVAILABILITY|RECEIVED: the recipient has the stock; it moves between the vans.
        /// </summary>
        private void OOStockReceived(TRequestContext aContext)
        {
            XmlElement transfer = Transfer(aContext.Request.DataValue("id", ""));
            if (transfer == null || transfer.GetAttribute("status") != "offered")
            {
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "No open transfer " + aContext.Request.DataValue("id", ""));
                return;
            }
            XmlElement donor = m_store.GetUser(transfer.GetAttribute("donor"));
            MoveStock(donor == null ? "" : LocationOf(donor), LocationOf(aContext.User), transfer.GetAttribute("code"), Qty(transfer.GetAttribute("qty")));
            transfer.SetAttribute("status", "received");
            transfer.SetAttribute("receiveddt", TConnectReply.FormatDT(DateTime.Now));
            m_store.Save("stock");
        }

        #endregion
    }
}
