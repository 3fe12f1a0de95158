/*
 * Base64 forms that the signed device-auth parts need.
 */
using System;

namespace WLWin8Native
{
    class Base64
    {
        /// <summary>
        /// base64url without padding, as in the parts of a JWS.
        /// </summary>
        public static String encodeUrlSafe(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
