/*
 * Exercises the app's native plug-ins through their public entry points and checks what they
 * return: random hex strings, message hashes, a checksum over the web resource folder and the
 * configured server URLs. Each asynchronous plug-in call returns a result whose status is OK or
 * ERROR and whose message holds the value. The checksum test writes a real folder next to the test
 * binaries and clears the stored checksum, so its steps must run in the order shown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using WLWin8Native;
using Xunit;

// The plug-ins share the process's settings, global headers, cookie jar and log files.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WLWin8Native.Tests
{
    public class PluginTests
    {
        [Fact]
        public async Task srandomGivesTwiceAsManyHexDigitsAsBytes()
        {
            // Each byte becomes two lowercase hex digits, so 16 bytes give 32 characters; two
            // draws must differ.
            SecureRandomPlugin plugin = new SecureRandomPlugin();
            PluginResult2 first = await plugin.srandom("16");
            PluginResult2 second = await plugin.srandom("16");

            Assert.Equal(Status2.OK, first.status);
            Assert.Matches("^[0-9a-f]{32}$", (String)first.message);
            Assert.NotEqual(first.message, second.message);
        }

        [Fact]
        public async Task srandomCapsTheCountAndRefusesWhatIsNoNumber()
        {
            SecureRandomPlugin plugin = new SecureRandomPlugin();
            // Asking for 100 bytes still yields 128 digits, so the count is capped at 64 bytes.
            Assert.Equal(128, ((String)(await plugin.srandom("100")).message).Length);
            Assert.Equal(Status2.ERROR, (await plugin.srandom("many")).status);
        }

        [Fact]
        public async Task hashDataHashesTheMessageOnWindowsAndWindowsPhone()
        {
            // The Windows and Windows Phone variants must pass the same checks, with the message
            // passed as the first element of a JSON array.
            Func<String, IAsyncOperation<PluginResult2>>[] hashDataCalls = { new AppAuthPlugin().hashData, new WPAppAuthPlugin().hashData };
            foreach (Func<String, IAsyncOperation<PluginResult2>> hashData in hashDataCalls)
            {
                PluginResult2 first = await hashData("[\"first message\"]");
                PluginResult2 second = await hashData("[\"second message\"]");

                Assert.Equal(Status2.OK, first.status);
                Assert.Matches("^[0-9a-f]{64}$", (String)first.message);
                Assert.NotEqual(first.message, second.message);
                // An empty array or text that is not JSON must give ERROR rather than a hash.
                Assert.Equal(Status2.ERROR, (await hashData("[]")).status);
                Assert.Equal(Status2.ERROR, (await hashData("not json")).status);
            }
        }

        [Fact]
        public async Task calculateChecksumNoticesAChangedWebResource()
        {
            // A fresh folder and no stored checksum make the first call start from nothing.
            String www = Path.Combine(AppContext.BaseDirectory, "www");
            if (Directory.Exists(www))
                Directory.Delete(www, true);
            Directory.CreateDirectory(Path.Combine(www, "js"));
            File.WriteAllText(Path.Combine(www, "index.html"), "<html></html>");
            File.WriteAllText(Path.Combine(www, "js", "app.js"), "var version = 1;");
            File.WriteAllText(Path.Combine(www, "js", "app.js.map"), "{}");
            ApplicationData.Current.LocalSettings.Values.Remove("wlResourceChecksum");
            ChecksumPlugin plugin = new ChecksumPlugin();

            Assert.Equal(true, (await plugin.calculateChecksum("[]")).message);
            Assert.Equal(true, (await plugin.calculateChecksum("[]")).message);
            // Editing only the .map file must still report true, so it does not count towards the
            // checksum.
            File.WriteAllText(Path.Combine(www, "js", "app.js.map"), "{\"changed\":true}");
            Assert.Equal(true, (await plugin.calculateChecksum("[]")).message);
            File.WriteAllText(Path.Combine(www, "js", "app.js"), "var version = 2;");
            // Changing app.js must report false.
            Assert.Equal(false, (await plugin.calculateChecksum("[]")).message);
            Assert.Equal(Status2.ERROR, (await plugin.calculateChecksum("{}")).status);
        }

        [Fact]
        public void wlConfigBuildsTheUrlsFromWlclientPropertiesAndAMissingFileThrows()
        {
            WLConfig config = WLConfig.getWLConfig();
            Assert.Equal("http://localhost:10080/app", config.getRootURL());
            Assert.Equal("http://localhost:10080/app/apps/services/api/WLWin8NativeApp/windows8/", config.getAppURL());
            // A properties file that cannot be found must raise FenmetoException.
            Assert.Throws<FenmetoException>(() => new Properties("missing.properties"));
        }
    }
}
