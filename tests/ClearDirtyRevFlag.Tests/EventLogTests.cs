/*
 * Checks which rows the event-log view model loads for an assembly. A vault and four link events
 * are seeded, then the view model's load runs to completion on its background processor. Each row
 * is reduced to child and parent item ids. The assembly's approval date sets the cut-off: if
 * TOP-ASM was approved ten days ago, only later events count, and if it was never approved, all of
 * them do.
 */
using System.Data;
using System.Linq;
using ClearDirtyRevFlag.ViewModel.EventLog;
using SqlServerStandIn;
using Xunit;

namespace ClearDirtyRevFlag.Tests
{
    /// <summary>
    /// The event-log window's job, through its view model as WEventLog joins it.
    /// </summary>
    public class EventLogTests
    {
        private static string[] LoadChildIds(long asmUid)
        {
            VMViewEventLog vm = new VMViewEventLog(asmUid);
            // RunToEnd blocks until the handler reports completion, so AsmData is read only after
            // the load has finished.
            TestHost.RunToEnd(vm.MyBackgroundProcessor, vm.LoadTable);
            // Rows become strings such as "PRT-1/SUB-ASM", so the asserts check both ends of each
            // link by item id, in row order.
            return vm.AsmData.Rows.Cast<DataRow>().Select(r => r["CHILD ID"] + "/" + r["PARENT ID"]).ToArray();
        }

        /// <summary>
        /// Link events of PRT-1 on days 20 and 5, of SUB-ASM-2 on day 3, and of TOP-ASM itself on day 1.
        /// </summary>
        private static void Events()
        {
            SharedCode.DBConnection.ExecuteCommand("CREATE TABLE DR_FLAG_EVENT_LOG (EVENT_ID INTEGER PRIMARY KEY, CHILD_UNIQUE_ID INT, PARENT_UNIQUE_ID INT, UNIQUE_ID INT, EVENT_TYPE INT, EVENT_DATE_TIME DATETIME, COMPUTER VARCHAR(50), USER_ID VARCHAR(128))");
            string columns = "CHILD_UNIQUE_ID, PARENT_UNIQUE_ID, EVENT_TYPE, EVENT_DATE_TIME, COMPUTER, USER_ID";
            PdmDatabase.Insert(TestHost.ConnectionString, "DR_FLAG_EVENT_LOG", columns, 2, 1, 1, TestHost.DaysAgo(20), "PC", "tester");
            PdmDatabase.Insert(TestHost.ConnectionString, "DR_FLAG_EVENT_LOG", columns, 2, 1, 1, TestHost.DaysAgo(5), "PC", "tester");
            PdmDatabase.Insert(TestHost.ConnectionString, "DR_FLAG_EVENT_LOG", columns, 7, 10, 1, TestHost.DaysAgo(3), "PC", "tester");
            PdmDatabase.Insert(TestHost.ConnectionString, "DR_FLAG_EVENT_LOG", columns, 10, 1, 1, TestHost.DaysAgo(1), "PC", "tester");
        }

        [Fact]
        public void EventLog_ShowsTheDescendantsEventsSinceTheAssemblysLastApproval()
        {
            TestHost.Start();
            TestHost.Vault(true);
            Events();

            // TOP-ASM was approved on day 10, so PRT-1's day-20 event is dropped. Its day-5 event
            // and SUB-ASM-2's day-3 event remain. The day-1 event names TOP-ASM itself as the
            // child, so it is not a descendant's event.
            Assert.Equal(new[] { "PRT-1/SUB-ASM", "SUB-ASM-2/TOP-ASM" }, LoadChildIds(10));
            // A part has no descendants, so its log is empty.
            Assert.Empty(LoadChildIds(2));
        }

        [Fact]
        public void EventLog_OfAnAssemblyNeverApproved_ShowsAllItsDescendantsEvents()
        {
            TestHost.Start();
            TestHost.Vault(false);
            Events();

            // Without an approval there is no cut-off, so PRT-1's day-20 event also appears,
            // giving three rows.
            Assert.Equal(new[] { "PRT-1/SUB-ASM", "PRT-1/SUB-ASM", "SUB-ASM-2/TOP-ASM" }, LoadChildIds(10));
        }
    }
}
