using System;
using System.Windows;
using GARVAREN;
using ClearDirtyRevFlag.Data;

namespace ClearDirtyRevFlagMain
{
public class Application : ApplicationInterface, ApplicationEvents
    {
    private static ClearDirtyRevFlag.Data.SoracoLicensing lManager; // To ONLY be accessed by LicManager!
    bool initialized;

    public static void ShowMessageBox()
        {
        System.Windows.MessageBox.Show("ClearDirtyRevFlagMain.Application.ShowMessageBox()");
        }      
    #region License Functions
    /// <summary>
    /// Created on first use and shared by every instance through the static field.
    /// </summary>
    private static ClearDirtyRevFlag.Data.SoracoLicensing LicManager
        {
        get
            {
            if (lManager == null)
                {
                lManager = new ClearDirtyRevFlag.Data.SoracoLicensing();
                }
            return lManager;
            }
        }
    private static bool HasLicense()
        {
        return LicManager.GetTheLicense();
        }
    private static void ReturnLicense()
        {
        LicManager.ReleaseLicense();
        }
    #endregion License Functions

    #region Interface Functions
    void InitializeAll()
        {
        if (initialized == false)
            {
            // The handler is hooked once per instance, before SharedCode is touched, so the
            // libraries it needs can be resolved from these folders.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);      // 2020-07-31 -- FIXES the problem of not using the updated dlls!
            SharedCode.Initialize(Constants.AppName);
            initialized = true;
            }
        }
    public void ShowClearFlagTool()
        {
        InitializeAll();
        // Both entry points stop silently when no license is obtained.
        if (HasLicense() == false)
            {
            return;
            }

        // The license is not returned here; the tool window receives the license manager instead.
        ApplicationStatic.ShowClearFlagTool(LicManager);
        }
    public void ShowEventLog_AssemblyStructure()
        {
        InitializeAll();
        if (HasLicense() == false)
            {
            return;
            }

        ApplicationStatic.ShowEventLog();

        // The event log is modal, so the license is released only after its window closes.
        ReturnLicense();
        }
    #endregion Interface Functions
    /// <summary>
    /// Resolves assemblies the runtime could not find. GARVAREN and GARVAREN.Common always come from the
    /// shared folder; any other name is tried in this add-in's folder first, then in the shared
    /// folder. Returns null when nothing matches or loading fails, so the runtime reports the
    /// failure.
    /// </summary>
    private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
        System.Reflection.Assembly ThisAssem = null;
        string AssemPath = "";
        string currPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        string SharedPath = @"C:\Program Files (x86)\Common Files\Mechworks\GARVAREN\Shared";

        // The requested name may be a full display name such as "GARVAREN.Common, Version=..."; only
        // the part before the first comma names the file.
        int commaIndex = args.Name.IndexOf(",");
        string AssemblyString = commaIndex < 0 ? args.Name : args.Name.Substring(0, commaIndex);
        if (AssemblyString.ToUpper() == "GARVAREN" || AssemblyString.ToUpper() == "GARVAREN.COMMON")
            {
            AssemPath = System.IO.Path.Combine(SharedPath, AssemblyString + ".dll");
            }
        else if (System.IO.File.Exists(System.IO.Path.Combine(currPath, AssemblyString + ".dll")) == true)
            {
            AssemPath = System.IO.Path.Combine(currPath, AssemblyString + ".dll");
            }
        else if (System.IO.File.Exists(System.IO.Path.Combine(SharedPath, AssemblyString + ".dll")) == true)
            {
            AssemPath = System.IO.Path.Combine(SharedPath, AssemblyString + ".dll");
            }

        if (AssemPath != "" && System.IO.File.Exists(AssemPath) == true)
            {
            try
                {
                ThisAssem = System.Reflection.Assembly.LoadFrom(AssemPath);
                }
            catch
                {
                ThisAssem = null;
                }
            }

        return ThisAssem;
        }
    } // End Class Application
}
