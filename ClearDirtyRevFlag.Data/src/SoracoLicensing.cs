/*
 * Supplies the license file path, application name and product definition that the QlmLicensor
 * base class expects, and checks the license through GarvarenQlmLicensing. On failure it shows a
 * message box. Each of the three properties is computed on first read and cached in a field.
 * GetTheLicense reads LicFile before it tests GlobalLicense, which LicFile sets when it falls back
 * to the shared path.
 */
using GARVAREN;
using System.IO;
using System.Windows.Forms;
using GARVAREN.Soraco;

namespace ClearDirtyRevFlag.Data
{
    public class SoracoLicensing : QlmLicensor
    {
        private SoracoProductDefinition fullProductDefinition = new SoracoProductDefinition();

        private bool GlobalLicense = false;
        string licFile = "";
        protected override string LicFile
        {
            get
            {
                if (string.IsNullOrEmpty(this.licFile))
                {
                    // Prefers a per-site file in the LICENSES folder under the global parameters
                    // path. Only when that file is missing does it switch to the shared
                    // common-files path and mark the license as global.
                    this.licFile = Path.Combine(SharedCode.MyMwPdmApi.GlobalParametersPath, "LICENSES", Constants.AppName + ".lic");

                    if (System.IO.File.Exists(this.licFile) == false)
                    {
                        this.licFile = Path.Combine("C:\\Program Files (x86)\\Common Files\\Dalderio\\GARVAREN\\Shared", Constants.AppName + ".lic");
                        this.GlobalLicense = true;
                    }
                }

                return this.licFile;
            }
        }

        private string appName;
        protected override string AppName
        {
            get
            {
                // Blank or whitespace names are replaced by the running application's name.
                if (string.IsNullOrEmpty(this.appName) || string.IsNullOrWhiteSpace(this.appName))
                {
                    this.appName = SharedCode.MyMwPdmApi.RunningApp;
                }
                return this.appName;
            }
        }

        private ProductDefinition prodDef;
        protected override ProductDefinition ProdDef
        {
            get
            {
                if (this.prodDef == null)
                {
                    this.prodDef = new ProductDefinition(this.fullProductDefinition.ProductName, this.fullProductDefinition.ProductAlias, this.fullProductDefinition.MajorVersion, this.fullProductDefinition.MinorVersion);

                }
                return this.prodDef;
            }
        }

        public override bool GetTheLicense()
        {
            bool ret = false;

            this.LicenseRetrieved = null;

            PossiblyResetLicenseRetrieved();

            // The library check runs only while LicenseRetrieved is still null after the reset
            // call above.
            if (this.LicenseRetrieved == null)
            {
                string errMsg;
                ret = GarvarenQlmLicensing.GetTheLicense( this.LicFile, this.AppName, this.fullProductDefinition, out errMsg);

                this.LicenseRetrieved = ret;   //store value for next call
                this.ErrMsg = errMsg;
                // For the global fallback file, the library's error text is replaced by a purchase
                // message naming the product alias.
                if ((ret == false) && this.GlobalLicense)
                {
                    string msg = "YOU DO NOT HAVE A LICENSE FOR <APP>. PLEASE CONTACT SALES@VENDOR.EXAMPLE TO PURCHASE A LICENSE.";
                    msg = msg.Replace("<APP>", this.ProdDef.ProductAlias);
                    this.ErrMsg = msg;
                }
            }

            // A null and a false result both take the else branch and show ErrMsg in a stop-icon
            // dialog.
            if (this.LicenseRetrieved == true)
            {
                ret = true;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(this.ErrMsg, this.ProdDef.ProductAlias + ": NO LICENSE", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return ret;
        }
    }
}
