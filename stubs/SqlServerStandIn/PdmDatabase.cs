// Part of the SQL Server stand-in: makes the PDM database from PdmSchema.sql and adds rows to it,
// for the host example and the tests.
using System;
using System.Data.Common;
using System.IO;

namespace SqlServerStandIn
{
    public static class PdmDatabase
    {
        /// <summary>
        /// Runs PdmSchema.sql from the program's folder, which makes a fresh database.
        /// </summary>
        public static void Create(string connectionString)
        {
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdmSchema.sql"));
            using (DbConnection con = Open(connectionString))
            using (DbCommand cmd = con.CreateCommand())
            {
                cmd.CommandText = script;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds one row; the values are passed as parameters, in the order of the comma-separated
        /// column names.
        /// </summary>
        public static void Insert(string connectionString, string table, string columns, params object[] values)
        {
            using (DbConnection con = Open(connectionString))
            using (DbCommand cmd = con.CreateCommand())
            {
                string[] names = new string[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    names[i] = "@p" + i;
                    DbParameter p = cmd.CreateParameter();
                    p.ParameterName = names[i];
                    p.Value = values[i] ?? DBNull.Value;
                    cmd.Parameters.Add(p);
                }
                cmd.CommandText = "INSERT INTO " + table + " (" + columns + ") VALUES (" + string.Join(", ", names) + ")";
                cmd.ExecuteNonQuery();
            }
        }

        private static DbConnection Open(string connectionString)
        {
            DbConnection con = StandInFactory.Instance.CreateConnection();
            con.ConnectionString = connectionString;
            con.Open();
            return con;
        }
    }
}
