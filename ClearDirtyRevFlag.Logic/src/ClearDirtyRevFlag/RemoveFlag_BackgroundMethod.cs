using GARVAREN.Common.BackgroundMethods;
using GARVAREN.Common.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using ClearDirtyRevFlag.Data;

namespace ClearDirtyRevFlag.Logic.ClearDirtyRevFlag
{
    /// <summary>
    /// Background method to clear the dirty revision flag.
    /// </summary>
    public class RemoveFlag_BackgroundMethod : BackgroundMethod, INotifyPropertyChanged
    {
        // Members
        List<long> AncestorsOfNotCheckedChildren;
        List<long> AncestorsOfCheckedChildren;

        /// <summary>
        /// Ancestor unique ids to verify, keyed by the unique id of the child checked by the user.
        /// </summary>
        public Dictionary<long, List<long>> AncestorsToVerify;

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
        /// Gets the unique ids of the child items.
        /// </summary>
        public List<long> ChildUids { get; private set; }

        /// <summary>
        /// Gets the unique ids of the ancestor items that were cleared.
        /// </summary>
        public List<long> AncestorsCleared { get; private set; }

        /// <summary>
        /// Gets or sets the collection of ancestor items to verify.
        /// </summary>
        /// <remarks>
        /// The user must answer 'yes' or 'no' to indicate whether the dirty flag should be cleared.
        /// </remarks>
        public ObservableCollection<Data.VerifyAncestor> AncestorsForVerification { get; set; }

        /// <summary>
        /// Gets or sets the ancestor items that were visited during the verification process.
        /// </summary>
        public List<Data.VerifyAncestor> AncestorsVerified { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether this is the first iteration.
        /// </summary>
        public bool FirstTime = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveFlag_BackgroundMethod"/> class.
        /// </summary>
        /// <param name="childUids">Unique ids of child item(s)</param>
        public RemoveFlag_BackgroundMethod(List<long> childUids)
        {
            ChildUids = childUids;
            AncestorsCleared = new List<long>();
            AncestorsOfNotCheckedChildren = new List<long>();
            AncestorsOfCheckedChildren = new List<long>();
            AncestorsToVerify = new Dictionary<long, List<long>>();
            AncestorsForVerification = new ObservableCollection<Data.VerifyAncestor>();
            AncestorsVerified = new List<Data.VerifyAncestor>();
        }

        /// <summary>
        /// Gets the unique ids of the dirty ancestors of an item recursively.
        /// </summary>
        /// <param name="childUid">Unique id of the child item</param>
        /// <param name="ancestors">Unique ids of all ancestors</param>
        /// <param name="checkRevision">Whether to check for multiple approved revisions</param>
        /// <param name="level">Level</param>
        /// <param name="originalChildUid">Unique id of child checked by user</param>
        private void GetAncestors(long childUid, ref List<long> ancestors, bool checkRevision, int level, long originalChildUid)
        {
            // Only parents still flagged dirty are returned, so the walk stops climbing at the
            // first clean parent on each path.
            string sql = $"SELECT DISTINCT(P.{Localizer.UidField}) " +
                $"FROM {Localizer.PcTable} AS A INNER JOIN {Localizer.DocTable} AS P " +
                $"ON A.{Localizer.ParentUidField} = P.{Localizer.UidField} " +
                $"WHERE A.{Localizer.ChildUidField} = {childUid} AND P.DIRTY_REVISION_FLAG = 1";

            // On the first level, only get parents whose link to the child is dirty
            if (level == 1)
            {
                // Level 1 also requires the parent-child link itself to be dirty; higher levels
                // follow any link to a dirty parent.
                sql += $" AND A.PARENT_CHILD_REVISION_DIRTY_STATUS = 1";
            }

            foreach (string id in SharedCode.DBConnection.GetAllValues(sql))
            {
                long ancestorUid = long.Parse(id);

                // Check whether or not the original child has multiple revisions approved after the current ancestor revision
                if (checkRevision && MultipleRevsApproved(originalChildUid, ancestorUid))
                {
                    if (!AncestorsToVerify.ContainsKey(originalChildUid))
                    {
                        AncestorsToVerify.Add(originalChildUid, new List<long>());
                        AncestorsToVerify[originalChildUid].Add(ancestorUid);
                        AncestorsForVerification.Add(new VerifyAncestor(originalChildUid, ancestorUid, level));
                    }
                    else
                    {
                        List<long> allAncestors = AncestorsToVerify[originalChildUid];
                        if (!allAncestors.Contains(ancestorUid))
                        {
                            allAncestors.Add(ancestorUid);
                            AncestorsForVerification.Add(new VerifyAncestor(originalChildUid, ancestorUid, level));
                        }
                    }
                }

                // The shared ancestors list is the visited set across all starting children, so an
                // ancestor reached from a second child is not walked again and is not re-checked
                // for that child.
                if (!ancestors.Contains(ancestorUid))
                {
                    ancestors.Add(ancestorUid);
                    GetAncestors(ancestorUid, ref ancestors, checkRevision, level + 1, originalChildUid);
                }
            }
        }

        /// <summary>
        /// Determine whether the child document has multiple revisions approved since the latest ancestor revision approval date.
        /// </summary>
        /// <param name="childUid">Unique id of child document</param>
        /// <param name="ancestorUid">Unique id of ancestor document</param>
        /// <returns>True if the child has multiple revisions approved</returns>
        private bool MultipleRevsApproved(long childUid, long ancestorUid)
        {
            bool multipleRevsApproved = false;
            StringBuilder sb = new StringBuilder("");
            sb.Append($"SELECT COUNT(*) FROM {Localizer.RevTable} ");
            sb.Append($"WHERE {Localizer.DocUidField} = {childUid} ");
            sb.Append($"AND {Localizer.ApprovalDateField} IS NOT NULL ");
            sb.Append($"AND {Localizer.ApprovalDateField} > (SELECT TOP 1 {Localizer.ApprovalDateField} FROM {Localizer.RevTable} ");
            sb.Append($"WHERE {Localizer.DocUidField} = {ancestorUid} AND {Localizer.ApprovalDateField} IS NOT NULL ");
            sb.Append($"ORDER BY {Localizer.ApprovalDateField} DESC)");

            string numOfRevs = SharedCode.DBConnection.GetValue(sb.ToString());
            // A count of exactly one is the normal case and needs no confirmation; only two or
            // more revisions approved after the ancestor's latest approval qualify. If the
            // ancestor has no approval date the comparison matches nothing and the count is 0.
            if (numOfRevs != "" && int.Parse(numOfRevs) > 1)
            {
                multipleRevsApproved = true;
            }

            return multipleRevsApproved;
        }


        /// <summary>
        /// Determines whether the event log table exists, and if it does, verifies that it has
        /// all the needed fields; or else it creates the event log table with all the needed fields.
        /// </summary>
        /// <returns>True if no errors occurred</returns>
        private bool VerifyEventLogTable()
        {
            bool ok = true;
            // The table is created only when missing; an existing table is never altered, only
            // checked field by field, and any missing field makes the whole check fail.
            if (!SharedCode.DBConnection.TableExists("DR_FLAG_EVENT_LOG"))
            {
                string createSql = "CREATE TABLE [DBO].[DR_FLAG_EVENT_LOG] " +
                    "(EVENT_ID INT IDENTITY(1,1) NOT NULL, CHILD_UNIQUE_ID INT, PARENT_UNIQUE_ID INT, UNIQUE_ID INT, EVENT_TYPE INT, " +
                    "EVENT_DATE_TIME DATETIME, COMPUTER VARCHAR(50), USER_ID VARCHAR(128))";

                if (!SharedCode.DBConnection.ExecuteCommand(createSql))
                {
                    ok = false;
                }
            }

            if (ok)
            {
                List<string> fieldNames = new List<string>();
                fieldNames.Add("EVENT_ID");
                fieldNames.Add("CHILD_UNIQUE_ID");
                fieldNames.Add("PARENT_UNIQUE_ID");
                fieldNames.Add("UNIQUE_ID");
                fieldNames.Add("EVENT_TYPE");
                fieldNames.Add("EVENT_DATE_TIME");
                fieldNames.Add("COMPUTER");
                fieldNames.Add("USER_ID");

                foreach (string name in fieldNames)
                {
                    if (!SharedCode.DBConnection.FieldExists("DR_FLAG_EVENT_LOG", name))
                    {
                        ok = false;
                        break;
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Add the cleared dirty status flags to the event log for all the descendants specified.
        /// </summary>
        /// <param name="childUids">Unique ids of the descendant documents</param>
        private void AddToEventLog_PC(List<long> childUids)
        {
            foreach (long childUid in childUids)
            {
                // The log rows are read before the flags are cleared, because afterwards no link
                // would still match PARENT_CHILD_REVISION_DIRTY_STATUS = 1.
                string sql = $"SELECT PARENT_UNIQUE_ID FROM PARENT_CHILD WHERE CHILD_UNIQUE_ID = {childUid} AND PARENT_CHILD_REVISION_DIRTY_STATUS = 1";
                foreach (string id in SharedCode.DBConnection.GetAllValues(sql))
                {
                    AddToEventLog_PC(childUid, long.Parse(id));
                }
            }

        }

        /// <summary>
        /// Add the cleared dirty status flag to the event log for the specified descendant.
        /// </summary>
        /// <param name="childUid">Unique id of the descendant document</param>
        /// <param name="parentUid">Unique id of the parent document</param>
        private void AddToEventLog_PC(long childUid, long parentUid)
        {
            string execute = $"INSERT INTO DR_FLAG_EVENT_LOG " +
                $"(CHILD_UNIQUE_ID, PARENT_UNIQUE_ID, EVENT_TYPE, EVENT_DATE_TIME, COMPUTER, USER_ID) VALUES " +
                $"({childUid}, {parentUid}, 1, GETDATE(), '{System.Environment.MachineName.Replace("'", "''")}', '{SharedCode.MyMwPdmApi.MyUserName.Replace("'", "''")}')";

            SharedCode.DBConnection.ExecuteCommand(execute);
        }

        /// <summary>
        /// Add the cleared dirty revision flag to the event log for all the ancestors specified.
        /// </summary>
        /// <param name="ancestorUids">Unique ids of the ancestor documents</param>
        private void AddToEventLog_Doc(List<long> ancestorUids)
        {
            foreach (long ancestorUid in ancestorUids)
            {
                AddToEventLog_Doc(ancestorUid);
            }
        }

        /// <summary>
        /// Add the cleared dirty revision flag to the event log for the specified ancestor.
        /// </summary>
        /// <param name="ancestorUid">Unique id of the ancestor document</param>
        private void AddToEventLog_Doc(long ancestorUid)
        {
            string execute = $"INSERT INTO DR_FLAG_EVENT_LOG " +
                $"(UNIQUE_ID, EVENT_TYPE, EVENT_DATE_TIME, COMPUTER, USER_ID) VALUES " +
                $"({ancestorUid}, 2, GETDATE(), '{System.Environment.MachineName.Replace("'", "''")}', '{SharedCode.MyMwPdmApi.MyUserName.Replace("'", "''")}')";

            SharedCode.DBConnection.ExecuteCommand(execute);
        }

        /// <summary>
        /// Gets the initial values for the background method.
        /// </summary>
        /// <returns>Background method values</returns>
        public override BackgroundValues GetInitialValues()
        {
            BackgroundValues values = new BackgroundValues
            {
                title = "Removing Dirty Revision Flag",
                msg = "Please wait...",
                totalMain = 5,
                labelMain = "",
                totalSecondary = -2
            };

            return values;
        }

        /// <summary>
        /// Method with logic to be executed as a background process.
        /// </summary>
        /// <param name="backgroundProcessing">Background processing dialog window.</param>
        public override void DoWork(BackgroundProcessing backgroundProcessing)
        {
            // Reset collections
            AncestorsCleared.Clear();
            AncestorsOfNotCheckedChildren.Clear();
            AncestorsOfCheckedChildren.Clear();
            AncestorsToVerify.Clear();

            // Gather ancestors of checked children
            int ctr = 1;
            backgroundProcessing?.UpdateMainProgressBar(ctr, "Gathering ancestors of selected children...");

            // The first run validates the log table and collects pairs needing confirmation; later
            // runs, after the dialog, skip both and reuse AncestorsVerified.
            if (FirstTime)
            {
                // Verify event log table exists
                if (!VerifyEventLogTable())
                {
                    AllOk = false;
                    ErrorMessage = "An error occurred while verifying the event log table in the database. No changes were made.";
                    return;
                }

                // Check each ancestor up the tree to see if it has multiple revisions approved 
                foreach (var childUid in ChildUids)
                {
                    GetAncestors(childUid, ref AncestorsOfCheckedChildren, true, 1, childUid);
                }

                FirstTime = false;
            }
            else
            {
                // Get ancestors without checking for multiple approved revisions
                foreach (var childUid in ChildUids)
                {
                    GetAncestors(childUid, ref AncestorsOfCheckedChildren, false, 1, childUid);
                }
            }


            // Nothing is changed when no selected child has a dirty parent reachable through a
            // dirty link.
            if (AncestorsOfCheckedChildren.Count == 0)
            {
                AllOk = false;
                ErrorMessage = "No ancestors found for the selected children. No changes were made.";
                return;
            }

            // If there are ancestors to verify, stop here so that the user can verify them
            if (AncestorsForVerification.Count > 0)
            {
                // Update counter
                ctr++;
                backgroundProcessing?.UpdateMainProgressBar(ctr, "Gathering information about ancestors to verify...");

                // Load the values of each ancestor to verify
                foreach (VerifyAncestor va in AncestorsForVerification)
                {
                    va.SetValues();
                }

                OnPropertyChanged("AncestorsForVerification");
                return;
            }

            // Gather unique ids of not checked children
            ctr++;
            backgroundProcessing?.UpdateMainProgressBar(ctr, "Gathering unique ids of not selected children...");

            // Every document in the main filter except the selected ones is treated as an
            // unselected child, so an ancestor still dirty through any of them keeps its flag.
            string sql = $"SELECT D.{Localizer.UidField} FROM {Localizer.DocTable} AS D " +
                $"WHERE ({Constants.MainFilter}) " +
                $"AND (D.{Localizer.UidField} NOT IN ({string.Join(",", ChildUids)}))";

            List<string> allUids = SharedCode.DBConnection.GetAllValues(sql);

            // Gather the ancestors of the unchecked children
            ctr++;
            backgroundProcessing?.UpdateMainProgressBar(ctr, "Gathering ancestors of not selected children...");

            foreach (string id in allUids)
            {
                long childUid = long.Parse(id);
                GetAncestors(childUid, ref AncestorsOfNotCheckedChildren, false, 1, childUid);
            }


            ctr++;
            backgroundProcessing?.UpdateMainProgressBar(ctr, "Clearing the PARENT_CHILD flag for all selected children...");

            // In the case where ancestors with multiple revisions approved are verified, the PARENT_CHILD flag needs to be
            // cleared for the specific ancestors the user selected in the dialog
            if (AncestorsVerified.Count > 0)
            {
                // Determine which of the selected children has not been visited
                //  -> Some children don't have dirty ancestors, therefore they are never visited
                List<long> childUidsNotVisited = new List<long>();
                // Selected children that never produced a confirmation pair are cleared wholesale,
                // as in the no-verification branch.
                foreach (long childUid in ChildUids)
                {
                    bool childFound = false;
                    foreach (VerifyAncestor va in AncestorsVerified)
                    {
                        if (va.ChildUid == childUid)
                        {
                            childFound = true;
                            break;
                        }
                    }

                    if (!childFound)
                    {
                        childUidsNotVisited.Add(childUid);
                    }
                }

                if (childUidsNotVisited.Count > 0)
                {
                    // Insert event first 
                    AddToEventLog_PC(childUidsNotVisited);

                    string execUnvisited = $"UPDATE {Localizer.PcTable} SET PARENT_CHILD_REVISION_DIRTY_STATUS = 0 " +
                        $"WHERE {Localizer.ChildUidField} IN ({string.Join(",", childUidsNotVisited)})";
                    if (!SharedCode.DBConnection.ExecuteCommand(execUnvisited))
                    {
                        AllOk = false;
                        ErrorMessage = "An error occurred while updating the PARENT_CHILD table in the database. No changes were made.";
                        return;
                    }
                }


                foreach (VerifyAncestor va in AncestorsVerified)
                {
                    // Only pairs the user confirmed are cleared, and only the child's dirty links
                    // to the parents through which the ancestor is reached, not every link of that
                    // child. Above level 1 the pair has no link of its own.
                    if (va.IsChecked)
                    {
                        string parents = "@p1";
                        for (int level = 1; level < va.IAncestorLevel; level++)
                        {
                            parents = $"SELECT {Localizer.ChildUidField} FROM {Localizer.PcTable} WHERE {Localizer.ParentUidField} IN ({parents})";
                        }

                        foreach (string id in SharedCode.DBConnection.GetAllValues($"SELECT {Localizer.ParentUidField} FROM {Localizer.PcTable} " +
                            $"WHERE {Localizer.ChildUidField} = @p0 AND PARENT_CHILD_REVISION_DIRTY_STATUS = 1 AND {Localizer.ParentUidField} IN ({parents})", va.ChildUid, va.AncestorUid))
                        {
                            long parentUid = long.Parse(id);
                            string exec = $"UPDATE {Localizer.PcTable} SET PARENT_CHILD_REVISION_DIRTY_STATUS = 0 " +
                                $"WHERE {Localizer.ChildUidField} = {va.ChildUid} AND {Localizer.ParentUidField} = {parentUid}";

                            if (!SharedCode.DBConnection.ExecuteCommand(exec))
                            {
                                AllOk = false;
                                ErrorMessage = "An error occurred while updating the PARENT_CHILD table in the database. No changes were made.";
                                return;
                            }

                            AddToEventLog_PC(va.ChildUid, parentUid);
                        }
                    }
                }
            }
            else
            {
                AddToEventLog_PC(ChildUids);

                // Clear PARENT_CHILD flags for children
                string execChildren = $"UPDATE {Localizer.PcTable} SET PARENT_CHILD_REVISION_DIRTY_STATUS = 0 " +
                    $"WHERE {Localizer.ChildUidField} IN ({string.Join(",", ChildUids)})";

                if (!SharedCode.DBConnection.ExecuteCommand(execChildren))
                {
                    AllOk = false;
                    ErrorMessage = "An error occurred while updating the PARENT_CHILD table in the database. No changes were made.";
                    return;
                }
            }


            // Clear DIRTY_REVISION_FLAG for ancestors
            ctr++;
            backgroundProcessing?.UpdateMainProgressBar(ctr, "Clearing the DOCUMENT flag for some ancestors...");

            if (AncestorsVerified.Count > 0)
            {
                // Handle cases where the AncestorsForVerification collection has items:   
                // Don't clear it if there are 2+ revisions approved and user opted not to clear it
                List<long> doNotClear = new List<long>();
                // Rejected ancestors are excluded from the document flag clear even if all their
                // selected children were otherwise accepted.
                foreach (VerifyAncestor va in AncestorsVerified)
                {
                    if (!va.IsChecked)
                    {
                        doNotClear.Add(va.AncestorUid);
                    }
                }

                // Construct sql statement
                string filter = "WHERE " + Localizer.UidField + " IN (" + string.Join(",", AncestorsOfCheckedChildren) + ")";

                if (AncestorsOfNotCheckedChildren.Count > 0)
                {
                    filter += " AND " + Localizer.UidField + " NOT IN (" + string.Join(",", AncestorsOfNotCheckedChildren) + ")";
                }

                if (doNotClear.Count > 0)
                {
                    filter += " AND " + Localizer.UidField + " NOT IN (" + string.Join(",", doNotClear) + ")";
                }

                List<string> verifiedAncestors = SharedCode.DBConnection.GetAllValues(
                    "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " " + filter);

                foreach (string id in verifiedAncestors)
                {
                    AncestorsCleared.Add(long.Parse(id));
                }

                if (AncestorsCleared.Count > 0)
                {
                    // The flag is set to NULL, not 0, while the ancestor query tests for 1, so
                    // either value stops a document being found as dirty again.
                    string exec = $"UPDATE {Localizer.DocTable} SET DIRTY_REVISION_FLAG = NULL " +
                        $"WHERE {Localizer.UidField} IN ({string.Join(",", AncestorsCleared)})";

                    if (!SharedCode.DBConnection.ExecuteCommand(exec))
                    {
                        AllOk = false;
                        // Unlike the earlier failures, this message omits "No changes were made"
                        // because the PARENT_CHILD links have already been cleared and logged by
                        // this point.
                        ErrorMessage = "An error occurred while updating the DOCUMENT table in the database.";
                        return;
                    }

                    AddToEventLog_Doc(AncestorsCleared);
                }
            }
            else
            {
                // Handle cases where the AncestorsForVerification collection doesn't have any items:
                // Most common scenario

                // Construct sql statement
                string filter = "WHERE " + Localizer.UidField + " IN (" + string.Join(",", AncestorsOfCheckedChildren) + ")";

                if (AncestorsOfNotCheckedChildren.Count > 0)
                {
                    filter += " AND " + Localizer.UidField + " NOT IN (" + string.Join(",", AncestorsOfNotCheckedChildren) + ")";
                }

                List<string> verifiedAncestors = SharedCode.DBConnection.GetAllValues(
                    "SELECT " + Localizer.UidField + " FROM " + Localizer.DocTable + " " + filter);

                foreach (string id in verifiedAncestors)
                {
                    AncestorsCleared.Add(long.Parse(id));
                }

                // Clear Flags for AncestorsCleared
                if (AncestorsCleared.Count > 0)
                {
                    string exec = $"UPDATE {Localizer.DocTable} SET DIRTY_REVISION_FLAG = NULL " +
                        $"WHERE {Localizer.UidField} IN ({string.Join(",", AncestorsCleared)})";

                    if (!SharedCode.DBConnection.ExecuteCommand(exec))
                    {
                        AllOk = false;
                        ErrorMessage = "An error occurred while updating the DOCUMENT table in the database.";
                        return;
                    }

                    AddToEventLog_Doc(AncestorsCleared);
                }
            }
        }
    }
}
