/*
 * Lists the supplier values stored in the shared system directory under one key prefix.
 * AreValuesPresent fetches the whole list again on each call and checks that it is not empty.
 */
using System.Collections.Generic;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.Stock.OrderRequest
{
    public static class AdHocSupplierContainer
    {
        private const string SYS_DIR_KEY_PREFIX = "company.shared.supplier.";

        public static List<string> GetAllItems()
        {
            return SharedSysDirManager.GetSysDirValueFromPrefix(SYS_DIR_KEY_PREFIX);
        }

        public static bool AreValuesPresent()
        {
            List<string> values = GetAllItems();
            return values.Count > 0;
        }
    }
}
