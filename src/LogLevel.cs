/*
 * Log thresholds: Logger writes a message only when the configured level is at least this value.
 */
namespace WLWin8Native
{
    public enum LogLevel
    {
        NONE = 0,
        _ANALYTICS = 25,
        FATAL = 50,
        ERROR = 100,
        WARN = 200,
        INFO = 300,
        LOG = 400,
        DEBUG = 500,
        TRACE = 600
    }
}
