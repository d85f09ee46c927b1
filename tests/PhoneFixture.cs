using System;
using System.IO;
using System.Reflection;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.ServerStandIn;
using Xunit;

namespace Aldator.Tests
{
    /// <summary>
    /// Starts the phone stand-in once for the test run, as the device does for the app (the class
    /// marked [Application], AppStorage, becomes the application context, with its own data
    /// folder), then runs the start-up steps the app's DataCacheManager.InitialCacheSetUp runs
    /// (caches, general info, set-up objects, folders, the log). No screen is open, so the
    /// current context is the application itself.
    /// </summary>
    public sealed class PhoneFixture : IDisposable
    {
        private readonly string m_dataFolder;

        public PhoneFixture()
        {
            m_dataFolder = Path.Combine(Path.GetTempPath(), "aldator-tests-" + Guid.NewGuid().ToString("N"));
            Android.Host.Phone.Start(typeof(AppStorage).Assembly.Location, m_dataFolder);
            Android.Host.Phone.WaitUntilIdle(50, 5000);

            AppStorage appStorage = AppStorage.GetAppStorageInstance();
            appStorage.Init();
            appStorage.ContextManager.CurrentContext = appStorage;
            TSetupBase.GeneralInfo = new TGeneralInfoBase();
            TSetupBase.GeneralInfo.InitMainAppInfo(EProduct.ConnectForAndroid, "Connect For Android", "Connect For Android", Assembly.GetExecutingAssembly());
            TSetupBase.Init();
            TSetupBase.Dirs.CreateDirectories();
            Log.Init(new TConnectLog(1000, 400));
            Log.LogLevelInt = 1;

            // The user the device was set up for, and the system database it downloads at
            // log-in: the server's file for that user, then the tables the app makes itself.
            Server = TStore.Open(Path.Combine(m_dataFolder, "server"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "serverdata"));
            appStorage.SharedPreferencesManager.PutString("UserID", USER_ID);
            appStorage.SharedPreferencesManager.PutString("CompanyID", Server.CompanyID);
            TSetupBase.User = TSharedPrefSetupBase.GetUserFromRegistry();
            File.WriteAllBytes(TSetupBase.Database.SystemDatabase.SystemDatabaseFile, TDatabaseFiles.BuildSystemDatabase(Server, Server.GetUser(USER_ID)));
            if (!TSetupBase.Database.SystemDatabase.VerifySystemDataTABLES())
            {
                TSetupBase.Database.SystemDatabase.CreateSystemDataTABLES();
            }
            TSetupBase.Database.SystemDatabase.IsSetup = TSetupBase.Database.VerifySystemDatabase();
        }

        public const string USER_ID = "alice";

        /// <summary>The server stand-in's store the system database was built from.</summary>
        public TStore Server { get; private set; }

        public void Dispose()
        {
            DatabaseSQLite.DisconnectFromDBs();
            Directory.Delete(m_dataFolder, true);
        }
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
