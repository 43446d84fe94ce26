/*
 * Lists document revisions from a SQL query, lets the user filter the list and tick rows, and
 * hands the removal work to a background method. The base query text is built once from localized
 * column and table names. LoadDataTable appends optional AND filters and an ORDER BY, then fills
 * ChildrenCausingDirtyStatus. Changing the search-by choice or either approval checkbox reruns the
 * search; each search clears the ticked uids and so disables CmdOk until a row is ticked again.
 * RemoveFlags runs RemoveFlagBackgroundMethod, and UpdateResults then reads that method's uid
 * lists to fill the two result tables. Filter settings are saved to and restored from a key=value
 * text file in the user folder.
 */
using ClearDirtyRevFlag.Data;
using ClearDirtyRevFlag.Logic.ClearDirtyRevFlag;
using GARVAREN.Common.BackgroundMethods;
using GARVAREN.Common.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace ClearDirtyRevFlag.ViewModel.ClearDirtyRevFlag
{
    public class VMClearDirtyRevFlag : INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first read of MyBackgroundProcessor and then reused, so every RemoveFlags
        /// call goes through the same handler.
        /// </summary>
        BackgroundMethodHandler bp;
        public BackgroundMethodHandler MyBackgroundProcessor
        {
            get
            {
                if (bp == null)
                {
                    bp = new BackgroundMethodHandler();
                }
                return bp;
            }
        }

        /// <summary>
        /// Rows selected in the grid, as opposed to rows ticked through CheckboxChecked. Only the
        /// working-set commands read them, and they take each row's uid from its last column.
        /// </summary>
        List<DataRowView> selectedChildren = new List<DataRowView>();
        public List<DataRowView> SelectedChildren
        {
            get { return selectedChildren; }
            set
            {
                selectedChildren = value;
                OnPropertyChanged("SelectedChildren");
            }
        }

        /// <summary>
        /// Resolved from the shared logger singleton on every access rather than cached.
        /// </summary>
        private ILogger Log
        {
            get
            {
                return AppLogger.Instance.Logger;
            }
        }
        private Localization Localizer
        {
            get
            {
                return SharedCode.Localizer;
            }
        }
        public VMVerifyDialog vmVerifyDialog { get; set; }

        #region Properties
        /// <summary>
        /// Never created in this class; the caller must assign it before RemoveFlags or
        /// UpdateResults, and UpdateResults dereferences it.
        /// </summary>
        RemoveFlag_BackgroundMethod removeFlagBackgroundMethod;
        public RemoveFlag_BackgroundMethod RemoveFlagBackgroundMethod 
        { 
            get 
            { 
                return removeFlagBackgroundMethod;
            }
            set
            {
                removeFlagBackgroundMethod = value;
                OnPropertyChanged("RemoveFlagBackgroundMethod");
            }
        }

        #region For Query

        /// <summary>
        /// Uids of the ticked rows. CheckboxChecked keeps them free of duplicates, and every search
        /// empties the list. It is a plain public field, so changing it directly raises no
        /// notification and does not update AtLeastOneChildChecked.
        /// </summary>
        public List<long> checkedChildUids = new List<long>();
        /// <summary>
        /// Built once in the constructor and ending with the constant filters, so LoadDataTable can
        /// append further AND clauses and the ORDER BY straight after it.
        /// </summary>
        string mainQuery;
        public string MainQuery { get { return mainQuery; } }

        /// <summary>
        /// Search result table. Its last column is the document uid, which CreateWorkingSet and
        /// AppendToWorkingSet rely on.
        /// </summary>
        DataTable childrenCausingDirtyStatus;
        public DataTable ChildrenCausingDirtyStatus
        {
            get { return childrenCausingDirtyStatus; }
            set
            {
                childrenCausingDirtyStatus = value;
                OnPropertyChanged("ChildrenCausingDirtyStatus");
            }
        }

        DataTable childrenCleared;
        public DataTable ChildrenCleared
        {
            get { return childrenCleared; }
            set
            {
                childrenCleared = value;
                OnPropertyChanged("ChildrenCleared");
            }
        }

        DataTable ancestorsCleared;
        public DataTable AncestorsCleared
        {
            get { return ancestorsCleared; }
            set
            {
                ancestorsCleared = value;
                OnPropertyChanged("AncestorsCleared");
            }
        }

        /// <summary>
        /// Unlike the checkboxes and the search-by choice, changing the filter text does not search
        /// by itself; it takes effect on the next search.
        /// </summary>
        string filter = "";
        public string Filter 
        {
            get{ return filter; }
            set
            {
                if (filter != value)
                {
                    filter = value;
                    OnPropertyChanged("Filter");
                }
            }
        }

        /// <summary>
        /// Reruns the search only when the value actually changes, so assigning the current value
        /// does not query the database again.
        /// </summary>
        bool onlyDisplayApprovedByMe;
        public bool OnlyDisplayApprovedByMe
        {
            get { return onlyDisplayApprovedByMe; }
            set
            {
                if (onlyDisplayApprovedByMe != value)
                {
                    onlyDisplayApprovedByMe = value;
                    OnPropertyChanged("OnlyDisplayApprovedByMe");
                    OnSearchClicked();
                }
            }
        }

        bool onlyDisplayApprovedInLastWeek;
        public bool OnlyDisplayApprovedInLastWeek
        {
            get { return onlyDisplayApprovedInLastWeek; }
            set
            {
                if (onlyDisplayApprovedInLastWeek != value)
                {
                    onlyDisplayApprovedInLastWeek = value;
                    OnPropertyChanged("OnlyDisplayApprovedInLastWeek");
                    OnSearchClicked();
                }
            }
        }

        /// <summary>
        /// Raising CanExecuteChanged lets CmdOk re-evaluate CanClickOk, so the OK button enables
        /// and disables with this flag.
        /// </summary>
        bool atLeastOneChildChecked;
        public bool AtLeastOneChildChecked
        {
            get { return atLeastOneChildChecked; }
            set
            {
                if (atLeastOneChildChecked != value)
                {
                    atLeastOneChildChecked = value;
                    OnPropertyChanged("AtLeastOneChildChecked");
                    CmdOk.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Filled in the constructor with three entries. LoadDataTable matches SelectedSearchBy
        /// against index 0, 1 and 2, so the order decides which column is searched.
        /// </summary>
        List<string> searchByList = new List<string>();
        public List<string> SearchByList { get { return searchByList; } }

        /// <summary>
        /// Starts as an empty string, so the first assignment in SetSearchByList counts as a change
        /// and runs the initial search.
        /// </summary>
        string selectedSearchBy = "";
        public string SelectedSearchBy
        {
            get { return selectedSearchBy; }
            set
            {
                if (selectedSearchBy != value)
                {
                    selectedSearchBy = value;
                    OnPropertyChanged("SelectedSearchBy");
                    OnSearchClicked();
                }
            }
        }

        #endregion For Query
        #endregion Properties

        #region Constructor
        /// <summary>
        /// SetMainQuery must run before SetSearchByList. Setting SelectedSearchBy there triggers
        /// OnSearchClicked and then LoadDataTable, which reads MainQuery.
        /// </summary>
        public VMClearDirtyRevFlag()
        {
            SetMainQuery();
            SetSearchByList();
            vmVerifyDialog = new VMVerifyDialog();
        }

        private void SetSearchByList()
        {
            // Each entry is "BY " plus a localized column name. A SelectedSearchBy restored from
            // the options file must equal one of these strings exactly, or no text filter is
            // applied.
            searchByList.Add("BY " + Localizer.IdField);
            searchByList.Add("BY " + Localizer.Description);
            searchByList.Add("BY " + Localizer.ApprovedByField);
            OnPropertyChanged("SearchByList");
            SelectedSearchBy = searchByList[0];
        }

        /// <summary>
        /// The uid is selected as the last column, which fixes its position for the working-set
        /// methods. The revision description is aliased as the revision field name plus "_" plus
        /// the description name so it does not clash with the document description column.
        /// </summary>
        private void SetMainQuery()
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append("SELECT " +
                      "D." + Localizer.StateField + " AS [STATE], " +
                      "D." + Localizer.TField + " AS [T], " +
                      "D." + Localizer.IdField + ", " +
                      "D." + Localizer.Description + ", " +
                      "D." + Localizer.FileNameField + ", " +
                      "R." + Localizer.RevField + ", " +
                      "R." + Localizer.ApprovedByField + ", " +
                      "R." + Localizer.ApprovalDateField + ", " +
                      "R." + Localizer.Description + " AS [" + Localizer.RevField + "_" + Localizer.Description + "], " +
                      "R.ECO_ID, " +
                      "D." + Localizer.UidField + " " +
                      "FROM " + Localizer.DocTable + " AS D " +
                      "INNER JOIN " + Localizer.RevTable + " AS R " +
                      "ON D." + Localizer.UidField + " = R." + Localizer.DocUidField + " ");

            // Both constant filters always apply; every optional filter is appended after them
            // with AND.
            sb.Append("WHERE " + Constants.MainFilter);
            sb.Append("AND " + Constants.RevFilter);

            mainQuery = sb.ToString();
        }
        #endregion Constructor

        /// <summary>
        /// Meant to run after the background removal, when its uid lists are filled. Each list
        /// becomes an IN list; for example ChildUids {12, 40} gives "IN (12,40)". Both queries run
        /// synchronously, and the browser is refreshed afterwards so it shows the changed
        /// documents.
        /// </summary>
        public void UpdateResults()
        {
            // An empty ChildUids becomes "IN (NULL)", as the database rejects "IN ()", and gives an
            // empty table; the same holds for AncestorsCleared below.
            string childQuery = "SELECT " +
                                Localizer.StateField + " AS [STATE], " +
                                Localizer.TField + " AS [T], " +
                                Localizer.IdField + ", " +
                                Localizer.Description + ", " +
                                Localizer.FileNameField + ", " +
                                Localizer.RevField + ", " +
                                Localizer.LastModifiedDate + " " +
                                "FROM " + Localizer.DocTable + " " +
                                "WHERE " + Localizer.UidField + " IN (" +
                                (RemoveFlagBackgroundMethod.ChildUids.Count > 0 ? string.Join(",", RemoveFlagBackgroundMethod.ChildUids) : "NULL") + ")";
            // Same columns as the child query, but selected for the uids the background method
            // recorded in AncestorsCleared.
            string ancestorQuery = "SELECT " +
                                Localizer.StateField + " AS [STATE], " +
                                Localizer.TField + " AS [T], " +
                                Localizer.IdField + ", " +
                                Localizer.Description + ", " +
                                Localizer.FileNameField + ", " +
                                Localizer.RevField + ", " +
                                Localizer.LastModifiedDate + " " +
                                "FROM " + Localizer.DocTable + " " +
                                "WHERE " + Localizer.UidField + " IN (" +
                                (RemoveFlagBackgroundMethod.AncestorsCleared.Count > 0 ? string.Join(",", RemoveFlagBackgroundMethod.AncestorsCleared) : "NULL") + ")";
            ChildrenCleared = SharedCode.DBConnection.GetDataTable(childQuery);
            AncestorsCleared = SharedCode.DBConnection.GetDataTable(ancestorQuery);

            SharedCode.MyMwPdmApi.RefreshBrowser();
        }

        #region Command Events

        #region OkCommand
        /// <summary>
        /// Raised only through CmdOk, which can run only while CanClickOk returns true, so
        /// listeners can assume at least one row is ticked.
        /// </summary>
        public event EventHandler<EventArgs> OkClicked;
        private void OnOkClicked()
        {
            OkClicked?.Invoke(this, new EventArgs());
        }
        #endregion OkCommand

        #region CancelCommand
        public event EventHandler<EventArgs> CancelClicked;
        private void OnCancelClicked()
        {
            CancelClicked?.Invoke(this, new EventArgs());
        }
        #endregion CancelCommand

        #region SearchCommand
        public event EventHandler<EventArgs> SearchClicked;
        /// <summary>
        /// Occurs when the Search Button is clicked.
        /// </summary>
        public void OnSearchClicked()
        {
            // The reloaded table may not contain the previously ticked rows, so the ticks are
            // dropped. Resetting the flag disables CmdOk until a new row is ticked.
            checkedChildUids.Clear();
            AtLeastOneChildChecked = false;
            LoadDataTable();
            // Raised after the table has been replaced, so handlers see the new rows.
            SearchClicked?.Invoke(this, new EventArgs());
        }
        #endregion SearchCommand

        #region CmdOk
        /// <summary>
        /// All commands are created on first read and reused; only CmdOk has a can-execute check.
        /// </summary>
        RelayCommand cmdOk;
        public RelayCommand CmdOk
        {
            get
            {
                if (cmdOk == null)
                {
                    cmdOk = new RelayCommand(OnOkClicked, CanClickOk);
                }
                return cmdOk;
            }
        }
        private bool CanClickOk()
        {
            return AtLeastOneChildChecked;
        }
        #endregion CmdOk

        #region CmdCancel
        RelayCommand cmdCancel;
        public RelayCommand CmdCancel
        {
            get
            {
                if (cmdCancel == null)
                {
                    cmdCancel = new RelayCommand(OnCancelClicked);
                }
                return cmdCancel;
            }
        }
        #endregion CmdCancel

        #region CmdSearch
        RelayCommand cmdSearch;
        public RelayCommand CmdSearch
        {
            get
            {
                if (cmdSearch == null)
                {
                    cmdSearch = new RelayCommand(OnSearchClicked);
                }
                return cmdSearch;
            }
        }
        #endregion CmdSearch

        #region Create working Set

        /// <summary>
        /// Works from the grid selection (SelectedChildren), not from the ticked uids.
        /// </summary>
        RelayCommand cmdCreateWorkingSet;
        public RelayCommand CmdCreateWorkingSet
        {
            get
            {
                if (cmdCreateWorkingSet == null)
                {
                    cmdCreateWorkingSet = new RelayCommand(CreateWorkingSet);
                }
                return cmdCreateWorkingSet;
            }
        }
        #endregion Create working Set

        #region Add to Working Set

        RelayCommand cmdAppendToWorkingSet;
        public RelayCommand CmdAppendToWorkingSet
        {
            get
            {
                if (cmdAppendToWorkingSet == null)
                {
                    cmdAppendToWorkingSet = new RelayCommand(AppendToWorkingSet);
                }
                return cmdAppendToWorkingSet;
            }
        }
        #endregion Add to Working Set

        #endregion Command Events

        #region Helper Methods
        /// <summary>
        /// Loads ChildrenCausingDirtyStatus using the main query and the selected filters
        /// </summary>
        public void LoadDataTable()
        {
            // Any failure is logged and swallowed, and ChildrenCausingDirtyStatus keeps its
            // previous table.
            try
            {
                StringBuilder sb = new StringBuilder("");

                sb.Append(MainQuery);

                #region Add optional filters
                //display approved by self  (Only if checked)
                if (OnlyDisplayApprovedByMe)
                {
                    // Single quotes are doubled so a user name containing an apostrophe stays
                    // inside the SQL string literal.
                    sb.Append("AND R." + Localizer.ApprovedByField + " = '" + SharedCode.MyMwPdmApi.MyUserName.Replace("'", "''") + "' ");
                }
                //display approved  (Only if checked)
                if (OnlyDisplayApprovedInLastWeek)
                {
                    // In SQL Server date arithmetic, subtracting 7 from GETDATE() goes back seven
                    // days from the current time of day, so this is a rolling window rather than
                    // whole calendar days.
                    sb.Append("AND R." + Localizer.ApprovalDateField + " >= GETDATE() - 7 ");
                }
                //Filter on specified search term
                if (!string.IsNullOrEmpty(Filter) && !string.IsNullOrWhiteSpace(Filter))
                {
                    // The column is chosen by comparing against the list entries; if
                    // SelectedSearchBy matches none of them, no text filter is added. LIKE
                    // '%term%' matches the term anywhere in the value.
                    if (SelectedSearchBy == SearchByList[0]) //"BY ITEM ID"
                    {
                        sb.Append("AND D." + Localizer.IdField + " LIKE '%" + Filter.Replace("'", "''") + "%' ");
                    }
                    else if (SelectedSearchBy == SearchByList[1]) //"BY DESCRIPTION"
                    {
                        sb.Append("AND D." + Localizer.Description + " LIKE '%" + Filter.Replace("'", "''") + "%' ");
                    }
                    else if (SelectedSearchBy == SearchByList[2]) //"BY APPROVED BY"
                    {
                        sb.Append("AND R." + Localizer.ApprovedByField + " LIKE '%" + Filter.Replace("'", "''") + "%' ");
                    }
                }
                #endregion Add optional filters

                //Order by
                sb.Append("ORDER BY D." + Localizer.IdField);

                //Get Data Table
                ChildrenCausingDirtyStatus = SharedCode.DBConnection.GetDataTable(sb.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex, "Error in LoadDataTable", "ViewModel", "LoadDataTable");
            }
        }

        /// <summary>
        /// The Contains check keeps the list free of duplicates. After an add the count is always
        /// above zero, so the flag becomes true.
        /// </summary>
        public void CheckboxChecked(long uid)
        {
            if (!checkedChildUids.Contains(uid))
            {
                checkedChildUids.Add(uid);
            }
            if(checkedChildUids.Count > 0)
            {
                AtLeastOneChildChecked = true;
            }
            else
            {
                AtLeastOneChildChecked = false;
            }
        }

        /// <summary>
        /// Because the list holds no duplicates, removing the uid once removes it completely.
        /// Unticking the last row clears the flag and disables CmdOk.
        /// </summary>
        public void CheckboxUnchecked(long uid)
        {
            if (checkedChildUids.Contains(uid))
            {
                checkedChildUids.Remove(uid);
            }
            if (checkedChildUids.Count > 0)
            {
                AtLeastOneChildChecked = true;
            }
            else
            {
                AtLeastOneChildChecked = false;
            }
        }

        public void RemoveFlags()
        {
            MyBackgroundProcessor.StartABackgroundProcess(RemoveFlagBackgroundMethod);
        }

        private void CreateWorkingSet()
        {
            List<long> uidsForWorkingSet = new List<long>();

            foreach(DataRowView selectedRow in SelectedChildren)
            {
                // The uid is read from the last column; with the eleven columns of the main query
                // that is index 10. A value that does not parse, such as a DBNull, which prints as
                // an empty string, is skipped.
                if (long.TryParse(selectedRow[selectedRow.Row.ItemArray.Count() - 1].ToString(), out long uid))
                {
                    uidsForWorkingSet.Add(uid);
                }
            }

            //Setup Working set
            if (uidsForWorkingSet.Count > 0)
            {
                // Skipped when nothing parsed, so an empty selection leaves the current working
                // set untouched.
                SharedCode.MyMwPdmApi.CreateWorkingSet(uidsForWorkingSet);
            }

        }

        private void AppendToWorkingSet()
        {
            List<long> uidsForWorkingSet = new List<long>();

            foreach (DataRowView selectedRow in SelectedChildren)
            {
                if (long.TryParse(selectedRow[selectedRow.Row.ItemArray.Count() - 1].ToString(), out long uid))
                {
                    uidsForWorkingSet.Add(uid);
                }
            }

            //Setup Working set
            if (uidsForWorkingSet.Count > 0)
            {
                // The selected uids come first, followed by any current working-set uids not
                // already present, and the set is then recreated. For example, selected {5,7} and
                // current {7,9} give {5,7,9}.
                List<long> uids = SharedCode.MyMwPdmApi.GetCurrentWorkingSet();
                foreach (long uid in uids)
                {
                    if (!uidsForWorkingSet.Contains(uid))
                    {
                        uidsForWorkingSet.Add(uid);
                    }
                }
                SharedCode.MyMwPdmApi.CreateWorkingSet(uidsForWorkingSet);
            }
        }
        #region Save and Load User Parameters

        /// <summary>
        /// Overwrites the file (append is false) with one key=value line per setting. bool.ToString
        /// writes "True" or "False", which bool.TryParse reads back in LoadUserOptions.
        /// </summary>
        public void SaveUserOptions()
        {
            string filePath = Path.Combine(SharedCode.MyMwPdmApi.MyUserFolder, Constants.UserOptionsName);
            try
            {
                using (StreamWriter sw = new StreamWriter(filePath, false))
                {
                    sw.WriteLine(string.Format("OnlyDisplayApprovedByMe={0}", OnlyDisplayApprovedByMe.ToString())); //Display Approved Self
                    sw.WriteLine(string.Format("OnlyDisplayApprovedInLastWeek={0}", OnlyDisplayApprovedInLastWeek.ToString())); //Display Approved Last Week
                    sw.WriteLine("SelectedSearchBy=" + SelectedSearchBy); //Selected Search By From Combo Box
                    sw.WriteLine("Filter=" + Filter); //Item Filter (String)
                    sw.Close(); // Cleanup after ourselves and close the Stream
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(ex, "Error in SaveUserOptions", "VMClearDirtyRevFlag", "SaveUserOptions");
            }
        }

        /// <summary>
        /// A missing or unreadable file is logged and the current values are kept. Lines without
        /// "=" and unknown keys are ignored.
        /// </summary>
        public void LoadUserOptions()
        {
            string filePath = Path.Combine(SharedCode.MyMwPdmApi.MyUserFolder, Constants.UserOptionsName);
            try
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    while (!sr.EndOfStream)
                    {
                        // The line is split into at most two parts, so a value that itself
                        // contains "=" stays whole; for example "Filter=a=b" gives "a=b".
                        string[] sArray = sr.ReadLine().Split(new char[] { '=' }, 2);
                        if (sArray.Length > 1)
                        {
                            if (sArray[0] == "OnlyDisplayApprovedByMe")
                            {
                                if (bool.TryParse(sArray[1], out bool r1))
                                {
                                    // The setter already notifies and reruns the search when the
                                    // value differs. Each restored setting that changes therefore
                                    // triggers its own search.
                                    OnlyDisplayApprovedByMe = r1;
                                    OnPropertyChanged("OnlyDisplayApprovedByMe");
                                }
                            }
                            else if (sArray[0] == "OnlyDisplayApprovedInLastWeek")
                            {
                                if (bool.TryParse(sArray[1], out bool r1))
                                {
                                    OnlyDisplayApprovedInLastWeek = r1;
                                    OnPropertyChanged("OnlyDisplayApprovedInLastWeek");
                                }
                            }
                            else if (sArray[0] == "SelectedSearchBy")
                            {
                                SelectedSearchBy = sArray[1];
                                //After loading Selected Search By in User Options, the SelectedSearchBy property searches again if it changed
                            }
                            else if (sArray[0] == "Filter")
                            {
                                // Filter is restored last and does not search by itself, so the
                                // restored text first applies on the next search.
                                Filter = sArray[1];
                            }
                        }
                    }
                    sr.Close(); // Cleanup after ourselves and close the Stream
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(ex, "Error in LoadUserOptions", "VMClearDirtyRevFlag", "LoadUserOptions");
            }
        }
        #endregion Save and Load User Parameters
        #endregion Helper Methods

        #region INotify Property Changes
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local so that a subscriber removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        internal void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion INotify Property Changes
    }
}
