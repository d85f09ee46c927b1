/*
 * Holds the map region, the map area, a list of GIS files and an optional job feature for one job,
 * and moves them to and from job XML or the hidden edit fields of template processing. SaveJobXML
 * writes a TemplateGIS node containing mapregion, maparea, the feature if one is set, and then the
 * files. LoadJobXML reads the same child nodes back and skips any that are absent. Both load paths
 * end by calling GISFileManager.UpdateActivityLog with the folder built from region and area, so
 * MapRegion and MapArea must be set before that call.
 */
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.Connect.JobLibrary.JobData
{
    public class GISData
    {
        string m_ctrlName;
        string m_mapRegion;
        string m_mapArea;

        private GISFilesList m_files = new GISFilesList();
        private GISFeatureForJob m_jobFeature;

        public string CtrlName
        {
            get {
                return m_ctrlName;
            }
            set {
                m_ctrlName = value;
            }
        }

        public string MapRegion
        {
            get {
                return m_mapRegion;
            }
            set {
                m_mapRegion = value;
            }
        }

        public string MapArea
        {
            get {
                return m_mapArea;
            }
            set {
                m_mapArea = value;
            }
        }

        public GISFilesList Files
        {
            get {
                return m_files;
            }
            set {
                m_files = value;
            }
        }

        public GISFeatureForJob JobFeature
        {
            get {
                return m_jobFeature;
            }
            set {
                m_jobFeature = value;
            }
        }

        public string GetFilesFolder() 
        {
            // The folder is built by plain concatenation: region "North" and area "A1" give
            // GISFolder_ + "North/A1/". A null region or area adds nothing, which leaves an empty
            // path segment.
            return TSetupBase.Dirs.GISFolder_ + MapRegion + "/" + MapArea + "/";
        }

        public void SaveJobXML(ref XmlElement eJobData, XmlDocument doc)
        {
            XmlNode eTemplateGIS;

            // All GIS values are nested under one new TemplateGIS child of the job data element,
            // tagged with type "templategis".
            eTemplateGIS = XMLFuncs.AddNode( eJobData, doc, "TemplateGIS", "");
            XMLFuncs.WriteAttribute(doc, eTemplateGIS, "type", "templategis");            

            XMLFuncs.AddNode( eTemplateGIS, doc, "mapregion", MapRegion );
            XMLFuncs.AddNode( eTemplateGIS, doc, "maparea", MapArea );

            // The feature is optional, so nothing is written for it when none has been assigned.
            if(JobFeature != null) {
                JobFeature.SaveToXML (eTemplateGIS, doc);
            }

            Files.SaveToXML (eTemplateGIS, doc);
        }

        public void LoadJobXML ( XmlElement nDataField )
        {
            XmlNode nType;

            // The control name is taken from the tag name of the element passed in, not from any
            // stored value.
            CtrlName = nDataField.Name;

            // Each child is looked up only among direct children. A missing node leaves the
            // current property value unchanged.
            nType = XMLFuncs.FindNodeNonRecursive ("mapregion", nDataField);

            if(nType != null) {
                MapRegion = nType.InnerText;
            }

            nType = XMLFuncs.FindNodeNonRecursive ("maparea", nDataField);

            if(nType != null) {
                MapArea = nType.InnerText;
            }

            nType = XMLFuncs.FindNodeNonRecursive ("files", nDataField);

            if(nType != null) {
                Files.LoadFromXML (nType);
            }

            nType = XMLFuncs.FindNodeNonRecursive ("jobfeature", nDataField);

            if(nType != null) {
                // A loaded feature replaces any feature already set.
                JobFeature = GISFeatureForJob.LoadFromXML (nType);
            }

            // This runs after region and area are read, so the activity log is updated for the
            // folder those values give.
            GISFileManager.UpdateActivityLog(GetFilesFolder());
        }

        /// <summary>
        /// Load saved data from template processing (from edit text fields which are hidden)
        /// </summary>
        /// <param name="mapFilesControl">List of snapshot files in the project (comma-delimited), in the GIS template processing</param>
        /// <param name="mapRegionControl">Map Region in the GIS template processing</param>
        /// <param name="mapAreaControl">Map Area in the GIS template processing</param>
        public void LoadInitialData( TemplateEditText mapFilesControl, TemplateEditText mapRegionControl, TemplateEditText mapAreaControl,
                                     TemplateEditText jobFeatureLayerControl,TemplateEditText jobFeatureUIDControl)
        {
            // The files, region and area are loaded first. After that, a new feature always
            // replaces any existing one.
            LoadInitialData(mapFilesControl, mapRegionControl, mapAreaControl);

            JobFeature =new GISFeatureForJob();
            JobFeature.Layer = jobFeatureLayerControl.Value;
            JobFeature.Uid = TConverting.ToInt(jobFeatureUIDControl.Value);
        }

        public void LoadInitialData( TemplateEditText mapFilesControl, TemplateEditText mapRegionControl, TemplateEditText mapAreaControl )
        {
            string[] mapFiles;
            GISFile file;

            // A comma-separated list of file IDs is split, and empty pieces are skipped. "3,,5"
            // adds files 3 and 5, and an empty value adds nothing.
            mapFiles = mapFilesControl.Value.Split(',');
            foreach(string f in mapFiles) {
                if(f != null && f != "") {
                    file = new GISFile ();
                    file.ID = TConverting.ToInt(f);
                    // New files are appended to the existing list, so calling this twice adds the
                    // same IDs twice.
                    Files.Add(file);
                }
            }

            MapRegion = mapRegionControl.Value;
            MapArea = mapAreaControl.Value;
            GISFileManager.UpdateActivityLog(GetFilesFolder());
        }
    }
}
