/*
 * Carries one CAN frame to event handlers, either ready-made or as raw bytes converted on first
 * read; Elapsed is the time since construction plus a given offset.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ELBELIA.Devices
{
    public class CanFrameEventArgs : EventArgs
    {
        private readonly Stopwatch _timer = Stopwatch.StartNew();
        private readonly TimeSpan _offset;

        public CanFrameEventArgs(CanFrame frame)
        {
            _frame = frame;
        }

        public CanFrameEventArgs(byte[] rawFrame, TimeSpan elapsed)
        {
            RawData = rawFrame;
            _offset = elapsed;
        }

        /// <summary>
        /// The raw-bytes frame is built once, stamped with Elapsed at that first read.
        /// </summary>
        public CanFrame Frame => _frame ?? (_frame = CanFrame.Create(RawData, Elapsed));

        private CanFrame _frame;

        public bool Handled { get; set; }
        public TimeSpan Elapsed => _timer.Elapsed + _offset;
        public byte[] RawData { get; }
    }
}
