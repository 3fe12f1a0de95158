/*
 * Stand-in for the Windows Runtime's Windows.Security.Cryptography and its Core namespace: buffers,
 * random bytes, RSA key pairs and PKCS#1 v1.5 SHA-256 signatures, AES-CBC with PKCS#7 padding and
 * SHA-256, each done by .NET's System.Security.Cryptography. A key pair leaves and enters as a
 * PKCS#8 PrivateKeyInfo, a public key leaves as an X.509 SubjectPublicKeyInfo.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage.Streams;
using StreamBuffer = Windows.Storage.Streams.Buffer;

namespace Windows.Security.Cryptography
{
    /// <summary>
    /// Only Utf8 exists here, and the encoding arguments of ConvertStringToBinary and
    /// ConvertBinaryToString are ignored in favour of UTF-8. The Windows Runtime also offers and
    /// honours Utf16LE and Utf16BE.
    /// </summary>
    public enum BinaryStringEncoding { Utf8 = 0 }

    public static class CryptographicBuffer
    {
        internal static byte[] bytesOf(IBuffer buffer)
        {
            return ((StreamBuffer)buffer).data;
        }

        public static IBuffer CreateFromByteArray(byte[] value)
        {
            return new StreamBuffer((byte[])value.Clone());
        }

        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            value = (byte[])bytesOf(buffer).Clone();
        }

        public static IBuffer GenerateRandom(uint length)
        {
            return new StreamBuffer(RandomNumberGenerator.GetBytes((int)length));
        }

        public static IBuffer DecodeFromBase64String(string value)
        {
            return new StreamBuffer(Convert.FromBase64String(value));
        }

        public static string EncodeToBase64String(IBuffer buffer)
        {
            return Convert.ToBase64String(bytesOf(buffer));
        }

        public static string EncodeToHexString(IBuffer buffer)
        {
            return Convert.ToHexStringLower(bytesOf(buffer));
        }

        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            return new StreamBuffer(Encoding.UTF8.GetBytes(value));
        }

        public static string ConvertBinaryToString(BinaryStringEncoding encoding, IBuffer buffer)
        {
            return Encoding.UTF8.GetString(bytesOf(buffer));
        }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class AsymmetricAlgorithmNames
    {
        public static string RsaSignPkcs1Sha256 { get { return "RSASIGN_PKCS1_SHA256"; } }
    }

    public static class SymmetricAlgorithmNames
    {
        public static string AesCbcPkcs7 { get { return "AES_CBC_PKCS7"; } }
    }

    public static class HashAlgorithmNames
    {
        public static string Sha256 { get { return "SHA256"; } }
    }

    public sealed class CryptographicKey
    {
        internal readonly RSA rsa;
        internal readonly byte[] secret;

        internal CryptographicKey(RSA rsa, byte[] secret)
        {
            this.rsa = rsa;
            this.secret = secret;
        }

        public IBuffer Export()
        {
            return new StreamBuffer(rsa.ExportPkcs8PrivateKey());
        }

        public IBuffer ExportPublicKey()
        {
            return new StreamBuffer(rsa.ExportSubjectPublicKeyInfo());
        }
    }

    public sealed class AsymmetricKeyAlgorithmProvider
    {
        public static AsymmetricKeyAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // Any name but this one throws NotSupportedException in this stub, as with the
            // symmetric and hash providers below. The Windows Runtime opens many more algorithms.
            if (algorithm != AsymmetricAlgorithmNames.RsaSignPkcs1Sha256)
                throw new NotSupportedException(algorithm);
            return new AsymmetricKeyAlgorithmProvider();
        }

        public CryptographicKey CreateKeyPair(uint keySize)
        {
            return new CryptographicKey(RSA.Create((int)keySize), null);
        }

        public CryptographicKey ImportKeyPair(IBuffer keyBlob)
        {
            RSA rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(CryptographicBuffer.bytesOf(keyBlob), out _);
            return new CryptographicKey(rsa, null);
        }
    }

    public sealed class SymmetricKeyAlgorithmProvider
    {
        public static SymmetricKeyAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            if (algorithm != SymmetricAlgorithmNames.AesCbcPkcs7)
                throw new NotSupportedException(algorithm);
            return new SymmetricKeyAlgorithmProvider();
        }

        public CryptographicKey CreateSymmetricKey(IBuffer keyMaterial)
        {
            return new CryptographicKey(null, CryptographicBuffer.bytesOf(keyMaterial));
        }
    }

    public static class CryptographicEngine
    {
        public static IBuffer Sign(CryptographicKey key, IBuffer data)
        {
            return new StreamBuffer(key.rsa.SignData(CryptographicBuffer.bytesOf(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        public static IBuffer Encrypt(CryptographicKey key, IBuffer data, IBuffer iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key.secret;
                return new StreamBuffer(aes.EncryptCbc(CryptographicBuffer.bytesOf(data), CryptographicBuffer.bytesOf(iv), PaddingMode.PKCS7));
            }
        }

        public static IBuffer Decrypt(CryptographicKey key, IBuffer data, IBuffer iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key.secret;
                return new StreamBuffer(aes.DecryptCbc(CryptographicBuffer.bytesOf(data), CryptographicBuffer.bytesOf(iv), PaddingMode.PKCS7));
            }
        }
    }

    public sealed class HashAlgorithmProvider
    {
        public static HashAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            if (algorithm != HashAlgorithmNames.Sha256)
                throw new NotSupportedException(algorithm);
            return new HashAlgorithmProvider();
        }

        public IBuffer HashData(IBuffer data)
        {
            return new StreamBuffer(SHA256.HashData(CryptographicBuffer.bytesOf(data)));
        }

        public CryptographicHash CreateHash()
        {
            return new CryptographicHash();
        }
    }

    public sealed class CryptographicHash
    {
        private readonly IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

        public void Append(IBuffer data)
        {
            hash.AppendData(CryptographicBuffer.bytesOf(data));
        }

        public IBuffer GetValueAndReset()
        {
            return new StreamBuffer(hash.GetHashAndReset());
        }
    }
}
