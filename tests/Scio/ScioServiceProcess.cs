using System;
using System.Diagnostics;
using System.IO;

namespace Tests.Scio
{
    /// <summary>Runs the SCiO service stand-in (stubs/ScioService, built by the solution) on its default prefix
    /// until disposed. Each use starts a fresh process, so it starts not connected with crop corn.</summary>
    public sealed class ScioServiceProcess : IDisposable
    {
        private readonly Process _process;

        public ScioServiceProcess()
        {
            string dll = StandIns.DllPath("ScioService");

            // The stand-in runs until its stdin closes.
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            });
            var line = _process.StandardOutput.ReadLineAsync();
            if (!line.Wait(TimeSpan.FromSeconds(20)) || line.Result?.StartsWith("listening on ") != true)
            {
                Stop();
                throw new InvalidOperationException("SCiO stand-in did not start: " + _process.StandardError.ReadToEnd());
            }
        }

        public void Dispose()
        {
            Stop();
            _process.Dispose();
        }

        private void Stop()
        {
            _process.StandardInput.Close();
            if (!_process.WaitForExit(5000))
            {
                _process.Kill();
                _process.WaitForExit();
            }
        }
    }
}
