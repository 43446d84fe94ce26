/*
 * Every query overload ends in one private GetDataTable, which opens a new connection through
 * Open, binds the values, fills a DataTable and times the call. GetAllValues and GetValue cut that
 * table down to first-column text. Commands and schema checks open their own connections through
 * Open too, and catch any exception so that it comes back as false or 0. The provider is fixed
 * when the object is built, so an overload that takes another connection string still uses the PDM
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;

/// <summary>
/// ADO.NET access to the PDM database: the provider and the connection string come from the
/// connectionStrings entry PDM of the running program's config. A failed query is reported by its
/// return value and writes no log.
/// </summary>
public class DBConnection : IDatabaseConnection
{
    /// <summary>
    /// SQL Server's default command timeout, in seconds.
    /// </summary>
    private const int defaultTimeout = 30;

    /// <summary>
    /// Builds every connection and data adapter, so a connection string passed to an overload must
    /// suit this same provider.
    /// </summary>
    private readonly DbProviderFactory factory;
    private readonly string connectionString;

    /// <summary>
    /// Needs a PDM entry whose provider is registered. A missing entry or an unknown provider
    /// throws here instead of being reported as a failed query.
    /// </summary>
    public DBConnection()
    {
        ConnectionStringSettings pdm = ConfigurationManager.ConnectionStrings["PDM"];
        factory = DbProviderFactories.GetFactory(pdm.ProviderName);
        connectionString = pdm.ConnectionString;
    }

    #region Queries

    /// <summary>
    /// Every GetDataTable overload ends here. Returns null, with error set, when the query fails.
    /// </summary>
    public DataTable GetDataTable(string query, string ConnectionStr, int timeout, out decimal queryTime, out bool error)
    {
        // An empty value array means the query binds no parameters.
        return GetDataTable(query, ConnectionStr, timeout, new object[0], out queryTime, out error);
    }

    /// <summary>
    /// Every query runs here, with the values bound to @p0, @p1 and so on.
    /// </summary>
    private DataTable GetDataTable(string query, string ConnectionStr, int timeout, object[] values, out decimal queryTime, out bool error)
    {
        // The clock starts before the connection opens, so queryTime counts the connect time as
        // well as the query.
        DateTime start = DateTime.Now;
        DataTable dt = new DataTable();
        error = false;
        try
        {
            using (DbConnection con = Open(ConnectionStr))
            using (DbCommand cmd = con.CreateCommand())
            using (DbDataAdapter adapter = factory.CreateDataAdapter())
            {
                cmd.CommandText = query;
                cmd.CommandTimeout = timeout;
                // Values are bound by position. For example, the values {42, "A"} become @p0 = 42
                // and @p1 = "A", so the query text must use those names.
                for (int i = 0; i < values.Length; i++)
                {
                    DbParameter parameter = cmd.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    cmd.Parameters.Add(parameter);
                }
                adapter.SelectCommand = cmd;
                // The connection is already open, so Fill leaves it open; the using blocks close
                // and dispose the connection, the command and the adapter.
                adapter.Fill(dt);
            }
        }
        catch (Exception)
        {
            // A table that was partly filled is dropped, so callers get either a full result or
            // null.
            dt = null;
            error = true;
        }
        // This runs on success and on failure. For example, a call that takes 1.5 seconds gives
        // 1.5.
        queryTime = (decimal)(DateTime.Now - start).TotalSeconds;
        return dt;
    }

    /// <summary>
    /// Runs with the PDM connection string and the 30-second default timeout, and drops the error
    /// flag.
    /// </summary>
    public DataTable GetDataTable(string query)
    {
        return GetDataTable(query, connectionString);
    }

    public DataTable GetDataTable(string query, int timeout, out bool error)
    {
        return GetDataTable(query, connectionString, timeout, out error);
    }

    public DataTable GetDataTable(string query, int timeout, out decimal queryTime)
    {
        bool error;
        return GetDataTable(query, connectionString, timeout, out queryTime, out error);
    }

    public DataTable GetDataTable(string query, int timeout, out decimal queryTime, out bool error)
    {
        return GetDataTable(query, connectionString, timeout, out queryTime, out error);
    }

    public DataTable GetDataTable(string query, out bool error)
    {
        return GetDataTable(query, connectionString, defaultTimeout, out error);
    }

    public DataTable GetDataTable(string query, string ConnectionStr)
    {
        bool error;
        return GetDataTable(query, ConnectionStr, defaultTimeout, out error);
    }

    public DataTable GetDataTable(string query, string ConnectionStr, int timeout, out bool error)
    {
        decimal queryTime;
        return GetDataTable(query, ConnectionStr, timeout, out queryTime, out error);
    }

    public DataTable GetDataTable(string query, string ConnectionStr, out bool error)
    {
        return GetDataTable(query, ConnectionStr, defaultTimeout, out error);
    }

    /// <summary>
    /// Same as the params overload with no values bound.
    /// </summary>
    public List<string> GetAllValues(string query)
    {
        return GetAllValues(query, new object[0]);
    }

    /// <summary>
    /// The first column of every row, as text, with the values bound to @p0, @p1 and so on; empty
    /// when the query fails.
    /// </summary>
    public List<string> GetAllValues(string query, params object[] parameters)
    {
        List<string> values = new List<string>();
        decimal queryTime;
        bool error;
        DataTable dt = GetDataTable(query, connectionString, defaultTimeout, parameters, out queryTime, out error);
        if (dt != null)
        {
            foreach (DataRow row in dt.Rows)
            {
                // A NULL in the first column becomes "" because DBNull's text is empty.
                values.Add(row[0].ToString());
            }
        }
        // An empty list means either no rows or a failed query; the caller cannot tell which.
        return values;
    }

    public List<string> GetAllValues(string query, bool usingTempTable)
    {
        return GetAllValues(query);
    }

    /// <summary>
    /// The first column of the first row, as text; "" when there is none or the query fails.
    /// </summary>
    public string GetValue(string query)
    {
        // The whole query runs and every row is converted, but only the first value is kept.
        List<string> values = GetAllValues(query);
        return values.Count > 0 ? values[0] : "";
    }

    public string GetValue(string query, bool usingTempTable)
    {
        return GetValue(query);
    }

    /// <summary>
    /// Returns exactly what GetValue returns.
    /// </summary>
    public string GetValueAvoidGarbageCollectorWait(string query)
    {
        return GetValue(query);
    }

    #endregion Queries

    #region Commands

    /// <summary>
    /// False when the command fails.
    /// </summary>
    public bool ExecuteCommand(string cmd)
    {
        // No CommandTimeout is set here, so the provider's default applies, unlike the queries.
        try
        {
            using (DbConnection con = Open(connectionString))
            using (DbCommand command = con.CreateCommand())
            {
                command.CommandText = cmd;
                command.ExecuteNonQuery();
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool ExecuteCommandFromSqlFile(string fullFileName)
    {
        // A missing file returns false without opening a connection. Otherwise the whole file text
        // is sent as one command.
        return File.Exists(fullFileName) && ExecuteCommand(File.ReadAllText(fullFileName));
    }

    #endregion Commands

    #region Schema

    /// <summary>
    /// Asks the connection's schema; restrictions are catalog, owner, table, then table type.
    /// </summary>
    public bool TableExists(string tableName)
    {
        // A null restriction matches anything, so a table of this name under any catalog or owner
        // counts.
        return SchemaRows("Tables", new string[] { null, null, tableName, null }) > 0;
    }

    /// <summary>
    /// Asks the connection's schema; restrictions are catalog, owner, table, then column.
    /// </summary>
    public bool FieldExists(string tableName, string fieldName)
    {
        return SchemaRows("Columns", new string[] { null, null, tableName, fieldName }) > 0;
    }

    /// <summary>
    /// A connection or schema error also returns 0, so TableExists and FieldExists report false
    /// rather than throw.
    /// </summary>
    private int SchemaRows(string collectionName, string[] restrictions)
    {
        try
        {
            using (DbConnection con = Open(connectionString))
            {
                return con.GetSchema(collectionName, restrictions).Rows.Count;
            }
        }
        catch (Exception)
        {
            return 0;
        }
    }

    #endregion Schema

    /// <summary>
    /// Returns an open connection that the caller must dispose. Any failure to open throws into the
    /// caller's try block.
    /// </summary>
    private DbConnection Open(string connectionStr)
    {
        DbConnection con = factory.CreateConnection();
        con.ConnectionString = connectionStr;
        con.Open();
        return con;
    }

    #region Not used by this tool

    /// <summary>
    /// These IDatabaseConnection members throw NotSupportedException whenever they are called.
    /// </summary>
    public int SqlServerMajorVersion { get { throw new NotSupportedException(); } }
    public int SqlServerMinorVersion { get { throw new NotSupportedException(); } }
    public string SqlVersionNumeric { get { throw new NotSupportedException(); } }
    public bool DocsMatchFilter(string docUids, string filter) { throw new NotSupportedException(); }
    public bool FieldIsNullable(string tableName, string fieldName) { throw new NotSupportedException(); }
    public string GetDocumentValue(long docUid, string field) { throw new NotSupportedException(); }
    public long GetLinkedChildModel(long docUid) { throw new NotSupportedException(); }
    public long GetLinkedParentDrawing(long docUid) { throw new NotSupportedException(); }
    public List<long> GetModelChildren(long docUid) { throw new NotSupportedException(); }
    public List<List<string>> GetRecordset(string query) { throw new NotSupportedException(); }
    public string GetRevisionValue(long docUid, string rev, string field) { throw new NotSupportedException(); }
    public string GetTablesPrimaryKeyColumn(string tableName) { throw new NotSupportedException(); }
    public long GetUidFromId(string id) { throw new NotSupportedException(); }
    public bool IsCommandSafe(string cmd) { throw new NotSupportedException(); }
    public bool IsQuerySafe(string query) { throw new NotSupportedException(); }
    public bool IsValidDocFilter(string query) { throw new NotSupportedException(); }

    #endregion Not used by this tool
}
