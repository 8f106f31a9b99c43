using System;
using PAConfigModel.Models;

namespace PAConfigModel.Interfaces
{
    /// <summary>
    /// Interface for the license file service.
    /// </summary>
    public interface ILicenseFileService
    {
        /// <summary>
        /// Loads and extracts data from the license file.
        /// </summary>
        /// <param name="licenseFilePath"></param>
        /// <param name="pubKey"></param>
        /// <returns></returns>
        void LoadLicenseFile(string licenseFilePath, string pubKey, Action<LicenseFileItem, Exception> callback);
    }
}
