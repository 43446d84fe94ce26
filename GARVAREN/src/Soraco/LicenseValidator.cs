/*
 * Wraps one QlmLicense, optionally loaded from a settings file, and keeps the activation and
 * computer keys and the flags from the last validation. The startup overloads all end in
 * ValidateLicense. ReactivateKey, VerifyLicenseFile and PublishAnalyticsToServer then use the
 * activationKey field, which is changed only by ReadKeys, a successful ReactivateKey and
 * DeleteAllKeys.
 */
using QlmLicenseLib;

namespace GARVAREN.Soraco
{
    /// <summary>
    /// Holds one licence object and the state of its last validation; every check goes through the
    /// licence library.
    /// </summary>
    class LicenseValidator
    {
        protected QlmLicense license;
        protected string activationKey = string.Empty;
        protected string computerKey = string.Empty;
        protected bool wrongProductVersion = false;
        protected bool licenseExpired = false;
        protected int licenseRemainingDays = -1;
        protected ILicenseInfo serverLicenseInfo;
        protected int serverErrorCode;
        protected string serverMessage = string.Empty;

        public LicenseValidator()
        {
            license = new QlmLicense();
        }

        public LicenseValidator(string settingsFile) : this()
        {
            license.LoadSettings(settingsFile);
        }

        public QlmLicense QlmLicenseObject => license;
        public string ActivationKey => activationKey;
        public string ComputerKey => computerKey;
        public bool LicenseExpired => licenseExpired;
        public int EvaluationRemainingDays => licenseRemainingDays;

        /// <summary>
        /// Validates the keys on this computer and keeps what the library reports about them.
        /// </summary>
        public bool ValidateLicense(string activationKey, string computerKey, ref string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            // returnMsg is overwritten by the library's message whatever the outcome.
            ELicenseStatus status = license.ValidateLicenseEx(activationKey, computerKey, ref computerID, licenseBinding, out returnMsg);
            // The status is a set of flags, and each flag is tested on its own. The licence counts
            // as valid only when Valid is the whole status, so Valid combined with any other flag
            // returns false. The flags are kept even when the result is false.
            wrongProductVersion = (status & ELicenseStatus.WrongProductVersion) != 0;
            licenseExpired = (status & ELicenseStatus.Expired) != 0;
            needsActivation = (status & ELicenseStatus.NeedsActivation) != 0;
            return status == ELicenseStatus.Valid;
        }

        /// <summary>
        /// Validates the keys stored on this computer.
        /// </summary>
        public virtual bool ValidateLicenseAtStartup(string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            // ReadKeys fills the fields, so the stored keys become the current ones for the later
            // server calls.
            license.ReadKeys(ref activationKey, ref computerKey);
            return ValidateLicense(activationKey, computerKey, ref computerID, licenseBinding, ref needsActivation, ref returnMsg);
        }

        /// <summary>
        /// Validates the given activation key.
        /// </summary>
        public virtual bool ValidateLicenseAtStartup(string activationKey, ref bool needsActivation, ref string returnMsg)
        {
            string computerID = string.Empty;
            // This key is validated but not stored in the activationKey field; with no computer
            // key, the binding is UserDefined and computerID starts empty.
            return ValidateLicense(activationKey, string.Empty, ref computerID, ELicenseBinding.UserDefined, ref needsActivation, ref returnMsg);
        }

        /// <summary>
        /// Validates the stored keys; the binding decides the computer id.
        /// </summary>
        public bool ValidateLicenseAtStartup(ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            return ValidateLicenseAtStartup(string.Empty, licenseBinding, ref needsActivation, ref returnMsg);
        }

        /// <summary>
        /// Activates the current key again for this computer and stores the keys the server sends.
        /// </summary>
        public bool ReactivateKey(string computerID)
        {
            string response;
            // The held activationKey is sent to the library's default web service URL along with
            // the licence's own version; the response is parsed before anything is kept.
            license.ActivateLicense(license.DefaultWebServiceUrl, activationKey, computerID, computerID, license.Version, string.Empty, out response);
            ILicenseInfo info = new LicenseInfo();
            string msg = string.Empty;
            if (license.ParseResults(response, ref info, ref msg))
            {
                // Only a parsed success replaces and stores the keys; on failure both fields keep
                // their old values.
                activationKey = info.ActivationKey;
                computerKey = info.ComputerKey;
                license.StoreKeys(activationKey, computerKey);
                return true;
            }
            return false;
        }

        public bool VerifyLicenseFile(string computerID, out string msg)
        {
            return license.ValidateLicenseFile(license.DefaultWebServiceUrl, activationKey, computerID, out msg);
        }

        public void PublishAnalyticsToServer(string computerID, string userDomain, string userName, string extra)
        {
            // Nothing is sent unless the licence settings enable analytics, and the server's
            // response is discarded.
            if (license.PublishAnalytics)
            {
                string response;
                license.PublishAnalyticsToServer(license.DefaultWebServiceUrl, activationKey, computerID, userDomain, userName, extra, out response);
            }
        }

        public void DeleteAllKeys()
        {
            // Clearing the fields as well means later calls send empty keys rather than the
            // deleted ones.
            license.DeleteKeys();
            activationKey = string.Empty;
            computerKey = string.Empty;
        }
    }
}
