/*
 * Holds the string and flag values of a not-used part that are neither quantities nor identity
 * fields, with RETURN_OUTCOME as the outcome that marks a line awaiting return. PartNotUsed saves
 * CollectionRef, Outcome, Location and the three transfer and confirmation flags to its table.
 * TempReturnedItemLineID, ReturnedRef and SendToServerReturn are kept only in memory by that
 * class.
 */
namespace Aldator.Connect.JobLibrary.Stock.StockNotUsed
{
    public class PartNotUsedOtherData
    {

        /// <summary>
        /// PartNotUsed compares this value without regard to case when loading from XML and sets it
        /// on return lines it creates.
        /// </summary>
        public const string RETURN_OUTCOME = "AwaitingReturn";

        private string m_collectionRef = "";
        private string m_outcome = "";
        /// <summary>
        /// Unlike the other strings, this one starts as null rather than "", until it is loaded or
        /// assigned.
        /// </summary>
        private string m_location;
        private string m_tempReturnedItemLineID = "";
        private string m_returnedRef = "";
        private bool m_sendToServerReturn;
        private bool m_confirmed;
        private bool m_toBeTransfered;
        private bool m_toPickUpAfterTransfer;

        #region Properties

        public string CollectionRef
        {
            get { return m_collectionRef; }
            set { m_collectionRef = value; }
        }

        public string Outcome
        {
            get { return m_outcome; }
            set { m_outcome = value; }
        }

        public string Location
        {
            get { return m_location; }
            set { m_location = value; }
        }

        /// <summary>
        /// SetAsToBeReturned uses this as the ClientID of the return line it inserts, so it needs a
        /// distinct value before that call.
        /// </summary>
        public string TempReturnedItemLineID
        {
            get { return m_tempReturnedItemLineID; }
            set { m_tempReturnedItemLineID = value; }
        }
        public string ReturnedRef
        {
            get { return m_returnedRef; }
            set { m_returnedRef = value; }
        }
        public bool SendToServerReturn
        {
            get { return m_sendToServerReturn; }
            set { m_sendToServerReturn = value; }
        }

        public bool Confirmed
        {
            get { return m_confirmed; }
            set { m_confirmed = value; }
        }


        public bool ToBeTransfered
        {
            get { return m_toBeTransfered; }
            set { m_toBeTransfered = value; }
        }


        public bool ToPickUpAfterTransfer
        {
            get { return m_toPickUpAfterTransfer; }
            set { m_toPickUpAfterTransfer = value; }
        }
        #endregion

        public PartNotUsedOtherData()
        {
        }
    }
}
