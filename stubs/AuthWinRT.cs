/*
 * Stand-in for the AuthWinRT and AuthWinRTwp components, the app-authenticity hash of Windows and
 * Windows Phone, which do not run here: an HMAC-SHA256 of the message keyed by the app id and the
 * package name, in hex.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AuthWinRT
{
    public sealed class ProccessAppAuthClass
    {
        public string appAuth(string message, string appId, string packageName)
        {
            byte[] key = Encoding.UTF8.GetBytes(appId + "\n" + packageName);
            return Convert.ToHexStringLower(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(message)));
        }
    }
}

namespace AuthWinRTwp
{
    public sealed class ProccessAppAuthClassWP
    {
        public string appAuth(string message, string appId, string packageName)
        {
            return new AuthWinRT.ProccessAppAuthClass().appAuth(message, appId, packageName);
        }
    }
}
