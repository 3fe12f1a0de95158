/*
 * Produces an app-authenticity hash for the plug-in caller on a worker thread. hashData passes a
 * caller-supplied message, the configured app id and the package family name to AuthWinRT's
 * ProccessAppAuthClass, and returns its string as the OK payload.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Automation;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;
using AuthWinRT;

namespace WLWin8Native
{
    public sealed class AppAuthPlugin
    {
        private WLConfig wlConfig = WLConfig.getWLConfig();

        /// <summary>
        /// parameters must be a JSON string array whose first element is the message; malformed
        /// JSON, an empty array, or any failure in appAuth ends in a bare ERROR result.
        /// </summary>
        public IAsyncOperation<PluginResult2> hashData(string parameters)
        {
            return AsyncInfo.Run((token) => Task.Run(() =>
            {
                try
                {
                    //Parameters
                    var parameterList = JsonConvert.DeserializeObject<string[]>(parameters);
                    string message = parameterList[0];

                    AuthWinRT.ProccessAppAuthClass processAppAuth = new AuthWinRT.ProccessAppAuthClass();
                    string PackageName = Windows.ApplicationModel.Package.Current.Id.FamilyName;
                    string mfpAppId = wlConfig.getAppId();

                    string result = processAppAuth.appAuth(message, mfpAppId, PackageName);

                    return new PluginResult2(Status2.OK, result);
                }
                catch (Exception)
                {
                    return new PluginResult2(Status2.ERROR);
                }
            }, token));
        }
    }
}
