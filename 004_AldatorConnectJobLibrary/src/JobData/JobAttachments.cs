/*
 * AttachmentList is a List<Attachment> with helpers that filter by the SendToServer flag, remove
 * an item by file name, delete local files for items not flagged for sending, and write or read an
 * "attachments" XML element. Each Attachment holds a file name that is resolved against
 * AttachmentsFolder_ when files are deleted, together with notes, flags, a timestamp and an
 * optional GPS reading. It serialises itself as an "attachment" element with one child per value,
 * and LoadXML matches those children by lower-cased name. Booleans are written as "Y"/"N" and read
 * back through ToBoolean. The thumbnail bitmaps are released in the finalizer.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;

using Android.Graphics;

using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    public class AttachmentList : List<Attachment>
    {
        public AttachmentList()
        { }

        public AttachmentList(IEnumerable<Attachment> seed) : base(seed)
        {
        }

        public void RemoveAttachmentsNotAddedOnHH()
        {
            // The loop walks backwards so that RemoveAt does not shift the positions of items
            // still to be visited.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                //remove if any not already sent to server
                if (!this[i].SendToServer)
                {
                    // The path is built before RemoveAt, because afterwards this[i] refers to a
                    // different item or is out of range.
                    var fileName = TSetupBase.Dirs.AttachmentsFolder_ + this[i].FileName;
                    // The item leaves the list even when no file exists on disk for it.
                    this.RemoveAt(i);
                    if( File.Exists(fileName))
                    {
                        IOFuncs.DeleteFileSafe(fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Save the attachments to the task passed in
        /// </summary>
        public XmlElement SaveXML(XmlDocument doc, bool jobDoneClicked)
        {
            XmlElement eAttachments;

            // The element is created by doc but not attached to it. The caller must append the
            // returned element.
            eAttachments = doc.CreateElement("attachments");

            // the rest of the attachments
            foreach (var attachment in this)
            {
                //error occures when user takes a snapshot and clicks "Done" without
                //saving template to get control name 
                //was adding control names to signatures when none exist.
                //now signatures are not added with base attachments anymore
                if (jobDoneClicked && attachment.ControlName != "base")
                {
                    continue;
                }
                var eAttachment = attachment.SaveXML(doc);
                eAttachments.AppendChild(eAttachment);
            }

            return eAttachments;
        }
        
        /// <summary>
        /// Load saved attachments from last job.xml
        /// </summary>
        public void LoadXML(XmlNode eAttachments)
        {
            // Each child node becomes a new attachment, appended in document order. Existing items
            // are kept, so loading the same node twice doubles the list.
            foreach (XmlNode node in eAttachments.ChildNodes)
            {
                var attachment = new Attachment();
                // The attachment is added before it is filled, so if LoadXML throws, a partly
                // loaded item stays in the list.
                this.Add(attachment);
                attachment.LoadXML(node);
            }
        }

        public void RemoveByFileName(string aFIleName)
        {
            // Changing the list inside foreach is allowed here only because the method returns
            // immediately afterwards. Only the first match is removed, and the file on disk is
            // left in place.
            foreach (var attachment in this)
            {
                if (attachment.FileName == aFIleName)
                {
                    this.Remove(attachment);
                    return ;
                }
            }
        }

        public List<string> GetFilesList()
        {
            // All file names are returned in list order, whatever the SendToServer flag says.
            var result = new List<string>();
            foreach (var attachment in this)
            {
                result.Add(attachment.FileName);
            }
            return result;
        }

        public List<Attachment> GetAttachmentsToSendToServer()
        {
            // The result is a new list, but it holds the same Attachment objects, so changes to
            // them show up in this list too.
            var result = new List<Attachment>();
            foreach (var attachment in this)
            {
                if (attachment.SendToServer)
                {
                    result.Add(attachment);
                }
            }
            return result;
        }
        
        /// <summary>
        /// used to delete attachments we don't need
        /// </summary>
        public List<string> GetFilesNotToSendToServer()
        {
            // This is the complement of GetAttachmentsToSendToServer, but it returns names rather
            // than objects.
            var result = new List<string>();
            foreach (var attachment in this)
            {
                if (!attachment.SendToServer)
                {
                    result.Add(attachment.FileName);
                }
            }
            return result;
        }
    }

    public class Attachment
    {
        Bitmap m_thumbnailImageLandscape;
        Bitmap m_thumbnailImagePortrait;

        private string m_fileName = "";
        private string m_fileNotes = "";
        private string m_controlName = "";
        private string m_parentItem = "";
        /// <summary>
        /// New attachments are marked for sending and for display by default. The strings start
        /// empty, except NoSigReason, which starts null.
        /// </summary>
        private bool m_sendToServer = true;
        private bool m_displayInBaseListView = true;
        private DateTime m_dt;
        private TGPSReading m_gpsReading;
        bool m_isSketch;
        bool m_isSignature;
        string m_noSigReason;
        int m_serverFileId;
  
        public Attachment()
        { }

        /// <summary>
        /// The argument is stored unchanged as FileName.
        /// </summary>
        public Attachment( string aFullFileName )
        {
            m_fileName = aFullFileName;
        }

        /// <summary>
        /// The finalizer runs during garbage collection. All failures are caught and sent as a
        /// minor alert, so none escape the finalizer.
        /// </summary>
        ~Attachment()
        {
            try
            {
                Log.WriteLog("Attachment disposed", ELogType.Debugging);
                DisposeOfBitmap(ThumbnailImageLandscape);
                DisposeOfBitmap(ThumbnailImagePortrait);
                // The properties are cleared after both bitmaps have been released.
                ThumbnailImageLandscape = null;
                ThumbnailImagePortrait = null;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6329, "A problem occurred disposing of an attachment", ex, EAlertPriority.Minor);
            }
        }

        private void DisposeOfBitmap(Bitmap bMap)
        {
            if (bMap != null)
            {
                // Recycle and Dispose sit in separate try blocks, so Dispose is still attempted
                // when Recycle throws. A bitmap that is already recycled is not recycled again.
                try
                {
                    if (!bMap.IsRecycled)
                        bMap.Recycle();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("A problem occurred recycling an attachment", ELogType.System);
                    Log.WriteErrorLog(ex);
                }

                try
                {
                    bMap.Dispose();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("A problem occurred disposing of an attachment", ELogType.System);
                    Log.WriteErrorLog(ex);
                }
                bMap = null;
            }
        }

        public Bitmap ThumbnailImageLandscape
        {
            get {
                return m_thumbnailImageLandscape;
            }

            set {
                m_thumbnailImageLandscape = value;
            }
        }
 
        public Bitmap ThumbnailImagePortrait
        {
            get {
                return m_thumbnailImagePortrait;
            }

            set {
                m_thumbnailImagePortrait = value;
            }
        }

        public string FileName {
            
            get {
                return m_fileName ;
            }

            set {
                m_fileName = value;
            }
        }
        /// <summary>
        /// when added to server the sub dir /attachments is used
        /// </summary>
        public string FileNameWithoutDir {

            get {
                // Only '/' counts as a separator. "photos/a.jpg" gives "a.jpg", and a name without
                // a slash is returned whole.
                if (FileName.Contains("/"))
                {
                    return FileName.Substring(FileName.LastIndexOf("/") + 1);
                }
                return FileName;
            }
        }
       
        public string FileNotes {
        
            get {
                return m_fileNotes ;
            }

            set {
                m_fileNotes = value;
            }
        }
        
        public DateTime DT {
            get {
                return m_dt;
            }

            set {
                m_dt = value;
            }
        }

        public TGPSReading GPSReading
        {
            get {
                return m_gpsReading;
            }

            set {
                m_gpsReading = value;
            }
        }
        public string ControlName
        {
            get {
                return m_controlName;
            }

            set {
                m_controlName = value;
            }
        }
        public string ParentItem
        {
            get {
                return m_parentItem;
            }

            set {
                m_parentItem = value;
            }
        }

        public bool SendToServer
        {
            get {
                return m_sendToServer;
            }

            set {
                m_sendToServer = value;
            }
        }

        public bool IsSketch
        {
            get {
                return m_isSketch;
            }

            set {
                m_isSketch = value;
            }
        }

        public bool IsSignature
        {
            get {
                return m_isSignature;
            }

            set {
                m_isSignature = value;
            }
        }

        public string NoSigReason
        {
            get {
                return m_noSigReason;
            }

            set {
                m_noSigReason = value;
            }
        }

        public bool DisplayInBaseListView
        {
            get {
                return m_displayInBaseListView;
            }

            set {
                m_displayInBaseListView = value;
            }
        }

        public int ServerFileId
        {
            get {
                return m_serverFileId;
            }

            set {
                m_serverFileId = value;
            }
        }

        public override string ToString()
        {
            return "Attachment: File Name = " + FileName + ", Notes = " + FileNotes;
        }

        /// <summary>
        /// save this single attachment
        /// </summary>
        public XmlElement SaveXML(XmlDocument doc) 
        {
          
            XmlElement eAttachment, eAttachmentFile, eAttachmentNotes, eGPS;
            XmlElement eSendToServer, eControlName, eParentItem;
            XmlElement eIsSketch, eIsSignature, esNoSigReason, eDisplayInBaseListView,eDT;
            
            eAttachment = doc.CreateElement("attachment");

            eAttachmentFile = doc.CreateElement("filename");
            eAttachmentNotes = doc.CreateElement("filenotes");

            eSendToServer = doc.CreateElement("sendtoserver");
            eControlName = doc.CreateElement("controlname");
            eParentItem = doc.CreateElement("parentitem");
            eIsSketch = doc.CreateElement("issketch");
            eIsSignature = doc.CreateElement("issignature");
            esNoSigReason = doc.CreateElement("nosigreason");
            eDisplayInBaseListView = doc.CreateElement("display");
            eDT = doc.CreateElement("dt");
            
            eAttachmentFile.InnerText = this.m_fileName;
            eAttachmentNotes.InnerText = this.FileNotes;
            // Flags are stored as "Y"/"N" and read back through ToBoolean in LoadXML.
            eSendToServer.InnerText = this.SendToServer ? "Y" : "N";
            eControlName.InnerText = this.ControlName;
            eParentItem.InnerText = this.ParentItem;
            eIsSketch.InnerText = this.IsSketch ? "Y" : "N";
            eIsSignature.InnerText = this.IsSignature ? "Y" : "N";
            // A null reason is written as an empty string, so after a reload it becomes "" rather
            // than null.
            esNoSigReason.InnerText = this.NoSigReason == null ? "" : this.NoSigReason;
            eDisplayInBaseListView.InnerText = this.DisplayInBaseListView ? "Y" : "N";
            // The date uses a sortable pattern. An unset DT writes "0001-01-01T00:00:00".
            eDT.InnerText = this.DT.ToString("yyyy-MM-ddTHH:mm:ss");
            
            eAttachment.AppendChild(eAttachmentFile);
            eAttachment.AppendChild(eAttachmentNotes);
            eAttachment.AppendChild(eSendToServer);
            eAttachment.AppendChild(eControlName);
            eAttachment.AppendChild(eParentItem);
            eAttachment.AppendChild(eIsSketch);
            eAttachment.AppendChild(eIsSignature);
            eAttachment.AppendChild(esNoSigReason);
            eAttachment.AppendChild(eDisplayInBaseListView );
            eAttachment.AppendChild(eDT);

            // The GPS element is written only when a reading exists. Its tag is "GPS", which
            // LoadXML matches after lower-casing it to "gps".
            if(this.GPSReading != null) {
                eGPS = doc.CreateElement("GPS");
                this.GPSReading.SaveXML(doc, eGPS);
                eAttachment.AppendChild (eGPS);
            }
            
            return eAttachment;
        }

        /// <summary>
        /// Load this single control
        /// </summary>
        public void LoadXML(XmlNode eAttachment )
        {
            foreach (XmlNode node in eAttachment.ChildNodes)
            {
                // Names are lower-cased before matching. Unknown children are ignored, and missing
                // ones leave the constructor defaults in place.
                switch (node.Name.ToLower())
                {
                    case "filename":
                        this.FileName = node.InnerText;
                        break;
                    case "filenotes":
                        this.FileNotes = node.InnerText;
                        break;
                    case "sendtoserver":
                        this.SendToServer = node.InnerText.ToBoolean();
                        break;
                    case "controlname":
                        this.ControlName = node.InnerText;
                        break;
                    case "parentitem":
                        this.ParentItem = node.InnerText;
                        break;
                    case "issketch":
                        this.IsSketch = node.InnerText.ToBoolean();
                        break;
                    case "issignature":
                        this.IsSignature = node.InnerText.ToBoolean();
                        break;
                    case "nosigreason":
                        this.NoSigReason = node.InnerText;
                        break;
                    case "display":
                        this.DisplayInBaseListView = node.InnerText.ToBoolean();
                        break;
                    case "dt":
                        DT = node.InnerText.ToDateTime();
                        break;
                    case "gps":
                        // A fresh reading is created before loading, so a GPS value from an
                        // earlier load is replaced, not merged.
                        this.GPSReading = new TGPSReading();
                        this.GPSReading.LoadXML(node);
                        break;
                }
            }
        }

        /// <summary>
        /// for example .jpg, .png, .mp3, .3gp
        /// </summary>
        public string GetExtension()
        {
            // The text from the last dot onwards is returned, dot included. "img.v2.JPG" gives
            // ".JPG", and a name with no dot gives "".
            int idx = this.FileName.LastIndexOf(".");

            if (idx == -1)
                return "";

            return this.FileName.Substring(idx);
        }
        /// <summary>
        /// delete the file from the disk
        /// </summary>
        public void DeleteFile()
        {
            var fileName = TSetupBase.Dirs.AttachmentsFolder_ + 
                      FileName ;

            // The existence check skips missing files. Any exception thrown by File.Delete itself
            // propagates to the caller.
            if ( File.Exists(fileName)) 
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// return true if this is an image based on the file extension
        /// </summary>
        public bool IsImage() 
        {
            // The extension is lower-cased first, so ".JPG" counts. Only .jpg, .png and .bmp are
            // treated as images.
            string ext = this.GetExtension().ToLower();
            return ext == ".jpg" || ext == ".png" || ext == ".bmp";
        }
    }
}
