using System;
using MwPDMApi;
using ClearDirtyRevFlagMain;


namespace RalsaLin
{
    public class ShowAssemblyEventLog : ICustomScript
    {
        public bool ExecuteScript(MwPDMApi.Application pAppl)
        {
            // Support for loading custom Mechworks Shared DLLs; removed first, so it is attached once
            // however often the script runs
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolverHelper.MyResolveEventHandler);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolverHelper.MyResolveEventHandler);

            // Show the event log window for assembly structure
            ShowClearEventLog();

            return true;
        }

        /// <summary>
        /// The handler is attached before this method runs, so ClearDirtyRevFlagMain can be
        /// resolved when it is first used here.
        /// </summary>
        private void ShowClearEventLog()
        {
            var app = new ClearDirtyRevFlagMain.Application();
            app.ShowEventLog_AssemblyStructure();
        }
    }

    public class ShowClearFlagTool : ICustomScript
    { 
        public bool ExecuteScript(MwPDMApi.Application pAppl)
        {
            // Support for loading custom Mechworks Shared DLLs; removed first, so it is attached once
            // however often the script runs
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolverHelper.MyResolveEventHandler);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolverHelper.MyResolveEventHandler);

                        // Call the Clear Dirty Flag tool
            ShowClearDirtyRevFlagTool();

            // True is returned whenever the tool call does not throw.
            return true;
        }
        
        private void ShowClearDirtyRevFlagTool()
        {
            var app = new ClearDirtyRevFlagMain.Application();
            app.ShowClearFlagTool();
        }
    }
}
