using System;
using System.IO;
using System.Linq;
using System.Text;
using PAConfigModel.Models;
using PAConfigModel.Services;
using Xunit;

namespace PAConfig.Tests.Model
{
    /// <summary>
    /// The licence check as the settings screen calls it: LoadLicenseFile with line 2 of
    /// selrevel.pub, or the empty key when that file is missing or short. The issuer's key is not
    /// here and no test makes a key pair or a licence the check accepts, so these show refusals.
    /// </summary>
    public class LicenseTests
    {
        private const string Json = "{\"version\":\"1\",\"date\":\"2024-01-01\",\"CustomerID\":\"c7\",\"feature\":{\"avc\":2,\"stations\":10}}";
        private static readonly byte[] KeyNumber = { 1, 2, 3, 4, 5, 6, 7, 8 };

        /// <summary>Line 2 of a selrevel.pub in form; its 32 key bytes are filler, no key pair's.</summary>
        private static readonly string PublicKey =
            Convert.ToBase64String(Encoding.ASCII.GetBytes("Ed").Concat(KeyNumber).Concat(Enumerable.Repeat((byte)7, 32)).ToArray());

        private static string WriteFile(string text)
        {
            var file = Path.Combine(ModelTestSetup.NewFolder(), "license.lic");
            File.WriteAllText(file, text);
            return file;
        }

        private static Tuple<LicenseFileItem, Exception> Load(string file, string publicKey)
        {
            Tuple<LicenseFileItem, Exception> result = null;
            new LicenseFileService().LoadLicenseFile(file, publicKey, (item, error) => result = Tuple.Create(item, error));
            return result;
        }

        [Fact]
        public void NoKey_NotASignedLicence_OrASignatureNoKeyMade_IsRefused()
        {
            // Random bytes in the signature position of a licence file.
            var signature = new byte[64];
            new Random(17).NextBytes(signature);
            var licence = WriteFile("untrusted comment: test licence\n" +
                Convert.ToBase64String(Encoding.ASCII.GetBytes("Ed").Concat(KeyNumber).Concat(signature).ToArray()) + "\n" + Json);

            var noKey = Load(licence, "");
            var notSigned = Load(WriteFile(Json), PublicKey);
            var unsigned = Load(licence, PublicKey);

            foreach (var result in new[] { noKey, notSigned, unsigned })
            {
                Assert.False(result.Item1.IsValidLicenseFile);
                Assert.Empty(result.Item1.LicenseFeatures);
                Assert.NotNull(result.Item2);
            }
            Assert.Equal("pubKey", ((ArgumentNullException)noKey.Item2).ParamName);
            Assert.Equal("Invalid Signature", unsigned.Item2.Message);
        }
    }
}
