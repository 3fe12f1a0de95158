/*
 * Reads the client settings from the wlclient.properties file in the installed package and gives
 * them to the JavaScript caller. A single WLConfig is built on the first getWLConfig call; its
 * constructor loads the whole file once through Properties and blocks until the read finishes, so
 * the values are never reloaded. Each server getter returns the raw value or throws
 * FenmetoException with a WLConsts message when the key is absent. getRootURL and getAppURL build
 * server URLs from these values, and the web-resource getters choose their key by platform and
 * return null when it is unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation.Metadata;

namespace WLWin8Native
{
    [Windows.Foundation.Metadata.Static(typeof(WLWin8Native.IWLConfigStatic), 16777216u)]
    [Windows.Foundation.Metadata.Threading(Windows.Foundation.Metadata.ThreadingModel.Both)]
    [Windows.Foundation.Metadata.MarshalingBehavior(Windows.Foundation.Metadata.MarshalingType.Agile)]
    [Windows.Foundation.Metadata.Version(16777216u)]
    public sealed class WLConfig : WLWin8Native.IWLConfigClass
    {
        Properties wlProperties;

        private static WLConfig wlConfig;
		
        /// <summary>
        /// A missing or unparsable file makes this constructor throw, so wlConfig stays null and
        /// the next getWLConfig call tries the load again.
        /// </summary>
        private WLConfig()
        {
            wlProperties = new Properties(WLConsts.WL_CLIENT_PROPS_NAME);
        }
        
		public static WLConfig getWLConfig()
        {
            if (wlConfig == null)
            {
                wlConfig = new WLConfig();
            }
            return wlConfig;
        }

        public String getProtocol()
        {
            // A key present with an empty value passes this check and returns an empty string,
            // which getRootURL then treats as unset.
            if(wlProperties.get(WLConsts.WL_SERVER_PROTOCOL) == null){
                throw new FenmetoException(WLConsts.WL_SERVER_PROTOCOL_NOT_FOUND);
            }
            return wlProperties.get(WLConsts.WL_SERVER_PROTOCOL);
        }
        
        public String getHost()
        {
            if(wlProperties.get(WLConsts.WL_SERVER_HOST)==null){
                throw new FenmetoException(WLConsts.WLHOST_NOT_FOUND);
            }
            return wlProperties.get(WLConsts.WL_SERVER_HOST);
        }

        public String getPort()
        {
            if(wlProperties.get(WLConsts.WL_SERVER_PORT) == null){
                throw new FenmetoException(WLConsts.WL_SERVER_PORT_NOT_FOUND);
            }
            return wlProperties.get(WLConsts.WL_SERVER_PORT);
        }

        public String getContext()
        {
            if(wlProperties.get(WLConsts.WL_SERVER_CONTEXT) == null){
                throw new FenmetoException(WLConsts.WL_SERVER_CONTEXT_NOT_FOUND);
            }
            return wlProperties.get(WLConsts.WL_SERVER_CONTEXT);
        }

        public String getAppId()
        {
            if(wlProperties.get(WLConsts.WL_APP_ID) == null){
                throw new FenmetoException(WLConsts.WL_APP_ID_NOT_FOUND);
            }
            return wlProperties.get(WLConsts.WL_APP_ID);
        }

        public String getApplicationVersion()
        {
            if(wlProperties.get(WLConsts.WL_APP_VERSION) == null){
                throw new FenmetoException(WLConsts.WL_APP_VERSION_NOT_FOUND);
            }
            return wlProperties.get(WLConsts.WL_APP_VERSION);
        }

        public String getEnvironment()
        {
            if(wlProperties.get(WLConsts.WL_ENVIRONMENT) == null){
                throw new FenmetoException(WLConsts.WL_ENVIRONMENT_NOT_FOUND);
            }
            return wlProperties.get(WLConsts.WL_ENVIRONMENT);
        }

        public String getRootURL()
        {
            // All four keys must be present, even if empty, since each getter throws on absence. A
            // blank protocol falls back to http, an empty port adds no colon, and a context that
            // is empty or exactly / is dropped. For example, port 10080 and context /app/ give the
            // tail :10080/app/, and the step below then removes its last slash.
            String protocol = string.IsNullOrWhiteSpace(getProtocol()) ? "http" : getProtocol();
            String port = string.IsNullOrEmpty(getPort()) ? "" : ":" + getPort();
            String context = string.IsNullOrEmpty(getContext()) || getContext().CompareTo("/")==0 ? "" : getContext();
            if(getHost()==null){
                throw new FenmetoException(WLConsts.WLHOST_NOT_FOUND);
            }
            String rootURL = protocol + "://" + getHost() + port + context;
            if (rootURL.EndsWith("/"))
            {
                rootURL = rootURL.Substring(0, rootURL.Length - 1);
            }
            return rootURL;
        }

        public String getAppURL()
        {
            try
            {
                // With app id a and environment windows8, the tail is
                // /apps/services/api/a/windows8/; unlike getRootURL, it ends with a slash. Any
                // exception, including the FenmetoException from a missing key, is wrapped in a
                // new FenmetoException.
                return this.getRootURL() + "/apps/services/api/" + this.getAppId() + "/" + this.getEnvironment() + "/";
            }
            catch (Exception e)
            {
                throw new FenmetoException(e);
            }
        }

        public String getTestWebResourceChecksumFlag()
        {
            // WLUtils.isWindowsPhone is fixed at compile time, so each build reads only one of the
            // two keys; a missing key gives null instead of the exception that the server getters
            // throw.
            if(!WLUtils.isWindowsPhone())
            {
                if(wlProperties.get(WLConsts.WL_WIN8UNI_WEBRESOURCE_CHECKSUM_FLAG) == null)
                {
                    return null;
                }
                return wlProperties.get(WLConsts.WL_WIN8UNI_WEBRESOURCE_CHECKSUM_FLAG);
            }
            else
            {
                if(wlProperties.get(WLConsts.WL_WP8UNI_WEBRESOURCE_CHECKSUM_FLAG) == null)
                {
                    return null;
                }
                return wlProperties.get(WLConsts.WL_WP8UNI_WEBRESOURCE_CHECKSUM_FLAG);
            }
        }

        public String getWebResourceIgnoredExts()
        {
            // The list is returned as stored, not split or trimmed.
            if(!WLUtils.isWindowsPhone())
            {
                if(wlProperties.get(WLConsts.WL_WIN8UNI_WEBRESOURCE_IGNORED_EXTS) == null)
                {
                    return null;
                }
                return wlProperties.get(WLConsts.WL_WIN8UNI_WEBRESOURCE_IGNORED_EXTS);
            }
            else
            {
                if(wlProperties.get(WLConsts.WL_WP8UNI_WEBRESOURCE_IGNORED_EXTS) == null)
                {
                    return null;
                }
                return wlProperties.get(WLConsts.WL_WP8UNI_WEBRESOURCE_IGNORED_EXTS);
            }
        }
    }

    /// <summary>
    /// Parses key=value lines: a line whose first character is # is skipped, each other line splits
    /// at its first =, both sides are trimmed, and a line with no = is ignored. For example, a line
    /// reading wlServerPort = 10080 stores 10080 under wlServerPort, and url=a=b stores a=b under
    /// url.
    /// </summary>
    internal class Properties
    {
        private static String HASH = "#";
        private StreamReader fileStream;
        private Dictionary<string,string> values;

        internal Properties(String filename)
        {
            try {
                values = new Dictionary<String, String>();
                // Runs the async load on the thread pool and waits, so the constructor returns
                // only with values filled. Any failure, including the parse error from
                // loadProperties, is replaced here by the WLCLIENT_ERROR message.
                Task.Run(() => loadProperties(filename)).Wait();
            } catch (Exception) { 
                throw new FenmetoException(WLConsts.WLCLIENT_ERROR);
            }
        }

        internal String get(String propertyName) 
        {
            try {
                // An absent key gives null, which every WLConfig getter uses as its test for a
                // missing setting.
                if (values.ContainsKey(propertyName))
                {
                    return values[propertyName];
                }
                else
                {
                    return null;
                }
            } catch (KeyNotFoundException) {
                return null;
            }
        }

        private async Task loadProperties(String filename)
        {
            try
            {
                // GetFileAsync throws when the file is absent instead of returning null; that
                // error and any read error end in the catch below.
                var file = await Package.Current.InstalledLocation.GetFileAsync(filename);
                if (file == null)
                {
                    throw new FenmetoException(WLConsts.WLCLIENT_ERROR);
                }
                var lines = await FileIO.ReadLinesAsync(file, Windows.Storage.Streams.UnicodeEncoding.Utf8);
                foreach (var line in lines)
                {
                    // Only a # in the first column marks a comment; an indented # line is read as
                    // a key.
                    if (!line.StartsWith(HASH))
                    {
                        var keyValue = line.Split('=', 2);
                        if (keyValue.Length >= 2)
                        {
                            keyValue[0] = keyValue[0].Trim();
                            keyValue[1] = keyValue[1].Trim();
                            // Add throws on a key seen twice, so a duplicate key fails the whole
                            // load instead of letting the later value win.
                            values.Add(keyValue[0], keyValue[1]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new FenmetoException(WLConsts.WLCLIENT_PARSE_ERROR, e);
            }
        }
    }
}
