/*
 * Holds product-wide information: the product kind, names, assembly, server URL and port, and a
 * version read from the Android package and cached. The beta flag comes from that version's build
 * number, and ProductNameDisplay appends a beta marker from it. Several members read or write
 * TSetupBase.GeneralInfo rather than this instance, so they act on that shared instance whichever
 * instance they are called on.
 */
using System;
using Aldator.Common;
using Aldator.Common.DataStorage;
using System.Reflection;

namespace Aldator.Connect.Common
{
    public class TGeneralInfoBase
    {
        protected Assembly m_productAssembly;
        /// <summary>
        /// Static, so once parsing succeeds, every instance shares the parsed version and the
        /// package is not read again.
        /// </summary>
        private static System.Version m_productVersion;
        public bool SqliteIsLatest = false;
        public bool CanUseUpsert = false;

        #region PaintJobLists

        private bool m_PaintJobLists = true;
        public bool PaintJobLists
        {
            get { return m_PaintJobLists; }
            set { m_PaintJobLists = value; }
        }
        #endregion

        /// <summary>
        /// Writes into TSetupBase.GeneralInfo. TDirectoriesBase and TFilesBase read these values in
        /// their constructors, so this must run before they are built.
        /// </summary>
        public void InitMainAppInfo(EProduct aProduct, String aProductName, String aProductNameDisplay, Assembly aProductAssemlby)
        {
            TSetupBase.GeneralInfo.Product = aProduct;
            TSetupBase.GeneralInfo.ProductName = aProductName;
            TSetupBase.GeneralInfo.ProductNameDisplay = aProductNameDisplay;
            TSetupBase.GeneralInfo.ProductAssembly = aProductAssemlby;

        }
        public bool IsBetaVersion
        {
            // The build part is the package VersionCode. Example: code 37 is odd and gives beta;
            // code 38 does not.
            get { return ((TSetupBase.GeneralInfo.ProductVersion.Build % 2) != 0); }
        }

        private EProduct m_product = EProduct.ProductConnect;

        public EProduct Product
        {
            get { return m_product; }
            set { m_product = value; }
        }

        private string m_productName = "";

        public string ProductName
        {
            get { return m_productName; }
            set { m_productName = value; }
        }

        private String m_ProductNameDisplay = "";

        public String ProductNameDisplay
        {
            get { return m_ProductNameDisplay + ((IsBetaVersion)? " BETA" : ""); }
            set { m_ProductNameDisplay = value; }
        }

        public string AldatorServerAddress
        {
            get { return this.AldatorServerURL + ":" + this.AldatorServerPort; }
        }

        public string AldatorServerURL
        {
            get { return "http://hostserver.example"; }
        }

        public string AldatorServerPort
        {
            get { return "19876"; }
        }

        public Assembly ProductAssembly
        {
            get { return m_productAssembly; }
            set { m_productAssembly = value; }
        }

        public bool AtAldator
        {
            get {
                // Compares only the URL, not the port, and as exact strings, so any difference in
                // spelling counts as another server.
                return (TSetupBase.User.ServerURL == this.AldatorServerURL); 
            }
            
        }

        public Version ProductVersion
        {
            get
            {
                // Returned when the context or package info is missing or parsing throws. None of
                // these cases is cached, so the next read tries again.
                Version currVersion = new Version(5, 0, 0, 0);
                try
                {
                    if(m_productVersion != null) {
                        currVersion = m_productVersion;
                    } else
                    {
                        var context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
                        if (context == null)
                        {
                            Log.WriteLog("Context was null when getting the product version", ELogType.lgDebug);
                            return currVersion;
                        }
                        var packInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                        if (packInfo == null)
                        {
                            Log.WriteLog("PackageInfo was null when getting the product version", ELogType.lgDebug);
                            return currVersion;
                        }

                        string verNumString = packInfo.VersionName;
                        int buildNum = packInfo.VersionCode;

                        string[] majorMinorPatch = verNumString.Split('.');
                        int major = Aldator.Common.TConverting.ToInt(majorMinorPatch[0]);
                        int minor = Aldator.Common.TConverting.ToInt(majorMinorPatch[1]);
                        int patch = 0;

                        // Patch is read only when there are exactly three parts; with four or
                        // more, it stays 0.
                        if (majorMinorPatch.GetUpperBound(0) == 2)
                        {
                            patch = Aldator.Common.TConverting.ToInt(majorMinorPatch[2]);
                        }

                        currVersion = new Version(major, minor, buildNum, patch);
                        m_productVersion = currVersion;
                    }
                }
                catch(Exception e)
                {
                    AlertHandler.SendAlert(5685, "A problem occurred getting the version number. Using 5.0.0.0", e, 2);
                }
                return currVersion;
            }
        }

        private string m_SqliteVersion = "";
        public string SqliteVersion
        {
            get { return m_SqliteVersion; }
            // This setter only sets the flag to true and doesn't clear it for a lower version.
            // Example: "3.31.1" sets it, while "3.27" does not, because its missing build part
            // compares below 3.27.1. A string that Version can't parse throws after the field is
            // already stored.
            set { 
                m_SqliteVersion = value;
                Version m_v = new Version("3.27.1");
                if ((new Version(m_SqliteVersion)).CompareTo(m_v) >= 0)
                {
                   
                    Log.WriteLog("SqliteVersionIsLatest is true", ELogType.lgDebug);
                    SqliteIsLatest = true;
                }
            }
        }


    }
}
