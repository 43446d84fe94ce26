// Stand-in for the PDM host's API (MwPDMApi), not the host program itself. Every Application
// attaches to the one running Session, as a client object of a running program does; the host
// example and the tests set the session. Working sets, browser refreshes and shell commands are
// kept in the session and printed; the access-control server's file calls are done on the file
// system and kept in the session too.
using System;
using System.Collections.Generic;
using System.IO;

namespace MwPDMApi
{
    /// <summary>
    /// A script the host loads and runs.
    /// </summary>
    public interface ICustomScript
    {
        bool ExecuteScript(Application pAppl);
    }

    /// <summary>
    /// The running host session.
    /// </summary>
    public static class Session
    {
        public static string Selection = "";
        public static string UserName = "";
        public static string UserFolder = "";
        public static string GlobalParametersPath = "";
        public static string RunningApp = "";
        public static Dictionary<string, string> Options = new Dictionary<string, string>();
        public static List<long> WorkingSet = new List<long>();
        public static int BrowserRefreshes = 0;
        public static List<string> ShellCommands = new List<string>();
        public static List<string> AclServerCalls = new List<string>();
        public static bool WindowsSynchEnabled = true;
    }

    /// <summary>
    /// The host's API object.
    /// </summary>
    public class Application
    {
        public string GlobalParametersPath { get { return Session.GlobalParametersPath; } }
        public string RunningApp { get { return Session.RunningApp; } }
        public string MyUserName { get { return Session.UserName; } }
        public string MyUserFolder { get { return Session.UserFolder; } }

        /// <summary>
        /// The selected documents' unique ids, separated by commas.
        /// </summary>
        public string GetSelection()
        {
            return Session.Selection;
        }

        public string GetOption(string name)
        {
            string value;
            return Session.Options.TryGetValue(name, out value) ? value : "";
        }

        public void RefreshBrowser()
        {
            Session.BrowserRefreshes++;
            Console.WriteLine("HOST: browser refreshed");
        }

        public void CreateWorkingSet(List<long> uids)
        {
            Session.WorkingSet = new List<long>(uids);
            Console.WriteLine("HOST: working set " + string.Join(",", uids));
        }

        public List<long> GetCurrentWorkingSet()
        {
            return new List<long>(Session.WorkingSet);
        }

        public void CallCommandShell(string command, string[] args)
        {
            string line = command + " " + string.Join(" ", args);
            Session.ShellCommands.Add(line);
            Console.WriteLine("HOST: command shell " + line);
        }

        #region Access-control server

        public bool FileExists(string file)
        {
            AclCall("FileExists", file);
            return File.Exists(file);
        }

        public bool FolderExists(string folder)
        {
            AclCall("FolderExists", folder);
            return Directory.Exists(folder);
        }

        public bool CreateFolder(string folder)
        {
            AclCall("CreateFolder", folder);
            return Directory.CreateDirectory(folder).Exists;
        }

        public void DeleteFile(string file)
        {
            AclCall("DeleteFile", file);
            File.Delete(file);
        }

        public bool CopyFileUsingDbwAclServer(string origFile, string newFile)
        {
            AclCall("CopyFileUsingDbwAclServer", origFile + " " + newFile);
            File.Copy(origFile, newFile, true);
            return File.Exists(newFile);
        }

        public void SetReadOnlyFlag(string file)
        {
            File.SetAttributes(file, File.GetAttributes(file) | FileAttributes.ReadOnly);
        }

        public void RemoveReadOnlyFlag(string file)
        {
            File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
        }

        public void SetDbwAclServerReadOnly(string file)
        {
            AclCall("SetDbwAclServerReadOnly", file);
            SetReadOnlyFlag(file);
        }

        public void SetDbwAclServerWrite(string file)
        {
            AclCall("SetDbwAclServerWrite", file);
            RemoveReadOnlyFlag(file);
        }

        public bool IsFileReadOnlyFlagSet(string file)
        {
            return (File.GetAttributes(file) & FileAttributes.ReadOnly) != 0;
        }

        public void DisableWindowsSynch()
        {
            Session.WindowsSynchEnabled = false;
        }

        public void EnableWindowsSynch()
        {
            Session.WindowsSynchEnabled = true;
        }

        private void AclCall(string call, string path)
        {
            Session.AclServerCalls.Add(call + " " + path);
        }

        #endregion Access-control server
    }
}
