/*
 * Holds a license key as a compile-time string constant.
 */
namespace SolsaVel.Core.Constants
{
    public static class LicenseKeys
    {
        public const string WwLicense = "YOUR_WW_CAD_LICENSE_KEY";
       
    }
}
