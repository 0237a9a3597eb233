using System;
using System.Data;
using Npgsql;

namespace DLL_Connection
{
    /// <summary>
    /// Runs SQL on PostgreSQL. ConnectionString is the one setting: the TCMA_DB environment variable,
    /// else the local tcma database. Failures are logged through clsErrorLog.
    /// </summary>
    public class clsDB
    {
        public static string ConnectionString = Environment.GetEnvironmentVariable("TCMA_DB") ?? "Host=localhost;Username=postgres;Password=postgres;Database=tcma";

        private DataTable dataTable;

        public clsDB()
        {
        }

        /// <summary>
        /// Runs a query in the default database. DataTable is null when it fails.
        /// </summary>
        public clsDB(string sql)
        {
            try
            {
                using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sql, ConnectionString))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    dataTable = dt;
                }
            }
            catch (Exception e)
            {
                new DLL_Error_Log.clsErrorLog().errLog(e, sql);
            }
        }

        public DataTable DataTable
        {
            get { return dataTable; }
        }

        /// <summary>
        /// Runs a statement in the database named dbName; false when it fails. showMsg and msg are
        /// not used.
        /// </summary>
        public bool bExNonQuery(string sql, bool showMsg, string msg, string dbName)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(ConnectionString);
            builder.Database = dbName;
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(builder.ConnectionString))
                {
                    conn.Open();
                    new NpgsqlCommand(sql, conn).ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                new DLL_Error_Log.clsErrorLog().errLog(e, sql);
                return false;
            }
        }
    }
}
