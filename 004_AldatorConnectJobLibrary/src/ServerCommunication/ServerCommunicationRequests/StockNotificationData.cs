namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    /// <summary>
    /// What a stock notification shows: its text and its title.
    /// </summary>
    public class StockNotificationData
    {
        public string Description { get; private set; }
        private string m_Title;

        public StockNotificationData(string aDescription, string aTitle)
        {
            Description = aDescription;
            m_Title = aTitle;
        }
    }
}
