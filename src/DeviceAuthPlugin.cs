/*
 * Exposes device-authentication operations as WinRT async calls. DeviceAuthBridge runs each
 * request on a thread-pool task and turns the result of the matching WLDeviceAuthManager call into
 * a PluginResult2, or into ERROR with a message when the call throws. The manager keeps one RSA
 * key pair, encrypted with CredentialCrypto, under the publicKey and privateKey entries of the
 * app's local settings. It also keeps one certificate string per alias derived from the
 * provisioning entity. signDeviceAuth reads both the key and the certificate, so signCsr (which
 * creates the pair) and saveCertificate must run before it, and clearDeviceCertCredentials removes
 * both so the cycle can start over.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Windows.Storage;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Security.Cryptography.Core;
using Windows.Security.Cryptography;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.Foundation.Collections;
using Newtonsoft.Json.Linq;

namespace WLWin8Native
{
    public sealed class DeviceAuthBridge
    {
        static private int RSA_KEY_SIZE = 2048;

        /// <summary>
        /// Resolves with OK and an empty message without reading or changing any state; the
        /// cancellation token that AsyncInfo.Run supplies is passed on to Task.Run.
        /// </summary>
        public static IAsyncOperation<PluginResult2> init()
        {
            Func<System.Threading.CancellationToken, Task<PluginResult2>> taskProvider = (token) =>
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return new PluginResult2(Status2.OK, "");
                    }
                    catch (Exception)
                    {
                       return new PluginResult2(Status2.ERROR);
                    }
                }, token);
            };

            return AsyncInfo.Run(taskProvider);
        }

        /// <summary>
        /// When isProvisioningEnabled parses as false, payloadJSON comes back unsigned; otherwise
        /// the manager signs it with the stored private key and puts the stored certificate in the
        /// header.
        /// </summary>
        public static IAsyncOperation<PluginResult2> signDeviceAuth([In] String payloadJSON, [In] String provisioningEntity, [In] String isProvisioningEnabled)
        {
            return AsyncInfo.Run((token) =>
            {
                return Task.Run(() =>
                {
                    try
                    {
                        // Convert.ToBoolean accepts "true" or "false" in any letter case and gives
                        // false for null; any other text throws FormatException, which the catch
                        // below turns into ERROR.
                        bool isDeviceAuthProvisioningEnabled = Convert.ToBoolean(isProvisioningEnabled);
                        String signedDeviceAuthString = WLDeviceAuthManager.getInstance().signDeviceAuth(payloadJSON, provisioningEntity, isDeviceAuthProvisioningEnabled);
                        return new PluginResult2(Status2.OK, signedDeviceAuthString);
                    }
                    catch (Exception ex)
                    {
                        WLUtils.LOG("Authentication with IBM MobileFirst Platform server failed, because device provisioning is unable to sign with current certificate with ", ex);
                        // Callers get the fixed text "result:error", not the exception message.
                        return new PluginResult2(Status2.ERROR, "result:error");
                    }
                }, token);
            });
        }

        /// <summary>
        /// csrData must be JSON object text; it becomes the payload of the signed request.
        /// </summary>
        public static IAsyncOperation<PluginResult2> signCsr([In] String csrData, [In] String provisioningEntity)
        {
            return AsyncInfo.Run((token) =>
            {
                return Task.Run(() =>
                {
                    try
                    {
                        // JObject.Parse throws on malformed or non-object JSON, and that ends in
                        // the ERROR result carrying ex.Message.
                        JObject challenges = JObject.Parse(csrData);

                        //if public & private keys are exists then we don't have to generate it because we already have certificate for that
                        if (!localSettings.Values.ContainsKey(PUBLIC_KEY) && !localSettings.Values.ContainsKey(PRIVATE_KEY))
                        {
                            // Creates and stores a new pair under publicKey and privateKey, the
                            // same entry names the manager reads, with RSA_KEY_SIZE of 2048 bits.
                            WLDeviceAuthManager.getInstance().generateKeyPair(provisioningEntity, RSA_KEY_SIZE);
                        }
                        String csrString = WLDeviceAuthManager.getInstance().signCsr(challenges, provisioningEntity);

                        return new PluginResult2(Status2.OK, csrString);
                    }
                    catch (Exception ex)
                    {
                        WLUtils.LOG("Authentication with Work light server failed, because device provisioning is unable sign CSR with ", ex);
                        // Unlike the other bridge methods, the error result here carries the
                        // exception message.
                        return new PluginResult2(Status2.ERROR, ex.Message);
                    }
                }, token);
            });
        }

        public static IAsyncOperation<PluginResult2> saveCertificate([In] String provisioningEntity, [In] String certString, [In] String realm)
        {
            return AsyncInfo.Run((token) =>
            {
                return Task.Run(() =>
                {
                    try
                    {
                        WLDeviceAuthManager.getInstance().saveCertificate(provisioningEntity, certString, realm);
                        return new PluginResult2(Status2.OK);
                    }
                    catch (Exception ex)
                    {
                        WLUtils.LOG("Authentication with IBM MobileFirst Platform server failed, because device provisioning is unable to save required certificate with ", ex);
                        return new PluginResult2(Status2.ERROR, "result:error");
                    }
                }, token);
            });
        }

        public static IAsyncOperation<PluginResult2> isCertificateExists([In] String provisioningEntity)
        {
            return AsyncInfo.Run((token) =>
            {
                return Task.Run(() =>
                {
                    try
                    {
                        // bool.ToString gives "True" or "False", which is lowercased so the caller
                        // receives "true" or "false".
                        String isCertificateExists = WLDeviceAuthManager.getInstance().isCertificateExists(provisioningEntity).ToString().ToLower();
                        return new PluginResult2(Status2.OK, isCertificateExists);
                    }
                    catch (Exception ex)
                    {
                        WLUtils.LOG("Failed to determine the existence of certificate for device authentication with ", ex);
                        return new PluginResult2(Status2.ERROR, "result:error");
                    }
                }, token);
            });
        }

        /// <summary>
        /// Reports OK even when nothing was stored; an exception gives "result:error" and is not
        /// logged.
        /// </summary>
        public static IAsyncOperation<PluginResult2> clearDeviceCertCredentials([In] String provisioningEntity)
        {
            return AsyncInfo.Run((token) =>
            {
                return Task.Run(() =>
                {
                    try
                    {
                        WLDeviceAuthManager.getInstance().clearDeviceCertCredentials(provisioningEntity);
                        return new PluginResult2(Status2.OK, "");
                    }
                    catch (Exception)
                    {
                        return new PluginResult2(Status2.ERROR, "result:error");
                    }
                }, token);
            });
        }

        /// <summary>
        /// These match the key names in WLDeviceAuthManager, so the existence check in signCsr sees
        /// the entries that generateKeyPair writes.
        /// </summary>
        protected static readonly String PUBLIC_KEY = "publicKey";
        protected static readonly String PRIVATE_KEY = "privateKey";
        protected static ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;

    }

    /// <summary>
    /// Holds the key material and certificates and builds the signed strings; all of its data lives
    /// in the app's local settings rather than in fields.
    /// </summary>
    internal class WLDeviceAuthManager
    {
        /// <summary>
        /// Created by getInstance on first use and reused by every bridge call.
        /// </summary>
        private static WLDeviceAuthManager instance;

        protected static readonly String ALG = "alg";
        protected static readonly String JPK = "jpk";
        protected static readonly String X5C = "x5c";
        protected static readonly String MOD = "mod";
        protected static readonly String EXP = "exp";
        protected static readonly String RSA = "RSA";

        protected static readonly String PUBLIC_KEY = "publicKey";
        protected static readonly String PRIVATE_KEY = "privateKey";
        protected ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;

        /// <summary>
        /// Returns header.payload.signature, each part URL-safe Base64. The RS256 header carries
        /// the public key as a jpk object holding alg, mod and exp, so the request names its key
        /// without any certificate.
        /// </summary>
        public String signCsr(JObject csrJson, String provisioningEntity)
        {
            try
            {
                UTF8Encoding encoding = new UTF8Encoding();
                String payLoad = "";
                JObject header = new JObject();
                header.Add(ALG, "RS256");

                JObject jwpk = new JObject();
                getAlias(provisioningEntity);
                jwpk.Add(ALG, RSA);
                // Decrypts the stored public key and splits it into modulus and exponent strings.
                JObject modulusAndExponent = WLUtils.getModulusAndExponent(getPublicKey());
                // Only + and / are swapped, and any = padding is kept: for example "ab+/=" becomes
                // "ab-_=".
                String modulusStr = getUrlSafeBase64String(modulusAndExponent["modulus"].ToString());
                String exponentStr = getUrlSafeBase64String(modulusAndExponent["exponent"].ToString());
                jwpk.Add(MOD, modulusStr);
                jwpk.Add(EXP, exponentStr);
                header.Add(JPK, jwpk);
                payLoad = header.ToString();
                String payLoadString = csrJson.ToString();
                // The signed input is the two encoded parts joined by a dot, as in the JWS compact
                // form.
                String jsonPayLoad = Base64.encodeUrlSafe(encoding.GetBytes(payLoad)) + "."
                        + Base64.encodeUrlSafe(encoding.GetBytes(payLoadString));

                String signature = null;
                // Signs the UTF-8 bytes of that string with RSA PKCS#1 v1.5 over SHA-256.
                IBuffer signatureBuf = signCsrData(jsonPayLoad, getPrivateKey());

                byte[] signatureBytes;
                CryptographicBuffer.CopyToByteArray(signatureBuf, out signatureBytes);

                signature = Base64.encodeUrlSafe(signatureBytes);

                String assertion = jsonPayLoad + "." + signature;
                return assertion;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Maps standard Base64 to the URL-safe alphabet without stripping padding.
        /// </summary>
        private String getUrlSafeBase64String(String data)
        {
            return data.Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// The private key blob is imported in the default format, the same default that Export
        /// uses in generateKeyPair.
        /// </summary>
        protected IBuffer signCsrData(String csrJSONData, IBuffer privateKey)
        {
            IBuffer buffer = CryptographicBuffer.ConvertStringToBinary(csrJSONData, BinaryStringEncoding.Utf8);
            AsymmetricKeyAlgorithmProvider objAlgorithm = AsymmetricKeyAlgorithmProvider.OpenAlgorithm(AsymmetricAlgorithmNames.RsaSignPkcs1Sha256);
            CryptographicKey objKey = objAlgorithm.ImportKeyPair(privateKey);
            return CryptographicEngine.Sign(objKey, buffer);
        }

        /// <summary>
        /// Creates a new RSA pair, Base64-encodes the private blob and the public key, encrypts
        /// each with CredentialCrypto and adds both to local settings.
        /// </summary>
        public void generateKeyPair(String provisioningEntity, int rsaKeySize)
        {
            AsymmetricKeyAlgorithmProvider asymmetricAlgorithmProvider = AsymmetricKeyAlgorithmProvider.OpenAlgorithm(AsymmetricAlgorithmNames.RsaSignPkcs1Sha256);
            // The size is raised to at least 2048 bits: 1024 gives 2048, while 4096 stays 4096.
            CryptographicKey keyPair = asymmetricAlgorithmProvider.CreateKeyPair((uint)Math.Max(rsaKeySize, 2048));
            String privateKey = CryptographicBuffer.EncodeToBase64String(keyPair.Export());
            String publicKey = CryptographicBuffer.EncodeToBase64String(keyPair.ExportPublicKey());
            String encryptedPrivateKey = CredentialCrypto.Encrypt(privateKey, WLConsts.PASSWORD);
            String encryptedPublicKey = CredentialCrypto.Encrypt(publicKey, WLConsts.PASSWORD);
            storeInAppSetting(PUBLIC_KEY, encryptedPublicKey);
            storeInAppSetting(PRIVATE_KEY, encryptedPrivateKey);

        }

        private void storeInAppSetting(String name, String value)
        {
            localSettings.Values.Add(name, value);
        }
        private String getFromAppSetting(String name)
        {
            return (String)localSettings.Values[name];
        }

        /// <summary>
        /// Reverses what generateKeyPair stored: it reads the encrypted text, decrypts it with the
        /// same password constant and decodes the Base64 back into a key blob.
        /// </summary>
        protected IBuffer getPrivateKey()
        {
            String storedPrivateKey = getFromAppSetting(PRIVATE_KEY);

            String decryptedPrivkey = CredentialCrypto.Decrypt(storedPrivateKey, WLConsts.PASSWORD);

            IBuffer privateKeyToUse = CryptographicBuffer.DecodeFromBase64String(decryptedPrivkey);



            return privateKeyToUse;
        }

        protected IBuffer getPublicKey()
        {
            String storedPublicKey = getFromAppSetting(PUBLIC_KEY);
            String decryptedPubkey = CredentialCrypto.Decrypt(storedPublicKey, WLConsts.PASSWORD);
            IBuffer publicKeyToUse = CryptographicBuffer.DecodeFromBase64String(decryptedPubkey);
            return publicKeyToUse;
        }





        /// <summary>
        /// Keeps the first certificate stored for an alias; a later call with a different
        /// certString leaves the old one in place and still logs that a certificate was saved.
        /// </summary>
        public void saveCertificate(String provisioningEntity, String certString, String realm)
        {
            try
            {
                String alias = getAlias(provisioningEntity);
                if (!localSettings.Values.ContainsKey(alias))
                {
                    storeInAppSetting(alias, certString);
                }
                WLUtils.LOG("Certificate saved.");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same as the public overload, but it takes the certificate as UTF-8 bytes and decodes
        /// them first.
        /// </summary>
        private void saveCertificate(String provisioningEntity, byte[] certData, String realm)
        {
            String alias = getAlias(provisioningEntity);
            String certString = System.Text.Encoding.UTF8.GetString(certData, 0, certData.Length);
            if (!localSettings.Values.ContainsKey(alias))
            {
                storeInAppSetting(alias, certString);
            }
            WLUtils.LOG("Certificate saved.");
        }



        /// <summary>
        /// True when a certificate entry exists for the alias; the key pair entries are not
        /// checked.
        /// </summary>
        public bool isCertificateExists(String provisioningEntity)
        {
            try
            {
                if (localSettings.Values.ContainsKey(getAlias(provisioningEntity)))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                WLUtils.LOG("Failed to determine the existence of certificate for device authentication with ");
                throw;
            }
        }

        /// <summary>
        /// The certificate is removed per alias, but the key pair only when both entries exist. The
        /// pair is stored under fixed names, so clearing any one entity also removes the key that
        /// other entities use.
        /// </summary>
        public void clearDeviceCertCredentials(String provisioningEntity)
        {
            try
            {
                if (localSettings.Values.ContainsKey(getAlias(provisioningEntity)))
                {
                    localSettings.Values.Remove(getAlias(provisioningEntity));
                }

                if (localSettings.Values.ContainsKey(PUBLIC_KEY) && localSettings.Values.ContainsKey(PRIVATE_KEY))
                {
                    localSettings.Values.Remove(PUBLIC_KEY);
                    localSettings.Values.Remove(PRIVATE_KEY);
                }

            }
            catch
            {
                throw;
            }
        }


        public static WLDeviceAuthManager getInstance()
        {
            if (instance == null)
            {
                instance = new WLDeviceAuthManager();
            }

            return instance;
        }

        /// <summary>
        /// Maps "application" to "app" plus the configured app id, so an id of "demo" gives
        /// "appdemo"; any other entity is its own alias. A null entity throws
        /// NullReferenceException.
        /// </summary>
        protected String getAlias(String provisioningEntity)
        {
            if (provisioningEntity.Equals("application"))
            {
                return "app" + WLConfig.getWLConfig().getAppId();
            }
            return provisioningEntity;
        }

        /// <summary>
        /// With provisioning on, the result is header.payload.signature with an RS256 header that
        /// holds the stored certificate as x5c, so both that certificate and the private key must
        /// already be stored.
        /// </summary>
        public String signDeviceAuth(String payloadJSON, String provisioningEntity, bool isProvisioningEnabled)
        {
            try
            {
                UTF8Encoding encoding = new UTF8Encoding();

                if (isProvisioningEnabled)
                {

                    String payLoad = "";
                    JObject header = new JObject();
                    header.Add(ALG, "RS256");
                    String alias = getAlias(provisioningEntity);
                    // The certificate string goes into the header exactly as it was stored.
                    header.Add(X5C, localSettings.Values[alias].ToString());
                    payLoad = header.ToString();
                    String jsonPayLoad = Base64.encodeUrlSafe(encoding.GetBytes(payLoad)) + "."
                            + Base64.encodeUrlSafe(encoding.GetBytes(payloadJSON));

                    String signature = "";
                    IBuffer signatureBuf = signCsrData(jsonPayLoad, getPrivateKey());

                    byte[] signatureBytes;
                    CryptographicBuffer.CopyToByteArray(signatureBuf, out signatureBytes);

                    signature = Base64.encodeUrlSafe(signatureBytes);

                    String assertion = jsonPayLoad + "." + signature;
                    return assertion;
                }
                else
                {
                    // With provisioning off, the payload is returned unchanged and unsigned.
                    return payloadJSON;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
