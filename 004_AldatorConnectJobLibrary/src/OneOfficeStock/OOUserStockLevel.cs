/*
 * Holds one user's available quantity of a stock code, with that user's name, phone number and
 * distance in whole miles.
 */
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.OneOfficeStock
{
    public class OOUserStockLevel
    {
        public string UserID { get; set; }
        public string Code { get; set; }
        public float AvailableQty { get; set; }
        public string UserName { get; set; }
        public string UserPhoneNo { get; set; }
        public int DistanceMiles { get; set; }
    }
}
