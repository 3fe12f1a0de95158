/*
 * The result that every plug-in hands back to the JavaScript caller: a status and, where the call
 * has one, a message that keeps the type it was given.
 */
using System;

namespace WLWin8Native
{
    public sealed class PluginResult2
    {
        public PluginResult2(Status2 status) : this(status, null) { }

        public PluginResult2(Status2 status, Object message)
        {
            this.status = status;
            this.message = message;
        }

        public Status2 status { get; }

        public Object message { get; }
    }
}
