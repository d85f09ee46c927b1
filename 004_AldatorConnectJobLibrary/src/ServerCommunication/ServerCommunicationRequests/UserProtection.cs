/*
 * Defines the requests of the "USERPROTECTION" command group: Start, OK, Mode and Stop. OK, Mode
 * and Stop also have subclasses that fill the second sub-command with a fixed value (TRAVEL, WORK
 * or BATTERYLOW). Their parameterless constructors leave the second sub-command empty. The third
 * sub-command is empty in every request here.
 */
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using Aldator.Connect.Common;


namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    public abstract class UserProtection : ServerCommunicationRequest
    {
        public UserProtection(string aCommand1, string aCommand2, string aCommand3)
            : base("USERPROTECTION", aCommand1, aCommand2, aCommand3)
        {
        }

        public class Start : UserProtection
        {
            public Start()
                : base("START", "", "")
            {
            }
        }

        public class OK : UserProtection
        {
            public OK()
                : base("OK", "", "")
            {
            }

            public OK(string aCommand2)
                : base("OK", aCommand2, "")
            {
            }
        }

        // 001 TProtectionOK / TProtectionModeChange put the mode into command2 (TRAVEL, WORK).
        public class OKTravel : OK { public OKTravel() : base("TRAVEL") { } }
        /// <summary>
        /// Like OKTravel, this only changes the second sub-command. The first stays "OK" and the
        /// third stays empty.
        /// </summary>
        public class OKWork : OK { public OKWork() : base("WORK") { } }

        public class Mode : UserProtection
        {
            public Mode()
                : base("MODE", "", "")
            {
            }

            public Mode(string aCommand2)
                : base("MODE", aCommand2, "")
            {
            }
        }

        /// <summary>
        /// The Mode variants use the same TRAVEL and WORK values as the OK variants, but under the
        /// "MODE" sub-command.
        /// </summary>
        public class ModeTravel : Mode { public ModeTravel() : base("TRAVEL") { } }
        public class ModeWork : Mode { public ModeWork() : base("WORK") { } }

        public class Stop : UserProtection
        {
            public Stop(string aCommand2)
                : base("STOP", aCommand2, "")
            {
            }

            public Stop()
                : base("STOP", "", "")
            {
            }
        }

        /// <summary>
        /// Sends "STOP" with "BATTERYLOW" as the second sub-command, where the plain Stop() leaves
        /// it empty.
        /// </summary>
        public class StopBatteryLow : Stop
        {
            public StopBatteryLow()
                : base("BATTERYLOW")
            {
            }
        }
    }
}
