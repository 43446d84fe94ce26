// Stand-in for the licence library (QlmLicenseLib) and its licence server, which can't be had
// here. Only the members the project calls. It always refuses: it stores and makes no key, and
// every validation, activation, check-out, server call and parse of a server reply fails with
// the refusal message below.
using System;
using System.Diagnostics;
using System.IO;

namespace QlmLicenseLib
{
    public enum ELicenseBinding { UserDefined }
    public enum ELicenseEngineLibrary { Component }
    public enum EStoreKeysTo { UserSettings }
    public enum EStoreKeysOptions { OverwriteLicenseFileKeys }
    public enum ELicenseType { None }
    public enum QlmActivationStatus { Refused, LicenseActivated, LicenseAlreadyActivate }

    [Flags]
    public enum ELicenseStatus
    {
        Valid = 0,
        InvalidKey = 1,
        Expired = 2,
        WrongProductVersion = 4,
        NeedsActivation = 8
    }

    public static class Refusal
    {
        public const string Message = "The licence was refused: this licence library is a stand-in, with no licence server and no keys.";
    }

    public interface ILicenseInfo
    {
        string ActivationKey { get; set; }
        string ComputerKey { get; set; }
        int Status { get; set; }
        int ServerErrorCode { get; set; }
        DateTime NewExpiryDate { get; set; }
        string NewFeatures { get; set; }
        int NewFloatingSeats { get; set; }
    }

    public class LicenseInfo : ILicenseInfo
    {
        public string ActivationKey { get; set; } = "";
        public string ComputerKey { get; set; } = "";
        public int Status { get; set; }
        public int ServerErrorCode { get; set; }
        public DateTime NewExpiryDate { get; set; } = DateTime.MinValue;
        public string NewFeatures { get; set; } = "";
        public int NewFloatingSeats { get; set; } = -1;
    }

    public interface IQlmCustomerInfo
    {
        string Email { get; set; }
        string FullName { get; set; }
        string Company { get; set; }
    }

    public class QlmCustomerInfo : IQlmCustomerInfo
    {
        public string Email { get; set; }
        public string FullName { get; set; }
        public string Company { get; set; }
    }

    public class QlmLicense : IDisposable
    {
        public string PublicKey { get; set; }
        public string RsaPublicKey { get; set; }
        public string CommunicationEncryptionKey { get; set; }
        public string DefaultWebServiceUrl { get; set; }
        public string Version { get; set; }
        public ELicenseEngineLibrary LicenseEngineLibrary { get; set; }
        public EStoreKeysTo StoreKeysLocation { get; set; }
        public EStoreKeysOptions StoreKeysOptions { get; set; }
        public bool ValidateOnServer { get; set; }
        public bool PublishAnalytics { get; set; }
        public bool EvaluationPerUser { get; set; }
        public bool EnableMultibyte { get; set; }
        public bool ExpiryDateRoundHoursUp { get; set; }
        public bool EnableSoapExtension { get; set; }
        public bool EnableClientLanguageDetection { get; set; }
        public bool LimitTerminalServerInstances { get; set; }
        public bool AllowGenericKeys { get; set; }
        public bool DownloadLicenseFile { get; set; }
        public bool DownloadProductProperties { get; set; }

        /// <summary>
        /// No evaluation key is held.
        /// </summary>
        public string EvaluationLicenseKey { get { return ""; } }

        public ELicenseType LicenseType { get { return ELicenseType.None; } }

        public void DefineProduct(int productId, string productName, int majorVersion, int minorVersion, string encryptionKey, string persistKey)
        {
        }

        /// <summary>
        /// Takes the server address from the settings file's DefaultWebServiceUrl=... line.
        /// </summary>
        public void LoadSettings(string settingsFile)
        {
            // Unlike the licence library, which applies every setting in its settings file, this
            // stub reads the file as plain lines and keeps only a line starting with
            // DefaultWebServiceUrl=, so every other setting is ignored. A missing file throws from
            // File.ReadAllLines.
            foreach (string line in File.ReadAllLines(settingsFile))
            {
                if (line.StartsWith("DefaultWebServiceUrl="))
                {
                    DefaultWebServiceUrl = line.Substring("DefaultWebServiceUrl=".Length);
                }
            }
        }

        /// <summary>
        /// No key is stored, so both come back empty.
        /// </summary>
        public void ReadKeys(ref string activationKey, ref string computerKey)
        {
            activationKey = "";
            computerKey = "";
        }

        public void StoreKeys(string activationKey, string computerKey)
        {
        }

        public void DeleteKeys()
        {
        }

        public ELicenseStatus ValidateLicenseEx(string activationKey, string computerKey, ref string computerID, ELicenseBinding licenseBinding, out string message)
        {
            message = Refusal.Message;
            return ELicenseStatus.InvalidKey;
        }

        public bool ValidateLicenseOnServerEx2(string webServiceUrl, string activationKey, string computerKey, string computerID, string computerName, bool isClientRequest,
            ref ILicenseInfo licenseInfo, out int serverErrorCode, out string serverMessage)
        {
            serverErrorCode = 1;
            serverMessage = Refusal.Message;
            return false;
        }

        public bool ValidateLicenseFile(string webServiceUrl, string activationKey, string computerID, out string message)
        {
            message = Refusal.Message;
            return false;
        }

        public bool IsLicenseKeyACloudLicense(string activationKey)
        {
            return false;
        }

        public bool IsLicenseKeyAFloatingLicense(string activationKey)
        {
            return false;
        }

        public bool IsFeatureEnabledEx(int featureSet, int featureId)
        {
            return false;
        }

        public void ActivateLicense(string webServiceUrl, string activationKey, string computerID, string computerName, string version, string userData, out string response)
        {
            response = Refusal.Message;
        }

        public void CreateComputerBoundTrialKey(string webServiceUrl, string computerID, string computerName, string email, string features, string affiliateId, string userData, out string response)
        {
            response = Refusal.Message;
        }

        public void UpdateUserEx4(string webServiceUrl, string email, IQlmCustomerInfo customerInfo, out string response)
        {
            response = Refusal.Message;
        }

        public void SetUserDataInActivationLog(string webServiceUrl, string activationKey, string computerID, string userData, out string response)
        {
            response = Refusal.Message;
        }

        public void PublishAnalyticsToServer(string webServiceUrl, string activationKey, string computerID, string userDomain, string userName, string extra, out string response)
        {
            response = Refusal.Message;
        }

        /// <summary>
        /// No server reply is ever accepted: the reply's text becomes the message.
        /// </summary>
        public bool ParseResults(string response, ref ILicenseInfo licenseInfo, ref string message)
        {
            message = response;
            return false;
        }

        public int GetNumberOfRunningInstances()
        {
            return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
        }

        public void Dispose()
        {
        }
    }

    public class QlmCloudFloatingLicenseHelper
    {
        public string ActivationKey { get; set; }
        public string ComputerID { get; set; }
        public string ComputerKey { get; set; }

        /// <summary>
        /// The license argument is ignored in this stub and only the three strings are kept,
        /// whereas the library's helper works through the QlmLicense it is given.
        /// </summary>
        public QlmCloudFloatingLicenseHelper(QlmLicense license, string activationKey, string computerID, string computerKey)
        {
            ActivationKey = activationKey;
            ComputerID = computerID;
            ComputerKey = computerKey;
        }

        public ILicenseInfo CheckoutLicense(out string message)
        {
            message = Refusal.Message;
            return new LicenseInfo { Status = 1, ServerErrorCode = 1 };
        }

        public bool CheckinLicense(out string message)
        {
            message = Refusal.Message;
            return false;
        }

        public bool GoOffline(int period, out string message)
        {
            message = Refusal.Message;
            return false;
        }

        public bool GoOnline(bool testConnection, out string message)
        {
            message = Refusal.Message;
            return false;
        }

        public void ProcessOrphanedInstances(int numberOfInstances)
        {
        }

        public void DeactivateAllExpiredLicenses()
        {
        }
    }

    public class QlmFloatingLicenseMgrDb
    {
        /// <summary>
        /// Both arguments are dropped in this stub, unlike the library's manager, which works with
        /// the given licence and computer ID.
        /// </summary>
        public QlmFloatingLicenseMgrDb(QlmLicense license, string computerID)
        {
        }

        public bool InitializeDb(string connectionString, string password, bool createIfMissing, out bool alreadyExists, out string message)
        {
            alreadyExists = false;
            message = Refusal.Message;
            return false;
        }

        public bool PublishFloatingLicenseLocation(string webServiceUrl, string activationKey, string connectionString, out string message)
        {
            message = Refusal.Message;
            return false;
        }

        public bool RegisterLicense(string activationKey, string computerKey, string computerID)
        {
            return false;
        }

        public bool ValidateLicenseLocation(string connectionString, bool isClient, out QlmActivationStatus status, out string message)
        {
            status = QlmActivationStatus.Refused;
            message = Refusal.Message;
            return false;
        }

        public QlmActivationStatus ActivateFloatingLicense(string computerID, out string message)
        {
            message = Refusal.Message;
            return QlmActivationStatus.Refused;
        }

        public bool ReleaseFloatingLicense(string computerID, out string message)
        {
            message = Refusal.Message;
            return false;
        }
    }
}
