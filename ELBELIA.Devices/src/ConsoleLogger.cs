using System;

namespace ELBELIA.Devices
{
	/// <summary>
	///     Device Logger that logs messages to the console.
	/// </summary>
	public class ConsoleLogger : IDeviceLogger
	{
		/// <summary>
		///     Prefix to add to error logging messages.
		/// </summary>
		private const string ErrorPrefix = @"Error: ";

		/// <summary>
		///     Prefix to add to debug logging messages.
		/// </summary>
		private const string DebugPrefix = @"Debug: ";

		/// <summary>
		///     Prefix to add to fatal logging messages.
		/// </summary>
		private const string FatalPrefix = @"Fatal: ";

		/// <summary>
		///     Prefix to add to informative logging messages.
		/// </summary>
		private const string InfoPrefix = @"Info: ";

		/// <summary>
		///     Prefix to add to warning logging messages.
		/// </summary>
		private const string WarnPrefix = @"Warn: ";

		/// <summary>
		///     Gets a value indicating whether debug logging is enabled.
		/// </summary>
		public bool IsDebugEnabled { get { return true; } }

		/// <summary>
		///     Gets a value indicating whether error logging is enabled.
		/// </summary>
		public bool IsErrorEnabled { get { return true; } }

		/// <summary>
		///     Gets a value indicating whether fatal logging is enabled.
		/// </summary>
		public bool IsFatalEnabled { get { return true; } }

		/// <summary>
		///     Gets a value indicating whether informative logging is enabled.
		/// </summary>
		public bool IsInfoEnabled { get { return true; } }

		/// <summary>
		///     Gets a value indicating whether warning logging is enabled.
		/// </summary>
		public bool IsWarnEnabled { get { return true; } }

		/// <summary>
		///     Writes a debug message to the log.
		/// </summary>
		/// <param name="message">The message to write.</param>
		public void Debug(object message)
		{
			Console.WriteLine(DebugPrefix + message);
		}

		/// <summary>
		///     Writes a debug message to the log.
		/// </summary>
		/// <param name="message">The message to write.</param>
		/// <param name="exception">An exception associated with the message.</param>
		public void Debug(object message, Exception exception)
		{
			Console.WriteLine(DebugPrefix + message);
			Console.WriteLine(DebugPrefix + exception);
		}

		/// <summary>
		///     Writes a debug message to the log.
		/// </summary>
		/// <param name="formatProvider">An <see cref="IFormatProvider" /> that supplies culture-specific formatting information.</param>
		/// <param name="messageFormat">A composite format string containing formatting directives to parse in the message.</param>
		/// <param name="messageParameters">An object providing parameters for formatting directives in the message.</param>
		public void DebugFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
		{
			Console.WriteLine(string.Format(formatProvider, DebugPrefix + messageFormat, messageParameters));
		}

		/// <summary>
		///     Writes a debug message to the log.
		/// </summary>
		/// <param name="messageFormat">A composite format string containing formatting directives to parse in the message.</param>
		/// <param name="messageParameters">An object providing parameters for formatting directives in the message.</param>
		public void DebugFormatted(string messageFormat, params object[] messageParameters)
		{
			Console.WriteLine(DebugPrefix + messageFormat, messageParameters);
		}

		/// <summary>
		///     Writes an error message to the log.
		/// </summary>
		/// <param name="message">The message to write.</param>
		public void Error(object message)
		{
			Console.WriteLine(ErrorPrefix + message);
		}

		/// <summary>
		///     Writes an error message to the log.
		/// </summary>
		/// <param name="message">The message to write.</param>
		/// <param name="exception">An exception associated with the message.</param>
		public void Error(object message, Exception exception)
		{
			Console.WriteLine(ErrorPrefix + message);
			Console.WriteLine(ErrorPrefix + exception);
		}

		/// <summary>
		///     Writes an error message to the log.
		/// </summary>
		/// <param name="formatProvider">An <see cref="IFormatProvider" /> that supplies culture-specific formatting information.</param>
		/// <param name="messageFormat">A composite format string containing formatting directives to parse in the message.</param>
		/// <param name="messageParameters">An object providing parameters for formatting directives in the message.</param>
		public void ErrorFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
		{
			Console.WriteLine(string.Format(formatProvider, ErrorPrefix + messageFormat, messageParameters));
		}

		/// <summary>
		///     Writes an error message to the log.
		/// </summary>
		/// <param name="messageFormat">A composite format string containing formatting directives to parse in the message.</param>
		/// <param name="messageParameters">An object providing parameters for formatting directives in the message.</param>
		public void ErrorFormatted(string messageFormat, params object[] messageParameters)
		{
			Console.WriteLine(ErrorPrefix + messageFormat, messageParameters);
		}

		/// <summary>
		///     Writes a fatal message to the log.
		/// </summary>
		/// <param name="message">The message to write.</param>
		public void Fatal(object message)
		{
			Console.WriteLine(FatalPrefix + message);
		}

		/// <summary>
		///     Writes a fatal message to the log.
		/// </summary>
		/// <param name="message">The message to write.</param>
		/// <param name="exception">An exception associated with the message.</param>
		public void Fatal(object message, Exception exception)
		{
			Console.WriteLine(FatalPrefix + message);
			Console.WriteLine(FatalPrefix + exception);
		}

		/// <summary>
		///     Writes a fatal message to the log.
		/// </summary>
		/// <param name="formatProvider">An <see cref="IFormatProvider" /> that supplies culture-specific formatting information.</param>
		/// <param name="messageFormat">A composite format string containing formatting directives to parse in the message.</param>
		/// <param name="messageParameters">An object providing parameters for formatting directives in the message.</param>
		public void FatalFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
		{
			Console.WriteLine(string.Format(formatProvider, FatalPrefix + messageFormat, messageParameters));
		}

		/// <summary>
		///     Writes a fatal message to the log.
		/// </summary>
		/// <param name="messageFormat">A composite format string containing formatting directives to parse in the message.</param>
		/// <param name="messageParameters">An object providing parameters for formatting directives in the message.</param>
		public void FatalFormatted(string messageFormat, params object[] messageParameters)
		{
			Console.WriteLine(FatalPrefix + messageFormat, messageParameters);
		}

		/// <summary>
		///     Writes an informative message to the log.
		/// </summary>
		/// <param name="message">The message to write.</param>
		public void Info(object message)
		{
			Console.WriteLine(InfoPrefix + message);
		}

		/// <summary>
		///     Writes an informative message to the log.
		/// </summary>
		/// <param name="message">The message to write.</param>
		/// <param name="exception">An exception associated with the message.</param>
		public void Info(object message, Exception exception)
		{
			Console.WriteLine(InfoPrefix + message);
			Console.WriteLine(InfoPrefix + exception);
		}

		/// <summary>
		///     Writes an informative message to the log.
		/// </summary>
		/// <param name="formatProvider">An <see cref="IFormatProvider" /> that supplies culture-specific formatting information.</param>
		/// <param name="messageFormat">A composite format string containing formatting directives to parse in the message.</param>
		/// <param name="messageParameters">An object providing parameters for formatting directives in the message.</param>
		public void InfoFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
		{
			Console.WriteLine(string.Format(formatProvider, InfoPrefix + messageFormat, messageParameters));
		}

		/// <summary>
		///     Writes an informative message to the log.
		/// </summary>
		/// <param name="messageFormat">A composite format string containing formatting directives to parse in the message.</param>
		/// <param name="messageParameters">An object providing parameters for formatting directives in the message.</param>
		public void InfoFormatted(string messageFormat, params object[] messageParameters)
		{
			Console.WriteLine(InfoPrefix + messageFormat, messageParameters);
		}

		/// <summary>
		///     Writes a warning message to the log.
		/// </summary>
		/// <param name="message">The message to write.</param>
		public void Warn(object message)
		{
			Console.WriteLine(WarnPrefix + message);
		}

		/// <summary>
		///     Writes a warning message to the log.
		/// </summary>
		/// <param name="message">The message to write.</param>
		/// <param name="exception">An exception associated with the message.</param>
		public void Warn(object message, Exception exception)
		{
			Console.WriteLine(WarnPrefix + message);
			Console.WriteLine(WarnPrefix + exception);
		}

		/// <summary>
		///     Writes a warning message to the log.
		/// </summary>
		/// <param name="formatProvider">An <see cref="IFormatProvider" /> that supplies culture-specific formatting information.</param>
		/// <param name="messageFormat">A composite format string containing formatting directives to parse in the message.</param>
		/// <param name="messageParameters">An object providing parameters for formatting directives in the message.</param>
		public void WarnFormatted(IFormatProvider formatProvider, string messageFormat, params object[] messageParameters)
		{
			Console.WriteLine(string.Format(formatProvider, WarnPrefix + messageFormat, messageParameters));
		}

		/// <summary>
		///     Writes a warning message to the log.
		/// </summary>
		/// <param name="messageFormat">A composite format string containing formatting directives to parse in the message.</param>
		/// <param name="messageParameters">An object providing parameters for formatting directives in the message.</param>
		public void WarnFormatted(string messageFormat, params object[] messageParameters)
		{
			Console.WriteLine(WarnPrefix + messageFormat, messageParameters);
		}
	}
}
