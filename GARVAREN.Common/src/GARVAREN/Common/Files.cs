/*
 * Sends each file and folder operation either through an ACL server reached via MyMwPdmApi or
 * through plain System.IO, decided per path. Files is the public entry point: each method asks
 * ShouldUseDbwAclServer, then passes the call to FilesUsingDbwAclServer or
 * FilesNotUsingDbwAclServer. That check combines an option lookup, cached on first use, with a
 * path rule that keeps drive C and the global parameters path local. The server-side "Safe"
 * variants confirm the outcome with an existence check; the local side has no separate variants,
 * because its plain methods already re-check. Exceptions from local create, delete and copy are
 * logged and turned into a false result.
 */
using GARVAREN.SharedCode;
using System;

namespace GARVAREN.Common
{
    public class Files
    {
        // PATH NOTES
        // All paths passed to these functions must be converted if necessary to 'Long File Path'
        // format prior to use in this Dll.

        private static bool CheckDbwAclServer = false; // <--- this will be set to true once we've interrogated server for server status
        private static bool _dbwAclServerOn = false; // <--- this will default to false
        /// <summary>
        /// The option is read on the first access only and cached in these two static fields for
        /// the life of the process, so later changes to it are not seen. Only the exact string "1"
        /// turns server routing on; any other value, including an empty one, leaves it off.
        /// </summary>
        private static bool DbwAclServerEnabled
        {
            get
            {
                if (false == CheckDbwAclServer) // <--- we only ask the first time through
                {
                    if (MyMwPdmApi.GetOption("OK_ACQUIRE_FILE") == "1")
                    {
                        // we'll use the Acl Server
                        _dbwAclServerOn = true;
                    }
                    else
                    {
                        _dbwAclServerOn = false;
                    }
                    // Set only after the value is stored, so later reads return the cached result
                    // instead of calling GetOption again.
                    CheckDbwAclServer = true;
                }
                return _dbwAclServerOn;
            }
        }

        #region - Safe Bomb Open Functions -

        public static bool CreateFolder(string fld)
        {
            bool result = false;
            if (ShouldUseDbwAclServer(fld))
            {
                result = FilesUsingDbwAclServer.CreateFolder(fld);
            }
            else
            {
                result = FilesNotUsingDbwAclServer.CreateFolder(fld);
            }
            return result;
        }

        public static bool CopyFile(string origFile, string newFile, bool CanOverwrite)
        {
            bool result = false;
            // Either end being a server path sends the whole copy through the server. For example,
            // a copy from C:\temp\a.prt to a network share path is server-routed, because only the
            // source is excluded by the path rule.
            if (ShouldUseDbwAclServer(origFile) || ShouldUseDbwAclServer(newFile))
            {
                result = FilesUsingDbwAclServer.CopyFile(origFile, newFile, CanOverwrite);
            }
            else
            {
                result = FilesNotUsingDbwAclServer.CopyFile(origFile, newFile, CanOverwrite);
            }
            return result;
        }

        public static bool DeleteFile(string file)
        {
            bool result = false;
            if (ShouldUseDbwAclServer(file))
            {
                result = FilesUsingDbwAclServer.DeleteFile(file);
            }
            else
            {
                result = FilesNotUsingDbwAclServer.DeleteFile(file);
            }
            return result;
        }

        /// <summary>
        /// Only the server branch has a distinct safe form. The local CreateFolder already confirms
        /// the result with FolderExists, so it serves both variants.
        /// </summary>
        public static bool CreateFolderSafe(string fld)
        {
            bool result = false;
            if (ShouldUseDbwAclServer(fld))
            {
                result = FilesUsingDbwAclServer.CreateFolderSafe(fld);
            }
            else
            {
                // Same call as the non-safe CreateFolder, so a local path behaves identically in
                // both.
                result = FilesNotUsingDbwAclServer.CreateFolder(fld);
            }
            return result;
        }

        public static bool CopyFileSafe(string origFile, string newFile, bool CanOverwrite)
        {
            bool result = false;
            if (ShouldUseDbwAclServer(origFile) || ShouldUseDbwAclServer(newFile))
            {
                result = FilesUsingDbwAclServer.CopyFileSafe(origFile, newFile, CanOverwrite);
            }
            else
            {
                // The local CopyFile already bases its result on whether the target exists
                // afterwards, so no extra check is needed here.
                result = FilesNotUsingDbwAclServer.CopyFile(origFile, newFile, CanOverwrite);
            }
            return result;
        }

        public static bool DeleteFileSafe(string file)
        {
            bool result = false;
            if (ShouldUseDbwAclServer(file))
            {
                result = FilesUsingDbwAclServer.DeleteFileSafe(file);
            }
            else
            {
                // The local DeleteFile re-checks existence after deleting, which gives the same
                // guarantee as the server DeleteFileSafe.
                result = FilesNotUsingDbwAclServer.DeleteFile(file);
            }
            return result;
        }

        #endregion / Safe Bomb Open Functions -

        #region - Safe Functions -

        public static bool FileExists(string file)
        {
            bool result = false;
            if (ShouldUseDbwAclServer(file))
            {
                result = FilesUsingDbwAclServer.FileExists(file);
            }
            else
            {
                result = FilesNotUsingDbwAclServer.FileExists(file);
            }

            return result;
        }

        public static bool FolderExists(string fldr)
        {
            bool result = false;
            if (ShouldUseDbwAclServer(fldr))
            {
                result = FilesUsingDbwAclServer.FolderExists(fldr);
            }
            else
            {
                result = FilesNotUsingDbwAclServer.FolderExists(fldr);
            }
            return result;
        }

        #endregion / Safe Functions -

        #region - Other File Functions -

        /// <summary>
        /// These flag helpers skip the path routing and always call MyMwPdmApi, whatever the path
        /// or the option setting.
        /// </summary>
        public static void SetReadOnlyFlag(string file)
        {
            MyMwPdmApi.SetReadOnlyFlag(file);
        }

        public static void RemoveReadOnlyFlag(string file)
        {
            MyMwPdmApi.RemoveReadOnlyFlag(file);
        }

        public static void SetDbwAclServerReadOnly(string file)
        {
            MyMwPdmApi.SetDbwAclServerReadOnly(file);
        }

        public static void SetDbwAclServerWrite(string file)
        {
            MyMwPdmApi.SetDbwAclServerWrite(file);
        }

        public static bool IsReadOnlyFlagSet(string file)
        {
            return MyMwPdmApi.IsFileReadOnlyFlagSet(file);
        }

        #endregion / Other File Functions -

        #region - Private Functions -

        /// <summary>
        /// When the option is off, the path is never examined and every call goes local. For
        /// example, with the option on, a UNC share path gives true and "c:\temp\x" gives false.
        /// </summary>
        private static bool ShouldUseDbwAclServer(string path)
        {
            bool result = false;
            if (DbwAclServerEnabled)
            {
                result = IsDbwAclServerPath(path);
            }
            return result;
        }

        /// <summary>
        /// Determines whether the specified path should be protected by DbwAclServer, based on
        /// rules that govern which folders DbwAclServer is supposed to protect.
        /// 
        /// We won't protect files under C: or under the global parameters path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool IsDbwAclServerPath(string path)
        {
            bool result = false;
            // Both sides are upper-cased, so the prefix test ignores case; "c:\data" and "C:\DATA"
            // are both excluded. The path must not be null, because ToUpper is called on it. Any
            // path not starting with either prefix, such as another drive letter, a UNC share or a
            // relative path, counts as a server path.
            if (false == path.ToUpper().StartsWith("C:") &&
                false == path.ToUpper().StartsWith(MyMwPdmApi.GlobalParametersPath.ToUpper()))
            {
                result = true;
            }
            return result;
        }

        #endregion / - Private Functions -
    }

    /// <summary>
    /// File functions that work with the DbwAclServer, and in general are meant for the network.
    /// This type of file access is accomplished via communications with DbwAclServer.
    /// </summary>
    internal class FilesUsingDbwAclServer
    {
        internal static bool FileExists(string file)
        {
            return MyMwPdmApi.FileExists(file);
        }

        internal static bool FolderExists(string folder)
        {
            return MyMwPdmApi.FolderExists(folder);
        }

        internal static bool CreateFolder(string folder)
        {
            // Windows synch is switched off around each server write and back on afterwards, also
            // when the call in between throws.
            bool created;
            MyMwPdmApi.DisableWindowsSynch();
            try
            {
                created = MyMwPdmApi.CreateFolder(folder);
            }
            finally
            {
                MyMwPdmApi.EnableWindowsSynch();
            }
            return created;
        }

        /// <summary>
        /// A file that is already absent counts as success. When the file exists, the method
        /// returns true once the delete call returns without throwing. The return value of that
        /// call is not read and the file is not checked again.
        /// </summary>
        internal static bool DeleteFile(string file)
        {
            bool existed = FileExists(file);
            if (existed)
            {
                MyMwPdmApi.DisableWindowsSynch();
                try
                {
                    MyMwPdmApi.DeleteFile(file);
                }
                finally
                {
                    MyMwPdmApi.EnableWindowsSynch();
                }
                existed = false;
            }
            return !existed;
        }

        /// <summary>
        /// The copy is refused without any change when the target exists and overwriting is not
        /// allowed, or when the source is missing. When overwriting, the old target is deleted
        /// first and the copy runs only if that delete reports success. The result is the server
        /// copy's own return value.
        /// </summary>
        internal static bool CopyFile(string origFile, string newFile, bool CanOverwrite)
        {
            bool result = false;
            if (CanOverwrite || false == FileExists(newFile))
            {
                if (FileExists(origFile))
                {
                    bool headClear = true;
                    if (FileExists(newFile))
                    {
                        // Uses the synch-toggling DeleteFile of this class, so synch is switched
                        // off and on once for the delete and again for the copy.
                        headClear = DeleteFile(newFile);
                    }
                    if (headClear)
                    {
                        MyMwPdmApi.DisableWindowsSynch();
                        try
                        {
                            result = MyMwPdmApi.CopyFileUsingDbwAclServer(origFile, newFile);
                        }
                        finally
                        {
                            MyMwPdmApi.EnableWindowsSynch();
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike CreateFolder, this does not switch Windows synch off. It keeps true only if the
        /// server reports success and the folder is then seen to exist; a false from the server
        /// stays false.
        /// </summary>
        internal static bool CreateFolderSafe(string folder)
        {
            bool result = MyMwPdmApi.CreateFolder(folder);
            if (result && FolderExists(folder) == false)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The result ends up meaning "file still exists", and its inverse is returned. True
        /// therefore means the file was absent to begin with, or is confirmed gone after the
        /// delete.
        /// </summary>
        internal static bool DeleteFileSafe(string file)
        {
            bool result = FileExists(file);
            if (result)
            {
                MyMwPdmApi.DeleteFile(file);
                result = FileExists(file);
            }
            return result == false;
        }

        /// <summary>
        /// Follows the same steps as CopyFile but does not toggle Windows synch around the copy
        /// itself. It also downgrades a reported success to false when the target cannot be found
        /// afterwards.
        /// </summary>
        internal static bool CopyFileSafe(string origFile, string newFile, bool CanOverwrite)
        {
            bool result = false;
            if (CanOverwrite || false == FileExists(newFile))
            {
                if (FileExists(origFile))
                {
                    bool headClear = true;
                    if (FileExists(newFile))
                    {
                        // Target removal goes through the non-safe DeleteFile, which switches
                        // synch off and on around the delete.
                        headClear = DeleteFile(newFile);
                    }
                    if (headClear)
                    {
                        result = MyMwPdmApi.CopyFileUsingDbwAclServer(origFile, newFile);
                        if (result && false == FileExists(newFile))
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }
    }

    internal class FilesNotUsingDbwAclServer
    {
        internal static bool FileExists(string file)
        {
            return System.IO.File.Exists(file);
        }
        internal static bool FolderExists(string folder)
        {
            return System.IO.Directory.Exists(folder);
        }
        /// <summary>
        /// An existing folder returns true at once. Otherwise any exception from CreateDirectory is
        /// logged, and the outcome is decided only by checking again whether the folder now exists.
        /// </summary>
        internal static bool CreateFolder(string folder)
        {
            bool result = FolderExists(folder);
            if (result == false)
            {
                try
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                catch (Exception exc)
                {
                    Log.WriteError(exc, "Unable to create folder: " + folder, "FilesNotUsingDbwAclServer", System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }

                result = FolderExists(folder);
            }
            return result;
        }

        /// <summary>
        /// A missing file counts as success. For an existing file, success means it no longer
        /// exists after the attempt, whether or not the delete threw.
        /// </summary>
        internal static bool DeleteFile(string file)
        {
            bool result = false;
            if (FileExists(file))
            {
                try
                {
                    System.IO.File.Delete(file);
                }
                catch (Exception exc)
                {
                    Log.WriteError(exc, "Unable to delete file: " + file, "FilesNotUsingDbwAclServer", System.Reflection.MethodBase.GetCurrentMethod().ToString());
                }

                if (!FileExists(file))
                {
                    result = true;
                }
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// The preconditions match the server CopyFile: an existing target needs CanOverwrite, and
        /// a missing source gives false.
        /// </summary>
        internal static bool CopyFile(string origFile, string newFile, bool CanOverwrite)
        {
            bool result = false;
            if (CanOverwrite || false == FileExists(newFile))
            {
                if (FileExists(origFile))
                {
                    bool headClear = true;
                    if (FileExists(newFile))
                    {
                        headClear = DeleteFile(newFile);
                    }
                    if (headClear)
                    {
                        try
                        {
                            // File.Copy is called without its overwrite flag and fails if the
                            // target exists. The earlier delete of the target is what lets an
                            // overwrite copy succeed here.
                            System.IO.File.Copy(origFile, newFile);
                        }
                        catch (Exception exc)
                        {
                            Log.WriteError(exc, "Unable to copy file: " + origFile + " to " + newFile, "FilesNotUsingDbwAclServer", System.Reflection.MethodBase.GetCurrentMethod().ToString());
                        }
                        // The result is taken from the file system rather than from the copy call.
                        // A logged failure therefore yields false, because any old target was
                        // already deleted.
                        result = FileExists(newFile);
                    }
                }
            }
            return result;
        }
    }
}
