/*
 * Collects the trial user's name, email and web address; the caller reads them after the window
 * closes.
 */
using System.Windows;

namespace GARVAREN.Soraco
{
    /// <summary>
    /// Asks for the user's details before a trial licence is requested.
    /// </summary>
    public partial class TrialLicensePrompt : Window
    {
        /// <summary>
        /// Set only by the OK button, so closing the window any other way leaves it false and marks
        /// a cancel.
        /// </summary>
        public bool OkClicked { get; private set; }
        public string FirstName => txtFirstName.Text;
        public string LastName => txtLastName.Text;
        public string Email => txtEmail.Text;
        public string Web => txtWeb.Text;

        public TrialLicensePrompt(string appName)
        {
            InitializeComponent();
            Title = appName + ": Trial License";
            txtIntro.Text = "Enter your details to start a trial of " + appName + ".";
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            OkClicked = true;
            Close();
        }
    }
}
