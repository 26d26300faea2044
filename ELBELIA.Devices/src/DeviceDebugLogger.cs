using System;

namespace ELBELIA.Devices {
    /// <summary>
    /// An implementation of IDeviceLogger for debug purposes that simply writes log output to the console.
    /// </summary>
    public sealed class DeviceDebugLogger : IDeviceLogger {

        #region Log level indicators

        /// <summary>
        /// Gets a value indicating whether debug level logging is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is debug enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsDebugEnabled {
            get {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether error level logging is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is error enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsErrorEnabled {
            get {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether fatal level logging is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is fatal enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsFatalEnabled {
            get {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether info level logging is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is info enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsInfoEnabled {
            get {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether warn level logging is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is warn enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsWarnEnabled {
            get {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Logs a debug level message.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Debug(object message) {
            Console.WriteLine("Debug: " + message);
        }

        /// <summary>
        /// Logs a debug level message and its associated exception.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Debug(object message, Exception exception) {
            Console.WriteLine("Debug: " + message);
            Console.WriteLine("Debug: " + exception);
        }

        /// <summary>
        /// Logs a debug level message.
        /// </summary>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="messageFormat">The message format string that is a composite format string.</param>
        /// <param name="messageParameters">An object array that contains zero or more objects to format.</param>
        /// <remarks>
        /// Enables clients to use String.Format syntax when including objects in log messages.
        /// </remarks>
        public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) {
            Console.WriteLine("Debug: " + messageFormat, messageParameters);
        }

        /// <summary>
        /// Logs a debug level message.
        /// </summary>
        /// <param name="messageFormat">The message format string that is a composite format string.</param>
        /// <param name="messageParameters">An object array that contains zero or more objects to format.</param>
        /// <remarks>
        /// Enables clients to use string.Format syntax when including objects in log messages.
        /// </remarks>
        public void DebugFormatted(string messageFormat, params object[] messageParameters) {
            Console.WriteLine("Debug: " + messageFormat, messageParameters);
        }

        /// <summary>
        /// Logs an error level message.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Error(object message) {
            Console.WriteLine("Error: " + message);
        }

        /// <summary>
        /// Logs an error level message and its associated exception.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Error(object message, Exception exception) {
            Console.WriteLine("Error: " + message);
            Console.WriteLine("Error: " + exception);
        }

        /// <summary>
        /// Logs an error level message.
        /// </summary>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="messageFormat">The message format string that is a composite format string.</param>
        /// <param name="messageParameters">An object array that contains zero or more objects to format.</param>
        /// <remarks>
        /// Enables clients to use string.Format syntax when including objects in log messages.
        /// </remarks>
        public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) {
            Console.WriteLine("Error: " + messageFormat, messageParameters);
        }

        /// <summary>
        /// Logs an error level message.
        /// </summary>
        /// <param name="messageFormat">The message format string that is a composite format string.</param>
        /// <param name="messageParameters">An object array that contains zero or more objects to format.</param>
        /// <remarks>
        /// Enables clients to use string.Format syntax when including objects in log messages.
        /// </remarks>
        public void ErrorFormatted(string messageFormat, params object[] messageParameters) {
            Console.WriteLine("Error: " + messageFormat, messageParameters);
        }

        /// <summary>
        /// Logs a fatal level message.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Fatal(object message) {
            Console.WriteLine("Fatal: " + message);
        }

        /// <summary>
        /// Logs a fatal level message and its associated exception.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Fatal(object message, Exception exception) {
            Console.WriteLine("Fatal: " + message);
            Console.WriteLine("Fatal: " + exception);
        }

        /// <summary>
        /// Logs a fatal level message.
        /// </summary>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="messageFormat">The message format string that is a composite format string.</param>
        /// <param name="messageParameters">An object array that contains zero or more objects to format.</param>
        /// <remarks>
        /// Enables clients to use string.Format syntax when including objects in log messages.
        /// </remarks>
        public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) {
            Console.WriteLine("Fatal: " + messageFormat, messageParameters);
        }

        /// <summary>
        /// Logs a fatal level message.
        /// </summary>
        /// <param name="messageFormat">The message format string that is a composite format string.</param>
        /// <param name="messageParameters">An object array that contains zero or more objects to format.</param>
        /// <remarks>
        /// Enables clients to use string.Format syntax when including objects in log messages.
        /// </remarks>
        public void FatalFormatted(string messageFormat, params object[] messageParameters) {
            Console.WriteLine("Fatal: " + messageFormat, messageParameters);
        }

        /// <summary>
        /// Logs an info level message.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Info(object message) {
            Console.WriteLine("Info: " + message);
        }

        /// <summary>
        /// Logs an info level message and its associated exception.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Info(object message, Exception exception) {
            Console.WriteLine("Info: " + message);
            Console.WriteLine("Info: " + exception);
        }

        /// <summary>
        /// Logs an info level message.
        /// </summary>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="messageFormat">The message format string that is a composite format string.</param>
        /// <param name="messageParameters">An object array that contains zero or more objects to format.</param>
        /// <remarks>
        /// Enables clients to use string.Format syntax when including objects in log messages.
        /// </remarks>
        public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) {
            Console.WriteLine("Info: " + messageFormat, messageParameters);
        }

        /// <summary>
        /// Logs an info level message.
        /// </summary>
        /// <param name="messageFormat">The message format string that is a composite format string.</param>
        /// <param name="messageParameters">An object array that contains zero or more objects to format.</param>
        /// <remarks>
        /// Enables clients to use string.Format syntax when including objects in log messages.
        /// </remarks>
        public void InfoFormatted(string messageFormat, params object[] messageParameters) {
            Console.WriteLine("Info: " + messageFormat, messageParameters);
        }

        /// <summary>
        /// Logs a warn level message.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        public void Warn(object message) {
            Console.WriteLine("Warn: " + message);
        }

        /// <summary>
        /// Logs a warn level message and its associated exception.
        /// </summary>
        /// <param name="message">The message object to log.</param>
        /// <param name="exception">The exception to log, including its stack trace.</param>
        public void Warn(object message, Exception exception) {
            Console.WriteLine("Warn: " + message);
            Console.WriteLine("Warn: " + exception);
        }

        /// <summary>
        /// Logs a warn level message.
        /// </summary>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="messageFormat">The message format string that is a composite format string.</param>
        /// <param name="messageParameters">An object array that contains zero or more objects to format.</param>
        /// <remarks>
        /// Enables clients to use string.Format syntax when including objects in log messages.
        /// </remarks>
        public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters) {
            Console.WriteLine("Warn: " + messageFormat, messageParameters);
        }

        /// <summary>
        /// Logs a warn level message.
        /// </summary>
        /// <param name="messageFormat">The message format string that is a composite format string.</param>
        /// <param name="messageParameters">An object array that contains zero or more objects to format.</param>
        /// <remarks>
        /// Enables clients to use string.Format syntax when including objects in log messages.
        /// </remarks>
        public void WarnFormatted(string messageFormat, params object[] messageParameters) {
            Console.WriteLine("Warn: " + messageFormat, messageParameters);
        }
    }
}
