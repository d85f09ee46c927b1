/*
 * Turns a list of ad hoc payment items into job XML and reads it back. SaveToJobXML adds an
 * "adhoc" element, tagged with a type attribute, to the job data. Under it sits a "parts" element,
 * and each AdHocPaymentItem writes its own "item" child there with one child element per field.
 * LoadFromXML gathers the "item" nodes under the element it is given and hands each one to
 * AdHocPaymentItem.LoadFromXML. That method copies whichever field elements are present and leaves
 * the rest at their defaults.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.Stock.OrderRequest
{
    public class AdHocPaymentItemList : List<AdHocPaymentItem>
    {
        //saving AdHocPaymentItemList to a job in xml format
        public void SaveToJobXML(XmlElement eJobData, XmlDocument doc)
        {
            // An empty list writes nothing, not even an empty "adhoc" element, so a job with no ad
            // hoc items has no adhoc section at all.
            if (this.Count == 0)
            {
                return;
            }

            XmlElement eAdHoc = doc.CreateElement("adhoc");
            eJobData.AppendChild(eAdHoc);

            XMLFuncs.WriteAttribute(doc, eAdHoc, "type", "adhocparts");

            XmlElement eParts = doc.CreateElement("parts");
            eAdHoc.AppendChild(eParts);

            // Items are written in list order, so a later load sees them in the same order.
            foreach (AdHocPaymentItem adHocItem in this)
            {
                adHocItem.SaveToXML(eParts, doc);
            }
        }

        //loading AdHocPaymentItemList from a job xml
        public static AdHocPaymentItemList LoadFromXML(XmlElement nDataField)
        {
            AdHocPaymentItemList toreturn = new AdHocPaymentItemList();
            
            // Each node found becomes one item, in the order FindNodes returns them. When there
            // are no "item" nodes, the result is an empty list, not null.
            List<XmlNode> items = XMLFuncs.FindNodes("item", nDataField);

            foreach (var item in items)
            {
                toreturn.Add(AdHocPaymentItem.LoadFromXML(item));
            }

            return toreturn;
        }
    }

    public class AdHocPaymentItem
    {
        public string Supplier { get; set; }
        public string Description { get; set; }
        public string PaymentMethod { get; set; }
        public float Cost { get; set; }
        public float Quantity { get; set; }
        public string ClientID { get; set; }
        public string PONumber { get; set; }
        public string Barcode { get; set; }

        // saving this item as an xml obejct
        public void SaveToXML(XmlElement parent, XmlDocument doc)
        {
            XmlElement eItem = XMLFuncs.AddNode(parent, doc, "item", "");

            XMLFuncs.AddNode(eItem, doc, "supplier", Supplier);
            XMLFuncs.AddNode(eItem, doc, "description", Description);
            XMLFuncs.AddNode(eItem, doc, "paymentmethod" , PaymentMethod);
            // Cost and Quantity are written with float.ToString(), which formats with the current
            // culture. LoadFromXML turns them back into numbers with TConverting.ToFloat.
            XMLFuncs.AddNode(eItem, doc, "cost" , Cost.ToString());
            XMLFuncs.AddNode(eItem, doc, "quantity" , Quantity.ToString());
            XMLFuncs.AddNode(eItem, doc, "clientid" , ClientID);
            XMLFuncs.AddNode(eItem, doc, "ponumber" , PONumber);
            XMLFuncs.AddNode(eItem, doc , "barcode", Barcode);
        }

        // loading this item from an xmlnode
        public static AdHocPaymentItem LoadFromXML(XmlNode dataNode)
        {
            AdHocPaymentItem toreturn = new AdHocPaymentItem();
            
            XmlNode temp;

            //supplier
            temp = XMLFuncs.FindNodeNonRecursive("supplier" , dataNode);
            // Every field is optional. A missing element leaves its property at the default: null
            // for the strings and 0 for Cost and Quantity.
            if (temp != null)
            {
                toreturn.Supplier = temp.InnerText;
            }

            //description
            temp = XMLFuncs.FindNodeNonRecursive("description", dataNode);
            if (temp != null)
            {
                toreturn.Description = temp.InnerText;
            }
            
            //paymentmethod
            temp = XMLFuncs.FindNodeNonRecursive("paymentmethod", dataNode);
            if (temp != null)
            {
                toreturn.PaymentMethod = temp.InnerText;
            }

            //cost
            temp = XMLFuncs.FindNodeNonRecursive("cost", dataNode);
            if (temp != null)
            {
                toreturn.Cost = TConverting.ToFloat(temp.InnerText);
            }

            //quantity
            temp = XMLFuncs.FindNodeNonRecursive("quantity", dataNode);
            if (temp != null)
            {
                toreturn.Quantity = TConverting.ToFloat(temp.InnerText);
            }

            //clientid
            temp = XMLFuncs.FindNodeNonRecursive("clientid", dataNode);
            if (temp != null)
            {
                toreturn.ClientID = temp.InnerText;
            }

            //ponumber
            temp = XMLFuncs.FindNodeNonRecursive("ponumber", dataNode);
            if (temp != null)
            {
                toreturn.PONumber = temp.InnerText;
            }

            //barcode
            temp = XMLFuncs.FindNodeNonRecursive("barcode", dataNode);
            if (temp != null)
            {
                toreturn.Barcode = temp.InnerText;
            }
            
            return toreturn;
        }
    }
}
