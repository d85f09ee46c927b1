using System.Xml;
using Aldator.Common;
using System.Collections.Generic;
using System.Text;

namespace Aldator.Connect.Common
{
    public class AndroidExtensionsContainer : Dictionary<string, List<string>>
    {
        public static AndroidExtensionsContainer LoadFromXML(XmlDocument xDoc)
        {
            AndroidExtensionsContainer container = new AndroidExtensionsContainer();
            string extension;
            List<string> appList;

            // Each extension element gives one key from its direct name child and a list from its
            // direct app children; Dictionary.Add throws if two elements carry the same name.
            foreach (XmlNode node in XMLFuncs.FindNodes("extension", xDoc.DocumentElement))
            {
                extension = XMLFuncs.FindNodeNonRecursive("name", node).InnerText;
                List<XmlNode> apps = XMLFuncs.FindNodesNonRecursive("app", node);
                appList = new List<string>();
                foreach (XmlNode appNode in apps)
                {      
                    appList.Add(appNode.InnerText);      
                }
                container.Add(extension, appList);
            }

            return container;
        }

        /// <summary>
        /// A leading dot is added when absent, so "pdf" and ".pdf" look up the same key, which
        /// matches only if the XML names carry the dot. Apps ["a","b"] produce "a;b".
        /// </summary>
        public string GetAppStringForExtension(string extension)
        {
            if (extension.Length == 0)
            {
                return "file/*";
            }

            if (extension.Substring(0, 1) != ".")
            {
                extension = "." + extension;
            }

            if (this.ContainsKey(extension))
            {
                List<string> appStrings = this[extension];
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < appStrings.Count; i++)
                {
                    builder.Append(appStrings[i]);
                    if (i < appStrings.Count - 1)
                    {
                        builder.Append(";");
                    }
                }
                return builder.ToString();
            }

            return "file/*";
        }
    }
}
