/*
 * Connection settings kept as strings (company, user, server and port), stored and restored
 * through Save and Load.
 */
namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public interface IStartUpInterface
    {
        string CompanyID { get; set; }
        string UserID { get; set; }
        string ServerAddress { get; set; }
        string ServerPort { get; set; }
        void Load();
        void Save();
    }
}
