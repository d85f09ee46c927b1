/*
 * Builds ACTIVITY requests. The Done variant sends completed activities as an activitylog node
 * holding one activity node per entry, and each entry carries its template name and the XML the
 * activity produces from its own Data. The constructors chain so that the list is stored before
 * any job ID is set.
 */
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.JobLibrary.Activity;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    public abstract class Activity : ServerCommunicationRequest
    {
        public Activity(string aCommand1, string aCommand2, string aCommand3) : base("ACTIVITY", aCommand1, aCommand2, aCommand3)
        {

        }

        public class Done : Activity
        {
            List<ConnectActivity> m_activityData = null;

            public Done() : base("DONE", "", "")
            {
                
            }

            public Done(List<ConnectActivity> activityData) : this()
            {
                m_activityData = activityData;
            }

            public Done(List<ConnectActivity> activityData, string jobID) : this(activityData)
            {
                this.JobID = jobID;
            }

            public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
            {
                // The base content is written first, so activitylog follows it inside the data
                // node.
                base.CreateMessageData(aXMLDoc, aDataNode);

                XmlNode xActivitylog = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "activitylog", "");
                for (int i = 0; i < m_activityData.Count; i++)
                {
                    ProcessActivity(aXMLDoc, xActivitylog, i);
                }
            }

            void ProcessActivity(XmlDocument aXMLDoc, XmlNode xActivitylog, int index)
            {
                var activity = m_activityData[index];

                XmlNode xActivity = XMLFuncs.WriteNode(aXMLDoc, xActivitylog, "activity", "");
                XMLFuncs.WriteNode(aXMLDoc, xActivity, "Template", activity.TemplateName);

                // The document is passed in because AppendChild accepts only a node owned by the
                // same XmlDocument.
                var data = activity.SaveToXML(activity.Data, aXMLDoc);

                xActivity.AppendChild(data);
            }
        }
    }
}
