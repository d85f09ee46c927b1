/*
 * Plain holder for the user ID, company, port and server read back from saved debug details.
 */
namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public class DebugUserDetails
    {
        public string UserID { get; set; }
        public string Company { get; set; }
        public string Port { get; set; }
        public string Server { get; set; }
    }
}
