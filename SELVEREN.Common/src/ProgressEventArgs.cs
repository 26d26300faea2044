/*
 * Event data for progress reports: the work done and the total work, an optional status text, and
 * a percentage derived from them.
 */
using System;

namespace SELVEREN.Common
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(long current, long total) : this(current, total, string.Empty)
        {
        }

        public ProgressEventArgs(long current, long total, string status)
        {
            // CurrentWork is capped at total, but the percentage uses the uncapped value: 150 of
            // 100 gives CurrentWork 100 and ProgressPercent 150.
            CurrentWork = current > total ? total : current;
            TotalWork = total;
            Status = status;
            // A total of zero or less gives 0 percent and avoids dividing by zero.
            if (total <= 0)
            {
                ProgressPercent = 0;
            }
            else
            {
                // Example: 25 of 200 gives 12.5.
                ProgressPercent = (double)current / (double)total * 100;
            }
        }

        public long CurrentWork { get; private set; }

        public long TotalWork { get; private set; }

        public string Status { get; private set; }

        public double ProgressPercent { get; private set; }
    }
}
