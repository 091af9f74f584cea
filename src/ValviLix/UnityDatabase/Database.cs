/*
 * Lazily builds and caches one runtime database from the TablesDatabase asset in Resources. If
 * that asset is missing, the null source is logged by RuntimeDatabase, and lookups then return
 * null or default.
 */
using UnityEngine;

using ValviLix.UnityDatabase.Tables;

namespace ValviLix.UnityDatabase
{
    public static class Database
    {
        private static IRuntimeDatabase runtimeDatabase;

        public static IRuntimeDatabase RuntimeInstance
        {
            get
            {
                if (runtimeDatabase == null)
                {
                    runtimeDatabase = new RuntimeDatabase(LoadTablesDatabase());
                }

                return runtimeDatabase;
            }
        }

        private static TablesDatabase LoadTablesDatabase()
        {
            return Resources.Load("TablesDatabase") as TablesDatabase;
        }
    }
}
