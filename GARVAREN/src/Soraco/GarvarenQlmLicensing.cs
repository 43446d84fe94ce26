/*
 * Keeps one validator per machine, product and application in a static dictionary, and provides
 * the entry points that acquire, check in and release licenses. GetTheLicense runs a
 * BMCheckForLicense through a modal loading dialog, while GetTheLicenseOnBackgroundThread calls
 * its DoWork directly. Both hand the result to EndGetLicense, which may create a trial,
 * revalidate, show a warning box and build the error text. ReleaseAllLicenses checks in floating
 * seats for one application, disposes those license objects and removes their entries.
 */
namespace GARVAREN.Soraco
{


    using System;
    using System.Collections.Generic;
    using QlmLicenseLib;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Diagnostics;

    public static class GarvarenQlmLicensing
    {
        /// <summary>
        /// Keys are stored upper-cased, and lookups upper-case the key as well, so matching ignores
        /// case.
        /// </summary>
        internal static Dictionary<string, GarvarenQlmLicenseValidator> AllLicenses = new Dictionary<string, GarvarenQlmLicenseValidator>();

        private static GarvarenQlmLicenseValidator GetLicenseValidator(string lvKey)
        {
            GarvarenQlmLicenseValidator lv = null;
            if (AllLicenses.ContainsKey(lvKey.ToUpper()))
            {
                lv = AllLicenses[lvKey.ToUpper()];
            }
            return lv;
        }

        const int daysForExpireSoon = 30;

        /// <summary>
        /// The key has the same "machine@product@application" shape as LvKey. For example,
        /// "WS01@Tool@Main" is stored as "WS01@TOOL@MAIN". The validator is built only on the first
        /// call for a key, so the licenseFile given on later calls for the same key is ignored.
        /// </summary>
        internal static GarvarenQlmLicenseValidator GetLicenseValidator(IProductDefinition prodDefinition, string application, string licenseFile)
        {
            var lvKey = Environment.MachineName + "@" +
                        prodDefinition.ProductName + "@" +
                        application;

            var lv = GetLicenseValidator(lvKey);

            if (lv == null)
            {
                lv = new GarvarenQlmLicenseValidator(
                    new QlmGarvarenProductInfo(prodDefinition),
                    application,
                    licenseFile);

                lv.QlmLicenseObject.ValidateOnServer = true;

                AllLicenses.Add(lvKey.ToUpper(), lv);
            }

            return lv;
        }

        /// <summary>
        /// Entries are collected first and removed afterwards, because removing from a Dictionary
        /// while enumerating it throws InvalidOperationException. AppName is matched ignoring case.
        /// A validator that is neither cloud nor on-premise floating is not checked in, but it is
        /// still disposed and removed.
        /// </summary>
        internal static void ReleaseAllLicenses(string application)
        {
            var keysToRemove = new List<string>();
            foreach (var pair in AllLicenses)
            {
                if (pair.Value.AppName.ToUpper() == application.ToUpper())
                {
                    var lv = pair.Value;
                    if (lv.IsCloudBasedFloatingLicense())
                    {
                        lv.CheckinFloatingLicense(out string message);
                    }
                    else if (lv.IsOnPremiseFloatingLicense())
                    {
                        lv.CheckInOnPremiseLicense(out string message);
                    }

                    keysToRemove.Add(pair.Key);

                    lv.QlmLicenseObject.Dispose();
                }
            }

            foreach (var key in keysToRemove)
            {
                AllLicenses.Remove(key);
            }
        }

        /// <summary>
        /// The caller supplies the computer id, so the validator's own computerID is not used for
        /// this checkout.
        /// </summary>
        public static bool CheckOutOnPremise(string licFile, IProductDefinition prodDefinition, string application, string cId, out string errMsg)
        {
            var retVal = false;
            var lv = GetLicenseValidator(prodDefinition, application, licFile);
            var additionalInfo = lv.InitInfo.UserName + ", " + lv.InitInfo.UserDomain;
            retVal = lv.CheckOutOnPremiseLicense(
                cId,
                additionalInfo,
                out errMsg);
            return retVal;
        }
        public static void DeleteAllKeys(IProductDefinition prodDefinition, string application, string licFile)
        {
            var lv = GetLicenseValidator(prodDefinition, application, licFile);
            lv.DeleteAllKeys();
        }
        /// <summary>
        /// Each of the five listed process names is tested independently. The result is true if any
        /// of them has more than one running instance, and processes lists each such name once.
        /// </summary>
        public static bool TwoIdenticalProcessesRunning(out List<string> processes)
        {
            var retVal = false;
            processes = new List<string>();
            if (TwoOfThisProcess("DBWALONE64"))
            {
                retVal = true;
                processes.Add("DBWALONE64");
            }
            if (TwoOfThisProcess("DBWALONE"))
            {
                retVal = true;
                processes.Add("DBWALONE");
            }
            if (TwoOfThisProcess("SLDWORKS"))
            {
                retVal = true;
                processes.Add("SLDWORKS");
            }
            if (TwoOfThisProcess("INVENTOR"))
            {
                retVal = true;
                processes.Add("INVENTOR");
            }
            if (TwoOfThisProcess("EDGE"))
            {
                retVal = true;
                processes.Add("EDGE");
            }
            return retVal;
        }
        private static bool TwoOfThisProcess(string processName)
        {
            var retVal = false;
            // GetProcessesByName expects the name without its extension.
            if (Process.GetProcessesByName(processName).Length > 1)
            {
                retVal = true;
            }
            return retVal;
        }

        public static bool GetTheLicenseOnBackgroundThread(string licenseFile, string application,
            IProductDefinitionDecorator prodDefinition, out string errMsg)
        {
            return GetTheLicenseOnBackgroundThread(licenseFile, application, prodDefinition as IProductDefinition, out errMsg);
        }
        /// <summary>
        /// With noUi true, EndGetLicense never generates a trial or shows the trial message. The
        /// expiring-soon box is not guarded by noUi, however, so it can still appear from this
        /// path.
        /// </summary>
        public static bool GetTheLicenseOnBackgroundThread(string licenseFile, string application,
            IProductDefinition prodDefinition, out string errMsg)
        {
            BMCheckForLicense checkForLic = new BMCheckForLicense(licenseFile, application, prodDefinition);
            checkForLic.DoWork(null);
            return EndGetLicense(checkForLic, prodDefinition.ProductAlias, true, out errMsg);
        }

        /// <summary>
        /// When the check failed and asks for a trial, a trial is created only if UI is allowed.
        /// After a trial succeeds, the license is validated again so that the new keys are loaded.
        /// When UI is not allowed, trialErrMsg stays empty and the result is "Unable to generate
        /// trial license."
        /// </summary>
        private static bool EndGetLicense(BMCheckForLicense checkForLicense, string productAlias, bool noUi, out string errMsg)
        {
            var retVal = checkForLicense.AllOk;
            errMsg = checkForLicense.ErrorMessage;
            var lv = checkForLicense.lv;
            var returnMsg = checkForLicense.returnMsg;
            if (!retVal && checkForLicense.GenerateTrialLicense)
            {
                var trialErrMsg = "";
                if (!noUi)
                {
                    retVal = lv.GenerateTrialLicense(lv.ProductInfo, out trialErrMsg);
                }
                if (retVal)
                {
                    bool needsActivation = false;
                    retVal = lv.ValidateLicenseAtStartup(default(ELicenseBinding), ref needsActivation, ref returnMsg);
                    if (!retVal && (String.IsNullOrEmpty(returnMsg) || String.IsNullOrWhiteSpace(returnMsg)))
                    {
                        returnMsg = "Trial license not generated.";
                    }
                }
                else
                {
                    returnMsg = trialErrMsg;
                    if (String.IsNullOrEmpty(returnMsg) || String.IsNullOrWhiteSpace(returnMsg))
                    {
                        returnMsg = "Unable to generate trial license.";
                    }
                }
            }

            if (retVal)
            {
                if (lv.IsTrialLicense && !noUi)
                {
                    var msgBoxTrial = System.Windows.Forms.MessageBoxIcon.Exclamation;

                    System.Windows.Forms.MessageBox.Show(
                        $"Thank you for evaluating {productAlias}!  Your trial ends in {lv.EvaluationRemainingDays} days.",
                        productAlias + " Trial License",
                        System.Windows.Forms.MessageBoxButtons.OK, msgBoxTrial);
                }
                else if (lv.EvaluationRemainingDays < daysForExpireSoon)
                {
                    var msgBox = System.Windows.Forms.MessageBoxIcon.Exclamation;

                    System.Windows.Forms.MessageBox.Show(
                        $"Warning! Your license for {productAlias} will expire in {lv.EvaluationRemainingDays} days.  " +
                        "Please contact sales@licensing.example to purchase an extension.",
                        productAlias + " License Expiring Soon",
                        System.Windows.Forms.MessageBoxButtons.OK, msgBox);

                }
            }
            else if ((lv != null) && lv.LicenseExpired)
            {
                if (lv.IsTrialLicense)
                {
                    errMsg = $"Your trial license for {productAlias} has expired.  " +
                             "Please contact sales@licensing.example to purchase a license.";
                }
                else
                {
                    errMsg = $"Your license for {productAlias} has expired.  " +
                             "Please contact sales@licensing.example to renew your license.";
                }
            }
            else if (!string.IsNullOrEmpty(returnMsg) && !string.IsNullOrWhiteSpace(returnMsg))
            {
                errMsg = returnMsg;
            }

            return retVal;
        }

        public static bool GetTheLicense(string licenseFile, string application,
            IProductDefinitionDecorator prodDefinition, out string errrMsg)
        {
            return GetTheLicense(licenseFile, application, prodDefinition as IProductDefinition, out errrMsg);
        }
        public static bool GetTheLicense(string licenseFile, string application,
            ProductDefinition prodDefinition, out string errMsg)
        {
            return GetTheLicense(licenseFile, application, prodDefinition as IProductDefinition, out errMsg);
        }
        /// <summary>
        /// The loading dialog is modal, so its CheckForLicense result is read only after it closes.
        /// The initial empty errMsg is always replaced by EndGetLicense.
        /// </summary>
        public static bool GetTheLicense(string licenseFile, string application,
            IProductDefinition prodDefinition, out string errMsg)
        {
            errMsg = "";

            var wLoadingWindow = new Views.LoadingDialog(licenseFile, application, prodDefinition);
            wLoadingWindow.ShowDialog();

            return EndGetLicense(wLoadingWindow.ViewModel.CheckForLicense, prodDefinition.ProductAlias, false, out errMsg);
        }

        /// <summary>
        /// The seat is checked in, but the validator stays in AllLicenses; only ReleaseAllLicenses
        /// removes entries.
        /// </summary>
        public static void CheckInTheLicense(string licenseFile, string application, IProductDefinition prodDefinition)
        {
            var lv = GetLicenseValidator(prodDefinition, application, licenseFile);

            if (lv.IsCloudBasedFloatingLicense())
            {
                lv.CheckinFloatingLicense(out string message);
            }
            else if (lv.IsOnPremiseFloatingLicense())
            {
                lv.CheckInOnPremiseLicense(out string message);
            }
        }


        /// <summary>
        /// Returns only the first line of the file. A missing file or a read failure gives "". An
        /// empty file gives null, because ReadLine returns null at end of file.
        /// </summary>
        internal static string GetLicenseCode(string licenseFile)
        {
            var retVal = "";
            if (File.Exists(licenseFile))
            {
                try
                {
                    using (var lFile = new StreamReader(licenseFile))
                    {
                        retVal = lFile.ReadLine();
                        lFile.Close();
                    }
                }
                catch (Exception) { }
            }

            return retVal;
        }
    }
}
