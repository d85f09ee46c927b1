using System;
using Aldator.Connect.Common.ServerCommunication;
using Xunit;

namespace Aldator.Tests.Jobs
{
    /// <summary>
    /// The program as a user meets it, one for each class of job tests: the server stand-in and the device
    /// with the app, set up for alice (company acme) and logged in once, so that each test starts
    /// from the home screen (StartScreen) and goes back to it (Phone.Home()).
    /// </summary>
    public sealed class DeviceFixture : IDisposable
    {
        public const string USER_ID = "alice";

        public DeviceFixture()
        {
            Server = new ServerProcess();
            try
            {
                Phone = new PhoneSession(Server);
                FirstHomeScreen = Phone.SetUpAndLogIn(USER_ID);
                // The start-up sync reaches the server and ends before the tests begin.
                Server.WaitForLog(USER_ID + " admin|synchronise", 0, 60);
                Phone.WaitUntilSynced();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public ServerProcess Server { get; private set; }

        public PhoneSession Phone { get; private set; }

        /// <summary>The home screen the first log-in ended on.</summary>
        public string FirstHomeScreen { get; private set; }

        /// <summary>The admin code the app's own rule gives for the company today, as support would tell it.</summary>
        public static string AdminCode()
        {
            return BaseHttpFuncs.GetAdminCode("acme", DateTime.Now);
        }

        /// <summary>Sync from the home menu, and wait until the server answered and the sync ended.</summary>
        public void Sync()
        {
            Phone.WaitUntilSynced();
            int log = Server.Log.Length;
            Phone.Send("menu Sync");
            Server.WaitForLog(USER_ID + " admin|synchronise", log);
            Phone.WaitUntilSynced();
        }

        public void Dispose()
        {
            if (Phone != null)
            {
                Phone.Dispose();
            }
            Server.Dispose();
        }
    }
}
