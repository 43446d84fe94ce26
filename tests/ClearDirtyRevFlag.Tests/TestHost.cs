using System.Configuration;
using System.IO;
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
    }
}
