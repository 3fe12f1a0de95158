using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Windows.Globalization.DateTimeFormatting;
using Windows.Storage;
using Windows.Storage.Streams;

namespace WLWin8Native
{
    /// <summary>
    /// This class contains all behavior for the WL.Logger JavaScript API.
    /// </summary>
    public sealed class Logger
    {
        /// <summary>
        /// Captures everything and anything.
        /// </summary>
        private static bool captureStuff = true;
        /// <summary>
        /// Determines whether or not to capture analytics data.
        /// </summary>
        private static bool captureAnalytics = true;
        /// <summary>
        /// Determines max file size.
        /// </summary>
        private static int maxFileSize = 100000; //bytes
        /// <summary>
        /// Vocabulary for the client level.
        /// </summary>
        private static LogLevel level = LogLevel.NONE;
        /// <summary>
        /// Vocabulary for the client level.
        /// </summary>
        private static LogLevel DEFAULT_level = LogLevel.FATAL;
        /// <summary>
        /// Container for filters.
        /// </summary>
        private static IDictionary<string, LogLevel> filters = new Dictionary<string, LogLevel>();
        /// <summary>
        /// Each Logger is created by its package name.
        /// </summary>
        private static IDictionary<string, Logger> instances = new Dictionary<string, Logger>();

        /// <summary>
        /// Key for the filter list.
        /// </summary>
        private const string KEY_filters = "logFilters";

        /// <summary>
        /// Key for the client log level.
        /// </summary>
        private const string KEY_logLevel = "logLevel";

        /// <summary>
        /// Key for the client log capture state.
        /// </summary>
        private const string KEY_capture = "logCapture";

        /// <summary>
        /// Key for the maximum log file size.
        /// </summary>
        private const string KEY_maxFileSize = "logMaxFileSize";

        /// <summary>
        /// Main destination file.
        /// </summary>
        private const string LOG_FILE_1 = @"DataFolder\wl.log.txt";

        /// <summary>
        /// Secondary destination file (used only overflow).
        /// </summary>
        private const string LOG_FILE_2 = @"DataFolder\wl.log2.txt";

        /// <summary>
        /// Send file, which contains *.1 and *.2 log.
        /// </summary>
        private const string LOG_FILE_SEND_1 = @"DataFolder\wl.log.txt.send";

        /// <summary>
        /// Send file, which contains *.1 and *.2 log.
        /// </summary>
        private const string LOG_FILE_SEND_2 = @"DataFolder\wl.log2.txt.send";

        /// <summary>
        /// Analytics .1
        /// </summary>
        private const string ANALYTICS_FILE_1 = @"wl.analytics.txt";

        /// <summary>
        /// Analytics .2
        /// </summary>
        private const string ANALYTICS_FILE_2 = @"wl.analytics2.txt";

        /// <summary>
        /// Main folder for log data.
        /// </summary>
        private const string FOLDER = "DataFolder";
        /// <summary>
        /// Package (name of plugin).
        /// </summary>
        private String package = "NONE";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pkg"></param>
        private Logger(String pkg)
        {
            package = (pkg == null || pkg.Trim().Equals("")) ? LogLevel.NONE.ToString() : pkg.Trim();
        }

        /// <summary>
        /// Gets the Logger instance.
        /// </summary>
        /// <param name="pkg"></param>
        /// <returns></returns>
        public static Logger getInstance([In] String pkg)
        {
            Logger value = null;
            if (!instances.TryGetValue(pkg, out value))
            {
                value = new Logger(pkg);
                instances[pkg] = value;
            }
            return value;
        }

        /// <summary>
        /// Sets filter.
        /// </summary>
        /// <param name="_filters"></param>
        public static void setFilters([In] IDictionary<String, LogLevel> _filters)
        {
            filters = _filters;
        }

        /// <summary>
        /// Gets filters.
        /// </summary>
        /// <returns></returns>
        public static IDictionary<String, LogLevel> getFilters()
        {
            return filters;
        }

        /// <summary>
        /// Sets level.
        /// </summary>
        /// <param name="desiredLevel"></param>
        public static void setLevel([In] LogLevel desiredLevel)
        {
            level = desiredLevel;
        }

        /// <summary>
        /// Gets level.
        /// </summary>
        /// <returns></returns>
        public static LogLevel getLevel()
        {
            return level.Equals(LogLevel.NONE) ? DEFAULT_level : level;
        }

        /// <summary>
        /// Sets capture state (stuff or no stuff).
        /// </summary>
        /// <param name="capture"></param>
        public static void setCapture([In] bool capture)
        {
            captureStuff = capture;
        }

        /// <summary>
        /// Gets capture state.
        /// </summary>
        /// <returns></returns>
        public static bool getCapture()
        {
            return captureStuff;
        }

        /// <summary>
        /// Sets max file size.
        /// </summary>
        /// <param name="fileSize"></param>
        public static void setMaxFileSize([In] int fileSize)
        {
            maxFileSize = fileSize;
        }

        /// <summary>
        /// Gets max file size.
        /// </summary>
        /// <returns></returns>
        public static int getMaxFileSize()
        {
            return maxFileSize;
        }
		
		private String getTimeStamp(){
			DateTime now = DateTime.Now;
			String d = now.Day.ToString();
            String m = now.Month.ToString();
            String y = now.Year.ToString();
            String n = now.TimeOfDay.ToString();
            String date = d + "-" + m + "-" + y + " " + n;
			return date;
		}

        /// <summary>
        /// Trace
        /// </summary>
        /// <param name="text"></param>
        public void trace(String text)       
        {
			LogLevel Lvl = getLevel();
			
            if (Lvl >= LogLevel.TRACE)
            {
                LoggerObject o = new LoggerObject(getTimeStamp(), LogLevel.TRACE.ToString().ToLower(), package, text, null);
                var json = JsonConvert.SerializeObject(o);
                writeToLocalAppStorage(json + ",", LOG_FILE_1);
            }
        }

        /// <summary>
        /// Debug
        /// </summary>
        /// <param name="text"></param>
        public void debug(String text)          
        {
			LogLevel Lvl = getLevel();
			
            if (Lvl >= LogLevel.DEBUG)
            {
                LoggerObject o = new LoggerObject(getTimeStamp(), LogLevel.DEBUG.ToString().ToLower(), package, text, null);
                var json = JsonConvert.SerializeObject(o);
                writeToLocalAppStorage(json + ",", LOG_FILE_1);
            }
        }

        /// <summary>
        /// Log
        /// </summary>
        /// <param name="text"></param>
        public void log(String text)            
        {
            LogLevel Lvl = getLevel();
			
            if (Lvl >= LogLevel.LOG)
            {
                LoggerObject o = new LoggerObject(getTimeStamp(), LogLevel.LOG.ToString().ToLower(), package, text, null);
                var json = JsonConvert.SerializeObject(o);
                writeToLocalAppStorage(json + ",", LOG_FILE_1);
            }
        }

        /// <summary>
        /// Info
        /// </summary>
        /// <param name="text"></param>
        public void info(String text)           
        {
			LogLevel Lvl = getLevel();
			
            if (Lvl >= LogLevel.INFO)
            {
                LoggerObject o = new LoggerObject(getTimeStamp(), LogLevel.INFO.ToString().ToLower(), package, text, null);
                var json = JsonConvert.SerializeObject(o);
                writeToLocalAppStorage(json + ",", LOG_FILE_1);
            }
        }

        /// <summary>
        /// Warn
        /// </summary>
        /// <param name="text"></param>
        public void warn(String text)           
        {
            LogLevel Lvl = getLevel();
			
            if (Lvl >= LogLevel.WARN)
            {
                LoggerObject o = new LoggerObject(getTimeStamp(), LogLevel.WARN.ToString().ToLower(), package, text, null);
                var json = JsonConvert.SerializeObject(o);
                writeToLocalAppStorage(json + ",", LOG_FILE_1);
            }
        }

        /// <summary>
        /// Error
        /// </summary>
        /// <param name="text"></param>
        public void error(String text)          
        {
			LogLevel Lvl = getLevel();
			
            if (Lvl >= LogLevel.ERROR)
            {
                LoggerObject o = new LoggerObject(getTimeStamp(), LogLevel.ERROR.ToString().ToLower(), package, text, null);
                var json = JsonConvert.SerializeObject(o);
                writeToLocalAppStorage(json + ",", LOG_FILE_1);
            }
        }

        /// <summary>
        /// Fatal
        /// </summary>
        /// <param name="text"></param>
        public void fatal(String text)          
        {
            LogLevel Lvl = getLevel();
			
            if (Lvl >= LogLevel.FATAL)
            {
                LoggerObject o = new LoggerObject(getTimeStamp(), LogLevel.FATAL.ToString().ToLower(), package, text, null);
                var json = JsonConvert.SerializeObject(o);
                writeToLocalAppStorage(json + ",", LOG_FILE_1);
            }
        }

        /// <summary>
        /// Analytics
        /// </summary>
        /// <param name="text"></param>
        public void analytics(String text)
		{
			LogLevel Lvl = getLevel();
			
            if (Lvl >= LogLevel._ANALYTICS)
            {
                LoggerObject o = new LoggerObject(getTimeStamp(), "analytics", package, text, null);
                var json = JsonConvert.SerializeObject(o);
                writeToLocalAppStorage(json + ",", LOG_FILE_1);
            }
        }

        /// <summary>
        /// Writes to local app storage.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="file"></param>
        static private void writeToLocalAppStorage(String text, String file)
        {
            if (!getCapture())
                return;

            StorageFolder localFolder = ApplicationData.Current.LocalFolder;
            localFolder.CreateFolderAsync(FOLDER, CreationCollisionOption.OpenIfExists).AsTask().Wait();
            StorageFile logFile = localFolder.CreateFileAsync(file, CreationCollisionOption.OpenIfExists).AsTask().Result;
            FileIO.AppendTextAsync(logFile, text).AsTask().Wait();
            checkFileSize();
        }

        /// <summary>
        /// Checks file size (bytes).
        /// </summary>
        static public void checkFileSize()
        {
            if (getFileSize() > getMaxFileSize())
            {
                // The main file becomes the overflow file; the next entry starts a new main file.
                getLogFile(LOG_FILE_1).RenameAsync(LOG_FILE_2.Substring(FOLDER.Length + 1), NameCollisionOption.ReplaceExisting).AsTask().Wait();
            }
        }

        /// <summary>
        /// Read from storage.
        /// </summary>
        /// <returns></returns>
        static public String readFromIsolatedStorage()
        {
            StringBuilder sb = new StringBuilder();

            foreach (String file in new String[] { LOG_FILE_2, LOG_FILE_1 })
            {
                StorageFile logFile = getLogFile(file);
                if (logFile != null)
                    sb.Append(FileIO.ReadTextAsync(logFile).AsTask().Result);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets a log file, null when it does not exist.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        static private StorageFile getLogFile(String file)
        {
            try
            {
                return ApplicationData.Current.LocalFolder.GetFileAsync(file).AsTask().GetAwaiter().GetResult();
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets file size (bytes only).
        /// </summary>
        /// <returns></returns>
        static private long getFileSize()
        {
            long fileSize = 0;
            StorageFile logFile = getLogFile(LOG_FILE_1);
            if (logFile != null)
                fileSize = (long)logFile.GetBasicPropertiesAsync().AsTask().Result.Size;

            return fileSize;
        }

        /// <summary>
        /// Deletes all data from isolated storage (hard delete).
        /// </summary>
        static public void deleteLogData()
        {
            foreach (String file in new String[] { LOG_FILE_1, LOG_FILE_2 })
            {
                StorageFile logFile = getLogFile(file);
                if (logFile != null)
                    logFile.DeleteAsync().AsTask().Wait();
            }
        }

        /// <summary>
        ///  Convert Dict to JSON.
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        private static String DictToJson(IDictionary<String, Object> dict)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(
                                        dict,
                                        Newtonsoft.Json.Formatting.Indented,
                                        new Newtonsoft.Json.JsonSerializerSettings()
                                        {
                                            TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All
                                        }
                                );
        }
    }

    /// <summary>
    /// It contains all a JSON object for a log.
    /// </summary>
    class LoggerObject
    {
        public String timestamp, level, package, msg;
        public IDictionary<String, Object> metadata;

        public LoggerObject(String time, String level, String package, String msg, IDictionary<String,Object> meta)
        {
            this.timestamp = time;
            this.level = level;
            this.package = package;
            this.msg = msg;
            this.metadata = meta;
        }
    }
}
