/*
 * Keeps a job's Asset objects as a list, rebuilt from the nodes named "asset" that
 * XMLFuncs.FindNodes finds under a given node, and written back as an outer "assets" element
 * wrapping an inner one. Load and save catch any exception and report it through
 * AlertHandler.SendAlert instead of throwing it to the caller.
 */
using System.Xml;
using System.Collections.Generic;
using Aldator.Connect.Common;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData.Assets
{
    public class AssetList : List<Asset>
    {
        public void LoadXml(XmlNode assetItem)
        {
            try
            {
                // Clearing first makes a reload replace the earlier contents; if loading fails
                // part way, the assets added before the error stay in the list.
                Clear();

                foreach (XmlNode node in XMLFuncs.FindNodes("asset", assetItem))
                {
                    Asset newAsset = new Asset();
                    newAsset.LoadFromXML(node);
                    Add(newAsset);
                }
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(5891, "A problem occurred loading the assets for a job", ex, 2);
            }
        }

        public void WriteToXML(XmlNode jobDataNode, XmlDocument doc)
        {
            try
            {
                XmlElement node = doc.CreateElement("assets");
                node.SetAttribute("type", "assetlist");
                jobDataNode.AppendChild(node);

                // Each asset's XML goes into this inner element, not into the outer one that
                // carries the type attribute.
                XmlElement childnode = doc.CreateElement("assets");
                node.AppendChild(childnode);

                foreach (Asset thisAsset in this)
                {
                    XmlNode saveNode = thisAsset.SaveToXML(doc);
                    childnode.AppendChild(saveNode);
                }
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(5892, "A problem occurred saving the assets to XML", ex, 2);
            }
        }

        /// <summary>
        /// Stops at the first asset whose IsAssetValid is false; an empty list gives true.
        /// </summary>
        public bool AreAllAssetsComplete()
        {
            bool retVal = true;
            foreach (Asset thisAsset in this)
            {
                if (!thisAsset.IsAssetValid())
                {
                    retVal = false;
                    break;
                }
            }
            return retVal;
        }
    }
}
