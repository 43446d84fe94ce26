/*
 * These tests drive the clear-flag window's view models (VMClearDirtyRevFlag and VMVerifyDialog),
 * its background method and VerifyAncestor directly, the way MainWindow joins them. Each test gets
 * a new instance, so the constructor's TestHost setup runs once per test. The helpers read results
 * back from the database through SharedCode.DBConnection as sorted or ordered strings, which the
 * assertions compare as whole lists. Clearing runs in one pass when nothing needs confirming.
 * Otherwise the first pass only collects ancestor pairs, and a second pass runs after
 * AncestorsVerified is filled.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using ClearDirtyRevFlag.Data;
using ClearDirtyRevFlag.Logic.ClearDirtyRevFlag;
using ClearDirtyRevFlag.ViewModel.ClearDirtyRevFlag;
using MwPDMApi;
using Xunit;

namespace ClearDirtyRevFlag.Tests
{
    /// <summary>
    /// The clear-flag window's jobs, through its view models and background method as MainWindow
    /// joins them, behind the start's SharedCode.Initialize.
    /// </summary>
    public class ClearFlagTests
    {
        public ClearFlagTests()
        {
            TestHost.Start();
            TestHost.Vault(true);
        }

        /// <summary>
        /// Keeps the table's own row order, so assertions on this list also check the order the
        /// view model produced.
        /// </summary>
        private static List<string> ItemIds(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r["ITEM_ID"].ToString()).ToList();
        }

        /// <summary>
        /// Each entry is "parent&gt;child". ORDER BY 1 sorts the text, not the numbers, so
        /// "10&gt;7" comes before "1&gt;2" because '0' sorts before '&gt;'.
        /// </summary>
        private static List<string> DirtyLinks()
        {
            return SharedCode.DBConnection.GetAllValues("SELECT PARENT_UNIQUE_ID || '>' || CHILD_UNIQUE_ID FROM PARENT_CHILD WHERE PARENT_CHILD_REVISION_DIRTY_STATUS = 1 ORDER BY 1");
        }

        private static List<string> FlaggedDocuments()
        {
            return SharedCode.DBConnection.GetAllValues("SELECT UNIQUE_ID FROM DOCUMENT WHERE DIRTY_REVISION_FLAG = 1 ORDER BY 1");
        }

        /// <summary>
        /// Each entry is type:child:parent:document:user, with empty text for NULL. For example,
        /// "1:2:1::tester" is a type 1 event for child 2 under parent 1, and "2:::1:tester" is a
        /// type 2 event for document 1. Several tests re-sort these by text because EVENT_ID order
        /// is not fixed across pairs.
        /// </summary>
        private static List<string> Events()
        {
            return SharedCode.DBConnection.GetAllValues("SELECT EVENT_TYPE || ':' || IFNULL(CHILD_UNIQUE_ID, '') || ':' || IFNULL(PARENT_UNIQUE_ID, '') || ':' || IFNULL(UNIQUE_ID, '') || ':' || USER_ID FROM DR_FLAG_EVENT_LOG ORDER BY EVENT_ID");
        }

        /// <summary>
        /// As MainWindow does on OK, and again on the verify view's OK.
        /// </summary>
        private static void RemoveFlags(VMClearDirtyRevFlag vm)
        {
            // Used for both passes. The same vm and background method are run again after the
            // confirmed ancestor pairs are handed over.
            TestHost.RunToEnd(vm.MyBackgroundProcessor, vm.RemoveFlags);
        }

        private static VMClearDirtyRevFlag CheckAndRemove(params long[] uids)
        {
            VMClearDirtyRevFlag vm = new VMClearDirtyRevFlag();
            foreach (long uid in uids)
            {
                vm.CheckboxChecked(uid);
            }
            // The background method must be built after the checks, because it takes
            // vm.checkedChildUids as it stands at this point.
            vm.RemoveFlagBackgroundMethod = new RemoveFlag_BackgroundMethod(vm.checkedChildUids);
            RemoveFlags(vm);
            return vm;
        }

        [Fact]
        public void List_ShowsApprovedPartsAndAssembliesWithAFlaggedParentThroughAFlaggedLink()
        {
            VMClearDirtyRevFlag vm = new VMClearDirtyRevFlag();

            // The list opens already filled; no search call is needed first.
            DataTable dt = vm.ChildrenCausingDirtyStatus;
            Assert.Equal(new[] { "PRT-1", "PRT-2", "SUB-ASM-2" }, ItemIds(dt));
            Assert.Equal(new[] { "B", "A", "A" }, dt.Rows.Cast<DataRow>().Select(r => r["REVISION"].ToString()));
            // The unique ID must be the table's last column, after the visible ones.
            Assert.Equal("UNIQUE_ID", dt.Columns[dt.Columns.Count - 1].ColumnName);
        }

        [Fact]
        public void Search_FiltersByEachSearchByEntryAndTheTwoOptions()
        {
            VMClearDirtyRevFlag vm = new VMClearDirtyRevFlag();

            // A lower-case filter matches upper-case IDs, so the match ignores case.
            vm.Filter = "prt";
            vm.OnSearchClicked();
            Assert.Equal(new[] { "PRT-1", "PRT-2" }, ItemIds(vm.ChildrenCausingDirtyStatus));

            vm.Filter = "bo";
            // Changing SelectedSearchBy searches again on its own; no OnSearchClicked follows.
            vm.SelectedSearchBy = vm.SearchByList[1];
            Assert.Equal(new[] { "PRT-2" }, ItemIds(vm.ChildrenCausingDirtyStatus));

            vm.Filter = "boss";
            vm.SelectedSearchBy = vm.SearchByList[2];
            Assert.Equal(new[] { "PRT-2", "SUB-ASM-2" }, ItemIds(vm.ChildrenCausingDirtyStatus));

            vm.Filter = "";
            // With an empty filter, the option alone narrows the list to PRT-1.
            vm.OnlyDisplayApprovedByMe = true;
            Assert.Equal(new[] { "PRT-1" }, ItemIds(vm.ChildrenCausingDirtyStatus));

            vm.OnlyDisplayApprovedByMe = false;
            vm.OnlyDisplayApprovedInLastWeek = true;
            Assert.Equal(new[] { "PRT-1", "SUB-ASM-2" }, ItemIds(vm.ChildrenCausingDirtyStatus));
        }

        [Fact]
        public void Checks_DriveOkAndANewSearchDropsThem()
        {
            VMClearDirtyRevFlag vm = new VMClearDirtyRevFlag();
            int changes = 0;
            // The final count of 4 matches one raise for each change in whether any child is
            // checked: check 2, uncheck 3, check 2 again, then the search dropping the checks.
            // Checking 3 and unchecking 2 change nothing.
            vm.CmdOk.CanExecuteChanged += (s, e) => changes++;
            Assert.False(vm.CmdOk.CanExecute(null));

            vm.CheckboxChecked(2);
            vm.CheckboxChecked(3);
            vm.CheckboxUnchecked(2);
            Assert.True(vm.CmdOk.CanExecute(null));
            Assert.Equal(new List<long> { 3 }, vm.checkedChildUids);

            vm.CheckboxUnchecked(3);
            Assert.False(vm.CmdOk.CanExecute(null));

            vm.CheckboxChecked(2);
            vm.OnSearchClicked();
            Assert.False(vm.AtLeastOneChildChecked);
            Assert.Empty(vm.checkedChildUids);
            Assert.Equal(4, changes);
        }

        [Fact]
        public void Clear_AllListedChildren_ClearsLinksAndAncestorsLogsEachAndShowsResults()
        {
            // UIDs 2, 3 and 7 are PRT-1, PRT-2 and SUB-ASM-2, every child the list shows.
            VMClearDirtyRevFlag vm = CheckAndRemove(2, 3, 7);
            RemoveFlag_BackgroundMethod method = vm.RemoveFlagBackgroundMethod;
            Assert.True(method.AllOk, method.ErrorMessage);
            Assert.Empty(method.AncestorsToVerify);
            vm.UpdateResults();

            // The event log table exists after the run. Expected events: a type 1 event for each
            // cleared link, then a type 2 event for each ancestor document unflagged (1 and 10).
            // Link 1>6 stays dirty because its child was not checked.
            Assert.True(SharedCode.DBConnection.TableExists("DR_FLAG_EVENT_LOG"));
            Assert.Equal(new[] { "1>6" }, DirtyLinks());
            Assert.Empty(FlaggedDocuments());
            Assert.Equal(new[] { "1:2:1::tester", "1:3:1::tester", "1:7:10::tester", "2:::1:tester", "2:::10:tester" }, Events().OrderBy(e => e));
            Assert.Equal(new[] { "PRT-1", "PRT-2", "SUB-ASM-2" }, ItemIds(vm.ChildrenCleared).OrderBy(i => i));
            Assert.Equal(new[] { "SUB-ASM", "TOP-ASM" }, ItemIds(vm.AncestorsCleared).OrderBy(i => i));
            // The run ends with exactly one browser refresh.
            Assert.Equal(1, Session.BrowserRefreshes);
        }

        [Fact]
        public void Clear_OneChild_KeepsTheAncestorsThatAnUncheckedFlaggedChildStillHolds()
        {
            VMClearDirtyRevFlag vm = CheckAndRemove(2);
            Assert.True(vm.RemoveFlagBackgroundMethod.AllOk, vm.RemoveFlagBackgroundMethod.ErrorMessage);

            // Links 1>3 and 10>7 stay dirty, so documents 1 and 10 keep their flags, and only
            // child 2's link is cleared and logged.
            Assert.Equal(new[] { "10>7", "1>3", "1>6" }, DirtyLinks());
            Assert.Equal(new[] { "1", "10" }, FlaggedDocuments());
            Assert.Empty(vm.RemoveFlagBackgroundMethod.AncestorsCleared);
            Assert.Equal(new[] { "1:2:1::tester" }, Events());

            // No ancestor cleared: the results show the child and an empty ancestor list.
            vm.UpdateResults();
            Assert.Equal(new[] { "PRT-1" }, ItemIds(vm.ChildrenCleared));
            Assert.Empty(vm.AncestorsCleared.Rows);
        }

        [Fact]
        public void Clear_ChildWithSeveralRevisionsApprovedSinceAnAncestors_AsksFirstThenClearsOnlyConfirmedPairs()
        {
            // Adding revision C five days ago gives PRT-1 two revisions, C and B, approved since
            // its ancestors. This makes the first pass stop and ask instead of clearing.
            TestHost.Revision(2, "C", "tester", TestHost.DaysAgo(5));

            VMClearDirtyRevFlag vm = CheckAndRemove(2, 3, 7);
            RemoveFlag_BackgroundMethod method = vm.RemoveFlagBackgroundMethod;
            Assert.True(method.AllOk, method.ErrorMessage);
            // Child 2 waits on ancestors 1 and 10. Nothing is cleared or logged yet, not even for
            // children 3 and 7, which need no check.
            Assert.Equal(new List<long> { 1, 10 }, method.AncestorsToVerify[2]);
            Assert.Equal(new[] { "10>7", "1>2", "1>3", "1>6" }, DirtyLinks());
            Assert.Empty(Events());

            VerifyAncestor parent = method.AncestorsForVerification[0];
            VerifyAncestor grandParent = method.AncestorsForVerification[1];
            // Revs lists the newer revision first ("C, B"). Level 1 is shown as "1 (Parent)".
            Assert.Equal(new object[] { "PRT-1", "Bracket", "C, B", "1 (Parent)", "SUB-ASM", "Frame", "A", "RELEASED" },
                new object[] { parent.ChildId, parent.ChildDesc, parent.Revs, parent.AncestorLevel, parent.AncestorId, parent.AncestorDesc, parent.AncestorRev, parent.AncestorState });
            Assert.Equal("2 (GrandParent)", grandParent.AncestorLevel);
            Assert.EndsWith("/Images/.SLDPRT.BMP", parent.TBmpChild);
            Assert.EndsWith("/Images/.SLDASM.BMP", parent.TBmpAncestor);
            Assert.EndsWith("/Images/RELEASED.jpg", parent.StateBmpAncestor);

            // A pair whose ancestor is gone finds no detail row: no icons, and no failure.
            VerifyAncestor deleted = new VerifyAncestor(2, 99, 1);
            // SetValues on a pair with no detail row leaves AncestorId null and both type icons
            // empty instead of throwing.
            deleted.SetValues();
            Assert.Equal(new object[] { null, "", "" }, new object[] { deleted.AncestorId, deleted.TBmpAncestor, deleted.TBmpChild });

            // As MainWindow does on the verify view's OK: the parent confirmed, the grandparent not.
            parent.IsChecked = true;
            vm.vmVerifyDialog.AncestorsForVerification = method.AncestorsForVerification;
            // ToList copies the pairs before the Clear below, so AncestorsVerified keeps them once
            // AncestorsForVerification is emptied.
            method.AncestorsVerified = vm.vmVerifyDialog.AncestorsForVerification.ToList();
            method.AncestorsForVerification.Clear();
            RemoveFlags(vm);

            Assert.True(method.AllOk, method.ErrorMessage);
            Assert.Empty(method.AncestorsToVerify);
            // The second pass clears all three waiting links, 10>7 included. Document 10 keeps its
            // flag and gets no type 2 event, because the pair (2, 10) was not confirmed.
            Assert.Equal(new[] { "1>6" }, DirtyLinks());
            Assert.Equal(new[] { "10" }, FlaggedDocuments());
            Assert.Equal(new long[] { 1 }, method.AncestorsCleared);
            Assert.Equal(new[] { "1:2:1::tester", "1:3:1::tester", "1:7:10::tester", "2:::1:tester" }, Events().OrderBy(e => e));
        }

        [Fact]
        public void Clear_ConfirmedGrandParentPair_ClearsAndLogsTheChildsLinkToTheParentBetween()
        {
            // PRT-1 has two revisions approved since TOP-ASM's approval, one since SUB-ASM's.
            TestHost.Revision(1, "B", "tester", TestHost.DaysAgo(3));
            TestHost.Revision(2, "C", "tester", TestHost.DaysAgo(5));

            VMClearDirtyRevFlag vm = CheckAndRemove(2, 3, 7);
            RemoveFlag_BackgroundMethod method = vm.RemoveFlagBackgroundMethod;
            // With PRT-1's new revisions, only the grandparent pair is left to confirm, at level
            // 2.
            VerifyAncestor grandParent = Assert.Single(method.AncestorsForVerification);
            Assert.Equal(2, grandParent.IAncestorLevel);

            grandParent.IsChecked = true;
            method.AncestorsVerified = method.AncestorsForVerification.ToList();
            method.AncestorsForVerification.Clear();
            RemoveFlags(vm);

            Assert.True(method.AllOk, method.ErrorMessage);
            Assert.Equal(new[] { "1>6" }, DirtyLinks());
            Assert.Empty(FlaggedDocuments());
            // Confirming the grandparent pair alone clears and logs child 2's link to parent 1 as
            // well, and both ancestors end up unflagged.
            Assert.Equal(new[] { "1:2:1::tester", "1:3:1::tester", "1:7:10::tester", "2:::1:tester", "2:::10:tester" }, Events().OrderBy(e => e));
        }

        [Fact]
        public void Clear_StopsWithoutChanges_WhenNoFlaggedAncestorOrTheEventLogLacksAField()
        {
            // UID 5 has no flagged ancestor, so the run stops with this message and makes no
            // changes.
            VMClearDirtyRevFlag vm = CheckAndRemove(5);
            Assert.False(vm.RemoveFlagBackgroundMethod.AllOk);
            Assert.Equal("No ancestors found for the selected children. No changes were made.", vm.RemoveFlagBackgroundMethod.ErrorMessage);

            SharedCode.DBConnection.ExecuteCommand("DROP TABLE DR_FLAG_EVENT_LOG");
            // The table is recreated without the USER_ID column, which the run checks before
            // changing anything.
            SharedCode.DBConnection.ExecuteCommand("CREATE TABLE DR_FLAG_EVENT_LOG (EVENT_ID INTEGER, CHILD_UNIQUE_ID INT, PARENT_UNIQUE_ID INT, UNIQUE_ID INT, EVENT_TYPE INT, EVENT_DATE_TIME DATETIME, COMPUTER VARCHAR(50))");
            vm = CheckAndRemove(2, 3, 7);
            Assert.False(vm.RemoveFlagBackgroundMethod.AllOk);
            Assert.StartsWith("An error occurred while verifying the event log table", vm.RemoveFlagBackgroundMethod.ErrorMessage);
            // All four links are still dirty, so the run failed before any change.
            Assert.Equal(new[] { "10>7", "1>2", "1>3", "1>6" }, DirtyLinks());
        }

        [Fact]
        public void VerifyView_WorkingSetsAndTreesOfTheSelectedRows()
        {
            VMVerifyDialog dialog = new VMVerifyDialog();
            // Only the first and third rows are selected, and only those feed the commands below.
            dialog.AncestorsForVerification = new ObservableCollection<VerifyAncestor>
            {
                new VerifyAncestor(2, 1, 1) { IsSelected = true },
                new VerifyAncestor(3, 1, 1),
                new VerifyAncestor(2, 10, 2) { IsSelected = true }
            };

            dialog.CmdWSChildren.Execute(null);
            // Child IDs are taken per selected row and repeats are kept, so child 2 appears twice.
            Assert.Equal(new List<long> { 2, 2 }, Session.WorkingSet);
            dialog.CmdWSAncestors.Execute(null);
            Assert.Equal(new List<long> { 1, 10 }, Session.WorkingSet);

            dialog.CmdPtAncestors.Execute(null);
            dialog.CmdPtChildren.Execute(null);
            dialog.CmdCtAncestors.Execute(null);
            dialog.CmdCtChildren.Execute(null);
            // Each tree command sends one shell command per selected row, in row order: ancestors
            // 1 and 10, then child 2 twice, first for the parent tree and then for the child tree.
            Assert.Equal(new[] { "ParentTree 1 1", "ParentTree 10 1", "ParentTree 2 1", "ParentTree 2 1",
                "ChildTree 1 1", "ChildTree 10 1", "ChildTree 2 1", "ChildTree 2 1" }, Session.ShellCommands);
        }

        [Fact]
        public void WorkingSets_FromTheSelectedRows_CreateAndAppendWithoutRepeats()
        {
            VMClearDirtyRevFlag vm = new VMClearDirtyRevFlag();
            DataView rows = vm.ChildrenCausingDirtyStatus.DefaultView;
            // Rows 0 and 2 are PRT-1 (2) and SUB-ASM-2 (7).
            vm.SelectedChildren = new List<DataRowView> { rows[0], rows[2] };

            vm.CmdCreateWorkingSet.Execute(null);
            Assert.Equal(new List<long> { 2, 7 }, Session.WorkingSet);

            Session.WorkingSet = new List<long> { 9, 7 };
            vm.CmdAppendToWorkingSet.Execute(null);
            // Appending {2, 7} to {9, 7} keeps 7 once, giving 2, 7 and 9.
            Assert.Equal(new List<long> { 2, 7, 9 }, Session.WorkingSet);
        }

        [Fact]
        public void UserOptions_SavedThenLoaded_BringBackBothOptionsSearchByAndFilter()
        {
            VMClearDirtyRevFlag vm = new VMClearDirtyRevFlag();
            vm.OnlyDisplayApprovedByMe = true;
            vm.OnlyDisplayApprovedInLastWeek = true;
            vm.SelectedSearchBy = vm.SearchByList[1];
            // A filter holding '=' must come back whole from the saved file.
            vm.Filter = "a=b";
            vm.SaveUserOptions();
            Assert.True(File.Exists(Path.Combine(Session.UserFolder, "ClearDirtyRevFlag.par")));

            VMClearDirtyRevFlag loaded = new VMClearDirtyRevFlag();
            loaded.LoadUserOptions();
            Assert.True(loaded.OnlyDisplayApprovedByMe);
            Assert.True(loaded.OnlyDisplayApprovedInLastWeek);
            Assert.Equal(vm.SearchByList[1], loaded.SelectedSearchBy);
            Assert.Equal("a=b", loaded.Filter);
        }
    }
}
