/*
 * Declares a logger with Debug, Info, Warn, Error and Fatal levels. Each level has an enabled
 * check, plain overloads that take a message and an optional exception, and Formatted overloads
 * that take a format string with or without an IFormatProvider.
 */
using System;
using System.ComponentModel;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Marks the logger's text as not meant for localization, which code analysis checks honor.
    /// </summary>
    [Localizable(false)]
    public interface IDeviceLogger
    {
        /// <summary>
        /// Check these before building costly messages, since the plain calls take an already built
        /// message object.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }

        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void DebugFormatted(string messageFormat, params object[] messageParameters);
        /// <summary>
        /// Suppresses CA1716, which flags Error because it matches a Visual Basic keyword.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Error")]
        void Error(object message);
        /// <summary>
        /// The same suppression applies to the overload that takes an exception.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Error")]
        void Error(object message, Exception exception);
        void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void ErrorFormatted(string messageFormat, params object[] messageParameters);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void FatalFormatted(string messageFormat, params object[] messageParameters);
        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void InfoFormatted(string messageFormat, params object[] messageParameters);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters);
        void WarnFormatted(string messageFormat, params object[] messageParameters);
    }
}
