/*
 * Forwards a request to release all licenses for the given application name to
 * GarvarenQlmLicensing.ReleaseAllLicenses.
 */
using GARVAREN.Common;

namespace GARVAREN
{
    public class Application : ApplicationInterface
    {
        public void ReleaseAllLicenses(string applicationName)
        {
            Soraco.GarvarenQlmLicensing.ReleaseAllLicenses(applicationName);
        }
    }
}
