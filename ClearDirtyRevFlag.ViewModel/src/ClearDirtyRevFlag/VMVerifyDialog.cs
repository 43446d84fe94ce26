/*
 * Turns the rows of a verification list into uid lists and hands them to the shared
 * SharedCode.MyMwPdmApi object, either as a new working set or as one ParentTree or ChildTree
 * shell call per uid. Each row pairs a child uid with an ancestor uid, and every action first
 * narrows the list to checked rows through GetSelectedRows, then takes one of the two uids from
 * each. Back, OK and Cancel only raise events, so any window logic lives with their subscribers.
 * AncestorsForVerification must be assigned before any working-set or tree command runs.
 */
using ClearDirtyRevFlag.Data;
using GARVAREN.Common.BackgroundMethods;
using GARVAREN.Common.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ClearDirtyRevFlag.ViewModel.ClearDirtyRevFlag
{
    /// <summary>
    /// View model for the verification dialog; every action works on the rows whose IsSelected is
    /// true.
    /// </summary>
    public class VMVerifyDialog : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until it is assigned; the selection helpers enumerate it and would throw
        /// before then.
        /// </summary>
        ObservableCollection<VerifyAncestor> ancestorsForVerification;
        public ObservableCollection<VerifyAncestor> AncestorsForVerification
        {
            get
            {
                return ancestorsForVerification;
            }
            set
            {
                // Only replacing the whole collection raises this notification; rows added later
                // or IsSelected changes are reported by the collection or the rows themselves, not
                // here.
                ancestorsForVerification = value;
                OnPropertyChanged("AncestorsForVerification");
            }
        }

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        internal void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion Property Changed

        #region Commands
        /// <summary>
        /// These events carry no data; with no subscriber the ?. invocations below do nothing.
        /// </summary>
        public event EventHandler<EventArgs> BackClicked;
        public event EventHandler<EventArgs> OkClicked;
        public event EventHandler<EventArgs> CancelClicked;
        /// <summary>
        /// Each command is built on first read and cached, so every binding sees one instance; no
        /// can-execute delegate is passed to any of them.
        /// </summary>
        RelayCommand cmdBack;
        public RelayCommand CmdBack
        {
            get
            {
                if (cmdBack == null)
                {
                    cmdBack = new RelayCommand(OnBackClicked);
                }
                return cmdBack;
            }
        }
        RelayCommand cmdOk;
        public RelayCommand CmdOk
        {
            get
            {
                if (cmdOk == null)
                {
                    cmdOk = new RelayCommand(OnOkClicked);
                }
                return cmdOk;
            }
        }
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
        RelayCommand cmdWSAncestors;
        public RelayCommand CmdWSAncestors
        {
            get
            {
                if (cmdWSAncestors == null)
                {
                    cmdWSAncestors = new RelayCommand(OnWsAncestorsClicked);
                }
                return cmdWSAncestors;
            }
        }
        RelayCommand cmdWSChildren;
        public RelayCommand CmdWSChildren
        {
            get
            {
                if (cmdWSChildren == null)
                {
                    cmdWSChildren = new RelayCommand(OnWsChildrenClicked);
                }
                return cmdWSChildren;
            }
        }
        RelayCommand cmdPtAncestors;
        public RelayCommand CmdPtAncestors
        {
            get
            {
                if (cmdPtAncestors == null)
                {
                    cmdPtAncestors = new RelayCommand(OnPTAncestorsClicked);
                }
                return cmdPtAncestors;
            }
        }

        RelayCommand cmdPtChildren;
        public RelayCommand CmdPtChildren
        {
            get
            {
                if (cmdPtChildren == null)
                {
                    cmdPtChildren = new RelayCommand(OnPTChildrenClicked);
                }
                return cmdPtChildren;
            }
        }

        RelayCommand cmdCtAncestors;
        public RelayCommand CmdCtAncestors
        {
            get
            {
                if (cmdCtAncestors == null)
                {
                    cmdCtAncestors = new RelayCommand(OnCTAncestorsClicked);
                }
                return cmdCtAncestors;
            }
        }

        RelayCommand cmdCtChildren;
        public RelayCommand CmdCtChildren
        {
            get
            {
                if (cmdCtChildren == null)
                {
                    cmdCtChildren = new RelayCommand(OnCTChildrenClicked);
                }
                return cmdCtChildren;
            }
        }

        private void OnBackClicked()
        {
            BackClicked?.Invoke(this, EventArgs.Empty);
        }
        private void OnOkClicked()
        {
            OkClicked?.Invoke(this, EventArgs.Empty);
        }
        private void OnCancelClicked()
        {
            CancelClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates a working set from the selected ancestors, even when none are selected and the
        /// list is empty.
        /// </summary>
        private void OnWsAncestorsClicked()
        {
            List<long> ancestorUids = GetSelectedAncestorUids();
            SharedCode.MyMwPdmApi.CreateWorkingSet(ancestorUids);
        }

        private void OnWsChildrenClicked()
        {
            // A child shared by several selected rows is passed on as many times as it appears; no
            // duplicates are removed before CreateWorkingSet.
            List<long> childUids = GetSelectedChildUids();
            SharedCode.MyMwPdmApi.CreateWorkingSet(childUids);
        }

        private void OnPTAncestorsClicked()
        {
            List<long> ancestorUids = GetSelectedAncestorUids();
            // With no row selected the loop body never runs, so no shell call is made.
            foreach (long ancestorUid in ancestorUids)
            {
                // One ParentTree shell call is made per selected uid, each with the uid and "1" as
                // its arguments.
                SharedCode.MyMwPdmApi.CallCommandShell("ParentTree", new string[] { ancestorUid.ToString(), "1" });
            }
        }

        private void OnPTChildrenClicked()
        {
            List<long> childUids = GetSelectedChildUids();
            // A child appearing in two selected rows gets two identical ParentTree calls.
            foreach (long childUid in childUids)
            {
                SharedCode.MyMwPdmApi.CallCommandShell("ParentTree", new string[] { childUid.ToString(), "1" });
            }
        }

        /// <summary>
        /// Mirrors the ParentTree handlers but calls ChildTree, once per selected ancestor uid, in
        /// the collection's row order.
        /// </summary>
        private void OnCTAncestorsClicked()
        {
            List<long> ancestorUids = GetSelectedAncestorUids();
            foreach (long ancestorUid in ancestorUids)
            {
                SharedCode.MyMwPdmApi.CallCommandShell("ChildTree", new string[] { ancestorUid.ToString(), "1" });
            }
        }

        private void OnCTChildrenClicked()
        {
            List<long> childUids = GetSelectedChildUids();
            foreach (long childUid in childUids)
            {
                SharedCode.MyMwPdmApi.CallCommandShell("ChildTree", new string[] { childUid.ToString(), "1" });
            }
        }

        /// <summary>
        /// The result keeps the collection's order, which fixes the order of the uid lists and of
        /// the shell calls built from them.
        /// </summary>
        private List<VerifyAncestor> GetSelectedRows()
        {
            // Each selected row holds both uids, so child and ancestor lists come from the same
            // rows in the same order.
            return AncestorsForVerification.Where(x => x.IsSelected).ToList();
        }
        /// <summary>
        /// For example, rows (child 5, ancestor 9, selected), (child 5, ancestor 12, selected) and
        /// (child 7, ancestor 9, unselected) give [5, 5] here and [9, 12] from
        /// GetSelectedAncestorUids.
        /// </summary>
        private List<long> GetSelectedChildUids()
        {
            List<VerifyAncestor> selectedRows = GetSelectedRows();
            // A fresh list is returned on each call, so callers never share or change a stored
            // selection.
            List<long> uids = new List<long>();
            foreach (VerifyAncestor row in selectedRows)
            {
                // Several rows can share a child, so this list can hold the same uid more than
                // once.
                uids.Add(row.ChildUid);
            }

            return uids;
        }
        /// <summary>
        /// Each selected row adds exactly one entry, so this list always has the same length as the
        /// child list built from the same rows.
        /// </summary>
        private List<long> GetSelectedAncestorUids()
        {
            List<VerifyAncestor> selectedRows = GetSelectedRows();
            List<long> uids = new List<long>();
            foreach (VerifyAncestor row in selectedRows)
            {
                uids.Add(row.AncestorUid);
            }

            return uids;
        }

        #endregion Commands
    }
}
