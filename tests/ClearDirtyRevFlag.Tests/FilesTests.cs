/*
 * Exercises the Files helpers on both routes. Paths under the global parameters folder are handled
 * on disk, and other paths go through the access-control server, which Session records in
 * AclServerCalls. Each test starts from a freshly emptied temp folder. The asserts check both the
 * file outcome and which route was taken.
 */
using System.IO;
using GARVAREN.Common;
using MwPDMApi;
using Xunit;

namespace ClearDirtyRevFlag.Tests
{
    /// <summary>
    /// The host option OK_ACQUIRE_FILE is 1, so the path decides the route: under the global
    /// parameters path it is local, elsewhere the host's access-control server.
    /// </summary>
    public class FilesTests
    {
        private readonly string local;
        private readonly string network;

        /// <summary>
        /// xUnit builds a new instance for each test, so Start runs before every one. The network
        /// folder sits beside the global folder, which puts it outside the local route.
        /// </summary>
        public FilesTests()
        {
            TestHost.Start();
            local = Session.GlobalParametersPath;
            network = Path.Combine(TestHost.Folder, "network");
        }

        [Fact]
        public void LocalRoute_CopiesDeletesAndCreatesWithoutTheServer()
        {
            string source = Path.Combine(local, "a.txt");
            File.WriteAllText(source, "a");

            Assert.True(Files.CreateFolder(Path.Combine(local, "sub")));
            Assert.True(Files.CopyFile(source, Path.Combine(local, "sub", "b.txt"), false));
            Assert.True(Files.DeleteFile(source));

            Assert.False(File.Exists(source));
            Assert.Equal("a", File.ReadAllText(Path.Combine(local, "sub", "b.txt")));
            // An empty call list shows that the local route was used.
            Assert.Empty(Session.AclServerCalls);
        }

        [Fact]
        public void ServerRoute_GoesThroughTheHostAndRestoresWindowsSynch()
        {
            string source = Path.Combine(network, "a.txt");

            // Start deleted the whole temp folder, so the network folder has to exist before a
            // file is written into it.
            Assert.True(Files.CreateFolder(network));
            File.WriteAllText(source, "a");
            Assert.True(Files.CopyFile(source, Path.Combine(network, "b.txt"), false));
            Assert.True(Files.DeleteFileSafe(source));

            Assert.False(File.Exists(source));
            Assert.True(File.Exists(Path.Combine(network, "b.txt")));
            Assert.Contains("CopyFileUsingDbwAclServer " + source + " " + Path.Combine(network, "b.txt"), Session.AclServerCalls);
            // Windows synchronisation must be enabled again once the server calls are done.
            Assert.True(Session.WindowsSynchEnabled);
        }

        [Fact]
        public void CopyFromLocalToServerPath_UsesTheServer()
        {
            string source = Path.Combine(local, "a.txt");
            File.WriteAllText(source, "a");
            Directory.CreateDirectory(network);

            // The source is local and the destination is not, yet the call goes to the server, so
            // the destination path picks the route.
            Assert.True(Files.CopyFileSafe(source, Path.Combine(network, "a.txt"), true));
            Assert.Contains("CopyFileUsingDbwAclServer " + source + " " + Path.Combine(network, "a.txt"), Session.AclServerCalls);
        }

        [Fact]
        public void CopyOntoAnExistingFile_WithoutOverwrite_Fails_OnBothRoutes()
        {
            Directory.CreateDirectory(network);
            foreach (string folder in new string[] { local, network })
            {
                File.WriteAllText(Path.Combine(folder, "a.txt"), "new");
                File.WriteAllText(Path.Combine(folder, "b.txt"), "old");

                // On each route, copying onto b.txt without overwrite returns false and leaves
                // "old". The same copy with overwrite replaces it with "new".
                Assert.False(Files.CopyFile(Path.Combine(folder, "a.txt"), Path.Combine(folder, "b.txt"), false));
                Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "b.txt")));
                Assert.True(Files.CopyFile(Path.Combine(folder, "a.txt"), Path.Combine(folder, "b.txt"), true));
                Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "b.txt")));
            }
        }
    }
}
