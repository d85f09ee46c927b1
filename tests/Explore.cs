using System;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Xunit;
using Xunit.Abstractions;
namespace Aldator.Tests
{
    [Collection("Phone")]
    public class Explore
    {
        ITestOutputHelper o; public Explore(ITestOutputHelper o){this.o=o;}
        [Fact]
        public void Env()
        {
            o.WriteLine("setup " + TSetupBase.Database.SystemDatabase.IsSetup);
            var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "select * from settings");
            foreach (System.Data.DataRow r in dt.Rows) o.WriteLine(string.Join("|", r.ItemArray));
            ConnectUsersManager.LoadFromDatabase();
            foreach (var u in ConnectUsersManager.ConnectUsers) o.WriteLine(u.UserID + " " + u.VerifyPassword("alice123"));
        }
    }
}
