using System.Windows;
using GARVAREN.Common.BackgroundMethods;

namespace GARVAREN.Soraco.Views
{
    /// <summary>
    /// Runs the licence check in the background while it is shown, and closes when the check ends.
    /// </summary>
    public partial class LoadingDialog : Window
    {
        private readonly BackgroundMethodHandler handler = new BackgroundMethodHandler();

        internal LoadingDialogViewModel ViewModel { get; private set; }

        public LoadingDialog(string licenseFile, string application, IProductDefinition prodDefinition)
        {
            InitializeComponent();
            ViewModel = new LoadingDialogViewModel(new BMCheckForLicense(licenseFile, application, prodDefinition));
            BackgroundValues values = ViewModel.CheckForLicense.GetInitialValues();
            Title = values.title;
            txtMessage.Text = values.msg;
            handler.BackgroundWorker_Completed += (sender, method) => Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            handler.StartABackgroundProcess(ViewModel.CheckForLicense);
        }
    }

    /// <summary>
    /// The loading dialog's licence check, read after the dialog closes.
    /// </summary>
    internal class LoadingDialogViewModel
    {
        public BMCheckForLicense CheckForLicense { get; }

        public LoadingDialogViewModel(BMCheckForLicense checkForLicense)
        {
            CheckForLicense = checkForLicense;
        }
    }
}
