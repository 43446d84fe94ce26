/*
 * Runs the license check as a background method that reports progress on a four-step main bar.
 * DoWork clears its results, stops with an error message if GarvarenQlmLicensing reports two
 * identical processes running, then gets a validator for the product. It validates the license
 * code stored in the license file, or a user-defined binding when no code is stored. The caller
 * reads the outcome from AllOk, ErrorMessage, returnMsg and GenerateTrialLicense once the work
 * ends.
 */
using System.Collections.Generic;
using GARVAREN.Common.BackgroundMethods;
using QlmLicenseLib;

namespace GARVAREN.Soraco
{
    class BMCheckForLicense : BackgroundMethod
    {
        public string licenseFile { get; set; }
        public string application { get; set; }
        public IProductDefinition prodDefinition { get; set; }
        /// <summary>
        /// Validator obtained in DoWork; not reassigned when DoWork stops at the duplicate-process
        /// check.
        /// </summary>
        public GarvarenQlmLicenseValidator lv { get; set; }
        public string returnMsg { get; set; }
        /// <summary>
        /// Set only when validation without a stored code fails with exactly the text "No license
        /// key was found.", telling the caller a trial license is wanted.
        /// </summary>
        public bool GenerateTrialLicense { get; set; } = false;

        public BMCheckForLicense(string licFile, string appName, IProductDefinition prodDef) : base()
        {
            licenseFile = licFile;
            application = appName;
            prodDefinition = prodDef;
            AllOk = false;
        }

        public override BackgroundValues GetInitialValues()
        {
            // DoWork moves the main bar to steps 1, 2 and 3 of these 4.
            var result = new BackgroundValues()
            {
                title = "Loading " + this.prodDefinition.ProductAlias,
                msg = "Please Wait",
                totalMain = 4,
                labelMain = "",
                totalSecondary = -2,
                labelSecondary = ""
            };

            return result;
        }

        public override void DoWork(BackgroundProcessing backgroundProcessing)
        {
            // Results are reset first so a reused instance reports nothing from an earlier run.
            AllOk = false;
            ErrorMessage = "";
            GenerateTrialLicense = false;
            returnMsg = string.Empty;

            List<string> processNames = new List<string>();            
            // On duplicate processes the run ends with AllOk false and ErrorMessage set, before
            // any validator is fetched, so returnMsg stays empty.
            if (GarvarenQlmLicensing.TwoIdenticalProcessesRunning(out processNames))
            {
                ErrorMessage = "You have multiple instances of DaldeRio PDM running. Please exit DaldeRio PDM, then use the Windows Task Manager to end any remaining instances of the following processes: "
                                                + System.Environment.NewLine + System.Environment.NewLine
                                                + string.Join(System.Environment.NewLine, processNames)
                                                + System.Environment.NewLine + System.Environment.NewLine
                                                + "Then restart DaldeRio PDM to use this tool.";
                return;
            }

            // Each progress update is skipped when no BackgroundProcessing is passed, so DoWork
            // can run without one.
            if (backgroundProcessing != null)
            {
                backgroundProcessing.UpdateMainProgressBar(1);
            }

            lv = GarvarenQlmLicensing.GetLicenseValidator(prodDefinition, application, licenseFile);

            if (backgroundProcessing != null)
            {
                backgroundProcessing.UpdateMainProgressBar(2);
            }

            // A property can't be passed by ref, so the validator's message comes back in this local
            // and is kept on the returnMsg property below.
            string message = string.Empty;
            bool noNetwork = false;

            string code = GarvarenQlmLicensing.GetLicenseCode(licenseFile);

            // An empty or whitespace code means no stored code, so validation uses the
            // user-defined binding instead of a key.
            if (string.IsNullOrEmpty(code) || string.IsNullOrWhiteSpace(code))
            {
                if (backgroundProcessing != null)
                {
                    backgroundProcessing.UpdateMainProgressBar(3);
                }

                AllOk = lv.ValidateLicenseAtStartup(ELicenseBinding.UserDefined, ref noNetwork, ref message);

                // The trial flag depends on this exact message text; any other failure message
                // leaves it false.
                if (!AllOk && message == "No license key was found.")
                {
                    GenerateTrialLicense = true;
                }
            }
            else
            {
                if (backgroundProcessing != null)
                {
                    backgroundProcessing.UpdateMainProgressBar(3);
                }

                AllOk = lv.ValidateLicenseAtStartup(code, ref noNetwork, ref message);
            }
            // Copied after both branches, so returnMsg holds the validator's message whether
            // validation succeeded or not.
            returnMsg = message;
        }
    }
}
