using System;
using System.IO;
using System.Reflection;

namespace RalsaLin
{
    public static class AssemblyResolverHelper
    {
        /// <summary>
        /// MwPDMApi loads from the Mechworks Shared folder; every other name is looked up in
        /// GARVAREN\Shared, and a name missing there returns null.
        /// </summary>
        internal static Assembly MyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            Assembly resolvedAssembly = null;

            //Get the dll/assembly name
            string strArgName = args.Name.Split(',')[0];

            //Sample App folder we want to load DLL from
            string strAssemblyPath = @"C:\Program Files (x86)\Common Files\Mechworks\GARVAREN\Shared";

            //Support for loading custom Mechworks Shared DLLs
            if (strArgName.ToUpper() == "MWPDMAPI")
                strAssemblyPath = @"C:\Program Files (x86)\Common Files\Mechworks\Shared";

            // The file name is the simple assembly name plus ".dll", so version, culture and
            // public key from the request are not checked.
            string sAssemblyFileName = Path.Combine(strAssemblyPath, strArgName + ".dll");

            if (File.Exists(sAssemblyFileName))
            {
                try
                {
                    // A load failure is swallowed and null is returned, which lets the runtime
                    // report the original load error instead.
                    resolvedAssembly = Assembly.LoadFrom(sAssemblyFileName);
                }
                catch (Exception)
                {
                }
            }

            return resolvedAssembly;
        }
    }
}
