/*
 * Tests the Logger's level filter, its capture switch and the move of a full log file to an
 * overflow file. The Logger is driven through static calls, so every test first resets its
 * settings and data in the constructor. Kept entries are read back through readFromIsolatedStorage
 * and parsed as JSON.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Windows.Storage;
using WLWin8Native;
using Xunit;

namespace WLWin8Native.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// The settings are static and shared, so each test resets them: no log data, level NONE,
        /// capture on and a size limit no test reaches unless it lowers it.
        /// </summary>
        public LoggerTests()
        {
            Logger.deleteLogData();
            Logger.setLevel(LogLevel.NONE);
            Logger.setCapture(true);
            Logger.setMaxFileSize(100000);
        }

        // The kept entries, each written as a JSON object and a comma.
        private static JObject[] entries()
        {
            // The stored text is a run of "{...}," items; trimming the last comma and adding
            // brackets turns "{a},{b}," into "[{a},{b}]".
            return JArray.Parse("[" + Logger.readFromIsolatedStorage().TrimEnd(',') + "]").Cast<JObject>().ToArray();
        }

        [Fact]
        public void entriesThatTheLevelAllowsAreKept()
        {
            Logger.setLevel(LogLevel.DEBUG);
            Logger logger = Logger.getInstance("app.module");
            logger.trace("not kept");
            logger.debug("first");
            logger.info("second");

            JObject[] kept = entries();
            Assert.Equal(new[] { "first", "second" }, kept.Select(entry => (String)entry["msg"]));
            Assert.Equal(new[] { "debug", "info" }, kept.Select(entry => (String)entry["level"]));
            Assert.All(kept, entry => Assert.Equal("app.module", (String)entry["package"]));
        }

        [Fact]
        public void theDefaultLevelKeepsOnlyFatalAndNoCaptureKeepsNothing()
        {
            // Under the NONE level from the constructor, a fatal entry is kept and an error entry
            // is not.
            Logger logger = Logger.getInstance("app");
            logger.error("not kept");
            logger.fatal("kept");
            Assert.Equal(new[] { "kept" }, entries().Select(entry => (String)entry["msg"]));

            Logger.setCapture(false);
            logger.fatal("not kept either");
            Assert.Single(entries());
        }

        [Fact]
        public void aFullFileMovesToTheOverflowFileAndDeleteLeavesNothing()
        {
            Logger logger = Logger.getInstance("app");
            logger.fatal("first");
            // The limit becomes the length of the one stored entry, so the next entries push the
            // file over it and move it to wl.log2.txt. All three still read back in order, which
            // means reading joins the overflow file and the current one.
            Logger.setMaxFileSize(Logger.readFromIsolatedStorage().Length);
            logger.fatal("second");
            logger.fatal("third");

            Assert.True(File.Exists(Path.Combine(ApplicationData.Current.LocalFolder.Path, "DataFolder", "wl.log2.txt")));
            Assert.Equal(new[] { "first", "second", "third" }, entries().Select(entry => (String)entry["msg"]));

            Logger.deleteLogData();
            Assert.Equal("", Logger.readFromIsolatedStorage());
        }
    }
}
