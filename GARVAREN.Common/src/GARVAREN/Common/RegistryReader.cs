using GARVAREN.SharedCode;
using Microsoft.Win32;
using System;

namespace GARVAREN.Common
{

    /// <summary>
    /// (Taken from .NET - DC_Comm)
    /// Helper functions used to read necessary registry values.
    /// </summary>
    internal static class RegistryReader
    {

        /// <summary>
        /// Get GlobalParametersPath from registry value.
        ///
        /// We loop through several key locations in turn
        /// and return the path from the first one that
        /// yields a value, or return an empty path if all
        /// locations fail.  (NOTE: exception handling that
        /// could occur in RegistryReader code, is handled
        /// and hidden by that code)
        /// </summary>
        /// <returns>(string) global parameters path</returns>
        public static string GetGlobalParametersPath()
        {
            // Stays empty when no key has the value. An empty path makes IsDbwAclServerPath treat
            // every non-C: path as unprotected.
            string result = "";
            System.Collections.Generic.List<string> regKeyPaths =
                new System.Collections.Generic.List<string>();
            // First DBWorks, then Inventor
            regKeyPaths.Add(@"SOFTWARE\\MechWorks\\DBWorks\\98");
            // The verbatim strings keep doubled backslashes; the key paths are passed on exactly
            // as written.
            regKeyPaths.Add(@"SOFTWARE\\MechWorks\\DBInventor\\98");

            // Then SolidEdge
            regKeyPaths.Add(@"SOFTWARE\\MechWorks\\DBSolidEdge\\98");

            // Then Standalone DBWorks
            regKeyPaths.Add(@"SOFTWARE\\MechWorks\\DBWorks Standalone\\98");
            // Order sets priority: the first key with a non-empty value wins, and the others are
            // not read.
            foreach (string regKey in regKeyPaths)
            {
                string globalParametersPath = GetLocalMachineRegistryValue(regKey, "GlobalParametersPath");
                if (globalParametersPath != "")
                {
                    result = globalParametersPath;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Get a registry value from the local machine (HKLM registry hive).
        /// </summary>
        public static string GetLocalMachineRegistryValue(string regKey, string valueName)
        {
            try
            {
                // Opens the 64-bit view explicitly, so the result does not depend on whether the
                // process runs as 32- or 64-bit.
                using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = hive.OpenSubKey(regKey))
                {
                    if (key != null)
                    {
                        object value = key.GetValue(valueName);
                        if (value != null)
                        {
                            // Non-string values (for example DWORD) come back in their ToString()
                            // form.
                            return value.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignore; we just won't find the thing, and
                // we'll end up returning an empty string.
            }
            // A missing key, a missing value or any exception (such as access denied) all give "",
            // so callers cannot tell these apart.
            return "";
        }

        /// <summary>
        /// Get a registry value from the local machine (HKLM registry hive) from Wow6432Node.
        /// </summary>
        public static string GetLocalMachineWow64RegistryValue(string regKey, string valueName)
        {
            try
            {
                // Opens the 32-bit view explicitly, so a 64-bit process reads the Wow6432Node
                // branch too.
                using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey key = hive.OpenSubKey(regKey))
                {
                    if (key != null)
                    {
                        object value = key.GetValue(valueName);
                        if (value != null)
                        {
                            return value.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignore; we just won't find the thing, and
                // we'll end up returning an empty string.
            }
            return "";
        }
    }
}
