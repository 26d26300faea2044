using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests.Can
{
    /// <summary>Starts stubs/CanDevice (or a silent program) behind a socat pty with a unique link under /tmp; kills socat when disposed.</summary>
    public sealed class CanStandIn : IDisposable
    {
        private readonly Process _socat;
        private bool _disposed;

        static CanStandIn()
        {
            // SerialCanPort.Open blocks its caller while its serial reads complete on the thread pool, and tests run on pool
            // threads: keep threads ready so that blocked tests do not hold the reads up past the 500 ms ping window.
            ThreadPool.GetMinThreads(out var workers, out var completions);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), completions);
        }

        private CanStandIn(string command, bool waitForDevice)
        {
            PortName = $"/tmp/ttyCAN-{Guid.NewGuid():N}";
            var ready = new ManualResetEventSlim(!waitForDevice);
            var start = new ProcessStartInfo("socat") { RedirectStandardError = true, UseShellExecute = false };
            start.ArgumentList.Add("-T60"); // ends by itself after a minute without traffic should the test host die first
            start.ArgumentList.Add($"PTY,link={PortName},raw,echo=0");
            start.ArgumentList.Add("EXEC:" + command);
            _socat = new Process { StartInfo = start };
            // The stand-in announces itself on stderr just before it starts reading its input.
            _socat.ErrorDataReceived += (_, e) => { if (e.Data?.StartsWith("CanDevice: converter") == true) ready.Set(); };
            _socat.Start();
            _socat.BeginErrorReadLine();
            if (!SpinWait.SpinUntil(() => File.Exists(PortName), TimeSpan.FromSeconds(10)) || !ready.Wait(TimeSpan.FromSeconds(30)))
            {
                Dispose();
                throw new TimeoutException("CAN stand-in did not start: " + command);
            }
        }

        public string PortName { get; }

        /// <summary>The converter with the DSP behind it; options as stubs/CanDevice takes them (--version N, --no-scio).</summary>
        public static CanStandIn Start(string options = "") => new CanStandIn($"dotnet {StandIns.DllPath("CanDevice")} {options}".Trim(), true);

        /// <summary>A pty with nothing answering behind it.</summary>
        public static CanStandIn Silent() => new CanStandIn("sleep 60", false);

        public void Dispose()
        {
            if (_disposed) { return; }
            _disposed = true;
            try { _socat.Kill(true); } catch (InvalidOperationException) { }
            _socat.WaitForExit(5000);
            _socat.Dispose();
            File.Delete(PortName);
        }
    }
}
