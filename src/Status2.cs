/*
 * Outcome codes carried in each PluginResult2; the bridge methods report OK on success and ERROR
 * when their work throws.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml;
using Windows.UI.Popups;
using Newtonsoft.Json.Linq;
using Windows.UI.Xaml.Media;

namespace WLWin8Native
{
    public enum Status2
    {
        NO_RESULT = 0,
        OK = 1,
        ERROR = 2,
    }
}
