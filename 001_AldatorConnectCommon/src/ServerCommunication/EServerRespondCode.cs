/*
 * Named numeric response codes. Each value is set explicitly and the numbers are sparse and not in
 * ascending order, so an integer cast to this enum gets a name only when it matches one of them
 * exactly.
 */
namespace Aldator.Connect.Common.ServerCommunication
{
    public enum EServerRespondCode
    {
        /// <summary>
        /// UNKNOWN is 0, so it is also the default value of the type.
        /// </summary>
        UNKNOWN = 0,
        USER_NOT_LICENSED_TO_THIS_DEVICE = 1,
        COULD_NOT_CONNECT_TO_DATABASE_SERVER = 8,
        NO_DATABASE_DSN = 9,
        COMPANY_NOT_FOUND = 10,
        UNABLE_TO_CREATE_DSN = 11,
        UNABLE_TO_LOG_TO_CONNECT_DATABASE = 12,
        NO_SUCH_COMPANY_DATABASE = 13,
        UNABLE_TO_LOG_TO_OTHER_DATABASE = 14,
        JOB_IS_LOCKED = 29,
        NO_M_RECORD_FOR_JOB = 34,
        THERE_IS_NO_TEMPLATE = 41,
        JOBS_MISMATCH = 106,
        DATABASE_SCHEMA_TO_OLD = 108,
        THERE_IS_NO_USER = 109,
        NOT_EXTERNAL_USER = 111,
        SERVER_LICENCE_INVALID = 114,
        NO_AVAILABLE_LICENSES = 115,
        NO_USERS_ALLOWED = 117,
        JOB_DOES_NOT_EXIST = 137,
        JOB_HAS_BEEN_CANCELLED = 138,
        JOB_IS_NOT_ASSIGNED_TO = 139,
        JOB_HAS_ALREADY_BEEN_PROCESSED = 140,
        COULD_NOT_RECORD_DATA = 169,
        UNKNOWN_COMMAND_LIST = 181,
        USER_NOT_HANDHELD_ENABLED = 182,
        UNKNOWN_TEMPORARY_ID = 254,
        INVALID_PERIOD_TIMES = 265, 
        DIFFERENT_MESSAGE_HAS_BEEN_RECEIVED_ALREADY_WITH_THIS_MESSAGE_ID = 266, 
        NO_SUCH_JOB = 531, 
        NO_SUCH_NODE = 624, 
        NO_SUCH_JOB_2 = 628,
        IO_ERROR = 1468,
        NO_M_RECORD_FOR_JOB_2 = 1531,
        PREVIOUS_MESSAGE_NOT_PROCESSED = 3907,
        SOCKET_ERROR_10060 = 4066,
        RECEIVED_STOCK_ORDER_LINE_WITH_ZERO_QUANTITY = 4493,
        NO_GIS_LAYERS_WITH_PROJECTID = 4931,
        INVALID_VIEW_ID_SPECIFIED = 4933,
        /// <summary>
        /// Listed out of order, which does no harm since the value is explicit. A new member must
        /// take an unused number, or it becomes an alias of an existing one.
        /// </summary>
        MESSAGE_DOES_NOT_EXIST = 51,
        CONNECT_MOBILE_NOT_SUPPORTED = 5972,
        NO_TRIAL_COMPANY_INFO = 5973,
        NO_TRIAL_PASSWORD_SETUP = 5974,
        INCORRECT_TRIAL_PASSWORD = 5975
    }
}
