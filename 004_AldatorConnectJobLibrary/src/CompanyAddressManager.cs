/*
 * Keeps a company address in the local sysdir store under one key. UpdateCompanyAddress asks the
 * server only when that key is missing or holds an empty value. The server query reads the
 * company.postaladdress sysdir value, and the text of the first returned row is cached.
 * SaveFromServer caches the same kind of value from an XML reply the caller already has. Empty
 * strings are never saved, so an empty reply leaves the address absent and the next
 * UpdateCompanyAddress asks the server again.
 */
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.JobLibrary
{
    /// <summary>
    /// These methods are used to cache the company office address:
    ///     This address is used to get the location of the driver when clocking in
    /// </summary>
    public static class CompanyAddressManager
    {
        const string COMPANY_ADDRESS_SYSDIR_KEY = "company.address";

		/// <summary>
		/// Errors from the check or the server call are reported by e-mail alert 6056 and
		/// swallowed.
		/// </summary>
		public static void UpdateCompanyAddress()
		{
			try
			{
				if (!IsCompanyAddressPresent())
				{
					GetCompanyAddressFromServer();
				}
			}
			catch (System.Exception ex)
			{
                AlertHandler.SendAlert(6056, "A problem occurred updating the company address", ex, erroracknowledgementbehaviours.REPORT_EMAIL_ONLY);
			}
		}

		/// <param name="node">the node that has a results node as a child</param>
		public static void SaveFromServer(XmlNode node)
        {
            // Only a results element that is a direct child is used. Each row's sysval is saved in
            // turn, so if several rows have values the last non-empty one is kept.
            XmlNode results = XMLFuncs.FindNodeNonRecursive("results", node);
            if (results != null)
            {
                List<XmlNode> rows = XMLFuncs.FindNodes("row", results);
                foreach (XmlNode row in rows)
                {
                    XmlNode sysValue = XMLFuncs.FindNodeNonRecursive("sysval", row);
                    if (sysValue != null)
                    {
                        SaveCompanyAddress(sysValue.InnerText);
                    }
                }
            }
        }

        private static void GetCompanyAddressFromServer()
        {
            string selectSql = "SELECT sysval FROM sysdir WHERE syskey = 'company.postaladdress'";
            ServerResponseData response = BaseHttpFuncs.SendConnectDocumentNow(
                DBQuery.CreateDataOperationMessage(selectSql, "connect", "getCompanyAddress"));

            // A failed send returns silently and caches nothing, so the address is fetched again
            // on a later call.
            if (!response.WasMessageSentSuccessfully())
            {
                return;
            }

            List<XmlNode> nodes = DBQuery.GetDataOpResultsNodes(response.GetConnectReplyMatchingSentCommandList());
            if (nodes != null && nodes.Count > 0)
            {
                // Uses the InnerText of the whole first row, which equals the sysval text because
                // the query selects only that column.
                SaveCompanyAddress(nodes[0].InnerText);
            }
        }

        private static void SaveCompanyAddress(string companyAddress)
        {
            // Skipping "" keeps IsCompanyAddressPresent false, so an empty server value is never
            // treated as cached.
            if (companyAddress != "")
            {
                SysDirManager.SaveSysdirValue(COMPANY_ADDRESS_SYSDIR_KEY, companyAddress);
            }
        }

        public static string GetCompanyAddress()
        {
            return SysDirManager.GetSysDirValue(COMPANY_ADDRESS_SYSDIR_KEY, "");
        }

        private static bool IsCompanyAddressPresent()
        {
            // Both checks are needed: the key must exist and its value must be non-empty for the
            // address to count as present.
            if (!SysDirManager.DoesNameExist(COMPANY_ADDRESS_SYSDIR_KEY))
            {
                return false;
            }

            string companyAddress = SysDirManager.GetSysDirValue(COMPANY_ADDRESS_SYSDIR_KEY, "");
            return companyAddress != "";
        }
    }
}
