/*
 * Names of the client properties read from wlclient.properties, the messages of their errors, and
 * the password that protects the device credentials kept in the app's settings.
 */
using System;

namespace WLWin8Native
{
    /// <summary>
    /// Each error message is built at compile time from its key constant, so renaming a key changes
    /// the message text too.
    /// </summary>
    class WLConsts
    {
        /// <summary>
        /// WLConfig opens this name in the package's installed location, so the file must ship at
        /// the package root.
        /// </summary>
        public const String WL_CLIENT_PROPS_NAME = "wlclient.properties";

        public const String WL_SERVER_PROTOCOL = "wlServerProtocol";
        public const String WL_SERVER_HOST = "wlServerHost";
        public const String WL_SERVER_PORT = "wlServerPort";
        public const String WL_SERVER_CONTEXT = "wlServerContext";
        public const String WL_APP_ID = "wlAppId";
        public const String WL_APP_VERSION = "wlAppVersion";
        public const String WL_ENVIRONMENT = "wlEnvironment";
        /// <summary>
        /// Windows and Windows Phone builds use different keys for the same two settings; WLConfig
        /// picks one pair for each build.
        /// </summary>
        public const String WL_WIN8UNI_WEBRESOURCE_CHECKSUM_FLAG = "wlWin8UniTestWebResourcesChecksum";
        public const String WL_WP8UNI_WEBRESOURCE_CHECKSUM_FLAG = "wlWP8UniTestWebResourcesChecksum";
        public const String WL_WIN8UNI_WEBRESOURCE_IGNORED_EXTS = "wlWin8UniIgnoreFileExtensions";
        public const String WL_WP8UNI_WEBRESOURCE_IGNORED_EXTS = "wlWP8UniIgnoreFileExtensions";

        /// <summary>
        /// This message reads: The server protocol (wlServerProtocol) is missing from
        /// wlclient.properties.
        /// </summary>
        public const String WL_SERVER_PROTOCOL_NOT_FOUND = "The server protocol (" + WL_SERVER_PROTOCOL + ") is missing from " + WL_CLIENT_PROPS_NAME + ".";
        public const String WLHOST_NOT_FOUND = "The server host (" + WL_SERVER_HOST + ") is missing from " + WL_CLIENT_PROPS_NAME + ".";
        public const String WL_SERVER_PORT_NOT_FOUND = "The server port (" + WL_SERVER_PORT + ") is missing from " + WL_CLIENT_PROPS_NAME + ".";
        public const String WL_SERVER_CONTEXT_NOT_FOUND = "The server context (" + WL_SERVER_CONTEXT + ") is missing from " + WL_CLIENT_PROPS_NAME + ".";
        public const String WL_APP_ID_NOT_FOUND = "The application id (" + WL_APP_ID + ") is missing from " + WL_CLIENT_PROPS_NAME + ".";
        public const String WL_APP_VERSION_NOT_FOUND = "The application version (" + WL_APP_VERSION + ") is missing from " + WL_CLIENT_PROPS_NAME + ".";
        public const String WL_ENVIRONMENT_NOT_FOUND = "The environment (" + WL_ENVIRONMENT + ") is missing from " + WL_CLIENT_PROPS_NAME + ".";
        /// <summary>
        /// Properties throws WLCLIENT_ERROR for any load failure; WLCLIENT_PARSE_ERROR is raised
        /// inside loadProperties and then replaced by it.
        /// </summary>
        public const String WLCLIENT_ERROR = WL_CLIENT_PROPS_NAME + " could not be read.";
        public const String WLCLIENT_PARSE_ERROR = WL_CLIENT_PROPS_NAME + " could not be parsed.";

        public const String PASSWORD = "wlDeviceCredentials";
    }
}
