/*
 * Supplies a license without reading any file: LoadLicenseFile ignores the path and key and calls
 * back at once with a fixed item marked valid, three features and no exception.
 */
using System;
using System.Collections.Generic;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;

namespace PAConfigModel.Services
{
    /// <seealso cref="PAConfigModel.Interfaces.ILicenseFileService" />
    public class DesignLicenseFileService : ILicenseFileService
    {
        /// <summary>
        /// Loads the license file.
        /// </summary>
        /// <param name="licenseFilePath">The license file path.</param>
        /// <param name="pubKey">The public key.</param>
        /// <param name="callback">The callback.</param>
        public void LoadLicenseFile(string licenseFilePath, string pubKey, Action<LicenseFileItem, Exception> callback)
        {
            // Every field is filled with literal text, so consumers see a complete valid license;
            // the feature list is created here so the Add calls below have a list to append to.
            var design = new LicenseFileItem
            {
                IsValidLicenseFile = true,
                Signature = "/xH4FSJMD3sVh8ElhgLGP8mMvG+w5Q+jcibi5r16EA7mdy29aw38PoTgpL/ABk1K+nmYLNOdh3jThXTguRy0Cg==",
                Version = "0.1",
                Date = "1970-01-01_00:00:01",
                CustomerId = "007",
                PartnerId = "MI-6",
                ServerMac = "00:13:cb:20:00:01",
                EmtId = "12345678-1234-1234-1234-123456789ABC",
                LicenseFeatures = new List<LicenseFeature>()
            };
            // Features are added in order with quantities 1, 2 and 3, and their descriptions are
            // set directly rather than looked up.
            design.LicenseFeatures.Add(new LicenseFeature
            {
                Feature = "feature_1",
                Description = "Feature 1",
                Quantity = 1
            });
            design.LicenseFeatures.Add(new LicenseFeature
            {
                Feature = "whatever_2",
                Description = "Whatever",
                Quantity = 2
            });
            design.LicenseFeatures.Add(new LicenseFeature
            {
                Feature = "license_3",
                Description = "License 3",
                Quantity = 3
            });

            // The callback runs synchronously, before the method returns.
            callback(design, null);
        }
    }
}
