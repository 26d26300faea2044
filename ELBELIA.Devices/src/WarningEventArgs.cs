/*
 * Carries a warning message with an optional caption, numeric code and severity for warning
 * events. The WarningCodes overload stores the enum as its integer value, so handlers see one int?
 * code either way.
 */
using System;
using ELBELIA.Devices;
namespace ELBELIA.Devices
{
    public class WarningEventArgs : EventArgs
    {
        /// <summary>
        /// Caption and WarningCode stay null, and Severity keeps its default.
        /// </summary>
        public WarningEventArgs(string message)
        {
            Message = message;
        }

        public WarningEventArgs(string message, string caption, int? warningCode = null)
        {
            Message = message;
            Caption = caption;
            WarningCode = warningCode;
        }

        public WarningEventArgs(string message, string caption, WarningCodes warningCode)
        {
            Message = message;
            Caption = caption;
            WarningCode = (int?)warningCode;
        }

        public string Message { get; private set; }

        public string Caption { get; set; }

        public int? WarningCode { get; set; }

        public Severity Severity { get; set; }
    }
}
