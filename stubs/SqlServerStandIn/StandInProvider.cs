// Stand-in for SQL Server, which can't run here: an ADO.NET provider over Mono.Data.Sqlite,
// registered under the invariant name SqlServerStandIn in the system.data/DbProviderFactories
// section of a program's config. Each command's T-SQL is rewritten into SQLite's forms (TOP n,
// GETDATE(), GETDATE() - n, the [DBO]. prefix, INT IDENTITY(1,1) NOT NULL) and executed for real;
// an empty IN list, which SQLite accepts, is refused as SQL Server refuses it.
// PdmSchema.sql beside it holds the PDM's tables.
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new SqliteParameter();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new StandInDataAdapter();
        }
    }

    /// <summary>
    /// Fills without key information, as SQL Server's adapter does by default.
    /// </summary>
    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }

    public sealed class StandInConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            Inner.Open();
        }

        public override void Close()
        {
            Inner.Close();
        }

        /// <summary>
        /// Answers "Tables" and "Columns" with SQL Server's restriction order: catalog, owner,
        /// table, then table type or column.
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            return Inner.GetSchema(collectionName, restrictionValues);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Keeps the T-SQL text as given and hands SQLite its rewritten form on execution.
    /// </summary>
    public sealed class StandInCommand : DbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private StandInConnection connection;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbTransaction DbTransaction { get { return inner.Transaction; } set { inner.Transaction = (SqliteTransaction)value; } }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (StandInConnection)value;
                inner.Connection = connection == null ? null : connection.Inner;
            }
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
            Prepared().Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Prepared().ExecuteReader(behavior);
        }

        public override int ExecuteNonQuery()
        {
            return Prepared().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return Prepared().ExecuteScalar();
        }

        private SqliteCommand Prepared()
        {
            inner.CommandText = TSql.ToSqlite(CommandText);
            return inner;
        }
    }

    /// <summary>
    /// Rewrites the T-SQL forms the project sends into SQLite's.
    /// </summary>
    public static class TSql
    {
        private static readonly Regex Top = new Regex(@"\bSELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);

        public static string ToSqlite(string sql)
        {
            if (Regex.IsMatch(sql, @"\bIN\s*\(\s*\)", RegexOptions.IgnoreCase))
            {
                throw new SqliteException("Incorrect syntax near ')'.");
            }
            sql = Regex.Replace(sql, @"\[DBO\]\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+NOT\s+NULL", "INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bGETDATE\(\)\s*-\s*(\d+)", "datetime('now', 'localtime', '-$1 days')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bGETDATE\(\)", "datetime('now', 'localtime')", RegexOptions.IgnoreCase);

            Match top = Top.Match(sql);
            while (top.Success)
            {
                int end = EndOfQuery(sql, top.Index + top.Length);
                StringBuilder sb = new StringBuilder(sql);
                sb.Insert(end, " LIMIT " + top.Groups[1].Value);
                sb.Remove(top.Index, top.Length);
                sb.Insert(top.Index, "SELECT ");
                sql = sb.ToString();
                top = Top.Match(sql);
            }
            return sql;
        }

        /// <summary>
        /// The end of the query or sub-query that starts before this position: the bracket that
        /// closes around it, else the end of the text. Brackets inside quotes are passed over.
        /// </summary>
        private static int EndOfQuery(string sql, int start)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')')
                {
                    if (depth == 0)
                    {
                        return i;
                    }
                    depth--;
                }
            }
            return sql.TrimEnd().Length;
        }
    }
}
