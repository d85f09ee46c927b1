using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Aldator.Connect.Common;
using Aldator.Common;
using Android.Widget;
using System.Xml;
using System.IO;

namespace Aldator.Connect.JobLibrary.JobData
{
    public class BarcodeControls : List<BarcodeControl>
    {
        

        public void Add(BarcodeControl ctrl)
        {

#if DEBUG
            if (GetControlFromName(ctrl.Name) != null)
                throw new Exception("Barcode control already exists");
#endif
            base.Add(ctrl);
        }

        public void AddItemFromJobXML(XmlElement xml)
        {
            BarcodeControl ctrl = new BarcodeControl(xml);
            Add(ctrl);
        }

        /// <summary>
        /// Write the barcode items in ctrl to the job's data element
        /// </summary>
        /// <param name="eJobData"></param>
        public void WriteToJobXML(XmlElement eJobData, XmlDocument doc)
        {
            // for each barcode field, write it to the job data.
            foreach (BarcodeControl ctrl in this)
            {
                ctrl.WriteToJobXML(eJobData, doc);
            }
        }

        public BarcodeControl GetControlFromName(string name)
        {
            return this.SingleOrDefault(n => n.Name == name);
        }

        /// <summary>
        /// NB the attachmentsToSend are not saved out to the database in this function. Call DatabaseJobs.SaveAttachments to do this
        /// </summary>
        /// <param name="attachmentsToSend"></param>
        public void AddAttachmentsToListToSendToServer(List<Attachment> attachmentsToSend)
        {
            Log.WriteLog("Adding barcode attachments to the list to send to the server", ELogType.BARCODING);
            Attachment att;
            foreach (BarcodeControl ctrl in this)
            {
                foreach (BarcodeItem item in ctrl.Items)
                {
                    if (item.Attachment != null && item.Attachment != "")
                    {
                        if (!File.Exists(item.AttachmentFullPath))
                            Log.WriteLog("Not sending attachment for barcode [" + item.Barcode + "] as it is not in the file system. Path is [" + item.Attachment + "]", ELogType.WARNING);
                        else
                        {
                            Log.WriteLog("Adding barcode attachment [" + item.Attachment + "] to the attachments to send to the server. Owning barcode: [" + item.Barcode + "]", ELogType.BARCODING);
                            att = new Attachment(item.AttachmentFullPath);
                            att.ControlName = ctrl.Name;
                            att.SendToServer = true;
                            attachmentsToSend.Add(att);
                        }
                    }
                }
            }
        }
    }


    public class BarcodeControl
    {
        public string Name { get; private set; } // name of the [barcodelist] edit control
        public BarcodeItemList Items { get; private set; } = new BarcodeItemList(); // list items

        public BarcodeControl(string name)
        {
            Name = name;
        }

        public BarcodeControl(XmlElement jobXml)
        {
            Name = jobXml.Name;
            LoadFromJobXML(jobXml);
        }

        public void WriteToJobXML(XmlElement eJobData, XmlDocument doc)
        {
            XmlElement eBarcode = doc.CreateElement(Name);
            eBarcode.SetAttribute("type", "", "barcodelist");
            eJobData.AppendChild(eBarcode);

            XmlElement eItems = XMLFuncs.AddNode(eBarcode, doc, "items");
            foreach (BarcodeItem item in this.Items)
            {
                item.WriteToJobXML(eItems, doc);
            }
        }

        public void LoadFromJobXML(XmlElement jobXml)
        {
            XmlNode nodeItems = XMLFuncs.FindNode("items", jobXml);
            if (nodeItems != null)
            {
                foreach (XmlNode nodeItem in XMLFuncs.FindNodesNonRecursive("item", nodeItems))
                {
                    BarcodeItem item = new BarcodeItem();
                    item.LoadFromJobXML(nodeItem);
                    this.Items.Add(item);
                }
            }
        }

        public int GetNextID()
        {
            if (this.Items.Count == 0)
                return 0;

            return this.Items.Select(i => i.ID).Max() + 1;


        }
    }
    public class BarcodeItemList : List<BarcodeItem>
    {
        /// <summary>
        /// Used to accumulate items based solely on their barcodes.
        /// </summary>
        /// <returns></returns>
        public BarcodeItemList Accumulate()
        {
            BarcodeItemList results = new BarcodeItemList();

            foreach (var item in this)
            {
                BarcodeItem foundItem = results.SingleOrDefault(i => i.Barcode == item.Barcode);
                if (foundItem == null)
                {
                    results.Add(new BarcodeItem { ThumbnailImage = item.ThumbnailImage, Barcode = item.Barcode, ID = item.ID, Count = item.Count, Note = item.Note, Attachment = item.Attachment });
                }
                else
                {
                    foundItem.Count++;
                }
            }
            return results;
        }
    }

    public class BarcodeItem
    {
        private Bitmap m_thumbnailImage;
        public Bitmap ThumbnailImage
        {
            get
            {
                return m_thumbnailImage;
            }
            set
            {
                m_thumbnailImage = value;
            }
        }

        private string m_barcode = "";

        private int m_id;

        public int ID
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }

        }

        private int m_count;

        private string m_note;

        private string m_attachment;

        public string Barcode
        {
            get
            {
                return m_barcode;
            }
            set
            {
                m_barcode = value;
            }
        }
        public int Count
        {
            get
            {
                return m_count;
            }
            set
            {
                m_count = value;
            }
        }
        public string Note
        {
            get
            {
                return m_note;
            }
            set
            {
                m_note = value;
            }
        }
        public string Attachment
        {
            get
            {
                return m_attachment;
            }
            set
            {
                m_attachment = value;
            }
        }
        public string AttachmentFullPath
        {
            get
            {
                return TSetupBase.Dirs.AttachmentsFolder_ + this.m_attachment;
            }
        }

        
        public void WriteToJobXML(XmlElement itemsEl, XmlDocument doc)
        {
            XmlElement eBarcode = XMLFuncs.AddNode(itemsEl, doc, "item");
            XMLFuncs.AddNode(eBarcode, doc, "barcode", this.Barcode);
            XMLFuncs.AddNode(eBarcode, doc, "count", this.Count.ToString());
            XMLFuncs.AddNode(eBarcode, doc, "attachment", this.Attachment);
            XMLFuncs.AddNode(eBarcode, doc, "atdescription", this.Note);
            XMLFuncs.AddNode(eBarcode, doc, "id", this.ID.ToString());
        }

        public void LoadFromJobXML(XmlNode itemEl)
        {
            XmlNode n = XMLFuncs.FindNodeNonRecursive("barcode", itemEl);
            if (n != null)
                this.Barcode = n.InnerText;

            n = XMLFuncs.FindNodeNonRecursive("count", itemEl);
            if (n != null)
                this.Count = n.InnerText.ToInt();

            n = XMLFuncs.FindNodeNonRecursive("attachment", itemEl);
            if (n != null)
                this.m_attachment = n.InnerText;

            n = XMLFuncs.FindNodeNonRecursive("atdescription", itemEl);
            if (n != null)
                this.Note = n.InnerText;

            n = XMLFuncs.FindNodeNonRecursive("id", itemEl);
            if (n != null)
                this.ID = n.InnerText.ToInt();
        }

    }
}
