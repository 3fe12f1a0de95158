using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;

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
using AuthWinRTwp;


namespace WLWin8Native
{
    public sealed class WPAppAuthPlugin
    {
        public IAsyncOperation<PluginResult2> hashData(string parameters)
        {
            return AsyncInfo.Run((token) => Task.Run(() =>
            {
                try
                {
                    WLConfig wlConfig = WLConfig.getWLConfig();
                    var parameterList = JsonConvert.DeserializeObject<string[]>(parameters);
                    string message = parameterList[0];

                    AuthWinRTwp.ProccessAppAuthClassWP processAppAuthWP = new AuthWinRTwp.ProccessAppAuthClassWP();
                    string PackageName = Windows.ApplicationModel.Package.Current.Id.FamilyName;
                    string mfpAppId = wlConfig.getAppId();

                    string result = processAppAuthWP.appAuth(message, mfpAppId, PackageName);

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
