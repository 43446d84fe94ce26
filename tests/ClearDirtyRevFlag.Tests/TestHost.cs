using System;
using System.Configuration;
using System.IO;
using System.Threading;
using GARVAREN.Common.BackgroundMethods;
using MwPDMApi;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClearDirtyRevFlag.Tests
{
    /// <summary>
    /// Does what the host and the start do before a job: a fresh session and database, then
    /// SharedCode.Initialize as the entry points call it.
    /// </summary>
    internal static class TestHost
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ClearDirtyRevFlag.Tests");

        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["PDM"].ConnectionString; }
        }

        public static void Start()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
            Directory.CreateDirectory(Path.Combine(Folder, "user"));
            Directory.CreateDirectory(Path.Combine(Folder, "global"));
            Session.UserName = "tester";
            Session.UserFolder = Path.Combine(Folder, "user");
            Session.GlobalParametersPath = Path.Combine(Folder, "global");
            Session.Options["OK_ACQUIRE_FILE"] = "1";
            Session.WorkingSet.Clear();
            Session.ShellCommands.Clear();
            Session.AclServerCalls.Clear();
            Session.BrowserRefreshes = 0;
            SharedCode.Initialize("ClearDirtyRevFlag");
            PdmDatabase.Create(ConnectionString);
        }

        /// <summary>
        /// A small vault, days counted back from now:
        /// TOP-ASM (10, flagged, approved day 10 when approveTop)
        ///   SUB-ASM (1, flagged, approved day 9; its link to TOP-ASM is clean)
        ///     PRT-1 (2, revisions A day 30 and B day 2), PRT-2 (3, A day 20 and B unapproved),
        ///     DRW-1 (6, a drawing): all three through flagged links
        ///   SUB-ASM-2 (7, approved day 4) through a flagged link, PRT-CLEAN (5) through a clean one.
        /// </summary>
        public static void Vault(bool approveTop)
        {
            Document(10, "A", "TOP-ASM", "Machine", 1);
            Document(1, "A", "SUB-ASM", "Frame", 1);
            Document(2, "P", "PRT-1", "Bracket", 0);
            Document(3, "P", "PRT-2", "Bolt", 0);
            Document(6, "D", "DRW-1", "Frame drawing", 0);
            Document(7, "A", "SUB-ASM-2", "Cover", 0);
            Document(5, "P", "PRT-CLEAN", "Pin", 0);
            Revision(10, "A", "boss", approveTop ? DaysAgo(10) : (DateTime?)null);
            Revision(1, "A", "tester", DaysAgo(9));
            Revision(2, "A", "tester", DaysAgo(30));
            Revision(2, "B", "tester", DaysAgo(2));
            Revision(3, "A", "boss", DaysAgo(20));
            Revision(3, "B", "boss", null);
            Revision(6, "A", "tester", DaysAgo(3));
            Revision(7, "A", "boss", DaysAgo(4));
            Revision(5, "A", "boss", DaysAgo(1));
            Link(10, 1, 0);
            Link(1, 2, 1);
            Link(1, 3, 1);
            Link(1, 6, 1);
            Link(10, 7, 1);
            Link(10, 5, 0);
        }

        public static DateTime DaysAgo(int days)
        {
            return DateTime.Now.AddDays(-days);
        }

        public static void Document(long uid, string t, string itemId, string description, int dirty)
        {
            PdmDatabase.Insert(ConnectionString, "DOCUMENT", "UNIQUE_ID, T, ITEM_ID, DESCRIPTION, FILE_NAME, REVISION, STATE, LAST_MODIFIED_DATE, DIRTY_REVISION_FLAG",
                uid, t, itemId, description, itemId + ".SLD", "A", "RELEASED", DateTime.Now, dirty);
        }

        public static void Revision(long uid, string revision, string approvedBy, DateTime? approvalDate)
        {
            PdmDatabase.Insert(ConnectionString, "REVISIONS", "DOC_UNIQUE_ID, REVISION, DESCRIPTION, APPROVED_BY, APPROVAL_DATE, ECO_ID",
                uid, revision, "Revision " + revision, approvedBy, approvalDate, "ECO-" + uid);
        }

        public static void Link(long parent, long child, int dirty)
        {
            PdmDatabase.Insert(ConnectionString, "PARENT_CHILD", "PARENT_UNIQUE_ID, CHILD_UNIQUE_ID, PARENT_CHILD_REVISION_DIRTY_STATUS", parent, child, dirty);
        }

        /// <summary>
        /// Starts a background method and waits until its handler reports it completed.
        /// </summary>
        public static void RunToEnd(BackgroundMethodHandler handler, Action start)
        {
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                EventHandler<BackgroundMethod> completed = (sender, method) => done.Set();
                handler.BackgroundWorker_Completed += completed;
                start();
                Assert.True(done.WaitOne(30000), "The background method did not complete.");
                handler.BackgroundWorker_Completed -= completed;
            }
        }
    }
}
