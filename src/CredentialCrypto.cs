/*
 * Encrypts the credentials that the app keeps in its settings: AES-CBC with PKCS#7 padding, the key
 * the SHA-256 of the password, a random 16-byte IV stored before the cipher text, all in base64.
 */
using System;
using System.Linq;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace WLWin8Native
{
    class CredentialCrypto
    {
        /// <summary>
        /// Sixteen bytes is one AES block; Encrypt writes the IV at the front and Decrypt splits
        /// the stored bytes at this same offset, so both methods must agree on it.
        /// </summary>
        private const int IV_LENGTH = 16;

        public static String Encrypt(String text, String password)
        {
            IBuffer iv = CryptographicBuffer.GenerateRandom(IV_LENGTH);
            IBuffer plain = CryptographicBuffer.ConvertStringToBinary(text, BinaryStringEncoding.Utf8);
            byte[] ivBytes, cipherBytes;
            CryptographicBuffer.CopyToByteArray(iv, out ivBytes);
            CryptographicBuffer.CopyToByteArray(CryptographicEngine.Encrypt(createKey(password), plain, iv), out cipherBytes);
            // The layout is IV, then cipher text: an 11-byte text pads to one 16-byte block, which
            // gives 32 bytes and 44 base64 characters.
            return Convert.ToBase64String(ivBytes.Concat(cipherBytes).ToArray());
        }

        public static String Decrypt(String encrypted, String password)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            // Input shorter than 16 bytes makes this range throw. The key is derived from the
            // password again, so only the password that Encrypt used gives back the text.
            IBuffer iv = CryptographicBuffer.CreateFromByteArray(data[..IV_LENGTH]);
            IBuffer cipher = CryptographicBuffer.CreateFromByteArray(data[IV_LENGTH..]);
            return CryptographicBuffer.ConvertBinaryToString(BinaryStringEncoding.Utf8, CryptographicEngine.Decrypt(createKey(password), cipher, iv));
        }

        private static CryptographicKey createKey(String password)
        {
            // A SHA-256 digest is always 32 bytes, so the key is AES-256 for any password.
            IBuffer keyMaterial = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Sha256).HashData(CryptographicBuffer.ConvertStringToBinary(password, BinaryStringEncoding.Utf8));
            return SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithmNames.AesCbcPkcs7).CreateSymmetricKey(keyMaterial);
        }
    }
}
