/*
 * Describes database tables: each entry pairs a table name with SQL text and a flag set from
 * aInternalCreated. The list type groups such entries under a database name. All values are fixed
 * at construction and are exposed only through getters.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace Aldator.Connect.Common
{
    public class TDataTableDescription
    {
        public string Name
        {
            get
            {
                return m_Name;
            }
        } 
        public string SQL
        {
            get
            {
                return m_SQL;
            }
        }
        public Boolean InternalCreated
        {
            get
            {
                return m_InternalCreated;
            }
        }

        String m_Name = "";
        String m_SQL = "";
        Boolean m_InternalCreated = false;

        public TDataTableDescription(String aTableName, String aSQL, Boolean aInternalCreated)
        {
            m_Name = aTableName;
            m_SQL = aSQL;
            m_InternalCreated = aInternalCreated;
        }
    }

    /// <summary>
    /// A List of table descriptions that also carries the name of the database it belongs to.
    /// </summary>
    public class TDataTableDescriptionList : List<TDataTableDescription>
    {
        public String DataBaseName
        {
            get
            {
                return m_DataBaseName;
            }
        }
        String m_DataBaseName = "";
        public TDataTableDescriptionList(String aDataBaseName)
        {
            m_DataBaseName = aDataBaseName;
        }
    }
}
