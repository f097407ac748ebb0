/*
 * Reads the license file named in the server settings once, on first use, and answers feature
 * checks from its enabled features. ResetLicenseInfo swaps in a fresh lazy loader, so the next
 * access reads the file again.
 */
using PrivaVia.F2;
using PrivaVia.F2.License;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Cabinet.Server.Server.License
{
    public class LicenseService : ILicenseService
    {        
        private static System.Lazy<LicenseInformation> licenseInformation = new System.Lazy<LicenseInformation>(ReadLicenseInformationFromFile);

        private static LicenseInformation ReadLicenseInformationFromFile()
        {
            var filePath = FileUtils.MapPathToBaseDir(F2GeneralServerAppSettings.LicenseFilePath.Value);
            // An empty mapped path yields default license information and no file is read.
            if (string.IsNullOrEmpty(filePath))
                return new LicenseInformation();

            var fileHandler = new F2LicenseFileHandler();
            return fileHandler.ReadFromFile(filePath);
        }

        public LicenseInformation LicenseInformation => licenseInformation.Value;
        
        public bool IsEnabledInLicense(string feature) => LicenseInformation.EnabledFeatures.Contains(feature);
        public void ResetLicenseInfo() => licenseInformation = new Lazy<LicenseInformation>(ReadLicenseInformationFromFile);
        
    }
}
