/*
 * Builds the user protection messages sent to the server as ConnectMessage objects under module
 * "USERPROTECTION". The base class fixes Command1 per subclass and asks each subclass for its
 * second command and reference. CreateMessage then attaches an empty "data" element as the XML
 * payload. The OK and MODE constructors also write the static TUserProtectionManager.Mode and move
 * NextAlert forward by the mode's interval, so creating one of these messages changes persisted
 * state even if it is never sent.
 */
using System;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using System.Xml;

namespace Aldator.Connect.Common.UserProtection.Messages
{
    public abstract class TUserProtectionServerMessage
    {
        public const String MODULE_NAME = "USERPROTECTION";
        private EProtectionMode m_Mode = EProtectionMode.Work;
        public EProtectionMode Mode
        {
            get { return m_Mode; }
            set { m_Mode = value; }
        }

        private String m_Command1 = "";
        public String Command1
        {
            get { return m_Command1; }
            set { m_Command1 = value; }
        }

        /// <summary>
        /// Subclasses supply the second command and the reference text that CreateMessage passes to
        /// BaseHttpFuncs.CreateConnectMessage.
        /// </summary>
        abstract protected String GetCommand2();
        abstract protected String GetReference();

        private DateTime m_ReferenceTime;
        public DateTime ReferenceTime
        {
            get { return m_ReferenceTime; }
            set { m_ReferenceTime = value; }
        }

        /// <summary>
        /// Arguments go to CreateConnectMessage as module, Command1, Command2, an empty string, the
        /// reference and another empty string. The payload is always an empty "data" element,
        /// created in a fresh XmlDocument.
        /// </summary>
        public ConnectMessage CreateMessage()
        {
            ConnectMessage lMessage = BaseHttpFuncs.CreateConnectMessage(MODULE_NAME, Command1, GetCommand2(), "", GetReference(), "");

            XmlDocument lParentNode = new XmlDocument();
            XmlElement lChild = lParentNode.CreateElement("data");
            lMessage.CData.XMLData = lChild;

            return lMessage;
        }

        public TUserProtectionServerMessage(String aCommand1, DateTime aReferenceTime, EProtectionMode aMode)
        {
            Command1 = aCommand1;
            ReferenceTime = aReferenceTime;
            Mode = aMode;
        }
    }

    public class TProtectionModeChange : TUserProtectionServerMessage
    {
        public TProtectionModeChange(EProtectionMode aMode, DateTime aReferenceTime)
            : base("MODE", aReferenceTime, aMode)
        {
            TUserProtectionManager.Mode = aMode;
            // GetInterval reads the mode stored just above. With default settings in Work mode,
            // NextAlert becomes now plus 60 minutes.
            TUserProtectionManager.NextAlert = TConverting.GetCurrentDT().Add(TUserProtectionManager.TSettings.GetInterval());
        }

        /// <summary>
        /// Command2 is the upper-case mode name, for example "TRAVEL" or "WORK", and is empty when
        /// unprotected.
        /// </summary>
        protected override string GetCommand2()
        {
            if (Mode == EProtectionMode.Unprotected)
                return "";

            return Mode.ToString().ToUpper();
        }

        protected override string GetReference()
        {
            if (Mode == EProtectionMode.Unprotected)
                return "";

            // The custom format carries no time zone offset, so the server receives the wall-clock
            // time as it stands.
            return ReferenceTime.ToString("yyyy-MM-ddTHH:mm:ss");
        }
    }

    public class TProtectionOK : TUserProtectionServerMessage
    {
        public TProtectionOK(DateTime aReferenceTime, EProtectionMode aMode)
            : base("OK", aReferenceTime, aMode)
        {
            TUserProtectionManager.Mode = aMode;
            TUserProtectionManager.NextAlert = TConverting.GetCurrentDT().Add(TUserProtectionManager.TSettings.GetInterval());
        }

        protected override string GetCommand2()
        {
            if (Mode == EProtectionMode.Unprotected)
                return "";

            return Mode.ToString().ToUpper();
        }

        protected override string GetReference()
        {
            if (Mode == EProtectionMode.Unprotected)
                return "";

            return ReferenceTime.ToString("yyyy-MM-ddTHH:mm:ss");
        }
    }

    public class TProtectionStart : TUserProtectionServerMessage
    {
        public TProtectionStart(DateTime aReferenceTime, EProtectionMode aMode)
            : base("START", aReferenceTime, aMode)
        {}

        protected override string GetCommand2()
        {
            return "";
        }

        protected override string GetReference()
        {
            return "";
        }
    }

    public class TProtectionStop : TUserProtectionServerMessage
    {
        /// <summary>
        /// A stop always uses the default DateTime and Unprotected mode, and both its command parts
        /// after "STOP" are empty.
        /// </summary>
        public TProtectionStop()
            : base("STOP", new DateTime(), EProtectionMode.Unprotected)
        {}

        protected override string GetCommand2()
        {
            return "";
        }

        protected override string GetReference()
        {
            return "";
        }
    }

    /// <summary>
    /// Keeps "STOP" as Command1 and the empty reference from TProtectionStop, and only changes
    /// Command2.
    /// </summary>
    public class TProtectionStopBatteryLow : TProtectionStop
    {
        protected override string GetCommand2()
        {
            return "BATTERYLOW";
        }
    }
}
