// Stand-in for the back-office server's data operations: a DATAOPERATION|QUERY runs the app's
// SELECT on the back-office tables (built from the store), a DATAOPERATION|CUSTOMER look-up
// searches the company's customers and ADMIN|CUSTOMER|NEW adds one.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Aldator.ServerStandIn
{
    public partial class TRequestProcessor
    {
        private void RegisterData()
        {
            Register("dataoperation|query||", DataOperationQuery);
            Register("dataoperation|customer|alpha|", c => CustomerLookUp(c, "postcode"));
            Register("dataoperation|customer|organisation|", c => CustomerLookUp(c, "organisation"));
            Register("dataoperation|customer|customerid|", c => CustomerLookUp(c, "customerid"));
            Register("dataoperation|customer|street|", c => CustomerLookUp(c, "street"));
            Register("admin|customer|new|", AdminCustomerNew);
        }

        /// <summary>
        /// ADMIN|CUSTOMER|NEW: a customer added on the device (under its temporary id) joins the
        /// company's customers under a new id, which is the result text.
        /// </summary>
        private void AdminCustomerNew(TRequestContext aContext)
        {
            XmlNode sent = aContext.Request.Data == null ? null : aContext.Request.Data.SelectSingleNode("customer");
            if (sent == null)
            {
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "ADMIN|CUSTOMER|NEW carries no customer");
                return;
            }
            XmlElement customers = Child(m_store.Company, "customers");
            XmlElement customer = m_store.Company.OwnerDocument.CreateElement("customer");
            string id = "C" + m_store.NextID(customers, "nextid", 200);
            customer.SetAttribute("customerid", id);
            foreach (XmlNode field in sent.ChildNodes)
            {
                if (field is XmlElement && field.Name != "customerid" && field.Name != "gps")
                {
                    customer.SetAttribute(field.Name, field.InnerText);
                }
            }
            XmlNode deviceID = sent.SelectSingleNode("customerid");
            customer.SetAttribute("deviceid", deviceID == null ? "" : deviceID.InnerText);
            customer.SetAttribute("addedby", aContext.UserID);
            customers.AppendChild(customer);
            m_store.Save("company");
            aContext.Reply.Result = id;
        }

        /// <summary>
        /// DATAOPERATION|QUERY: &lt;query&gt;&lt;sql/&gt;&lt;dbtype/&gt; runs on the "connect" database;
        /// the rows come back as &lt;results&gt;&lt;row&gt;&lt;column&gt;value...
        /// </summary>
        private void DataOperationQuery(TRequestContext aContext)
        {
            string sql = aContext.Request.DataValue("sql", "");
            string database = aContext.Request.DataValue("dbtype", "connect");
            if (database.ToLower() != "connect")
            {
                aContext.Reply.NotOK(13, "There is no company database " + database);
                return;
            }
            try
            {
                AddQueryResults(aContext.Reply, aContext.Reply.Data, sql);
            }
            catch (Exception ex)
            {
                // A query the server cannot run is answered, so the app's queue moves on.
                aContext.Reply.Data.RemoveAll();
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "The query could not be run: " + ex.Message);
            }
        }

        /// <summary>
        /// DATAOPERATION|CUSTOMER|..., reference = the text searched for (the app sends it upper
        /// case); the matching customers as &lt;customer&gt; elements.
        /// </summary>
        private void CustomerLookUp(TRequestContext aContext, string aField)
        {
            string text = aContext.Request.Reference.Trim().ToLower();
            foreach (XmlElement customer in m_store.Company.SelectNodes("customers/customer"))
            {
                string value;
                switch (aField)
                {
                    case "organisation":
                        value = customer.GetAttribute("organisation") + " " + customer.GetAttribute("surname");
                        break;
                    case "street":
                        value = customer.GetAttribute("property") + " " + customer.GetAttribute("street");
                        break;
                    default:
                        value = customer.GetAttribute(aField);
                        break;
                }
                if (text == "" || !value.ToLower().Replace(" ", "").Contains(text.Replace(" ", "")))
                {
                    continue;
                }
                XmlElement item = aContext.Reply.Add(null, "customer", null);
                foreach (string name in new[] { "customerid", "initials", "surname", "letters", "organisation", "property", "street",
                                                "locality", "town", "county", "postcode", "telephone", "worktelephone", "mobile", "fax", "email", "gps" })
                {
                    aContext.Reply.Add(item, name, customer.GetAttribute(name));
                }
            }
        }
    }
}
