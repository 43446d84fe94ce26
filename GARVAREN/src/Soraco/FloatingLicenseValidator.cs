/*
 * Extends LicenseValidator with floating-license handling along two paths: a cloud path through a
 * QlmCloudFloatingLicenseHelper and an on-premise path through a QlmFloatingLicenseMgrDb whose
 * database details are read lazily from the license file. Init builds or refreshes the helper from
 * the current activation key, computer ID and computer key, and CheckoutLicense and CheckinLicense
 * call it first so the helper sees the latest keys. The on-premise check-out and check-in create
 * and prepare the manager on first use through InitOnPremise. Most methods bracket their work with
 * Log.TraceStart and Log.TraceEnd.
 */
using System.Reflection;
using QlmLicenseLib;
using GARVAREN.SharedCode;

namespace GARVAREN.Soraco
{
    class FloatingLicenseValidator : LicenseValidator
    {
        #region Private Attributes

        /// <summary>
        /// Created by Init or set through Helper; GoOffline, GoOnline, ProcessOrphanedInstances and
        /// DeactivateAllExpiredLicenses use it without calling Init, so one of those must have run
        /// first.
        /// </summary>
        QlmCloudFloatingLicenseHelper helper = null;
        /// <summary>
        /// Null until InitOnPremise runs; on-premise check-out and check-in create it on demand.
        /// </summary>
        QlmFloatingLicenseMgrDb onPremiseMgr = null;
        protected string licenseFile;
        /// <summary>
        /// Empty unless a constructor taking a computer ID sets it; used as both computer ID and
        /// computer name when activating, and as the default seat for on-premise check-in.
        /// </summary>
        protected string computerID = string.Empty;
        OnPremiseDatabaseInfo onPremiseDbInfo;

        #endregion

        #region Public Properties

        public QlmCloudFloatingLicenseHelper Helper
        {
            get { return helper; }
            set { helper = value; }
        }

        public string LicenseFile
        {
            get { return licenseFile; }
        }

        /// <summary>
        /// Built on first access from LicenseFile and then kept, so a later change to licenseFile
        /// does not reach it.
        /// </summary>
        public OnPremiseDatabaseInfo OnPremiseDbInfo
        {
            get
            {
                if(onPremiseDbInfo == null)
                {
                    onPremiseDbInfo = new OnPremiseDatabaseInfo(LicenseFile);
                }
                return onPremiseDbInfo;
            }
        }

        public QlmFloatingLicenseMgrDb OnPremiseMgr
        {
            get { return onPremiseMgr; }
        }

        #endregion Public Properties

        #region Constructors and Destructor

        /// <summary>
        /// Does not call Init, so helper stays null until Init, CheckoutLicense or CheckinLicense
        /// runs or Helper is set.
        /// </summary>
        public FloatingLicenseValidator() : base()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());
        }

        public FloatingLicenseValidator(string _computerID) : base()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), _computerID);

            // computerID is assigned before Init so the helper is created with it.
            this.computerID = _computerID;
            Init();
            
            Log.TraceEnd(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString(), _computerID);
        }

        public FloatingLicenseValidator(string _computerID, string settingsFile) : base(settingsFile)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), _computerID, settingsFile);

            // Here Init runs before computerID is assigned, so the helper starts with the empty
            // default ID; CheckoutLicense and CheckinLicense call Init again and push the ID into
            // the helper then.
            Init();
            this.computerID = _computerID;

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), _computerID, settingsFile);
        }

        #endregion Constructors and Destructor

        #region Protected and Private Methods

        protected bool ActivateTheLicense(out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            bool actLicense = false;
            errMsg = string.Empty;

            string response;
            // Activates against the default web service, passing computerID as both computer ID
            // and computer name; the response text is parsed next.
            license.ActivateLicense(QlmLicenseObject.DefaultWebServiceUrl, activationKey, computerID, computerID,
                                     license.Version, string.Empty, out response);
            ILicenseInfo Info = new LicenseInfo();
            string msg = string.Empty;
            // On success the stored keys are replaced by those the server returned, so a later
            // Init hands the new keys to the helper.
            if (license.ParseResults(response, ref Info, ref msg) == true)
            {
                actLicense = true;
                this.activationKey = Info.ActivationKey;
                this.computerKey = Info.ComputerKey;
            }
            else
            {
                errMsg = msg;
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), actLicense.ToString());
            return actLicense;
        }

        protected void Init()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            // An existing helper is kept and only its three key values are refreshed, so the same
            // helper object stays in place across calls.
            if (helper == null)
            {
                helper = new QlmCloudFloatingLicenseHelper(QlmLicenseObject, ActivationKey, computerID, ComputerKey);
            }
            else
            {
                helper.ActivationKey = ActivationKey;                
                helper.ComputerID    = computerID;
                helper.ComputerKey   = ComputerKey;                
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        public bool InitOnPremise(out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            bool success = true;
            errMsg = string.Empty;
            if (OnPremiseDbInfo != null)
            {
                // Each run creates a new manager, replacing any earlier one.
                onPremiseMgr = new QlmFloatingLicenseMgrDb(license, computerID);
                bool alreadyExists;                
                // alreadyExists reports whether the database was already set up before this call.
                success = onPremiseMgr.InitializeDb(OnPremiseDbInfo.ConnectionStr, OnPremiseDbInfo.SQLPassword, true, out alreadyExists, out errMsg);

                // Only a newly created database gets its location published to the web service and
                // the activation key registered; an existing one goes straight to validation.
                if (success && !alreadyExists)
                {                    
                    success = onPremiseMgr.PublishFloatingLicenseLocation(QlmLicenseObject.DefaultWebServiceUrl, ActivationKey, OnPremiseDbInfo.ConnectionStr, out errMsg);
                    if (success)
                    {
                        success = onPremiseMgr.RegisterLicense(ActivationKey, string.Empty, computerID);
                        if (!success)
                        {
                            // RegisterLicense returns no message, so one is supplied here.
                            errMsg = "Unable to register activation key on floating license database.";
                        }
                    }                        
                }

                // Validation runs for new and existing databases alike; only its success flag and
                // message are used, not the returned status.
                if (success)
                {
                    QlmActivationStatus status;
                    success = onPremiseMgr.ValidateLicenseLocation(OnPremiseDbInfo.ConnectionStr, false, out status, out errMsg);
                }
            }
            else
            {
                success = false;
                errMsg = "On premise database not found";
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), success.ToString());
            return success;
        }

        public bool CheckOutOnPremiseLicense(string cId, string userData, out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), cId, userData);
            bool success = true;
            errMsg = string.Empty;
            // Lazy setup: if InitOnPremise fails, its message is returned and no activation is
            // tried.
            if (onPremiseMgr == null)
            {
                success = InitOnPremise(out errMsg);
            }

            if (success)
            {
                var status = onPremiseMgr.ActivateFloatingLicense(cId, out errMsg);
                // Both a new activation and one already active for this ID count as success; any
                // other status fails with the manager's errMsg.
                if (status != QlmActivationStatus.LicenseActivated && status != QlmActivationStatus.LicenseAlreadyActivate)
                {
                    success = false;
                }
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), cId, userData, success);
            return success;
        }

        public bool CheckInOnPremiseLicense(string cId, out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), cId);

            bool success = true;
            errMsg = string.Empty;
            // Same lazy setup as check-out; a failed InitOnPremise skips the release.
            if (onPremiseMgr == null)
            {
                success = InitOnPremise(out errMsg);
            }

            if (success)
            {
                success = onPremiseMgr.ReleaseFloatingLicense(cId, out errMsg);
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), cId, success);
            return success;
        }

        /// <summary>
        /// Releases the seat held under this instance's own computerID.
        /// </summary>
        public bool CheckInOnPremiseLicense(out string errMsg)
        {
            return CheckInOnPremiseLicense(computerID, out errMsg);
        }

        #endregion Protected and Private Methods

        #region Public Methods

        public virtual bool GoOffline(int period, out string errorMessage)
        {
            return helper.GoOffline(period, out errorMessage);
        }

        public virtual bool GoOnline(bool testConnection, out string errorMessage)
        {
            return helper.GoOnline(testConnection, out errorMessage);
        }

        public virtual ILicenseInfo CheckoutLicense(out string message)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            // Init runs first so the helper carries the current activation key, computer ID and
            // computer key, which ActivateTheLicense may have replaced.
            Init();

            ILicenseInfo info = helper.CheckoutLicense(out message);

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), message);
            return info;
        }

        public virtual bool CheckinLicense(out string message)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            Init();

            bool success = helper.CheckinLicense(out message);

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), success, message);
            return success;
        }

        public virtual void ProcessOrphanedInstances()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            // The count comes from GetNumRunningInstances, which a subclass can override to change
            // what the helper receives.
            int numberOfInstances = GetNumRunningInstances();
            helper.ProcessOrphanedInstances(numberOfInstances);

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        public virtual void DeactivateAllExpiredLicenses()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            helper.DeactivateAllExpiredLicenses();

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        protected virtual int GetNumRunningInstances()
        {
            Log.TraceStart(GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().ToString());

            int instances = QlmLicenseObject.GetNumberOfRunningInstances();

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), instances.ToString());
            return instances;
        }

        #endregion Public Methods
    }
}
