/*
 * Loads a signed license file: VsLicenseParser splits the text into a JSON payload and a Base64
 * signature, the signature is verified against the payload with a key cut from the Base64 public
 * key, and only then is the JSON read into a LicenseFileItem whose features come from
 * LicenseItemConverter. Results and errors both go to the callback, whose exception argument is
 * null on success.
 */
using System;
using Gurock.SmartInspect;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PACommon;
using PAConfigModel.Interfaces;
using PAConfigModel.Models;
using PAConfigData;
using Sodium;
using System.IO;
using System.Linq;
using System.Text;

namespace PAConfigModel.Services
{
    /// <seealso cref="PAConfigModel.Interfaces.ILicenseFileService" />
    public class LicenseFileService : ILicenseFileService
    {
        /// <summary>
        /// Loads the license file.
        /// </summary>
        /// <param name="licenseFilePath">The license file path.</param>
        /// <param name="pubKey">The public key.</param>
        /// <param name="callback">The callback.</param>
        /// <exception cref="ArgumentNullException">
        /// Invalid License File Path
        /// or
        /// Invalid Public Key value
        /// </exception>
        public void LoadLicenseFile(string licenseFilePath, string pubKey, Action<LicenseFileItem, Exception> callback)
        {
            // Starts invalid with an empty feature list, so early failures still hand the callback
            // a non-null item.
            var re = new LicenseFileItem { IsValidLicenseFile = false, LicenseFeatures = new System.Collections.Generic.List<LicenseFeature>() };
            if (string.IsNullOrEmpty(licenseFilePath))
            {
                callback(re, new ArgumentNullException(nameof(licenseFilePath), "Invalid License File Path"));
                return;
            }
            if (string.IsNullOrEmpty(pubKey))
            {
                callback(re, new ArgumentNullException(nameof(pubKey), "Invalid Public Key value"));
                return;
            }
            try
            {
                string content = File.ReadAllText(licenseFilePath, Encoding.UTF8);
                using (var parser = new VsLicenseParser())
                {
                    var tokens = parser.ParseLicense(content);
                    // At least two tokens are needed: the first is the signed JSON text, the
                    // second its signature.
                    if (tokens != null && tokens.Count() < 2)
                    {
                        callback(re, new InvalidOperationException("Error in parsing license file"));
                        return;
                    }

                    string json = tokens?[0].ToString();
                    re.Signature = (tokens?[1])?.ToString() ?? "";

                    var signature = Convert.FromBase64String(re.Signature);
                    var key = Convert.FromBase64String(pubKey);
                    // Only bytes 10 through 41 of the decoded key are used, copied to
                    // authKey[0..31]; a decoded key shorter than 42 bytes throws and ends in the
                    // catch block.
                    var authKey = new byte[32];
                    foreach (int i in Enumerable.Range(10, 32))
                    {
                        authKey[i - 10] = key[i];
                    }

                    // Verification covers the UTF-8 bytes of the JSON text exactly as parsed, so
                    // any change to that text, even whitespace, fails the check.
                    if (PublicKeyAuth.VerifyDetached(signature, Encoding.UTF8.GetBytes(json), authKey))
                    {
                        re.IsValidLicenseFile = true;
                        JObject jsonObj = JObject.Parse(json);
                        // Keys are matched as written, e.g. "server-MAC"; a missing key leaves the
                        // field null, and a non-string value such as an array is stored as its
                        // JSON text.
                        re.Version = jsonObj["version"] != null ? ((object)jsonObj["version"]).ToString() : null;
                        re.Date = jsonObj["date"] != null ? ((object)jsonObj["date"]).ToString() : null;
                        re.CustomerId = jsonObj["CustomerID"] != null ? ((object)jsonObj["CustomerID"]).ToString() : null;
                        re.PartnerId = jsonObj["PartnerID"] != null ? ((object)jsonObj["PartnerID"]).ToString() : null;
                        re.ServerMac = jsonObj["server-MAC"] != null ? ((object)jsonObj["server-MAC"]).ToString() : null;
                        re.EmtId = jsonObj["emtIDs"] != null ? ((object)jsonObj["emtIDs"]).ToString() : null;

                        // Each child of "feature" is a name and quantity pair; the converter
                        // turns, for example, "x": 2 into Feature "x" with Quantity 2.
                        var items = jsonObj["feature"].Children().ToList();
                        var localSerializer = new JsonSerializer();
                        localSerializer.Converters.Add(new LicenseItemConverter());
                        foreach (JToken item in items)
                        {
                            var li = item.ToObject<LicenseFeature>(localSerializer);
                            re.LicenseFeatures.Add(li);
                        }
                        callback(re, null);
                    }
                    else
                    {
                        callback(re, new InvalidOperationException("Invalid Signature"));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading, decoding, verifying or parsing is logged and passed
                // on with whatever the item holds so far.
                SiAuto.Main.LogException(ex);
                callback(re, ex);
            }
        }
    }
}
