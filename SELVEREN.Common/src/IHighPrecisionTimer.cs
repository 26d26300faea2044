using System;

namespace SELVEREN.Common
{
    /// <summary>
    /// Defines the interface of a timer that measures elapsed time with high precision
    /// </summary>
    public interface IHighPrecisionTimer : IDisposable
    {
        /// <summary>
        /// Gets the total elapsed time.
        /// </summary>
        TimeSpan Elapsed { get; }

        /// <summary>
        /// Gets the total elapsed time in milliseconds.
        /// </summary>
        long ElapsedMilliseconds { get; }

        /// <summary>
        /// Gets a value indicating whether the timer is running.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Gets the precision of the timer.
        /// </summary>
        int Precision { get; }

        /// <summary>
        /// Gets a value indicating whether the timer is disposed.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Starts measuring elapsed time.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops measuring elapsed time.
        /// </summary>
        void Stop();
    }
}
