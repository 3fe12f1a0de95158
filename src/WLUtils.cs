/*
 * Helpers that the plug-ins share: debug output, the platform, the modulus and exponent of a public
 * key, and the string that stands for the app's web resources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Windows.ApplicationModel;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage;
using Windows.Storage.Streams;

namespace WLWin8Native
{
    class WLUtils
    {
        private const String WWW_FOLDER = "www";

        public static void LOG(String message)
        {
            Debug.WriteLine(message);
        }

        public static void LOG(String message, Exception e)
        {
            Debug.WriteLine(message + e);
        }

        public static bool isWindowsPhone()
        {
#if WINDOWS_PHONE_APP
            return true;
#else
            return false;
#endif
        }

        /// <summary>
        /// The modulus and exponent, in base64, of an X.509 SubjectPublicKeyInfo.
        /// </summary>
        public static JObject getModulusAndExponent(IBuffer publicKey)
        {
            byte[] keyBytes;
            CryptographicBuffer.CopyToByteArray(publicKey, out keyBytes);
            return OAuthUtilsPlugin.internalGetModulusAndExponent(keyBytes);
        }

        /// <summary>
        /// A SHA-256, in hex, over the path relative to the www folder and the content of each of
        /// its files, but those whose extension is in the comma-separated ignoredExtensions.
        /// </summary>
        public static async Task<String> listFilesAndFolders(String ignoredExtensions)
        {
            List<String> ignored = new List<String>();
            if (!String.IsNullOrEmpty(ignoredExtensions))
            {
                foreach (String extension in ignoredExtensions.Split(','))
                {
                    ignored.Add("." + extension.Trim().ToLowerInvariant());
                }
            }

            StorageFolder www = await Package.Current.InstalledLocation.GetFolderAsync(WWW_FOLDER);
            CryptographicHash hash = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Sha256).CreateHash();
            await hashFolder(www, "", ignored, hash);
            return CryptographicBuffer.EncodeToHexString(hash.GetValueAndReset());
        }

        private static async Task hashFolder(StorageFolder folder, String path, List<String> ignored, CryptographicHash hash)
        {
            HashAlgorithmProvider sha256 = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Sha256);
            foreach (StorageFile file in (await folder.GetFilesAsync()).OrderBy(file => file.Name, StringComparer.Ordinal))
            {
                if (ignored.Contains(file.FileType.ToLowerInvariant()))
                    continue;

                // One line a file: its relative path and the SHA-256 of its content.
                String content = CryptographicBuffer.EncodeToHexString(sha256.HashData(await FileIO.ReadBufferAsync(file)));
                hash.Append(CryptographicBuffer.ConvertStringToBinary(path + file.Name + " " + content + "\n", BinaryStringEncoding.Utf8));
            }
            foreach (StorageFolder subFolder in (await folder.GetFoldersAsync()).OrderBy(subFolder => subFolder.Name, StringComparer.Ordinal))
            {
                await hashFolder(subFolder, path + subFolder.Name + "/", ignored, hash);
            }
        }
    }
}
