/*
 * Exception type for this namespace; the exception-only constructor reuses the wrapped exception's
 * message and keeps it as inner.
 */
using System;

namespace WLWin8Native
{
    class FenmetoException : Exception
    {
        public FenmetoException(string message) : base(message) { }
        public FenmetoException() { }
        public FenmetoException(string message, Exception innerException) : base(message, innerException) { }
        public FenmetoException(Exception ex) : base(ex.Message, ex) { }
    }
}
