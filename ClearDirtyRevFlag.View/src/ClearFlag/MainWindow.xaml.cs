/*
 * Runs the flag-clearing workflow in one window that switches between four panels (main selection,
 * background progress, verification and results) by toggling each panel's IsEnabled and
 * Visibility. The view model and its verify dialog raise button events, and the handlers here move
 * the window from panel to panel. OK builds a RemoveFlag_BackgroundMethod from the checked child
 * uids and starts RemoveFlags. When the background worker completes, the handler shows the verify
 * panel if ancestors need checking, otherwise the results. A verified OK stores the confirmed
 * ancestors and runs RemoveFlags again, and that run lands in the same completion handler.
 */
using ClearDirtyRevFlag.Data;
using ClearDirtyRevFlag.Logic.ClearDirtyRevFlag;
using ClearDirtyRevFlag.ViewModel.ClearDirtyRevFlag;
using GARVAREN.Common.BackgroundMethods;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ClearDirtyRevFlag.View.ClearFlag
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private bool resetTopmost = false;

        /// <summary>
        /// License manager handed in by the caller; MainWindow_Closing releases its license, so
        /// every way of closing the window gives the license back.
        /// </summary>
        private SoracoLicensing appLicensing;

        private Localization Localizer
        {
            get { return SharedCode.Localizer; }
        }

        private GARVAREN.Common.Logging.ILogger Log
        {
            get { return AppLogger.Instance.Logger; }
        }
        public VMClearDirtyRevFlag VModel { get; set; }
        /// <summary>
        /// Stays true until MainWindow_Loaded finishes. ResetGridHeaders relies on it to replace
        /// the first two columns and insert the checkbox column exactly once.
        /// </summary>
        bool firstLoad = true;

        public MainWindow(SoracoLicensing licManager)
        {
            InitializeComponent();

            Log.WriteDebug("Initialized MainWindow...");
            this.appLicensing = licManager;

            this.VModel = new VMClearDirtyRevFlag();
            // Loaded before the search handler is hooked, so the searches that the loaded options
            // start leave the grid's columns to MainWindow_Loaded.
            this.VModel.LoadUserOptions();
            this.DataContext = VModel;

            VModel.SearchClicked += VModel_SearchClicked;
            VModel.CancelClicked += VModel_CancelClicked;
            VModel.OkClicked += VModel_OkClicked;
            // One completion handler serves every RemoveFlags run, both the first one from OK and
            // the rerun after verification, so it picks the next panel from the state of
            // RemoveFlagBackgroundMethod alone.
            VModel.MyBackgroundProcessor.BackgroundWorker_Completed += MyBackgroundProcessor_BackgroundWorker_Completed;
            VModel.vmVerifyDialog.OkClicked += VmVerifyDialog_OkClicked;
            VModel.vmVerifyDialog.CancelClicked += VmVerifyDialog_CancelClicked;
            VModel.vmVerifyDialog.BackClicked += VmVerifyDialog_BackClicked;
        }

        /// <summary>
        /// Back from verification sets FirstTime on the pending background method and returns to
        /// the selection panel.
        /// </summary>
        private void VmVerifyDialog_BackClicked(object sender, EventArgs e)
        {        
            VModel.RemoveFlagBackgroundMethod.FirstTime = true;
            // The Verify control is removed because the completion handler adds a new one each
            // time the verify panel opens; without this the controls would pile up in gridVerify.
            gridVerify.Children.Clear();
            gridVerify.IsEnabled = false;
            gridVerify.Visibility = Visibility.Collapsed;

            gridMain.IsEnabled = true;
            gridMain.Visibility = Visibility.Visible;            
        }

        private void VmVerifyDialog_OkClicked(object sender, EventArgs e)
        {
            // The list is copied with ToList before the Clear below, because the completion
            // handler gave the dialog the background method's own AncestorsForVerification, so the
            // two may be the same collection.
            VModel.RemoveFlagBackgroundMethod.AncestorsVerified = VModel.vmVerifyDialog.AncestorsForVerification.ToList();
            VModel.RemoveFlagBackgroundMethod.AncestorsForVerification.Clear();
            gridVerify.IsEnabled = false;
            gridVerify.Visibility = Visibility.Collapsed;

            gridBackground.IsEnabled = true;
            gridBackground.Visibility = Visibility.Visible;
            // The rerun's result comes back through
            // MyBackgroundProcessor_BackgroundWorker_Completed like the first run.
            VModel.RemoveFlags();
        }

        private void VmVerifyDialog_CancelClicked(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Three outcomes. If AllOk and ancestors remain to verify, the verify panel is shown and
        /// the progress panel stays hidden. If AllOk and none remain, the results are refreshed and
        /// shown. Otherwise the error is shown and the window closes.
        /// </summary>
        private void MyBackgroundProcessor_BackgroundWorker_Completed(object sender, BackgroundMethod e)
        {
            if (VModel.RemoveFlagBackgroundMethod.AllOk)
            {
                if (VModel.RemoveFlagBackgroundMethod.AncestorsToVerify.Count > 0)
                {
                    gridBackground.IsEnabled = false;
                    gridBackground.Visibility = Visibility.Collapsed;

                    // A fresh Verify control is bound to the shared vmVerifyDialog, so it displays
                    // the ancestors assigned just below.
                    Verify verify = new Verify();
                    VModel.vmVerifyDialog.AncestorsForVerification = VModel.RemoveFlagBackgroundMethod.AncestorsForVerification;
                    verify.DataContext = VModel.vmVerifyDialog;
                    gridVerify.Children.Add(verify);
                    gridVerify.IsEnabled = true;
                    gridVerify.Visibility = Visibility.Visible;
                    return;
                }
                else
                {   
                    VModel.UpdateResults();
                    gridBackground.IsEnabled = false;
                    gridBackground.Visibility = Visibility.Collapsed;

                    gridResults.IsEnabled = true;
                    gridResults.Visibility = Visibility.Visible;                                      
                }
            }           
            else
            {
                MessageBox.Show(VModel.RemoveFlagBackgroundMethod.ErrorMessage, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                // Closing here still runs MainWindow_Closing, so options are saved and the license
                // is released after a failure too.
                this.Close();
            }
            
        }

        /// <summary>
        /// The progress panel is shown before the work starts. The new background method replaces
        /// any earlier one, including one left over after Back.
        /// </summary>
        private void VModel_OkClicked(object sender, EventArgs e)
        {
            gridMain.IsEnabled = false;
            gridMain.Visibility = Visibility.Collapsed;

            gridBackground.IsEnabled = true;
            gridBackground.Visibility = Visibility.Visible;

            VModel.RemoveFlagBackgroundMethod = new RemoveFlag_BackgroundMethod(VModel.checkedChildUids);
                
            VModel.RemoveFlags();            
        }
        private void VModel_CancelClicked(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Each search reapplies the column setup. After the first load this only hides the last
        /// column and columns 3 and 4 and then redoes the read-only and header pass.
        /// </summary>
        private void VModel_SearchClicked(object sender, EventArgs e)
        {
            ResetGridHeaders();
        }

        /// <summary>
        /// The data table must be loaded before ResetGridHeaders so the columns it indexes exist.
        /// firstLoad is cleared only afterwards, so the one-time column replacements happen on this
        /// call.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SharedCode.WinPositions.LoadWindowPosition(this);
            this.VModel.LoadDataTable();
            this.ResetGridHeaders();
            firstLoad = false;
            this.Topmost = true;
        }

        private void ResetGridHeaders()
        {
                // The last column is hidden on every call, and the checkbox column is inserted at
                // index 0 afterwards, so the hidden one stays last.
                this.ucMain.gridChildren.Columns[ucMain.gridChildren.Columns.Count - 1].Visibility = Visibility.Collapsed;

                // Column indices shift after the first load. For example, [a, b, c, d, …] becomes
                // [state, tfield, c, d, …] and then [check, state, tfield, c, d, …], so the later
                // indices 3 and 4 point at what were c and d.
                if (firstLoad)
                {
                    this.ucMain.gridChildren.Columns[0] = new DataGridTemplateColumn()
                    {
                        Header = "",
                        CellTemplate = (DataTemplate)this.Resources["dtState"],                       
                    };

                    this.ucMain.gridChildren.Columns[1] = new DataGridTemplateColumn()
                    {
                        Header = "",
                        CellTemplate = (DataTemplate)this.Resources["dtTField"],                        
                    };
                }
                else
                {
                    this.ucMain.gridChildren.Columns[3].Visibility = Visibility.Collapsed;
                    this.ucMain.gridChildren.Columns[4].Visibility = Visibility.Collapsed;
                }

                foreach(DataGridColumn c in this.ucMain.gridChildren.Columns)
                {
                    c.IsReadOnly = true;

                    if(c.Header != null)
                    {
                        // A single underscore in a WPF header marks an access key and is not
                        // displayed, so doubling it shows the name literally.
                        c.Header = c.Header.ToString().Replace("_", "__");
                    }
                }

                if (firstLoad)
                {
                    // The checkbox column is inserted after the loop above, so this pass leaves it
                    // editable.
                    DataGridTemplateColumn col = new DataGridTemplateColumn();
                    col.CellTemplate = (DataTemplate)this.Resources["dtCheck"];
                    this.ucMain.gridChildren.Columns.Insert(0, col);
                }
        }

        /// <summary>
        /// Both checkbox handlers pass the row's uid to the view model. A row whose uid can't be
        /// read is reported as 0.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            long uid = GetUidFromCheckBox(sender);                        
            this.VModel.CheckboxChecked(uid);
        }        

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            long uid = GetUidFromCheckBox(sender);            
            VModel.CheckboxUnchecked(uid);
        }

        /// <summary>
        /// Reads the uid from the last value of the bound DataRowView's row. For example, a row
        /// ending in "12345" gives 12345. A null DataContext, an empty row or a value that doesn't
        /// parse gives 0. A non-CheckBox sender or a non-row DataContext throws at the cast.
        /// </summary>
        private long GetUidFromCheckBox(object sender)
        {
            long id = 0;
            DataRowView drv = (DataRowView)((CheckBox)sender).DataContext;
            if (drv != null)
            {
                int colCount = drv.Row.ItemArray.Count();
                if (colCount > 0)
                {
                    if (long.TryParse(drv.Row.ItemArray[colCount - 1].ToString(), out long uid))
                    {
                        id = uid;
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Runs for every close path (Cancel, verify Cancel and the error branch) and persists
        /// position and options before the license is released.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            SharedCode.WinPositions.SaveWindowPosition(this);
            this.VModel.SaveUserOptions();
            this.appLicensing.ReleaseLicense();
        }
    }
}
