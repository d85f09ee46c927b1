namespace Aldator.Connect.Common.ServerCommunication
{
    /// <summary>
    /// Details of the last problem found with a server reply, kept for showing when asked for.
    /// </summary>
    public static class OnDemandProcessing
    {
        private static string m_currentCommStatusDetails = "";

        public static string CurrentCommStatusDetails
        {
            get { return m_currentCommStatusDetails; }
            set { m_currentCommStatusDetails = value; }
        }

        public static void ClearCommStatusDetails()
        {
            m_currentCommStatusDetails = "";
        }
    }
}
