/*
 * Holds one GPS fix and writes it to, or reads it from, a "gps" XML element with la, lo and dt
 * children. Coordinates are written with six decimals in invariant culture (51.5 becomes
 * "51.500000") and ReadDT to the second. ReadDTInternal is not written, so it is lost after a
 * round trip.
 */
using System;
using System.Globalization;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common.GPS
{
    public class TGPSReading
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        private DateTime m_ReadDT;
        public DateTime ReadDT
        {
            get { return m_ReadDT; }
            set { m_ReadDT = value; }
        }

        private DateTime m_ReadDTInternal;
        public DateTime ReadDTInternal
        {
            get { return m_ReadDTInternal; }
            set { m_ReadDTInternal = value; }
        }

        /// <summary>
        /// Creates the "gps" element, fills it with the overload below and returns it without
        /// attaching it to the document.
        /// </summary>
        public XmlElement SaveXML(XmlDocument doc)
        {
            XmlElement rootElement = doc.CreateElement("gps");
            SaveXML(doc, rootElement);
            return rootElement;
        }

        /// <summary>
        /// Appends to an existing element, so calling it twice on the same element produces
        /// repeated children.
        /// </summary>
        public void SaveXML(XmlDocument doc, XmlElement eGPS)
        {
            XmlElement eLatitude = doc.CreateElement("la");
            XmlElement eLongitude = doc.CreateElement("lo");
            XmlElement eReadDateTime = doc.CreateElement("dt");

            eLatitude.InnerText = this.Latitude.ToString("0.000000",CultureInfo.InvariantCulture);
            eLongitude.InnerText = this.Longitude.ToString("0.000000",CultureInfo.InvariantCulture);
            // Invariant culture keeps a colon as the time separator whatever the device locale.
            eReadDateTime.InnerText = ReadDT.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

            eGPS.AppendChild(eLatitude);
            eGPS.AppendChild(eLongitude);
            eGPS.AppendChild(eReadDateTime);
        }

        /// <summary>
        /// Reads only direct children, and a missing child leaves that property unchanged. A
        /// conversion failure raises alert 6606 and keeps the values set before it.
        /// </summary>
        public void LoadXML(XmlNode nGPS)
        {
            try
            {
                XmlNode eField = XMLFuncs.FindNodeNonRecursive("la", nGPS);
                if (eField != null)
                {
                    this.Latitude = TConverting.ToDouble(eField.InnerText);
                }

                eField = XMLFuncs.FindNodeNonRecursive("lo", nGPS);
                if (eField != null)
                {
                    this.Longitude = TConverting.ToDouble(eField.InnerText);
                }
                eField = XMLFuncs.FindNodeNonRecursive("dt", nGPS);
                if (eField != null)
                {
                    this.ReadDT = TConverting.ToDateTime(eField.InnerText);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6606, "A problem occurred loading a gps reading from XML", ex);
            }
        }

    }
}
