/*
 * Checks the device-authentication bridge end to end. provision clears the entity and has signCsr
 * produce a JWS whose header carries the new public key as jpk mod and exp. It verifies that
 * signature and the challenge claim, then saves a certificate. signDeviceAuth with "true" must put
 * that certificate in the x5c header and sign with the same key; with "false" it hands the payload
 * back as given, and any other flag fails. Clearing must remove the certificate, so a later
 * provisioning brings a different modulus.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WLWin8Native;
using Xunit;

namespace WLWin8Native.Tests
{
    public class DeviceAuthTests
    {
        private const String ENTITY = "application";
        private const String CERTIFICATE = "MIIBdeviceCertificate";

        /// <summary>
        /// Turns base64url into plain base64 and pads it to a multiple of four: a 6-character
        /// segment gets (4 - 2) % 4 = 2 '=' characters, an 8-character one gets (4 - 0) % 4 = 0.
        /// </summary>
        private static byte[] fromBase64Url(String text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }

        private static JObject part(String jws, int index)
        {
            return JObject.Parse(Encoding.UTF8.GetString(fromBase64Url(jws.Split('.')[index])));
        }

        /// <summary>
        /// The signed bytes are the first two segments joined by '.', checked as RSA PKCS#1 v1.5
        /// over SHA-256.
        /// </summary>
        private static bool verifies(String jws, RSAParameters key)
        {
            String[] parts = jws.Split('.');
            using (RSA rsa = RSA.Create(key))
            {
                return rsa.VerifyData(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]), fromBase64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        // Signs a CSR with a new key pair and gives the public key that its header carries.
        private static async Task<RSAParameters> provision()
        {
            // Starts from no stored credentials for the entity, whichever test ran before.
            await DeviceAuthBridge.clearDeviceCertCredentials(ENTITY);
            String csr = (String)(await DeviceAuthBridge.signCsr("{\"challenge\":\"c1\"}", ENTITY)).message;
            JObject jpk = (JObject)part(csr, 0)["jpk"];
            RSAParameters key = new RSAParameters { Modulus = fromBase64Url((String)jpk["mod"]), Exponent = fromBase64Url((String)jpk["exp"]) };

            Assert.True(verifies(csr, key));
            Assert.Equal("c1", (String)part(csr, 1)["challenge"]);
            Assert.Equal(Status2.OK, (await DeviceAuthBridge.saveCertificate(ENTITY, CERTIFICATE, "realm")).status);
            return key;
        }

        [Fact]
        public async Task provisioningSignsTheCsrAndTheDeviceAuthPayloadWithOneKey()
        {
            Assert.Equal(Status2.OK, (await DeviceAuthBridge.init()).status);
            RSAParameters key = await provision();
            Assert.Equal("true", (await DeviceAuthBridge.isCertificateExists(ENTITY)).message);

            String signed = (String)(await DeviceAuthBridge.signDeviceAuth("{\"a\":1}", ENTITY, "true")).message;
            Assert.Equal(CERTIFICATE, (String)part(signed, 0)["x5c"]);
            Assert.Equal(1, (int)part(signed, 1)["a"]);
            Assert.True(verifies(signed, key));
        }

        [Fact]
        public async Task signDeviceAuthFollowsItsFlagAndClearingTakesTheKeyAway()
        {
            RSAParameters key = await provision();

            Assert.Equal("{\"a\":1}", (await DeviceAuthBridge.signDeviceAuth("{\"a\":1}", ENTITY, "false")).message);
            PluginResult2 notBoolean = await DeviceAuthBridge.signDeviceAuth("{\"a\":1}", ENTITY, "maybe");
            Assert.Equal(Status2.ERROR, notBoolean.status);
            Assert.Equal("result:error", notBoolean.message);

            await DeviceAuthBridge.clearDeviceCertCredentials(ENTITY);
            Assert.Equal("false", (await DeviceAuthBridge.isCertificateExists(ENTITY)).message);
            // A fresh provisioning after clearing must bring a new modulus, which shows the old
            // key pair was removed and not reused.
            Assert.NotEqual(key.Modulus, (await provision()).Modulus);
        }
    }
}
