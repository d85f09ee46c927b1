/*
 * Reads the status block of a portal reply: a success flag, an optional message and the server's
 * last-updated time. Each child element is optional and stays at its default when absent.
 */
using System;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common.DocumentPortal
{
    public class PortalStatus
    {
        #region Properties

        public bool Succeeded { get; set; }

        public string Message { get; set; }

        public DateTime? ServerLastUpdatedDT { get; set; }

        #endregion

        #region Server Reply Parsing

        public static PortalStatus ParseServerReply(XmlNode statusNode)
        {
            PortalStatus status = new PortalStatus();
            // A null node leaves Succeeded false and both other values null, which QueryPortal
            // treats as a failed reply.
            if (statusNode != null)
            {
                XmlNode succeededNode = XMLFuncs.FindNodeNonRecursive("succeeded", statusNode);
                if (succeededNode != null)
                {
                    // The conversion passes false as its fallback.
                    status.Succeeded = TConverting.ToBoolean(succeededNode.InnerText, false);
                }
                XmlNode messageNode = XMLFuncs.FindNodeNonRecursive("message", statusNode);
                if (messageNode != null)
                {
                    status.Message = messageNode.InnerText;
                }
                XmlNode sLUDTNode = XMLFuncs.FindNodeNonRecursive("serverlastupdateddt", statusNode);
                if (sLUDTNode != null)
                {
                    // The conversion passes null as its fallback. A null here makes PortalComms
                    // keep its stored last-updated stamp.
                    status.ServerLastUpdatedDT = TConverting.ToDateTime(sLUDTNode.InnerText, null);
                }
            }

            return status;
        }

        #endregion
    }
}
