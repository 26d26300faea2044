/*
 * Checks that the console logger writes each message as a line prefixed with its level, by
 * capturing standard output while a command processor, a logger provider and the default provider
 * log through it.
 */
using System;
using System.IO;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using Xunit;

namespace Tests.Devices
{
    public class LoggingTests
    {
        [Fact]
        public void LoggersWriteLeveledLinesToTheConsole()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                var logger = new ConsoleLogger();
                new CommandProcessor(logger).CompleteCommand(5);
                new DefaultLoggerProvider(logger).GetDeviceLogger(typeof(Device)).Error("Port lost", new IOException("COM3 closed"));
                DefaultLoggerProvider.Default.GetDeviceLogger("Scale").InfoFormatted("Enable {0} took {1} ms", "Scale", 12);
            }
            finally
            {
                // Restores the real console output even if logging throws, so later tests do not
                // write into this test's writer.
                Console.SetOut(console);
            }

            var text = output.ToString();
            Assert.Contains("Warn: Command key: 5 did not have any pending results when it completed" + Environment.NewLine, text);
            Assert.Contains("Error: Port lost" + Environment.NewLine, text);
            Assert.Contains("Error: System.IO.IOException: COM3 closed", text);
            Assert.Contains("Info: Enable Scale took 12 ms", text);
        }
    }
}
