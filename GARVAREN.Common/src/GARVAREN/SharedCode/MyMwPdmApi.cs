/*
 * Forwards each call, with its arguments, to the host API object held in
 * global::SharedCode.MyMwPdmApi. The Host property reads that object on every call rather than
 * keeping a copy of it, so every member needs SharedCode.Initialize to have run first; before that
 * the property is null and any call throws NullReferenceException.
 */
namespace GARVAREN.SharedCode
{
    /// <summary>
    /// GARVAREN's name for the host's API object that the global SharedCode holds.
    /// </summary>
    public static class MyMwPdmApi
    {
        private static MwPDMApi.Application Host
        {
            // The global:: prefix keeps SharedCode from binding to the enclosing
            // GARVAREN.SharedCode namespace.
            get { return global::SharedCode.MyMwPdmApi; }
        }

        public static string GlobalParametersPath
        {
            get { return Host.GlobalParametersPath; }
        }

        public static string GetOption(string name)
        {
            return Host.GetOption(name);
        }

        public static void SetReadOnlyFlag(string file)
        {
            Host.SetReadOnlyFlag(file);
        }

        public static void RemoveReadOnlyFlag(string file)
        {
            Host.RemoveReadOnlyFlag(file);
        }

        public static void SetDbwAclServerReadOnly(string file)
        {
            Host.SetDbwAclServerReadOnly(file);
        }

        public static void SetDbwAclServerWrite(string file)
        {
            Host.SetDbwAclServerWrite(file);
        }

        public static bool IsFileReadOnlyFlagSet(string file)
        {
            return Host.IsFileReadOnlyFlagSet(file);
        }

        public static bool FileExists(string file)
        {
            return Host.FileExists(file);
        }

        public static bool FolderExists(string folder)
        {
            return Host.FolderExists(folder);
        }

        /// <summary>
        /// DisableWindowsSynch and EnableWindowsSynch only forward; pairing them, and turning synch
        /// back on after a failure, is left to the caller.
        /// </summary>
        public static void DisableWindowsSynch()
        {
            Host.DisableWindowsSynch();
        }

        public static void EnableWindowsSynch()
        {
            Host.EnableWindowsSynch();
        }

        public static bool CreateFolder(string folder)
        {
            return Host.CreateFolder(folder);
        }

        public static void DeleteFile(string file)
        {
            Host.DeleteFile(file);
        }

        /// <summary>
        /// The bool result comes straight from the host; nothing here checks or logs it.
        /// </summary>
        public static bool CopyFileUsingDbwAclServer(string origFile, string newFile)
        {
            return Host.CopyFileUsingDbwAclServer(origFile, newFile);
        }
    }
}
