// Host example, part of the MwPDMApi stand-in: it does the PDM host's part and no more. It sets the
// session, makes the SQL Server stand-in's database from the schema script plus a few sample
// documents, loads RalsaLin.dll from its own folder, creates the named script class and calls its
// ExecuteScript, printing what comes back.
// Usage: HostExample.exe [ShowClearFlagTool|ShowAssemblyEventLog] [selected unique ids]
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using MwPDMApi;
using SqlServerStandIn;

namespace HostExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string script = args.Length > 0 ? args[0] : "ShowClearFlagTool";
            string folder = Path.Combine(Path.GetTempPath(), "HostExample");
            Session.Selection = args.Length > 1 ? args[1] : "10";
            Session.UserName = Environment.UserName;
            Session.UserFolder = Directory.CreateDirectory(Path.Combine(folder, "user")).FullName;
            Session.GlobalParametersPath = Directory.CreateDirectory(Path.Combine(folder, "global")).FullName;
            Session.RunningApp = "HostExample";

            // An assembly whose revision is approved, and two parts approved since, which keep it flagged.
            string db = ConfigurationManager.ConnectionStrings["PDM"].ConnectionString;
            PdmDatabase.Create(db);
            string docColumns = "UNIQUE_ID, T, ITEM_ID, DESCRIPTION, FILE_NAME, REVISION, STATE, DIRTY_REVISION_FLAG";
            PdmDatabase.Insert(db, "DOCUMENT", docColumns, 10, "A", "ASM-100", "Gearbox", "ASM-100.SLDASM", "A", "RELEASED", 1);
            PdmDatabase.Insert(db, "DOCUMENT", docColumns, 11, "P", "PRT-101", "Shaft", "PRT-101.SLDPRT", "B", "RELEASED", 0);
            PdmDatabase.Insert(db, "DOCUMENT", docColumns, 12, "P", "PRT-102", "Housing", "PRT-102.SLDPRT", "B", "RELEASED", 0);
            string revColumns = "DOC_UNIQUE_ID, REVISION, APPROVED_BY, APPROVAL_DATE";
            PdmDatabase.Insert(db, "REVISIONS", revColumns, 10, "A", Session.UserName, DateTime.Now.AddDays(-10));
            PdmDatabase.Insert(db, "REVISIONS", revColumns, 11, "B", Session.UserName, DateTime.Now.AddDays(-2));
            PdmDatabase.Insert(db, "REVISIONS", revColumns, 12, "B", Session.UserName, DateTime.Now.AddDays(-1));
            string linkColumns = "PARENT_UNIQUE_ID, CHILD_UNIQUE_ID, PARENT_CHILD_REVISION_DIRTY_STATUS";
            PdmDatabase.Insert(db, "PARENT_CHILD", linkColumns, 10, 11, 1);
            PdmDatabase.Insert(db, "PARENT_CHILD", linkColumns, 10, 12, 1);

            Console.WriteLine("HOST: running RalsaLin." + script + ", selection " + Session.Selection);
            try
            {
                Assembly ralsaLin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalsaLin.dll"));
                ICustomScript customScript = (ICustomScript)Activator.CreateInstance(ralsaLin.GetType("RalsaLin." + script, true));
                bool result = customScript.ExecuteScript(new Application());
                Console.WriteLine("HOST: ExecuteScript returned " + result);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("HOST: ExecuteScript failed: " + ex.ToString());
                return 1;
            }
        }
    }
}
