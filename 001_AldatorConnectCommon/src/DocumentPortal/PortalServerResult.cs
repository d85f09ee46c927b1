/*
 * Turns the server's XML reply into one object holding a status plus lists of files and
 * directories. ParseServerReply loads the text into an XmlDocument and finds the top
 * "documentlibrary" element. It then hands that element's "status", "files" and "directories"
 * children to the parsers in PortalStatus, PortalFile and PortalDirectory, and returns the
 * combined result.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common.DocumentPortal
{
    public class PortalServerResult
	{
		#region Constructor

        /// <summary>
        /// The lists start empty, so a reply without documentlibrary, or one that failed before
        /// they were filled, still yields lists that can be iterated. Status is left null.
        /// </summary>
        public PortalServerResult()
        {
            this.Directories = new List<PortalDirectory>();
            this.Files = new List<PortalFile>();
        }

        #endregion

        #region Properties

        public PortalStatus Status { get; set; }

        public List<PortalDirectory> Directories { get; set; }
        public List<PortalFile> Files { get; set; }

        #endregion

        #region Server Parsing

        public static PortalServerResult ParseServerReply(string data)
		{
			PortalServerResult serverResult = new PortalServerResult();
			try
			{
                XmlDocument doc = new XmlDocument();
                doc.InnerXml = data;

                XmlNode docLibraryNode = XMLFuncs.FindNodeNonRecursive("documentlibrary", doc);
				// Without a documentlibrary element, nothing is parsed and the defaults from the
				// constructor remain.
				if(docLibraryNode!=null)
                {
					XmlNode statusNode = XMLFuncs.FindNodeNonRecursive("status", docLibraryNode);
                    serverResult.Status = PortalStatus.ParseServerReply(statusNode);

                    XmlNode filesNode = XMLFuncs.FindNodeNonRecursive("files", docLibraryNode);
                    serverResult.Files = PortalFile.LoadListFromXML(filesNode);

                    XmlNode directoriesNode = XMLFuncs.FindNodeNonRecursive("directories", docLibraryNode);
                    serverResult.Directories = PortalDirectory.LoadListFromXML(directoriesNode);
				}

			}
			catch(Exception ex)
			{
				// Any exception, whether from malformed XML or from a child parser, is reported as
				// alert 6754. The partly filled result is still returned instead of the exception
				// being thrown.
				AlertHandler.SendAlert(6754, "A problem occurred parsing the portal reply", ex, AlertHandler.AlertType.Normal);
			}
			return serverResult;
		}
		#endregion
	
    }

    
}
