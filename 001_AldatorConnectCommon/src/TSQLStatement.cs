using System.Collections.Generic;

namespace Aldator.Connect.Common
{
    /// <summary>
    /// One statement of a bulk run (DatabaseSQLite.ExecuteBulk) with the values of its named
    /// parameters, keyed like "@code".
    /// </summary>
    public class TSQLStatement
    {
        public string SQL { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
    }
}
