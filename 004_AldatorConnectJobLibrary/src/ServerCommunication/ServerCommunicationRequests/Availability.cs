/*
 * Builds the AVAILABILITY MODIFY request that asks for an availability period to be added or
 * removed. The constructor used decides the action: AddAvailabilityData gives an add and an
 * existing availability gives a remove. CreateMessageData writes the action, the type and both
 * times under one availabilityperiod node, and if neither field is set that node is sent empty.
 */
using System;
using System.Linq;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    public abstract class Availability : ServerCommunicationRequest
    {
        public Availability(string aCommand1, string aCommand2, string aCommand3) : base("AVAILABILITY", aCommand1, aCommand2, aCommand3)
        {

        }

        public class Modify : Availability
        {
            Aldator.Connect.JobLibrary.Availability m_availabilityToDelete = null;
            AddAvailabilityData m_data = null;

            public Modify() : base("MODIFY", "", "")
            {
                
            }

            public Modify(Aldator.Connect.JobLibrary.Availability availabilityToDelete) : this()
            {
                m_availabilityToDelete = availabilityToDelete;
            }

            public Modify(AddAvailabilityData data) : this()
            {
                m_data = data;
            }

            public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
            {
                base.CreateMessageData(aXMLDoc, aDataNode);

                XmlNode xAvailabilityPeriod = XMLFuncs.AddNode(aDataNode, aXMLDoc, "availabilityperiod", "");
                // Each constructor sets at most one of the two fields, so the add and remove
                // branches never both apply.
                if(m_data != null)
                {
                    XMLFuncs.AddNode(xAvailabilityPeriod, aXMLDoc, "action", "add");
                    // The add path turns the type name into its ID through AvailabilityManager;
                    // Single throws unless exactly one type has that name.
                    XMLFuncs.AddNode(xAvailabilityPeriod, aXMLDoc, "type", AvailabilityManager.AvailabilityType
                                                                                .Single(s => s.TypeName == m_data.AvailabilityType).TypeID.ToString());
                    // Times use a 24-hour format to the second, with no offset or fractional part.
                    XMLFuncs.AddNode(xAvailabilityPeriod, aXMLDoc, "fromdt", m_data.GetStartDT().ToString("yyyy-MM-ddTHH:mm:ss"));
                    XMLFuncs.AddNode(xAvailabilityPeriod, aXMLDoc, "todt", m_data.GetEndDT().ToString("yyyy-MM-ddTHH:mm:ss"));
                }
                else if (m_availabilityToDelete != null)
                {
                    XMLFuncs.AddNode(xAvailabilityPeriod, aXMLDoc, "action", "remove");
                    // The remove path sends the stored type as it is, without a name lookup.
                    XMLFuncs.AddNode(xAvailabilityPeriod, aXMLDoc, "type", m_availabilityToDelete.AvailabilityType.ToString());
                    XMLFuncs.AddNode(xAvailabilityPeriod, aXMLDoc, "fromdt", m_availabilityToDelete.FromDT.ToString("yyyy-MM-ddTHH:mm:ss"));
                    XMLFuncs.AddNode(xAvailabilityPeriod, aXMLDoc, "todt", m_availabilityToDelete.ToDT.ToString("yyyy-MM-ddTHH:mm:ss"));
                }
            }
        }
    }
}
