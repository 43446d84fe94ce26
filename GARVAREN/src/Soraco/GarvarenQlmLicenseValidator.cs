/*
 * Configures one QLM license object for a product and application, and runs the startup checks
 * that decide whether the license is valid locally, must be confirmed or reactivated on the
 * server, or must be checked out or activated. Each constructor stores its optional license file
 * and application name, then calls Load and Init in that order. Load copies InitInfo.ComputerId
 * into computerID, so the three-argument constructor sets ComputerId before calling Load. The
 * ValidateLicenseAtStartup overloads all lead into the six-parameter version, which updates the
 * shared license fields, sets the trial flag and logs the outcome. GenerateTrialLicense asks the
 * user for details through a modal prompt, then creates, stores and activates a computer-bound
 * trial key.
 */
namespace GARVAREN.Soraco
{
    using GARVAREN.Common;
    using QlmLicenseLib;
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    internal class GarvarenQlmLicenseValidator : FloatingLicenseValidator
    {
        /// <summary>
        /// Checked together with FEATURE_ID_CLOUD_LICENSE in IsCloudBasedFloatingLicense: if this
        /// feature is enabled, the license counts as cloud floating even when the key itself is not
        /// a cloud key.
        /// </summary>
        private const int FEATURE_SET_CLOUD_LICENSE = 3;
        private const int FEATURE_ID_CLOUD_LICENSE = 64;

        private string appName;
        /// <summary>
        /// Backing value for LvKey. It is cached after the first build and rebuilt only while it is
        /// null, empty or whitespace.
        /// </summary>
        public string lvkey;
        private LicenseInitInfo initInfo;
        private QlmGarvarenProductInfo productInfo;
        private bool isTrialLicense;

        public string AppName => appName;

        /// <summary>
        /// Built lazily as "ComputerName@ProductName@AppName". For example, machine WS01, product
        /// Tool and application Main give "WS01@Tool@Main". If AppName is null, C# concatenation
        /// treats it as empty, giving "WS01@Tool@".
        /// </summary>
        public string LvKey
        {
            get
            {
                if (string.IsNullOrEmpty(lvkey)
                    || string.IsNullOrWhiteSpace(lvkey))
                {
                    lvkey = InitInfo.ComputerName +
                            "@" +
                            ProductInfo.ProductDef.ProductName +
                            "@" +
                            AppName;
                }

                return lvkey;
            }
        }
        /// <summary>
        /// Created on first access, so every path that reads InitInfo, including the constructors,
        /// sees a single shared instance.
        /// </summary>
        public LicenseInitInfo InitInfo
        {
            get
            {
                if (initInfo == null)
                {
                    initInfo = new LicenseInitInfo();
                }

                return initInfo;
            }
        }
        public QlmGarvarenProductInfo ProductInfo => productInfo;

        public bool IsTrialLicense => isTrialLicense;

        /// <summary>
        /// AppName stays null with this constructor, because only the three-argument constructor
        /// sets appName.
        /// </summary>
        public GarvarenQlmLicenseValidator(QlmGarvarenProductInfo prodInfo)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo.ToString());
            Load(prodInfo);
            Init();
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo.ToString());
        }
        public GarvarenQlmLicenseValidator(QlmGarvarenProductInfo prodInfo, string licFile)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo, licFile);
            licenseFile = licFile;
            Load(prodInfo);
            Init();
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo, licFile);
        }
        /// <summary>
        /// Setting ComputerId before Load matters because Load copies it into computerID. For
        /// example, WS01 and application Main give the computer id "WS01@Main" rather than the bare
        /// machine name.
        /// </summary>
        public GarvarenQlmLicenseValidator(QlmGarvarenProductInfo prodInfo, string application, string licFile)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo, application, licFile);
            licenseFile = licFile;
            appName = application;
            InitInfo.ComputerId = InitInfo.ComputerName + "@" + application;
            Load(prodInfo);
            Init();
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo, application, licFile);
        }

        /// <summary>
        /// Keeps only the last four characters for logs. "ABCD-1234-WXYZ" becomes "****WXYZ". A
        /// null, empty or four-or-fewer-character key becomes "****", so a short key is never
        /// written out at all.
        /// </summary>
        private static string MaskKey(string key)
        {
            if (string.IsNullOrEmpty(key) || key.Length <= 4)
            {
                return "****";
            }

            return "****" + key.Substring(key.Length - 4);
        }

        /// <summary>
        /// Creates a new QlmLicense each time it runs, replacing any earlier one. DefineProduct is
        /// called first, and then the keys, server URL and version from prodInfo are applied.
        /// </summary>
        private void Load(QlmGarvarenProductInfo prodInfo)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo);

            license = new QlmLicense();
            productInfo = prodInfo;

            license.DefineProduct(
                prodInfo.ProductId,
                prodInfo.ProductDef.ProductName,
                prodInfo.ProductDef.MajorVersion,
                prodInfo.ProductDef.MinorVersion,
                prodInfo.EncryptKey,
                prodInfo.PersistKey);
            license.PublicKey = prodInfo.PublicKey;
            license.RsaPublicKey = prodInfo.RsaPublicKey;
            license.CommunicationEncryptionKey = prodInfo.CommunicationEncryptKey;
            license.DefaultWebServiceUrl = prodInfo.ServerUrl;
            license.Version = prodInfo.QlmVersion;

            license.LicenseEngineLibrary = ELicenseEngineLibrary.Component;
            license.StoreKeysLocation = EStoreKeysTo.UserSettings;
            license.StoreKeysOptions = EStoreKeysOptions.OverwriteLicenseFileKeys;
            // With this set to true, the main ValidateLicenseAtStartup path always queries the
            // server after its local check.
            license.ValidateOnServer = true;
            license.PublishAnalytics = true;
            license.EvaluationPerUser = true;
            license.EnableMultibyte = true;
            license.ExpiryDateRoundHoursUp = true;
            license.EnableSoapExtension = true;
            license.EnableClientLanguageDetection = true;
            license.LimitTerminalServerInstances = false;
            license.AllowGenericKeys = false;
            // Because this is false, the VerifyLicenseFile step in ValidateLicenseAtStartup is
            // skipped unless the value is changed later.
            license.DownloadLicenseFile = false;
            license.DownloadProductProperties = true;

            // Fixes the computer id used by later checkouts, such as
            // CheckOutOnPremiseFloatingLicense, to whatever InitInfo held at load time.
            computerID = InitInfo.ComputerId;

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo);
        }
        /// <summary>
        /// Returns false with an empty errMsg if the user cancels the prompt. The return value then
        /// depends only on whether ParseResults accepts the server response. The later
        /// ActivateLicense and UpdateUserEx4 calls do not change it.
        /// </summary>
        public bool GenerateTrialLicense(
            QlmGarvarenProductInfo prodInfo,
            out string errMsg)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo);

            var retVal = false;
            errMsg = "";

            retVal = GetUserInfoForTrialLicense(
                     prodInfo.ProductDef.ProductAlias,
                     out UserInfo uInfo);

            if (retVal)
            {
                var additionalInfo = InitInfo.UserName + ", " + InitInfo.UserDomain;
                // The computer name is passed both as the computer id and as the computer name.
                // additionalInfo carries "user, domain" from InitInfo.
                QlmLicenseObject.CreateComputerBoundTrialKey(
                    QlmLicenseObject.DefaultWebServiceUrl,
                    InitInfo.ComputerName,
                    InitInfo.ComputerName,
                    uInfo.Email,
                    prodInfo.Features,
                    prodInfo.AffiliateId,
                    additionalInfo,
                    out string sResponse);

                string error = string.Empty;
                ILicenseInfo testLicenseInfo = new LicenseInfo();

                if (license.ParseResults(sResponse, ref testLicenseInfo, ref error))
                {
                    retVal = true;

                    // The parsed keys are stored locally before activation, so a later ReadKeys in
                    // ValidateLicenseAtStartup finds them.
                    license.StoreKeys(testLicenseInfo.ActivationKey, testLicenseInfo.ComputerKey);

                    license.ActivateLicense(
                        QlmLicenseObject.DefaultWebServiceUrl,
                        testLicenseInfo.ActivationKey,
                        InitInfo.ComputerName,
                        InitInfo.ComputerName,
                        license.Version,
                        additionalInfo,
                        out string res);

                    IQlmCustomerInfo customerInfo = new QlmCustomerInfo();

                    customerInfo.Email = uInfo.Email;
                    customerInfo.FullName = uInfo.FirstName + " " + uInfo.LastName;
                    // The prompt's Web value is sent as the customer's company.
                    customerInfo.Company = uInfo.Web;

                    license.UpdateUserEx4(
                        QlmLicenseObject.DefaultWebServiceUrl,
                        uInfo.Email,
                        customerInfo,
                        out string response);
                }
                else
                {
                    errMsg = error;
                }

                if (retVal)
                {
                    isTrialLicense = true;
                }
            }

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo, retVal, errMsg);
            return retVal;
        }
        /// <summary>
        /// ShowDialog blocks until the prompt closes. uInfo is always a non-null object, but its
        /// fields are filled only when OK was clicked. The appName parameter receives the product
        /// alias, not the validator's application name.
        /// </summary>
        private bool GetUserInfoForTrialLicense(
            string appName,
            out UserInfo uInfo)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), appName);

            var retVal = false;
            uInfo = new UserInfo();

            TrialLicensePrompt tlPrompt =
                new TrialLicensePrompt(
                    appName);

            tlPrompt.ShowDialog();

            if (tlPrompt.OkClicked)
            {
                retVal = true;

                uInfo.FirstName = tlPrompt.FirstName;
                uInfo.LastName = tlPrompt.LastName;
                uInfo.Email = tlPrompt.Email;
                uInfo.Web = tlPrompt.Web;
            }

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), appName, retVal, uInfo);
            return retVal;
        }

        /// <summary>
        /// Keys read from storage replace the current key fields only when they are non-empty, so
        /// keys already held in the fields survive an empty store. If both keys are still empty,
        /// the evaluation key is used as the activation key. If there is no evaluation key either,
        /// the method fails with "No license key was found." computerID is passed by value here, so
        /// any change the inner overload makes is not seen by this method's caller.
        /// </summary>
        public override bool ValidateLicenseAtStartup(
            string computerID,
            ELicenseBinding licenseBinding,
            ref bool needsActivation,
            ref string returnMsg)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding);

            returnMsg = string.Empty;
            needsActivation = false;

            string localActiveKey = string.Empty;
            string localComputerKey = string.Empty;
            license.ReadKeys(ref localActiveKey, ref localComputerKey);
            if (string.IsNullOrEmpty(localActiveKey) == false)
            {
                activationKey = localActiveKey;
            }
            if (string.IsNullOrEmpty(localComputerKey) == false)
            {
                computerKey = localComputerKey;
            }

            // If we don't have any activation/computer key and an evaluation license is supplied then we use that key
            if (string.IsNullOrEmpty(activationKey)
                && string.IsNullOrEmpty(computerKey))
            {
                if (string.IsNullOrEmpty(license.EvaluationLicenseKey))
                {
                    returnMsg = "No license key was found.";
                    SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding, false, returnMsg);
                    return false;
                }

                activationKey = license.EvaluationLicenseKey;
            }

            var retVal = ValidateLicenseAtStartup(activationKey, computerKey, ref computerID, licenseBinding, ref needsActivation, ref returnMsg);
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding, retVal, returnMsg);
            return retVal;
        }
        /// <summary>
        /// Passes -1, cast unchecked to ELicenseBinding, as the binding, and forwards everything
        /// else unchanged.
        /// </summary>
        public bool ValidateLicenseAtStartup(
            string activationKey,
            string computerKey,
            ref string computerID,
            ref bool needsActivation,
            ref string returnMsg)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey), MaskKey(computerKey));
            var retVal = ValidateLicenseAtStartup(activationKey, computerKey, ref computerID, unchecked((ELicenseBinding)(-1)), ref needsActivation, ref returnMsg);
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey), MaskKey(computerKey), retVal, computerID, needsActivation, returnMsg);
            return retVal;
        }
        /// <summary>
        /// Uses InitInfo.ComputerId as the computer id and an empty computer key, so the
        /// floating-key branches below treat the call as having no computer key.
        /// </summary>
        public override bool ValidateLicenseAtStartup(string activationKey, ref bool needsActivation, ref string returnMsg)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey));
            var cId = InitInfo.ComputerId;
            var retVal = ValidateLicenseAtStartup(activationKey, string.Empty, ref cId, ref needsActivation, ref returnMsg);
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey), retVal, needsActivation, returnMsg);
            return retVal;
        }

        public bool ValidateLicenseAtStartup(
            string activationKey,
            string computerKey,
            ref string computerID,
            ELicenseBinding licenseBinding,
            ref bool needsActivation,
            ref string returnMsg)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey), MaskKey(computerKey), licenseBinding);

            // The this. prefix is needed because the parameter has the same name as the field.
            this.activationKey = activationKey;

            var licenseUpdated = false;
            var onServer = false;
            var onPremiseFloatingLicense = false;

            // The local check runs first. Its result, together with LicenseExpired, decides
            // whether the server is queried.
            bool validated = ValidateLicense(activationKey, computerKey, ref computerID, licenseBinding, ref needsActivation, ref returnMsg);

            // The server is queried when the local check failed on an expired license, or whenever
            // ValidateOnServer is true, which Load sets.
            if (!validated && LicenseExpired)
            {
                onServer = true;
            }
            else if (license.ValidateOnServer)
            {
                onServer = true;
            }

            if (onServer)
            {
                serverLicenseInfo = new LicenseInfo();
                if (!license.ValidateLicenseOnServerEx2(string.Empty, activationKey, computerKey, computerID, Environment.MachineName, false, ref serverLicenseInfo, out serverErrorCode, out serverMessage))
                {
                    // On server error code 225, a successful ReactivateKey ends the method at once
                    // with true. This skips the trial flag, analytics and the summary logging
                    // below.
                    if ((int)serverErrorCode == 225 && ReactivateKey(computerID))
                    {
                        SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey), MaskKey(computerKey), licenseBinding, true, returnMsg);
                        return true;
                    }

                    // On an expired license, returnMsg keeps whatever ValidateLicense set instead
                    // of taking the server message.
                    if (!LicenseExpired)
                    {
                        returnMsg = serverMessage;
                    }

                    SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey), MaskKey(computerKey), licenseBinding, false, returnMsg);
                    return false;
                }

                // The server accepted the key, but a floating key with no computer key still has
                // to be checked out, so needsActivation is set for the branch further down.
                if (String.IsNullOrEmpty(computerKey) && (IsCloudBasedFloatingLicense(activationKey) || IsOnPremiseFloatingLicense(activationKey)))
                {
                    validated = false;
                    needsActivation = true;
                }
                else
                {
                    validated = true;
                }

                // Server acceptance clears the expired flag. The remaining days come from the
                // server's new expiry date minus today's date. For example, an expiry 20 days and
                // 6 hours ahead gives 20. A past expiry gives a negative value, and a failure
                // gives -1; in both cases licenseRemainingDays is left unchanged.
                licenseExpired = false;
                var rDays = -1;
                try
                {
                    var expDate = serverLicenseInfo.NewExpiryDate;
                    TimeSpan tSpan = (expDate.Subtract(DateTime.Today));
                    rDays = tSpan.Days;
                }
                catch
                {
                    rDays = -1;
                }

                if (rDays > -1)
                {
                    licenseRemainingDays = rDays;
                }

                // The license counts as updated only when the server returns no error and reports
                // a new expiry date (not MinValue), new features, or a seat count other than -1.
                if (serverErrorCode == 0)
                {
                    licenseUpdated = serverLicenseInfo.NewExpiryDate != DateTime.MinValue ||
                                     !String.IsNullOrEmpty(serverLicenseInfo.NewFeatures) ||
                                     (serverLicenseInfo.NewFloatingSeats != -1);
                }
            }

            // A wrong version, an expiry or a server-side update forces a refresh. A cloud key
            // without a computer key falls into the checkout branch below; otherwise the key is
            // reactivated when ValidateOnServer is true.
            if (((wrongProductVersion || LicenseExpired) || licenseUpdated))
            {
                if (String.IsNullOrEmpty(computerKey) && license.IsLicenseKeyACloudLicense(activationKey))
                {
                    validated = false;
                    needsActivation = true;
                }
                else if (license.ValidateOnServer)
                {
                    validated = ReactivateKey(computerID);
                }
            }

            if (!validated && needsActivation)
            {
                // Cloud is tested before on-premise, so a key that satisfies both checks is
                // checked out from the cloud.
                if (IsCloudBasedFloatingLicense(activationKey))
                {
                    this.activationKey = activationKey;

                    ILicenseInfo licInfo = CheckoutLicense(out string res);

                    if (licInfo.Status != 0)
                    {
                        validated = false;
                        // Checkout error 209 marks the license as expired without setting a
                        // message, so EndGetLicense reports it as expired. Any other error passes
                        // the checkout message back.
                        if ((int)licInfo.ServerErrorCode == 209)
                        {
                            licenseExpired = true;
                        }
                        else
                        {
                            returnMsg = res;
                        }
                    }
                    else
                    {
                        var additionalInfo = InitInfo.UserName + ", " + InitInfo.UserDomain;
                        license.SetUserDataInActivationLog(license.DefaultWebServiceUrl, activationKey, computerID, additionalInfo, out string results);
                        validated = true;
                    }
                }
                else if (IsOnPremiseFloatingLicense(activationKey))
                {
                    onPremiseFloatingLicense = true;
                    validated = CheckOutOnPremiseFloatingLicense(out returnMsg);
                }
                else
                {
                    onServer = true;
                    validated = ActivateTheLicense(out returnMsg);
                }
            }

            // An empty or whitespace id falls back to InitInfo.ComputerId. Because computerID is
            // passed by ref, the caller also receives this value, and it is used by the file check
            // and analytics below.
            if (String.IsNullOrEmpty(computerID) || String.IsNullOrWhiteSpace(computerID))
            {
                computerID = InitInfo.ComputerId;
            }

            if (validated)
            {
                if (license.DownloadLicenseFile)
                {
                    validated = VerifyLicenseFile(computerID, out returnMsg);
                }
            }

            if (validated)
            {
                var userDomain = InitInfo.UserDomain ?? "";
                var userName = InitInfo.UserName ?? "";

                PublishAnalyticsToServer(computerID, userDomain, userName, "");
            }

            // A license whose type letter is any of these eight sets isTrialLicense. Nothing in
            // this method clears the flag, so once set it stays true for this instance.
            if (((char)license.LicenseType == 'B' ||
                 (char)license.LicenseType == 'D' ||
                 (char)license.LicenseType == 'E' ||
                 (char)license.LicenseType == 'L' ||
                 (char)license.LicenseType == 'P' ||
                 (char)license.LicenseType == 'S' ||
                 (char)license.LicenseType == 'V' ||
                 (char)license.LicenseType == 'X'
                ))
            {
                isTrialLicense = true;
            }

            SharedCode.Log.WriteInfo("License:" + MaskKey(activationKey), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            SharedCode.Log.WriteInfo($"Is Trial:{IsTrialLicense}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            SharedCode.Log.WriteInfo("Specific license type: " + license.LicenseType, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            SharedCode.Log.WriteInfo($"Is Expired: {LicenseExpired}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            SharedCode.Log.WriteInfo($"Days remaining: {EvaluationRemainingDays}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            // Database details are logged only when this run took the on-premise checkout branch.
            if (onPremiseFloatingLicense)
            {
                SharedCode.Log.WriteInfo("Server:" + OnPremiseDbInfo.ServerName, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                SharedCode.Log.WriteInfo("Database:" + OnPremiseDbInfo.DatabaseName, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                SharedCode.Log.WriteInfo("Authentication:" + OnPremiseDbInfo.AuthenticationType, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey), MaskKey(computerKey), licenseBinding, validated, returnMsg);
            return validated;
        }

        /// <summary>
        /// Uses the computerID field set in Load, not the id passed to ValidateLicenseAtStartup.
        /// The user and domain are sent as additional info.
        /// </summary>
        internal bool CheckOutOnPremiseFloatingLicense(out string errMsg)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            var additionalInfo = InitInfo.UserName + ", " + InitInfo.UserDomain;
            var retVal = CheckOutOnPremiseLicense(
                         computerID,
                         additionalInfo,
                         out errMsg);
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), retVal, errMsg);
            return retVal;
        }
        /// <summary>
        /// A key counts as on-premise floating whenever the library reports it as a floating
        /// license. No separate cloud exclusion is made here; callers test the cloud check first.
        /// </summary>
        internal bool IsOnPremiseFloatingLicense(string activationKey)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey));
            var retVal = QlmLicenseObject.IsLicenseKeyAFloatingLicense(activationKey);
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey), retVal);
            return retVal;
        }
        internal bool IsOnPremiseFloatingLicense()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            var retVal = IsOnPremiseFloatingLicense(ActivationKey);
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), retVal.ToString());
            return retVal;
        }
        /// <summary>
        /// Returns true if the key is a cloud key or if the feature named by the two constants is
        /// enabled on the license object.
        /// </summary>
        internal bool IsCloudBasedFloatingLicense(string activationKey)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey));
            var cloud = QlmLicenseObject.IsLicenseKeyACloudLicense(activationKey);
            var featureSet = QlmLicenseObject.IsFeatureEnabledEx(FEATURE_SET_CLOUD_LICENSE, FEATURE_ID_CLOUD_LICENSE);
            var retVal = (cloud || featureSet);
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MaskKey(activationKey), retVal);
            return retVal;
        }
        internal bool IsCloudBasedFloatingLicense()
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            var retVal = IsCloudBasedFloatingLicense(ActivationKey);
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), retVal.ToString());
            return retVal;
        }

        /// <summary>
        /// Init runs before every checkout. After checkout, ProcessOrphanedInstances is called with
        /// 1.
        /// </summary>
        public override ILicenseInfo CheckoutLicense(out string message)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Init();
            var retval = Helper.CheckoutLicense(out message);
            Helper.ProcessOrphanedInstances(1);
            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), message);
            return retval;
        }

        /// <summary>
        /// Init runs before the check-in. The result and message come entirely from
        /// Helper.CheckinLicense.
        /// </summary>
        public bool CheckinFloatingLicense(out string message)
        {
            SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Init();

            var checkinComplete = false;
            message = "";

            checkinComplete = Helper.CheckinLicense(out message);

            SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), checkinComplete, message);
            return checkinComplete;
        }
    }
}
