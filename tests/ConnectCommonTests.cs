using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common.UserMessages;
using Xunit;

namespace Aldator.Tests
{
    /// <summary>Rules of 001_AldatorConnectCommon the jobs rest on.</summary>
    [Collection("Phone")]
    public class ConnectCommonTests
    {
        private readonly PhoneFixture m_phone;

        public ConnectCommonTests(PhoneFixture aPhone)
        {
            m_phone = aPhone;
        }

        // A request (here JOB|DONE) is queued for the sync as the message envelope: id, type,
        // sender from the stored user and device, and only the command parts that are set.
        [Fact]
        public void RequestIsQueuedInTheEnvelope()
        {
            var queue = new QueueReader();
            ConnectMessage request = BaseHttpFuncs.CreateConnectMessage("JOB", "DONE", "", "", "", "1001");
            BaseHttpFuncs.SendConnectDocument(request, "Job done");

            XmlDocument sent = queue.Messages().Single();
            Assert.Equal("windows-1252", ((XmlDeclaration)sent.FirstChild).Encoding);
            XmlElement message = sent.DocumentElement;
            Assert.Equal("Request", message.GetAttribute("type"));
            Assert.Equal(request.MessageID, message.GetAttribute("id"));
            Assert.Equal(PhoneFixture.USER_ID, message.SelectSingleNode("header/sender/userid").InnerText);
            Assert.Equal(m_phone.Server.CompanyID, message.SelectSingleNode("header/sender/company").InnerText);
            Assert.Null(message.SelectSingleNode("header/sender/password"));
            Assert.Equal("<commandlist><module>JOB</module><command1>DONE</command1><jobid>1001</jobid></commandlist>",
                message.SelectSingleNode("header/commandlist").OuterXml);
            Assert.Null(message.SelectSingleNode("data"));
        }

        // A request with no user in its sender is never queued.
        [Fact]
        public void RequestWithoutUserIsNotQueued()
        {
            var queue = new QueueReader();
            ConnectMessage request = BaseHttpFuncs.CreateConnectMessage("JOB", "DONE", "", "", "", "1001");
            request.CHeader.CSender.UserID = "";
            BaseHttpFuncs.SendConnectDocument(request, "Job done");
            Assert.DoesNotContain(queue.Messages(), m => m.SelectSingleNode("//commandlist/module").InnerText == "JOB");
        }

        // The server's result: type in any case (unknown = error), its code as EServerRespondCode
        // (by number or name), display only for "y"; only an ok result is OK.
        [Theory]
        [InlineData("type=\"OK\"", true, ConnectMessageHeader.EResultType.ok, EServerRespondCode.UNKNOWN, false)]
        [InlineData("type=\"notok\" code=\"109\" display=\" Y \"", false, ConnectMessageHeader.EResultType.notok, EServerRespondCode.THERE_IS_NO_USER, true)]
        [InlineData("type=\"notok\" code=\"JOB_IS_LOCKED\" display=\"N\"", false, ConnectMessageHeader.EResultType.notok, EServerRespondCode.JOB_IS_LOCKED, false)]
        [InlineData("type=\"busy\"", false, ConnectMessageHeader.EResultType.error, EServerRespondCode.UNKNOWN, false)]
        public void ReplyResultIsRead(string aResultAttributes, bool aOK, ConnectMessageHeader.EResultType aType, EServerRespondCode aCode, bool aDisplay)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<message type=\"Reply\" id=\"7\"><header><result " + aResultAttributes + ">Text</result></header></message>");
            var reply = new ConnectMessage();
            reply.LoadFromXML(doc.DocumentElement);
            Assert.Equal(aOK, reply.ResultOK);
            Assert.Equal(aType, reply.CHeader.ResultType);
            Assert.Equal(aCode, reply.CHeader.GetRespondCode());
            Assert.Equal(aDisplay, reply.CHeader.Display);
            Assert.Equal("Text", reply.CHeader.Result);
        }

        private static ServerResponseData Reply(ConnectCommandList aSent, params string[] aParts)
        {
            var data = new MobileCommunicationStatusData();
            data.ServerData = TPostMan.GetEncoding().GetBytes(string.Join("<>", aParts));
            data.ResponseStatus = CommunicationStatus.Successful;
            return new ServerResponseData(data, aSent, null, false);
        }

        private static string Part(string aModule, string aCommand1, string aJobID, string aResult)
        {
            return "<message type=\"Reply\"><header><sender><userid>Connect Server</userid></sender><commandlist><module>" + aModule
                + "</module><command1>" + aCommand1 + "</command1><jobid>" + aJobID + "</jobid></commandlist>"
                + "<result " + aResult + "/></header><data><jobs/></data></message>";
        }

        // A reply may hold several messages split by "<>" (pushed parts besides the answer); the
        // sent request counts as delivered only when one part answers its command list (in any
        // case, job "0" = no job) without error, and is sent again otherwise.
        [Theory]
        [InlineData("ok", false)]
        [InlineData("other", true)]
        [InlineData("error", true)]
        [InlineData("resent", true)]
        public void ReplyDecidesWhetherToResend(string aCase, bool aResend)
        {
            var sent = new ConnectCommandList { Module = "ADMIN", Command1 = "SYNCHRONISE", JobID = "" };
            string answer = aCase == "other" ? Part("ADMIN", "JOBLIST", "", "type=\"ok\"")
                : aCase == "error" ? Part("admin", "synchronise", "0", "type=\"error\"")
                : aCase == "resent" ? Part("admin", "synchronise", "0", "type=\"notok\" code=\"266\"")
                : Part("admin", "synchronise", "0", "type=\"ok\"");
            ServerResponseData reply = Reply(sent, Part("JOB", "UNASSIGNED", "1002", "type=\"ok\""), answer);

            Assert.Equal(2, reply.ServerResponses.Count);
            Assert.Equal(aCase != "other", reply.GetConnectReplyMatchingSentCommandList() != null);
            Assert.Equal(aResend, reply.DoesMessageNeedToBeResent());
        }

        // A GPS reading is written with fixed separators whatever the device's culture.
        [Fact]
        public void GPSReadingTimeIsWrittenInTheFixedForm()
        {
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.TimeSeparator = ".";
            CultureInfo before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try
            {
                var reading = new Aldator.Connect.Common.GPS.TGPSReading { Latitude = 53.8, Longitude = -1.55, ReadDT = new DateTime(2024, 3, 5, 14, 7, 9) };
                Assert.Equal("2024-03-05T14:07:09", reading.SaveXML(new XmlDocument())["dt"].InnerText);
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        // Emojis of every range (faces, flags, newer symbols) are replaced before a message is sent.
        [Theory]
        [InlineData("Smile \U0001F600 done")]
        [InlineData("Flag \U0001F1EC\U0001F1E7 done")]
        [InlineData("Handshake \U0001F91D done")]
        public void EmojisAreRemovedFromAMessage(string aText)
        {
            string sent = new EncodingChecker(TPostMan.GetEncoding()).CheckMessageIsValid("<data>" + aText + "</data>");
            Assert.DoesNotContain(sent, char.IsSurrogate);
        }

        // A failed send with no communication data still gives a description of the problem.
        [Fact]
        public void ProblemIsDescribedWithoutCommunicationData()
        {
            Assert.NotEmpty(new ServerResponseData(null, false).GetProblemDescription());
        }

        // ADMIN|VALIDATE (set-up): the server's reply code decides what the set-up screen says.
        [Theory]
        [InlineData(EServerRespondCode.THERE_IS_NO_USER, BaseHttpFuncs.EAdminValidateResult.UserDoesntExist)]
        [InlineData(EServerRespondCode.USER_NOT_HANDHELD_ENABLED, BaseHttpFuncs.EAdminValidateResult.UserNotLicensedToThisDevice)]
        [InlineData(EServerRespondCode.COMPANY_NOT_FOUND, BaseHttpFuncs.EAdminValidateResult.CompanyNotSupported)]
        [InlineData(EServerRespondCode.DATABASE_SCHEMA_TO_OLD, BaseHttpFuncs.EAdminValidateResult.DatabaseOutOfDate)]
        [InlineData(EServerRespondCode.DIFFERENT_MESSAGE_HAS_BEEN_RECEIVED_ALREADY_WITH_THIS_MESSAGE_ID, BaseHttpFuncs.EAdminValidateResult.UnableToConnectServer)]
        [InlineData(EServerRespondCode.JOB_IS_LOCKED, BaseHttpFuncs.EAdminValidateResult.Unknown)]
        [InlineData((EServerRespondCode)9999, BaseHttpFuncs.EAdminValidateResult.Unknown)]
        public void ValidateReplyCodeGivesResult(EServerRespondCode aCode, BaseHttpFuncs.EAdminValidateResult aExpected)
        {
            Assert.Equal(aExpected, BaseHttpFuncs.MapResultCodeToAdminValidateResult(aCode));
        }

        // The admin code that unlocks resets (AdminCode screen): four decimals of
        // year*month*day / (sum of the lower-cased company id's characters), padded with zeros.
        [Theory]
        [InlineData("ACME", 2024, 3, 5, "7783")]
        [InlineData("acme", 2024, 3, 5, "7783")]
        [InlineData("2", 2024, 3, 5, "2000")]
        [InlineData("2", 2025, 1, 2, "0000")]
        public void AdminCodeFollowsCompanyAndDay(string aCompany, int aYear, int aMonth, int aDay, string aExpected)
        {
            Assert.Equal(aExpected, BaseHttpFuncs.GetAdminCode(aCompany, new DateTime(aYear, aMonth, aDay)));
        }

        // The users the server sent hold the password hash; a user's password is checked
        // against it exactly.
        [Fact]
        public void UserPasswordIsCheckedAgainstStoredHash()
        {
            ConnectUsersManager.LoadFromDatabase();
            ConnectUser user = ConnectUsersManager.ConnectUsers.Single(u => u.UserID == PhoneFixture.USER_ID);
            Assert.True(user.VerifyPassword("alice123"));
            Assert.False(user.VerifyPassword("Alice123"));
            Assert.False(user.VerifyPassword(""));
        }

        // Settings come from the database first, then the preferences, then the app's master
        // settings file, then the default; a Boolean setting is true only for "y".
        [Fact]
        public void SettingsAreLookedUpInOrder()
        {
            Settings.RefreshSettings = true;
            Settings settings = Settings.GetSettings();
            AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutString(Setting.GetSettingRegistryKeyName("TestOnlyPreference"), "42");
            Assert.Equal(120, settings.GetSettingValueInt("senddelay", 600));
            Assert.Equal(42, settings.GetSettingValueInt("TestOnlyPreference", 7));
            Assert.Equal(60, settings.GetSettingValueInt("IdleTimeoutMins", 7));
            Assert.Equal(7, settings.GetSettingValueInt("TestOnlyMissing", 7));
            Assert.True(settings.GetSettingValueBoolean("TestOnlyMissing", true));
        }

        // Messages the server pushes (MESSAGE|RECEIVED) are stored once as new; reading one
        // marks it read and queues its read receipt (MESSAGE|READ, reference = id) only once.
        [Fact]
        public void ReceivedMessageIsStoredAndReadOnce()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<data><messages><message><id>9001</id><from>office</from><fromname>The Office</fromname>"
                + "<entereddt>2024-03-05T14:07:09</entereddt><text>Call the customer</text><jobid>1001</jobid>"
                + "<responserequired>N</responserequired><readreceipt>Y</readreceipt></message></messages></data>");
            ReceivedMessageList.SaveMessagesFromXML(doc.DocumentElement);
            ReceivedMessageList.SaveMessagesFromXML(doc.DocumentElement);

            var stored = ReceivedMessageList.OpenAllMessages().Where(m => m.MessageID == 9001).ToList();
            ReceivedMessage message = Assert.Single(stored);
            Assert.Equal(EMessageType.ReceivedNew, message.MessageType);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), message.EnteredDT);
            Assert.Equal("office", message.EnteredByID);
            Assert.True(message.ReadReceipt);

            var queue = new QueueReader();
            message.DoReadMessage();
            message.DoReadMessage();
            XmlDocument receipt = queue.Messages().Single();
            Assert.Equal("MESSAGE|READ|9001", string.Join("|", receipt.SelectSingleNode("//commandlist/module").InnerText,
                receipt.SelectSingleNode("//commandlist/command1").InnerText, receipt.SelectSingleNode("//commandlist/reference").InnerText));
            Assert.Equal(EMessageType.ReceivedRead, ReceivedMessageList.OpenAllMessages().Single(m => m.MessageID == 9001).MessageType);
            message.DeleteMessageFromDatabase();
        }

        // A bulk write that fails part-way (a key that is already there) is undone as a whole,
        // and the next bulk write on the shared connection still commits.
        [Fact]
        public void FailedBulkWriteIsUndoneAndLaterWritesCommit()
        {
            string db = TSetupBase.Database.SystemDatabase.ConnectionString;
            DatabaseSQLite.ExecuteNonQuery(db, "create table bulkcheck (id integer primary key, name text)");
            try
            {
                Assert.ThrowsAny<Exception>(() => DatabaseSQLite.ExecuteBulk(db,
                    new System.Collections.Generic.List<string> { "insert into bulkcheck values (1, 'boiler')", "insert into bulkcheck values (1, 'valve')" }));
                DatabaseSQLite.ExecuteBulk(db, new System.Collections.Generic.List<string> { "insert into bulkcheck values (2, 'pump')" });
                Assert.Equal(1, DatabaseSQLite.ExecuteScalarInt(db, "select count(*) from bulkcheck"));
            }
            finally
            {
                DatabaseSQLite.ExecuteNonQuery(db, "drop table bulkcheck");
            }
        }
    }
}
