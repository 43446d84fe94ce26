/*
 * Holds the application name constants and builds two SQL WHERE fragments from the database names
 * supplied by SharedCode.Localizer. Each fragment is built on first read and cached in a static
 * string. The fragments reference outer aliases D (document) and, for RevFilter, R (revision), so
 * the query they are appended to must use those aliases.
 */
using System.Text;

namespace ClearDirtyRevFlag.Data
{
    public static class Constants
    {
        public const string AppName = "ClearDirtyRevFlag";
        public const string UserOptionsName = AppName + ".par";

        private static Localization Localizer
        {
            get { return SharedCode.Localizer; }
        }

        private static string mainFilter = "";
        public static string MainFilter
        {
            get
            {
                // An empty string marks the fragment as not built yet, and the Localizer names are
                // read only once, so later changes to them are not reflected.
                if (mainFilter == "")
                {
                    StringBuilder sqlString = new StringBuilder("");

                    sqlString.Append("D." + Localizer.UidField + " IN ");
                    sqlString.Append("(SELECT C." + Localizer.UidField + " FROM " + Localizer.DocTable + " AS C ");
                    sqlString.Append("INNER JOIN " + Localizer.PcTable + " AS A ON C." + Localizer.UidField + " = A." + Localizer.ChildUidField + " ");
                    sqlString.Append("INNER JOIN " + Localizer.DocTable + " AS P ON P." + Localizer.UidField + " = A." + Localizer.ParentUidField + " ");
                    // Keeps only children whose parent is flagged dirty, whose parent-child link
                    // is flagged dirty, and whose own type is P or A.
                    sqlString.Append("WHERE P.DIRTY_REVISION_FLAG = 1 AND A.PARENT_CHILD_REVISION_DIRTY_STATUS = 1 AND C." + Localizer.TField + " IN ('P', 'A') ");
                    sqlString.Append(") ");

                    mainFilter = sqlString.ToString();
                }

                return mainFilter;
            }
        }

        private static string revFilter = "";
        public static string RevFilter
        {
            get
            {
                if (revFilter == "")
                {
                    StringBuilder sqlString = new StringBuilder("");

                    sqlString.Append("R." + Localizer.RevField + " IN ");
                    // TOP 1 with the descending sort picks the latest non-null approval date for
                    // the outer document D, so only that revision passes the filter.
                    sqlString.Append("(SELECT TOP 1 R." + Localizer.RevField + " FROM " + Localizer.RevTable + " AS R ");
                    sqlString.Append("WHERE D." + Localizer.UidField + " = R." + Localizer.DocUidField + " ");
                    sqlString.Append("AND R." + Localizer.ApprovalDateField + " IS NOT NULL ");
                    sqlString.Append("ORDER BY R." + Localizer.ApprovalDateField + " DESC) ");

                    revFilter = sqlString.ToString();
                }

                return revFilter;
            }
        }
    }
}
