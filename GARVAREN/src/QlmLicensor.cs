/*
 * Requests a license through GarvarenQlmLicensing for the license file, application name and
 * product definition a subclass supplies, and caches the outcome. LicenseRetrieved is null when
 * the next GetTheLicense call must ask, true when granted and false when refused with a message.
 * Each GetTheLicense call first runs PossiblyResetLicenseRetrieved, which after seven days checks
 * a granted license back in and clears the state.
 */
using System;
using System.Windows;
using GARVAREN.Soraco;

namespace GARVAREN
{
    public abstract class QlmLicensor
    {
        #region Private Attributes

        /// <summary>
        /// Start of the current seven-day window; reset on every call while the state is null and
        /// whenever the state is cleared.
        /// </summary>
        DateTime FirstCheck;
        TimeSpan OkNoCheckTime = TimeSpan.FromDays(7);

        bool? licenseRetrieved = null;
        
        string errMsg = string.Empty;

        #endregion

        protected  abstract string LicFile
        {
            get;
        }

        protected  abstract string AppName
        {
            get;
        }

        protected  abstract ProductDefinition ProdDef
        {
            get;
        }

        #region Protected Properties

        protected bool? LicenseRetrieved
        {
            get
            {
                return licenseRetrieved;
            }
            set
            {
                this.licenseRetrieved = value;
            }
        }

        protected string ErrMsg
        {
            get
            {
                return errMsg;
            }
            set
            {
                this.errMsg = value;
            }
        }


        #endregion Protected Properties

        #region Public Methods

        public virtual bool GetTheLicense()
        {
            bool result = false;

            PossiblyResetLicenseRetrieved();

            if (!LicenseRetrieved.HasValue)
            {
                string msg;

                result = GarvarenQlmLicensing.GetTheLicense(LicFile, AppName, ProdDef, out msg);

                this.ErrMsg = msg;

                // A failure with an empty or whitespace message leaves the state null so the next
                // call asks again; only a failure carrying a message is kept as false.
                if (result)
                {
                    licenseRetrieved = result;
                }
                else if (!string.IsNullOrEmpty(ErrMsg) && !string.IsNullOrWhiteSpace(ErrMsg))
                {
                    licenseRetrieved = result; //once we have an error msg we are done.
                }
            }
            else if (LicenseRetrieved != null && LicenseRetrieved == true)
            {
                result = true;
            }
            else
            {
                // A stored false shows the saved error on each later call until the reset, while
                // the call that first got the error only returns false.
                MessageBox.Show(ErrMsg, ProdDef.ProductAlias + ": No License", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return result;
        }

        public void ReleaseLicense()
        {
            if (LicenseRetrieved != null && LicenseRetrieved == true)
            {                
                GarvarenQlmLicensing.CheckInTheLicense(LicFile, AppName, ProdDef);
            }
        }

        #endregion Public Methods

        #region Protected Methods

        protected void PossiblyResetLicenseRetrieved()
        {
            if (!LicenseRetrieved.HasValue)
            {
                FirstCheck = DateTime.Now;
                return;
            }

            // Example: with FirstCheck at day 0, a call on day 8 exceeds the seven days, so the
            // license is checked in and GetTheLicense requests it anew in that same call.
            if ((DateTime.Now - FirstCheck) > OkNoCheckTime)
            {
                ReleaseLicense();
                LicenseRetrieved = null;
                FirstCheck = DateTime.Now;
            }
        }

        #endregion Protected Methods
    }
}
