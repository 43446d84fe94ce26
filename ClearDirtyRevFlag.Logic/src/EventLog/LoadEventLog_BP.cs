using GARVAREN.Common.BackgroundMethods;
using GARVAREN.Common.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using ClearDirtyRevFlag.Data;

namespace ClearDirtyRevFlag.Logic.EventLog
{
    /// <summary>
    /// Background method to load the dirty revision event log into a data table.
    /// </summary>
    public class LoadEventLog_BP : BackgroundMethod, INotifyPropertyChanged
    {
        // Members
        private long asmUid;
        private DataTable dt;

        /// <summary>
        /// Property changed event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise the property changed event.
        /// </summary>
        /// <param name="name">Property name</param>
        internal void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Convenience property to return logger.
        /// </summary>
        private ILogger Log { get { return Data.AppLogger.Instance.Logger; } }

        /// <summary>
        /// Convenience property to return localizer.
        /// </summary>
        private Localization Localizer
        {
            get
            {
                return SharedCode.Localizer;
            }
        }

        /// <summary>
        /// Gets the unique id for the assembly associated with the dirty revision event log.
        /// </summary>
        public long AsmUid { get => asmUid; }

        /// <summary>
        /// Gets the data table containing the dirty revision event log records.
        /// </summary>
        public DataTable AsmData { get => dt; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadEventLog_BP"/> class.
        /// </summary>
        /// <param name="aUid">Assembly unique id</param>
        public LoadEventLog_BP(long aUid)
        {
            asmUid = aUid;
        }

        /// <summary>
        /// Method with logic to be executed as a background process.
        /// </summary>
        /// <param name="backgroundProcessing">Background processing dialog window.</param>
        public override void DoWork(BackgroundProcessing backgroundProcessing)
        {
            RefreshDataTable();
        }

        /// <summary>
        /// Gets the initial values for the background method.
        /// </summary>
        /// <returns>Background method values</returns>
        public override BackgroundValues GetInitialValues()
        {
            BackgroundValues values = new BackgroundValues
            {
                title = "Gathering components",
                msg = "Please wait...",
                totalMain = -1,
                labelMain = "",
                totalSecondary = -2
            };

            return values;
        }

        /// <summary>
        /// Refresh the data table containing the dirty revision event log records.
        /// </summary>
        private void RefreshDataTable()
        {
            // The list doubles as the visited set for GetDescendants, so it must start empty; the
            // assembly itself is never added, only its children at any depth.
            List<long> descendants = new List<long>();

            // Get unique ids of all descendants
            GetDescendants(AsmUid, ref descendants);

            // Get last revision approval date
            string lastRevApprovalDate = SharedCode.DBConnection.GetValue($"SELECT TOP 1 {Localizer.ApprovalDateField} " +
                $"FROM {Localizer.RevTable} WHERE {Localizer.DocUidField} = {AsmUid} ORDER BY {Localizer.ApprovalDateField} DESC");

            // Construct sql statement depending on whether or not object has revision
            StringBuilder sb = new StringBuilder("");
            sb.Append("SELECT E.EVENT_DATE_TIME AS [EVENT], E.COMPUTER, E.USER_ID AS [USER], ");
            sb.Append("C." + Localizer.IdField + " AS [CHILD ID], C." + Localizer.Description + " AS [CHILD DESCRIPTION], C." + Localizer.RevField + " AS [CHILD REVISION], ");
            sb.Append("P." + Localizer.IdField + " AS [PARENT ID], P." + Localizer.Description + " AS [PARENT DESCRIPTION], P." + Localizer.RevField + " AS [PARENT REVISION] ");
            sb.Append("FROM " + Localizer.DocTable + " AS C INNER JOIN DR_FLAG_EVENT_LOG AS E ");
            sb.Append("ON C." + Localizer.UidField + " = E.CHILD_UNIQUE_ID INNER JOIN " + Localizer.DocTable + " AS P ");
            sb.Append("ON E.PARENT_UNIQUE_ID = P." + Localizer.UidField + " ");
            // With no descendants the list is NULL, as an empty IN list is not valid SQL, so an
            // assembly with no children loads an empty log.
            sb.Append("WHERE E.CHILD_UNIQUE_ID IN (" + (descendants.Count > 0 ? string.Join(",", descendants) : "NULL") + ") ");

            // An empty result means the assembly has no approved revision, so every logged event
            // for its descendants is returned rather than only those after the latest approval.
            if (lastRevApprovalDate != "")
            {
                sb.Append("AND E.EVENT_DATE_TIME > ");
                sb.Append($"(SELECT TOP 1 {Localizer.ApprovalDateField} FROM " +
                        $"{Localizer.RevTable} WHERE {Localizer.DocUidField} = {AsmUid} ORDER BY {Localizer.ApprovalDateField} DESC) ");
            }

            sb.Append("ORDER BY E.EVENT_DATE_TIME");

            // Create data table
            dt = SharedCode.DBConnection.GetDataTable(sb.ToString());
            // Raised after dt is replaced so bindings on AsmData pick up the new table; the table
            // is replaced, never filled in place.
            OnPropertyChanged("AsmData");
        }

        /// <summary>
        /// Gets the unique ids of all the descendants of an item recursively.
        /// </summary>
        /// <param name="parentUid">Unique id of the parent item</param>
        /// <param name="descendants">Unique ids of all descendants</param>
        private void GetDescendants(long parentUid, ref List<long> descendants)
        {
            // Get immediate descendant unique ids
            string sql = $"SELECT DISTINCT({Localizer.ChildUidField}) FROM {Localizer.PcTable} " +
                $"WHERE {Localizer.ParentUidField} = {parentUid}";

            // Next iterations will skip items that have already been added
            if (descendants.Count > 0)
            {
                // The exclusion list only trims the query; the Contains check below still guards
                // against a child reached twice through different parents in the same result.
                sql += " AND " + Localizer.ChildUidField + " NOT IN (" + string.Join(",", descendants) + ")";
            }

            foreach (string id in SharedCode.DBConnection.GetAllValues(sql))
            {
                long childUid = long.Parse(id);
                // Skipping known ids keeps the recursion finite when a child is shared by several
                // parents or the links form a cycle.
                if (!descendants.Contains(childUid))
                {
                    descendants.Add(childUid);
                    GetDescendants(childUid, ref descendants);
                }
            }
        }
    }
}
