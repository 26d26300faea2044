/*
 * Carries the list of items that failed to print and the exception raised, both stored as passed;
 * handlers may replace the list afterwards.
 */
using System;
using System.Collections.Generic;

namespace ELBELIA.Devices
{
    public class PrintErrorEventArgs : EventArgs
    {
        public PrintErrorEventArgs(IList<string> failedToPrint, Exception exception)
        {
            FailedToPrint = failedToPrint;
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public IList<string> FailedToPrint { get; set; }
    }
}
