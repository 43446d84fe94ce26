/*
 * Contract for a database access object. It covers scalar, list, recordset and DataTable queries,
 * and running commands from strings or SQL files. It also covers table and field checks, plus
 * document, revision and model lookups by numeric uid.
 */
using System;
using System.Collections.Generic;
using System.Data;

public interface IDatabaseConnection
{
    /// <summary>
    /// The server version is exposed both as two ints and as a numeric string.
    /// </summary>
    int SqlServerMajorVersion { get; }
    int SqlServerMinorVersion { get; }
    string SqlVersionNumeric { get; }
    bool DocsMatchFilter(string docUids, string filter);
    bool ExecuteCommand(string cmd);
    bool ExecuteCommandFromSqlFile(string fullFileName);
    bool FieldExists(string tableName, string fieldName);
    bool FieldIsNullable(string tableName, string fieldName);
    List<string> GetAllValues(string query);
    List<string> GetAllValues(string query, bool usingTempTable);
    /// <summary>
    /// values is a params array, so arguments can follow the query inline.
    /// </summary>
    List<string> GetAllValues(string query, params object[] values);
    DataTable GetDataTable(string query);
    /// <summary>
    /// The out overloads report failure through error and elapsed time through queryTime, a
    /// decimal, alongside the returned table.
    /// </summary>
    DataTable GetDataTable(string query, int timeout, out bool error);
    DataTable GetDataTable(string query, int timeout, out decimal queryTime);
    DataTable GetDataTable(string query, int timeout, out decimal queryTime, out bool error);
    DataTable GetDataTable(string query, out bool error);
    /// <summary>
    /// These overloads take a connection string on each call.
    /// </summary>
    DataTable GetDataTable(string query, string ConnectionStr);
    DataTable GetDataTable(string query, string ConnectionStr, int timeout, out bool error);
    DataTable GetDataTable(string query, string ConnectionStr, int timeout, out decimal queryTime, out bool error);
    DataTable GetDataTable(string query, string ConnectionStr, out bool error);
    string GetDocumentValue(long docUid, string field);
    long GetLinkedChildModel(long docUid);
    long GetLinkedParentDrawing(long docUid);
    List<long> GetModelChildren(long docUid);
    /// <summary>
    /// Rows come back as nested string lists rather than as a DataTable.
    /// </summary>
    List<List<string>> GetRecordset(string query);
    string GetRevisionValue(long docUid, string rev, string field);
    string GetTablesPrimaryKeyColumn(string tableName);
    long GetUidFromId(string id);
    string GetValue(string query);
    string GetValue(string query, bool usingTempTable);
    string GetValueAvoidGarbageCollectorWait(string query);
    bool IsCommandSafe(string cmd);
    bool IsQuerySafe(string query);
    bool IsValidDocFilter(string query);
    bool TableExists(string tableName);
}
