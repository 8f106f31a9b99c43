using System;
using System.IO;
using System.Linq;
using System.Text;
using PAConfigModel.Models;
using PAConfigModel.Services;
using Sodium;
using Xunit;

namespace PAConfig.Tests.Model
{
    /// <summary>
    /// Each test makes its own key pair and signs its own licence text; no product key is used.
    /// </summary>
    public class LicenseTests
    {
        private const string Json = "{\"version\":\"1\",\"date\":\"2024-01-01\",\"CustomerID\":\"c7\",\"feature\":{\"avc\":2,\"stations\":10}}";
        private static readonly byte[] KeyNumber = { 1, 2, 3, 4, 5, 6, 7, 8 };

        private static string PublicKey(KeyPair keys)
        {
            return Convert.ToBase64String(Encoding.ASCII.GetBytes("Ed").Concat(KeyNumber).Concat(keys.PublicKey).ToArray());
        }

        private static string WriteLicense(KeyPair keys, string json)
        {
            var signature = PublicKeyAuth.SignDetached(Encoding.UTF8.GetBytes(Json), keys.PrivateKey);
            var file = Path.Combine(ModelTestSetup.NewFolder(), "license.lic");
            File.WriteAllText(file, "untrusted comment: test licence\n" +
                Convert.ToBase64String(Encoding.ASCII.GetBytes("Ed").Concat(KeyNumber).Concat(signature).ToArray()) + "\n" + json);
            return file;
        }

        private static Tuple<LicenseFileItem, Exception> Load(string file, string publicKey)
        {
            Tuple<LicenseFileItem, Exception> result = null;
            new LicenseFileService().LoadLicenseFile(file, publicKey, (item, error) => result = Tuple.Create(item, error));
            return result;
        }

        [Fact]
        public void SignedLicense_IsValid_AndListsItsFeatures()
        {
            var keys = PublicKeyAuth.GenerateKeyPair();

            var result = Load(WriteLicense(keys, Json), PublicKey(keys));

            Assert.Null(result.Item2);
            Assert.True(result.Item1.IsValidLicenseFile);
            Assert.Equal("c7", result.Item1.CustomerId);
            Assert.Equal(new[] { "avc:2:Automatic Volume Control", "stations:10:IP Stations" },
                result.Item1.LicenseFeatures.Select(f => f.Feature + ":" + f.Quantity + ":" + f.Description));
        }

        [Fact]
        public void TamperedLicense_OrOtherKey_OrNoKey_IsRefused()
        {
            var keys = PublicKeyAuth.GenerateKeyPair();

            var tampered = Load(WriteLicense(keys, Json.Replace("\"stations\":10", "\"stations\":99")), PublicKey(keys));
            var otherKey = Load(WriteLicense(keys, Json), PublicKey(PublicKeyAuth.GenerateKeyPair()));
            var noKey = Load(WriteLicense(keys, Json), "");

            foreach (var result in new[] { tampered, otherKey, noKey })
            {
                Assert.False(result.Item1.IsValidLicenseFile);
                Assert.Empty(result.Item1.LicenseFeatures);
                Assert.NotNull(result.Item2);
            }
            Assert.Equal("Invalid Signature", tampered.Item2.Message);
        }
    }
}
