using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Security.Cryptography;

#if WINDOWS_PHONE_APP
using Windows.Phone.UI.Input;
using Windows.UI.Core;
#endif

using Windows.UI.Xaml;
using Windows.UI.Xaml.Automation;
using Windows.UI.Xaml.Automation.Peers;
using Windows.UI.Xaml.Automation.Provider;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace WLWin8Native
{
    public sealed class SecureRandomPlugin
    {
        private static int MAX_NUM_BYTES = 64;
        private static int DEFAULT_NUM_BYTES = 20;

        public IAsyncOperation<PluginResult2> srandom(string stringBytes)
        {
            return AsyncInfo.Run((token) => Task.Run(() =>
            {
                try
                {
                    int result;
                    if (stringBytes == null)
                        result = DEFAULT_NUM_BYTES;
                    else
                    {
                        int tempBytes = Int32.Parse(stringBytes);
                        if (tempBytes > MAX_NUM_BYTES)
                            result = MAX_NUM_BYTES;
                        else
                            result = tempBytes;
                    }

                    byte[] buff = new byte[result];
                    if (buff.Length > 0)
                        CryptographicBuffer.CopyToByteArray(CryptographicBuffer.GenerateRandom((uint)buff.Length), out buff);
                    StringBuilder outStr = new StringBuilder(buff.Length * 2);

                    foreach (byte b in buff)
                    {
                        outStr.AppendFormat("{0:x2}", b);
                    }

                    return new PluginResult2(Status2.OK, outStr.ToString());

                }
                catch (Exception)
                {
                    return new PluginResult2(Status2.ERROR);
                }
            }, token));
        }
    }
}
