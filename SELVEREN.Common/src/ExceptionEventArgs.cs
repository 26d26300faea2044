/*
 * Carries an exception to event handlers, and only the constructor sets it.
 */
using System;

namespace SELVEREN.Common
{
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
            => Exception = exception;

        public Exception Exception { get; private set; }
    }
}
