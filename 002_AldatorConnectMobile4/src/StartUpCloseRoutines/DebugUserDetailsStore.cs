/*
 * Keeps one set of debug log-in details in debugDetails.xml under the app data folder. SaveDetails
 * writes a debugdetails root with userid, company, port and server elements, replacing any earlier
 * file. CheckForPreviousDetails reads them back into a DebugUserDetails.
 */
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public class DebugUserDetailsStore
    {
        public static void SaveDetails(string userId, string company, string port, string serverURL)
        {
            var doc = new XmlDocument();

            XmlElement root = doc.CreateElement("debugdetails");

            XmlElement el = doc.CreateElement("userid");
            el.InnerText = userId;
            root.AppendChild(el);

            el = doc.CreateElement("company");
            el.InnerText = company;
            root.AppendChild(el);

            el = doc.CreateElement("port");
            el.InnerText = port;
            root.AppendChild(el);

            el = doc.CreateElement("server");
            el.InnerText = serverURL;
            root.AppendChild(el);

            // The root is attached once its children are built; Save overwrites any file already
            // at the path.
            doc.AppendChild(root);
            doc.Save(GetPath());
        }

        private static string GetPath()
        {
            // Both methods use this path, AppDataFolder plus "/debugDetails.xml", so saves and
            // reads hit the same file.
            return TSetupBase.Dirs.AppDataFolder + @"/" + "debugDetails.xml";
        }

        /// <summary>
        /// Returns null when the file does not exist or when FindNode finds any of the four
        /// elements missing, so callers never get a half-filled object.
        /// </summary>
        public static DebugUserDetails CheckForPreviousDetails()
        {

            DebugUserDetails result = null;
            string path = GetPath();

            if (System.IO.File.Exists(path))
            {

                var doc = new XmlDocument();
                // A null resolver stops the load from fetching external resources, such as a DTD,
                // that the file refers to.
                doc.XmlResolver = null;
                // Load throws on a file that is not well-formed XML, and the exception passes to
                // the caller.
                doc.Load(path);

                result = new DebugUserDetails();

                XmlNode node = XMLFuncs.FindNode("userid", doc);
                if (node != null)
                {
                    result.UserID = node.InnerText;
                }
                else return null;

                node = XMLFuncs.FindNode("company", doc);
                if (node != null)
                {
                    result.Company = node.InnerText;
                }
                else return null;

                node = XMLFuncs.FindNode("port", doc);
                if (node != null)
                {
                    result.Port = node.InnerText;
                }
                else return null;

                node = XMLFuncs.FindNode("server", doc);
                if (node != null)
                {
                    result.Server = node.InnerText;
                }
                else return null;

            }
            return result;


        }
    }



}
