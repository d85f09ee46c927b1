/*
 * Wipes local document-portal data: deletes every file in the portal folder, resets the portal
 * system keys, then clears the directory and file tables. A file-deletion failure is alerted and
 * does not stop the later steps.
 */
using System.IO;
using System.Linq;

namespace Aldator.Connect.Common.DocumentPortal
{
    public static class ResetPortalData
    {
        public static void Reset()
        {
            DeletePortalFiles();

            PortalComms.ResetSystemKeys();

            PortalDirectory.ClearTable();
            PortalFile.ClearTable();
        }

        private static void DeletePortalFiles()
        {
            try
            {
                var files = Directory.GetFiles(TSetupBase.Dirs.DocPortalFolder).ToList();
                foreach (var file in files)
                {
                    File.Delete(file);
                }
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(6709, "A problem occurred deleting the portal files", ex, 2);
            }
        }
    }
}
