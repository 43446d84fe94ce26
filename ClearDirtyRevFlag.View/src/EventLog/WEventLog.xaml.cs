/*
 * Window that shows the event log for one assembly uid, passed to VMViewEventLog when the window
 * is built. On load it restores the saved position and starts LoadTable in the background. When
 * the worker completes, the progress panel is hidden and the main panel shown, whatever the
 * outcome. Closing saves the window position.
 */
using ClearDirtyRevFlag.ViewModel.EventLog;
using GARVAREN.Common.BackgroundMethods;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ClearDirtyRevFlag.View.EventLog
{
    /// <summary>
    /// Interaction logic for WEventLog.xaml
    /// </summary>
    public partial class WEventLog : Window
    {
        public VMViewEventLog VModel { get; set; }

        public WEventLog(long asmUid)
        {
            InitializeComponent();
            this.VModel = new VMViewEventLog(asmUid);
            this.DataContext = VModel;
            this.VModel.MyBackgroundProcessor.BackgroundWorker_Completed += MyBackgroundProcessor_BackgroundWorker_Completed;
        }

        /// <summary>
        /// Switches panels without looking at the finished method's result, so a failed load still
        /// reveals the main panel.
        /// </summary>
        private void MyBackgroundProcessor_BackgroundWorker_Completed(object sender, BackgroundMethod e)
        {
            this.gridBackground.IsEnabled = false;
            this.gridBackground.Visibility = Visibility.Collapsed;

            this.gridMain.IsEnabled = true;
            this.gridMain.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Position is restored before loading starts, so the window appears in place while the
        /// background panel is showing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SharedCode.WinPositions.LoadWindowPosition(this);
            this.VModel.LoadTable();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SharedCode.WinPositions.SaveWindowPosition(this);
        }
    }
}
