/*
 * Opens the tool's windows for the host. The clear-flag window runs modeless with the licence
 * manager it is given, while the event log runs modal for the one document selected in the host.
 * GetSelectedDocument turns the host's selection string into a numeric id, logging and alerting
 * the user and returning 0 when it cannot.
 */
using System;
using System.Linq;
using System.Windows;
using ClearDirtyRevFlag.Data;
using ClearDirtyRevFlag.View.ClearFlag;
using ClearDirtyRevFlag.View.EventLog;

namespace ClearDirtyRevFlagMain
{
public interface ApplicationInterface
    {
    void ShowClearFlagTool();
    void ShowEventLog_AssemblyStructure();
    }

/// <summary>
/// Events the host may subscribe to; the tool raises none.
/// </summary>
public interface ApplicationEvents
    {
    }

static class ApplicationStatic
    {
    static public void ShowClearFlagTool(SoracoLicensing licManager)
        {
        // Show returns at once, so the window keeps using licManager after this method ends.
        MainWindow win = new MainWindow(licManager);
        win.Show();
        }
    static public void ShowEventLog()
        {
        // ShowDialog blocks until the log window closes; a failed selection still reaches
        // WEventLog as id 0.
        WEventLog win = new WEventLog(GetSelectedDocument());
        win.ShowDialog();
        }
    public static long GetSelectedDocument()
        {
        long DocId = 0;
        string strDocId = SharedCode.MyMwPdmApi.GetSelection();
        // A whitespace-only string such as "  " is rejected here too.
        if (string.IsNullOrEmpty(strDocId) == true || string.IsNullOrWhiteSpace(strDocId) == true)
            {
            SharedCode.Log.WriteError("Unable to show EC history - Unable to determine selection.", "ClearDirtyRevFlag.ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);
            MessageBox.Show("Unable to determine selection. Please try again.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            return 0;
            }

        // A comma marks a multi-selection such as "12,34", which is refused rather than reduced to
        // its first id.
        if (strDocId.Contains(",") == true)
            {
            SharedCode.Log.WriteError("More than one UNIQUE_ID selected.", "ClearDirtyRevFlag.ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);
            MessageBox.Show("More than one document selected. Please select one document.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            return 0;
            }

        // "42" yields 42; text such as "A7" fails and returns 0.
        if (Int64.TryParse(strDocId, out DocId) == false)
            {
            SharedCode.Log.WriteError("Unable to parse UNIQUE_ID: " + strDocId, "ClearDirtyRevFlag.ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);
            MessageBox.Show("Unable to determine selection. Please try again.", "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            return 0;
            }
        return DocId;
        }
    }
}
