/*
 * Holds one signature taken for a job. That is either a picture, with its file name, time and
 * optional image bytes, or a reason none was given, plus the signer's name, signee and signing
 * time. SaveXML builds a signature element from these values, and LoadXML reads the same shape
 * back, matching element and attribute names without regard to case. Whether NoSignatureReason is
 * null decides which of the two branches is written. MinutesSignedFor uses -1 to mean unset.
 */
using System;
using System.Linq;
using System.Xml;
using Aldator.Connect.Common;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    public class Signature
    {
        private string m_FileName = "";
        private string m_PersonsName = "";
        private string m_Signee = "";

        /// <summary>
        /// -1 marks no value; SaveXML writes minssignedfor only for values above -1.
        /// </summary>
        private int m_minutesSignedFor = -1;

        private DateTime m_DtPicture;

        public DateTime DtPicture
        {
            get { return m_DtPicture; }
            set { m_DtPicture = value; }
        }

        private DateTime m_DtSignature;

        public DateTime DtSignature
        {
            get { return m_DtSignature; }
            set { m_DtSignature = value; }
        }

        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        public string PersonsName
        {
            get { return m_PersonsName; }
            set { m_PersonsName = value; }
        }

        public string Signee
        {
            get { return m_Signee; }
            set { m_Signee = value; }
        }



        private byte[] m_BitmapSignature;
        public byte[] BitmapSignature
        {
            get { return m_BitmapSignature; }
            set { m_BitmapSignature = value; }
        }

        private Reason m_NoSignatureReason;
        public Reason NoSignatureReason
        {
            get { return m_NoSignatureReason; }
            set { m_NoSignatureReason = value; }
        }
        public int MinutesSignedFor
        {
            get { return m_minutesSignedFor; }
            set { m_minutesSignedFor = value; }
        }


        public override string ToString()
        {
            // DtPicture is shown as day, abbreviated month name, year and 24-hour time; the month
            // name follows the current culture.
            return "Signee = " + Signee + ", person = " + PersonsName + ", datetime = " + DtPicture.ToString("dd/MMM/yyyy HH:mm") + ", filename = " + FileName;
        }

        public XmlElement SaveXML(XmlDocument doc)
        {
            XmlElement elementSignature = doc.CreateElement("signature");

            try
            {

                XmlElement elementPersonsName = doc.CreateElement("name");
                XmlElement elementDateTime = doc.CreateElement("dt");
                XmlElement elementInitials = doc.CreateElement("signee");

                elementPersonsName.InnerText = PersonsName;
                // The format has no fractional seconds and no offset, so a round trip through
                // LoadXML loses anything below a second.
                elementDateTime.InnerText = DtSignature.ToString("yyyy-MM-ddTHH:mm:ss");
                elementInitials.InnerText = Signee;

                // A null reason means a real signature, so only the picture is written. A set
                // reason writes only the reason, and FileName, DtPicture and BitmapSignature are
                // left out.
                if (NoSignatureReason == null)
                {
                    XmlElement elementPicture = doc.CreateElement("picture");

                    XmlAttribute attrFileName = doc.CreateAttribute("filename");
                    XmlAttribute attrDateTime = doc.CreateAttribute("dt");

                    attrFileName.Value = FileName;
                    attrDateTime.Value = DtPicture.ToString("yyyy-MM-ddTHH:mm:ss");

                    elementPicture.Attributes.Append(attrFileName);
                    elementPicture.Attributes.Append(attrDateTime);

                    if (BitmapSignature != null)
                    {
                        // The image bytes are stored as Base64 inside a CDATA section; LoadXML
                        // decodes the picture's first child back to bytes.
                        XmlCDataSection imageCData = doc.CreateCDataSection(Convert.ToBase64String(BitmapSignature));
                        elementPicture.AppendChild(imageCData);
                    }

                    elementSignature.AppendChild(elementPicture);
                }
                else
                {
                    XmlElement elementReason = doc.CreateElement("reason");
                    XmlAttribute attrReasonId = doc.CreateAttribute("id");
                    elementReason.InnerText = NoSignatureReason.ReasonDesc;
                    attrReasonId.Value = NoSignatureReason.ReasonCode;
                    elementReason.Attributes.Append(attrReasonId);
                    elementSignature.AppendChild(elementReason);

                }

                if (MinutesSignedFor > -1)
                {
                    XmlElement elementMinsSignedFor = doc.CreateElement("minssignedfor");
                    elementMinsSignedFor.InnerText = MinutesSignedFor.ToString();
                    elementSignature.AppendChild(elementMinsSignedFor);
                }
                // The name, dt and signee elements come after the picture or reason; LoadXML does
                // not depend on this order.
                elementSignature.AppendChild(elementPersonsName);
                elementSignature.AppendChild(elementDateTime);
                elementSignature.AppendChild(elementInitials);



            }
            catch (Exception ex)
            {
                // After an exception the partly built element is still returned, so callers may
                // get a signature element that lacks some children.
                AlertHandler.SendAlert(4480, "Error saving signature", ex, EAlertSeverity.ERROR);
            }

            return elementSignature;
        }

        public void LoadXML(XmlNode eSignature)
        {
            // Unknown child names are ignored, and a repeated name overwrites the earlier value.
            foreach (XmlNode n in eSignature.ChildNodes)
            {
                String strName = n.Name.ToLower();

                switch (strName)
                {
                    case "picture":

                        // load the attributes since we are now using attributes
                        foreach (XmlAttribute attr in n.Attributes)
                        {
                            String strAttrName = attr.Name.ToLower();
                            switch (strAttrName)
                            {
                                case "filename": FileName = attr.Value; break;
                                case "dt": DtPicture = attr.Value.ToDateTime();
                                    break;
                            }
                        }
                        // Only the first child is decoded; FromBase64String throws on invalid
                        // text, and nothing here catches it.
                        if (n.FirstChild != null)
                        {
                            byte[] arrBase64Decoded = Convert.FromBase64String(n.FirstChild.InnerText);
                            BitmapSignature = arrBase64Decoded;
                        }
                        break;
                    case "reason":
                        // Any reason element creates a Reason, even one with an empty description,
                        // which makes SaveXML write the reason branch next time.
                        NoSignatureReason = new Reason();
                        NoSignatureReason.ReasonDesc = n.InnerText;
                        foreach (XmlAttribute attr in n.Attributes)
                        {
                            String strAttrName = attr.Name.ToLower();
                            switch (strAttrName)
                            {
                                case "id":
                                    NoSignatureReason.ReasonCode = attr.Value;
                                    break;
                            }
                        }
                        break;
                    case "name": PersonsName = n.InnerText; break;
                    case "signee": Signee = n.InnerText; break;
                    case "dt": DtSignature = n.InnerText.ToDateTime(); break;
                    case "minssignedfor":
                        // The -1 passed to ToInt matches the unset marker that SaveXML checks.
                        MinutesSignedFor = n.InnerText.ToInt(-1);
                        break;



                }
            }
        }
    }
}
