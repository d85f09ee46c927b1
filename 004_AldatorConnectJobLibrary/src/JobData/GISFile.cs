/*
 * Tracks the GIS files and map features attached to a job and moves them between job XML and a
 * fileInfo.xml file in a local directory. GISFilesList.LoadFromXML builds the list from job XML.
 * LoadPersistData then updates matching entries from the directory's fileInfo.xml and marks files
 * present on disk as downloaded, and PersistData writes the list back to that file.
 * GISFeatureForJob reads and writes one layer and uid pair.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    public class GISFile
    {
        private int m_id = 0;
        private string m_name;
        /// <summary>
        /// Not saved to XML; LoadPersistData sets it from whether the named file exists in the
        /// directory.
        /// </summary>
        private bool m_downloaded = false;

        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public bool Downloaded
        {
            get { return m_downloaded; }
            set { m_downloaded = value; }
        }
    }

    public class GISFeatureForJob
    {
        private string m_layer;
        public int m_uid = 0;

        public string Layer
        {
            get { return m_layer; }
            set { m_layer = value; }
        }

        public int Uid
        {
            get { return m_uid; }
            set { m_uid = value; }
        }

        public void SaveToXML(XmlNode gisNode, XmlDocument doc)
        {
            XmlElement gff = XMLFuncs.AddNode(gisNode, doc, "jobfeature", "");
            XMLFuncs.AddNode(gff, doc, "layer", Layer);
            XMLFuncs.AddNode(gff, doc, "uid", Uid.ToString());
        }

        /// <summary>
        /// Expects the node that directly holds "layer" and "uid", as written by SaveToXML. A
        /// missing child leaves Layer null or Uid at 0.
        /// </summary>
        public static GISFeatureForJob LoadFromXML(XmlNode featuresNode)
        {
            GISFeatureForJob feat = new GISFeatureForJob();
            XmlNode n = XMLFuncs.FindNodeNonRecursive("layer", featuresNode);
            if (n != null)
                feat.Layer = n.InnerText;
            n = XMLFuncs.FindNodeNonRecursive("uid", featuresNode);
            if (n != null)
                feat.Uid = TConverting.ToInt(n.InnerText);
            return feat;
        }
    }

    public class GISFilesList : List<GISFile>
    {
        public void LoadFromXML(XmlNode filesNode)
        {
            // Appends to the existing list without clearing it, so calling this twice duplicates
            // entries.
            List<XmlNode> fileNodes = XMLFuncs.FindNodesNonRecursive("file", filesNode);
            foreach(XmlNode n in fileNodes)
            {
                GISFile f = new GISFile();
                this.Add(f);

                f.ID = TConverting.ToInt(XMLFuncs.FindNodeNonRecursive("id", n).InnerText);
                f.Name = XMLFuncs.FindNodeNonRecursive("name", n).InnerText;
            }
        }

        public void LoadPersistData(string directory)
        {
            if (!Directory.Exists(directory))
                return;
            // Built by plain concatenation, so directory must end with a path separator: "C:\gis\"
            // gives "C:\gis\fileInfo.xml". The same rule applies to each file name checked below.
            string filename = directory + @"fileInfo.xml";
            if (!File.Exists(filename))
                return;

            XmlDocument doc = new XmlDocument();
            // With a null XmlResolver, loading doesn't resolve external resources.
            doc.XmlResolver = null;
            doc.Load(filename);
            
            XmlNode filesNode = XMLFuncs.FindNode("files", doc);
            if (filesNode != null)
            {
                List<XmlNode> fileNodes = XMLFuncs.FindNodesNonRecursive("file", filesNode);

                int id;
                XmlNode temp;
                string name;
                foreach (XmlNode n in fileNodes)
                {
                    // Reset on each pass so one entry's missing id or name doesn't carry over the
                    // previous entry's value. A missing id becomes -1.
                    id = -1;
                    name = null;
                    temp = XMLFuncs.FindNodeNonRecursive("id", n);
                    if (temp != null)
                        id = TConverting.ToInt(temp.InnerText, -1);
                    temp = XMLFuncs.FindNodeNonRecursive("name", n);
                    if (temp != null)
                        name = temp.InnerText;

                    if (name != null && name != "")
                    {
                        // Only entries already in the list are updated, matched by ID, and unknown
                        // IDs are ignored. SingleOrDefault throws InvalidOperationException if two
                        // list items share the same ID.
                        GISFile f = this.SingleOrDefault(i => i.ID == id);
                        if (f != null)
                        {
                            f.Name = name;
                            // Downloaded is only ever set true here; it is not cleared when the
                            // file is absent.
                            if (File.Exists(directory + name))
                                f.Downloaded = true;
                        }
                    }
                }
            }
        }

        public void PersistData(string directory)
        {
            // Overwrites any existing fileInfo.xml. Downloaded isn't written, because
            // LoadPersistData works it out again from the files on disk.
            string filename = directory + @"fileInfo.xml";
            XmlDocument doc = new XmlDocument();

            XmlNode filesNode = XMLFuncs.AddNode(doc, doc, "files", "");

            foreach(GISFile file in this)
            {
                XmlElement f = XMLFuncs.AddNode(filesNode, doc, "file", "");
                XMLFuncs.AddNode(f, doc, "id", file.ID.ToString());
                XMLFuncs.AddNode(f, doc, "name", file.Name == null ? "" : file.Name);
            }

            doc.Save(filename);
        }

        public void SaveToXML(XmlNode gisNode, XmlDocument doc)
        {
            XmlNode filesNode = XMLFuncs.AddNode(gisNode, doc, "files", "");

            foreach (GISFile file in this)
            {
                XmlElement f = XMLFuncs.AddNode(filesNode, doc, "file", "");
                XMLFuncs.AddNode(f, doc, "id", file.ID.ToString());
                XMLFuncs.AddNode(f, doc, "name", file.Name);
            }
        }
    }
}
