/*
 * Describes one child document paired with one of its ancestors for display in a checkable list.
 * The constructor stores only the two UIDs and the level. SetValues then queries the document and
 * revision tables through SharedCode.DBConnection, fills the names, types, descriptions, states
 * and revisions, and derives the level label and icon URIs. IsSelected and IsChecked raise
 * PropertyChanged for binding. The values filled by SetValues have getters only and raise no
 * notification, so a view sees them only if it reads them after SetValues has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Linq;

namespace ClearDirtyRevFlag.Data
{
    public class VerifyAncestor : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers the event
        /// field is null.
        /// </summary>
        internal void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion  // INotifyPropertyChanged Members

        private Localization Localizer
        {
            get { return SharedCode.Localizer; }
        }

        // For listbox support
        private bool isSelected = false;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged; IsChecked below
        /// behaves the same way.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private bool isChecked = false;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
        #region ---------- Properties --------------
        //holds the value of the document UID
        private long childUid;
        private long ancestorUid;
        private string childT;
        private string ancestorT;
        private string childId;
        private string ancestorId;
        /// <summary>
        /// Comma-separated child revisions approved after the ancestor's latest approval; empty
        /// when there are none.
        /// </summary>
        private string revs;
        private string childDesc;
        private string ancestorDesc;
        private string ancestorState;
        private string childState;
        private string ancestorRev;
        private int iAncestorLevel;
        /// <summary>
        /// Display text for iAncestorLevel, built in SetValues.
        /// </summary>
        private string ancestorLevel;

        // For icons
        private string tBmpChild;
        /// <summary>
        /// Icon fields hold WPF pack URIs into the Images folder of the ClearDirtyRevFlag.View
        /// assembly.
        /// </summary>
        private string tBmpAncestor;
        private string stateBmpAncestor;

        //UID property
        public long ChildUid
        {
            get { return childUid; }
        }             
        //UID property
        public long AncestorUid
        {
            get { return ancestorUid; }
        }   
        //document type property
        public string ChildT
        {
            get { return childT; }           
        }                
        //document type property
        public string AncestorT
        {
            get { return ancestorT; }
        }              
        
        //document name property
        public string ChildId
        {
            get { return childId; }
        }     
        //document name property
        public string AncestorId
        {
            get { return ancestorId; }
        }           
        //document revision property
        public string Revs
        {
            get { return revs; }
        }

        //document description property
        public string ChildDesc
        {
            get { return childDesc; }
        }
        //document description property
        public string AncestorDesc
        {
            get { return ancestorDesc; }
        }
               
        //document state property
        public string AncestorState
        {
            get { return ancestorState; }
        }

        //document state property
        public string ChildState
        {
            get { return childState; }
        }

        //document revision property
        public string AncestorRev
        {
            get { return ancestorRev; }
        }

        /// <summary>
        /// Numeric distance from child to ancestor as passed to the constructor, with 1 meaning the
        /// parent.
        /// </summary>
        public int IAncestorLevel
        {
            get { return iAncestorLevel; }
        }

        public string AncestorLevel
        {
            get { return ancestorLevel; }
        }

        public string TBmpChild
        {
            get { return tBmpChild; }
        }

        public string TBmpAncestor
        {
            get { return tBmpAncestor; }
        }

        public string StateBmpAncestor
        {
            get { return stateBmpAncestor; }
        }
        #endregion

        #region ---------- Open and Close --------------
        /// <summary>
        /// Only stores the IDs and the level. Everything else stays null until SetValues runs, and
        /// stays null when SetValues finds no row; then the type icons are empty and no state icon is set.
        /// </summary>
        public VerifyAncestor(long cUid, long aUid, int level)
        {
            // view uid
            childUid = cUid;
            ancestorUid = aUid;
            iAncestorLevel = level;
        }


        /// <summary>
        /// Runs the document query and the revision query, then derives the level label and the
        /// icons from the results.
        /// </summary>
        public void SetValues()
        {
            StringBuilder sqlString = new StringBuilder("");
            // The column order fixes the row indexes read below: child type, child id, ancestor
            // type, ancestor id, child description, ancestor description, ancestor revision, child
            // state, ancestor state.
            sqlString.Append("SELECT C." + Localizer.TField + ", C." + Localizer.IdField + ", P." + Localizer.TField + ", P." + Localizer.IdField + ", C." + Localizer.Description + ", P." + Localizer.Description + ", P." + Localizer.RevField + ", C." + Localizer.StateField + ", P." + Localizer.StateField + " FROM " + Localizer.DocTable + " AS C ");
            sqlString.Append("INNER JOIN " + Localizer.DocTable + " AS P ");
            // The inequality join returns no row when the child and ancestor UIDs are equal, so
            // the text fields then stay as they were.
            sqlString.Append("ON C." + Localizer.UidField + " <> P." + Localizer.UidField + " ");
            // The UIDs are long values formatted straight into the SQL text.
            sqlString.Append(string.Format("WHERE C.{0} = {1} ", Localizer.UidField, ChildUid));
            sqlString.Append(string.Format("AND P.{0} = {1}", Localizer.UidField, AncestorUid));

            // Lists the child's approved revisions whose approval date is later than the
            // ancestor's latest approval, oldest first. For example, if the ancestor was last
            // approved on day 10 and the child's revisions A, B and C were approved on days 5, 12
            // and 15, the result is B then C. If the ancestor has no approved revision, the
            // subquery yields NULL and no rows match.
            StringBuilder sqlAncString = new StringBuilder("");
            sqlAncString.Append("SELECT " + Localizer.RevField + " FROM " + Localizer.RevTable + " ");
            sqlAncString.Append(string.Format("WHERE {0} = {1} ", Localizer.DocUidField, childUid));
            sqlAncString.Append("AND " + Localizer.ApprovalDateField +" IS NOT NULL ");
            sqlAncString.Append("AND " + Localizer.ApprovalDateField + " > (");
            sqlAncString.Append("SELECT TOP 1 " + Localizer.ApprovalDateField + " FROM " + Localizer.RevTable + " ");
            sqlAncString.Append(string.Format("WHERE {0} = {1} ", Localizer.DocUidField, AncestorUid));
            sqlAncString.Append("AND " + Localizer.ApprovalDateField + " IS NOT NULL ");
            sqlAncString.Append("ORDER BY " + Localizer.ApprovalDateField + " DESC) ");
            sqlAncString.Append("ORDER BY " + Localizer.ApprovalDateField);


            // Build the list of files
            DataTable dt = SharedCode.DBConnection.GetDataTable(sqlString.ToString());

            // If we have a "good" list of data
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                // Realize the item
                DataRow row = dt.Rows[0];
                // These assignments run only when the query returned a row; otherwise the text
                // fields keep their prior values, which are null on a first call. ToString turns a
                // database NULL into an empty string, so a found row never leaves these fields
                // null.
                childT = row[0].ToString();
                childId = row[1].ToString();
                ancestorT = row[2].ToString();
                ancestorId = row[3].ToString();
                childDesc = row[4].ToString();
                ancestorDesc = row[5].ToString();
                ancestorRev = row[6].ToString();
                childState = row[7].ToString();
                ancestorState = row[8].ToString();
            }
            List<string> ancRevs = SharedCode.DBConnection.GetAllValues(sqlAncString.ToString());
            // Joins the revisions in query order, so B and C give "B, C".
            revs = string.Join(", ", ancRevs);

            // Levels 1 to 4 get a relation name, so 2 gives "2 (GrandParent)". Any other level,
            // such as 0 or 5, shows only the number.
            switch (iAncestorLevel)
            {
                case 1:
                    ancestorLevel = string.Format("{0} (Parent)", iAncestorLevel);
                    break;
                case 2:
                    ancestorLevel = string.Format("{0} (GrandParent)", iAncestorLevel);
                    break;
                case 3:
                    ancestorLevel = string.Format("{0} (Great GrandParent)", iAncestorLevel);
                    break;
                case 4:
                    ancestorLevel = string.Format("{0} (Great-Great GrandParent)", iAncestorLevel);
                    break;
                default:
                    ancestorLevel = string.Format("{0}", iAncestorLevel);
                    break;
            }

            // For the small document icons
            switch (ChildT?.ToUpper())
            {
                // Type letters match case-insensitively. A null type from a missing row, or any
                // letter other than A, P or D, gives an empty icon path.
                case "A":
                    tBmpChild = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/.SLDASM.BMP";
                    break;
                case "P":
                    tBmpChild = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/.SLDPRT.BMP";
                    break;
                case "D":
                    tBmpChild = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/.SLDDRW.BMP";
                    break;
                default:
                    tBmpChild = "";
                    break;
            }
            // Same mapping as the child icon, applied to the ancestor type.
            switch (AncestorT?.ToUpper())
            {
                case "A":
                    tBmpAncestor = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/.SLDASM.BMP";
                    break;
                case "P":
                    tBmpAncestor = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/.SLDPRT.BMP";
                    break;
                case "D":
                    tBmpAncestor = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/.SLDDRW.BMP";
                    break;
                default:
                    tBmpAncestor = "";
                    break;
            }

            // State names come from the Localizer and are uppercased so the comparisons below
            // ignore case.
            string released = Localizer.ReleasedState.ToUpper();
            string checkedIn = Localizer.CheckedInState.ToUpper();
            string checkedOut = Localizer.CheckedOutString.ToUpper();
            string newState = Localizer.NewState.ToUpper();
            string obsolete = Localizer.ObsoleteState.ToUpper();

            // The first matching state wins. When none matches, stateBmpAncestor keeps its
            // previous value, which is null on a first call.
            if (AncestorState?.ToUpper() == released)
            {
                stateBmpAncestor = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/RELEASED.jpg";
            }
            else if (AncestorState?.ToUpper() == checkedIn)
            {
                stateBmpAncestor = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/CHECKED_IN.jpg";
            }
            else if (AncestorState?.ToUpper() == checkedOut)
            {
                stateBmpAncestor = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/CHECKED_OUT.jpg";
            }
            else if (AncestorState?.ToUpper() == newState)
            {
                stateBmpAncestor = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/NEW.jpg";
            }
            else if (AncestorState?.ToUpper() == obsolete)
            {
                stateBmpAncestor = "pack://application:,,,/ClearDirtyRevFlag.View;component/Images/OBSOLETE.jpg";
            }
        }        
        #endregion       
    }
}
