/*
 * Reports whether the app's web resources still match the record kept from earlier launches.
 * calculateChecksum runs on a worker thread and checks the configuration flag. Only when the flag
 * is set does it call checksumvalidation. That method compares a freshly computed resource string
 * and the package version with the two values kept in LocalSettings, updating them when it accepts
 * a change.
 */
using System;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System.Threading;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

using Windows.ApplicationModel;
using Windows.Security.Cryptography.Core;

using Windows.Security.Cryptography;

namespace WLWin8Native
{
    public sealed class ChecksumPlugin
    {
        WLConfig wlConfig = WLConfig.getWLConfig();

        public IAsyncOperation<PluginResult2> calculateChecksum(string parameters)
        {
            return AsyncInfo.Run((token) => Task.Run(() =>
            {
                try
                {
                    var parameterList = JsonConvert.DeserializeObject<string[]>(parameters);

                    // Determine if checksum is enabled.
                    String testWebResourceChecksumFlagString = wlConfig.getTestWebResourceChecksumFlag();
                    // Checking runs only when the flag lowercases to exactly "true"; Trim is used
                    // only for the emptiness test, so " true" with surrounding spaces skips
                    // checking.
                    if (testWebResourceChecksumFlagString != null && !testWebResourceChecksumFlagString.Trim().Equals("") && testWebResourceChecksumFlagString.ToLowerInvariant().Equals("true"))
                    {
                        bool checksumResult = checksumvalidation().Result;

                        return new PluginResult2(Status2.OK, checksumResult);
                    }
                    else
                    {
                        // When checking is off, the payload is the string "true", while the
                        // enabled path returns a bool.
                        return new PluginResult2(Status2.OK, "true");

                    }
                }
                catch (Exception)
                {
                    // Any exception, including a failure inside checksumvalidation surfaced
                    // through Result, yields a bare ERROR with no message.
                    return new PluginResult2(Status2.ERROR);
                }

            }, token));

        }


        /// <summary>
        /// Returns false only when the resource string differs from the stored one while the
        /// package version is unchanged; a first launch, an unchanged string, or a changed string
        /// with a new version all return true.
        /// </summary>
        async private Task<Boolean> checksumvalidation()
        {

            // Determine if any specified files in assets folder should not be included in checksum
            String ignoredExtensions = wlConfig.getWebResourceIgnoredExts();
            String resourceChecksum = await WLUtils.listFilesAndFolders(ignoredExtensions);

            var localSettings = ApplicationData.Current.LocalSettings;

            // Get Version
            Windows.ApplicationModel.Package package = Windows.ApplicationModel.Package.Current;
            Windows.ApplicationModel.PackageId packageId = package.Id;
            Windows.ApplicationModel.PackageVersion packageVersion = packageId.Version;

            object storedChecksum = localSettings.Values["wlResourceChecksum"];
            object storedAppVersion = localSettings.Values["wlAppVersion"];

            String appVersion = packageVersion.Major + "." + packageVersion.Minor + "." + packageVersion.Build + "." + packageVersion.Revision;

            if (storedChecksum == null || !storedChecksum.Equals(resourceChecksum))
            {
                if (storedChecksum == null)
                {
                    localSettings.Values["wlAppVersion"] = appVersion;
                    localSettings.Values["wlResourceChecksum"] = resourceChecksum;

                    return true;
                }
                else
                {
                    if (storedAppVersion == null || !appVersion.Equals(storedAppVersion))
                    {
                        localSettings.Values["wlAppVersion"] = appVersion;
                        localSettings.Values["wlResourceChecksum"] = resourceChecksum;

                        return true;
                    }
                    else
                    {
                        // Stored values stay untouched here, so every later launch keeps returning
                        // false until the package version changes.
                        return false;
                    }
                        

                }

            }

            return true;
        }

    }
}
