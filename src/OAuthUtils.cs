using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

#if WINDOWS_PHONE_APP
using Windows.Phone.UI.Input;
using Windows.UI.Core;
#endif

namespace WLWin8Native
{
    public sealed class OAuthUtilsPlugin
    {
        private static string RESULT_ERROR = "result:error";

        public static string getWlSessionId()
        {
            string sessionId = System.Guid.NewGuid().ToString();
            HeaderRepository.getInstance().globalHeaders["X-WL-Session"] = sessionId;
            return sessionId;
        }

        public static IAsyncOperation<PluginResult2> setCookie([In] string cookieStr, [In] string url)
        {
            return AsyncInfo.Run((token) => Task.Run(() =>
            {
                try
                {
                    JObject @object = JObject.Parse(cookieStr);
                    System.Net.Cookie cookie = jsonToCookie(@object);

                    if (cookie == null)
                        return new PluginResult2(Status2.ERROR, RESULT_ERROR);
                    
                    WLCookieManager.cookieContainer.Add(new Uri(url), cookie);

                    return new PluginResult2(Status2.OK);
                }
                catch (Exception ex)
                {
                    return new PluginResult2(Status2.ERROR, ex.Message);
                }
            }, token));
        }

        public static String getCookies([In] String url)
        {
            JArray cookiesArr = new JArray();
            System.Net.CookieCollection collection = WLCookieManager.cookieContainer.GetCookies(new Uri(url));

            foreach (System.Net.Cookie cookie in collection)
            {
                if (!cookie.Secure && !cookie.HttpOnly)
                    cookiesArr.Add(cookieToJson(cookie));
            }

            return cookiesArr.ToString();
        }

        public static void deleteCookie([In] String name, [In] String url)
        {
            System.Net.CookieCollection collection = WLCookieManager.cookieContainer.GetCookies(new Uri(url));
            foreach (System.Net.Cookie cookie in collection)
            {
                if (cookie.Name.Equals(name))
                    cookie.Expired = true;
            }
        }


        public static IAsyncOperation<PluginResult2> getModulusAndExponent([In] string keyPair)
        {
            return AsyncInfo.Run((token) => Task.Run(() =>
            {
                try
                {
                    byte[] keyBytes;

                    IBuffer buff = CryptographicBuffer.DecodeFromBase64String(keyPair);
                    CryptographicBuffer.CopyToByteArray(buff, out keyBytes);

                    JObject jsonResult = internalGetModulusAndExponent(keyBytes);

                    return new PluginResult2(Status2.OK, jsonResult);
                }
                catch (Exception)
                {
                    return new PluginResult2(Status2.ERROR);
                }
            }, token));
        }

        internal static JObject internalGetModulusAndExponent(byte[] key)
        {
            JObject jsonObj = new JObject();
            MemoryStream mem = new MemoryStream(key);
            BinaryReader binReader = new BinaryReader(mem);

            if (binReader.ReadByte() == 0x30)
                ReadASNLength(binReader);

            int byteLength = 0;
            if (binReader.ReadByte() == 0x30)
                byteLength = ReadASNLength(binReader);

            if (binReader.ReadByte() == 0x06)
            {
                int length = ReadASNLength(binReader);
                byte[] identifier = new byte[length]; // OID value for OID 1.2.840.113549.1.1.1
                binReader.Read(identifier, 0, identifier.Length);
                int bytesRemaining = byteLength - 2 - identifier.Length;
                binReader.ReadBytes(bytesRemaining);
            }

            if (binReader.ReadByte() == 0x03)
            {
                ReadASNLength(binReader);
                binReader.ReadByte();
                if (binReader.ReadByte() == 0x30)
                {
                    ReadASNLength(binReader);
                    if (binReader.ReadByte() == 0x02)
                    {
                        int length = ReadASNLength(binReader);
                        byte[] modulusArr = new byte[length];
                        binReader.Read(modulusArr, 0, modulusArr.Length);

                        if (modulusArr[0] == 0x00)
                        {
                            // Leading null byte
                            // Are we always guaranteed to have this is C# implementation
                            // decided to throw it away just to be safe
                            byte[] modulus = new byte[modulusArr.Length - 1];
                            Array.Copy(modulusArr, 1, modulus, 0, modulusArr.Length - 1);
                            jsonObj.Add("modulus", Convert.ToBase64String(modulus));
                        }

                        if (binReader.ReadByte() == 0x02)
                        {
                            int length2 = ReadASNLength(binReader);
                            byte[] exponentArr = new byte[length2];
                            binReader.Read(exponentArr, 0, exponentArr.Length);
                            jsonObj.Add("exponent", Convert.ToBase64String(exponentArr));
                        }
                    }
                }
            }
            return jsonObj;
        }

        private static int ReadASNLength(BinaryReader reader)
        {
            int length = reader.ReadByte();

            if ((length & 0x80) == 0x80)
            {
                int length_length = length & 0xf;
                byte[] dat = new byte[4]; //automatically contains all zeroes
                reader.Read(dat, 4 - length_length, length_length);
                Array.Reverse(dat);

                length = BitConverter.ToInt32(dat, 0);
            }

            return length;
        }

        private static System.Net.Cookie jsonToCookie(JObject json)
        {
            if ((string)json.GetValue("name", StringComparison.OrdinalIgnoreCase) != null && (string)json.GetValue("value", StringComparison.OrdinalIgnoreCase) != null)
            {
                System.Net.Cookie cookie = new System.Net.Cookie((string)json.GetValue("name", StringComparison.OrdinalIgnoreCase), (string)json.GetValue("value", StringComparison.OrdinalIgnoreCase));
                cookie.Domain = (string)json.GetValue("domain", StringComparison.OrdinalIgnoreCase);
                cookie.Path = (string)json.GetValue("path", StringComparison.OrdinalIgnoreCase);

                string serverDate = (string)json.GetValue("expires", StringComparison.OrdinalIgnoreCase);
                DateTime cookieDate = Convert.ToDateTime(serverDate);
                cookie.Expires = cookieDate;
                return cookie;
            }

            return null;
        }

        private static JObject cookieToJson(System.Net.Cookie cookie)
        {
            JObject jsonObj = new JObject();
            jsonObj.Add("name", cookie.Name);
            jsonObj.Add("value", cookie.Value);
            jsonObj.Add("domain", cookie.Domain);
            jsonObj.Add("path", cookie.Path);
            jsonObj.Add("expires", cookie.Expires);

            return jsonObj;
        }
    }


    class WLCookieManager
    {
        internal static System.Net.CookieContainer cookieContainer = new System.Net.CookieContainer();

        private static String cookieString;

        internal static String getCookieString()
        {
            return cookieString;
        }

        internal static void setCookieString(String cookieStr)
        {
            cookieString = cookieStr;
        }

        internal static void clearCookies()
        {
            cookieContainer = new System.Net.CookieContainer();
        }
    }
}
