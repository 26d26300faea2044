/*
 * Runs a caller-supplied callback on its own highest-priority thread each time a Win32 waitable
 * timer fires, and measures the running time with a Stopwatch. The constructor creates the
 * auto-reset native timer and reads the finest multimedia timer resolution into Precision. Start
 * arms the timer for Period milliseconds and starts the callback thread, which waits on the kill
 * event and the timer together. Stop cancels the timer, signals the kill event, and joins the
 * thread or aborts it. Start and Stop share _stateLock and _running, so repeating either call does
 * nothing, and Dispose stops the timer before closing the native handle.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace SELVEREN.Common
{
    [Localizable(false)]
    public class HighPrecisionTimer : IHighPrecisionTimer, IDisposable
    {
        /// <summary>
        /// Milliseconds Stop waits for the callback thread to exit before it falls back to
        /// Thread.Abort.
        /// </summary>
        private const int CallbackThreadJoinTimeout = 100;

        /// <summary>
        /// Callback action.
        /// </summary>
        private readonly Action<object> _callback;

        /// <summary>
        /// Thread for running periodic callback.
        /// </summary>
        private Thread _callbackThread;

        /// <summary>
        /// Event for killing periodic callback thread.
        /// </summary>
        private readonly AutoResetEvent _callbackThreadKillEvent;

        /// <summary>
        /// Timer is disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// State lock.
        /// </summary>
        private readonly object _stateLock = new object();

        /// <summary>
        /// Timer is running.
        /// </summary>
        private bool _running;

        /// <summary>
        /// Native timer handle.
        /// </summary>
        private readonly IntPtr _timerHandle;

        /// <summary>
        /// Parameter for callbacks.
        /// </summary>
        private readonly object _param;

        /// <summary>
        /// Stopwatch for measuring elapsed time.
        /// </summary>
        private readonly Stopwatch _stopwatch;

        #region ctor

        /// <summary>
        /// Creates new instance and initializes it.
        /// </summary>
        public HighPrecisionTimer(int period, Action<object> callback, object param)
        {
            _callback = callback;
            // Auto-reset, so each Set wakes the callback thread once and the event returns to
            // unsignaled when that wait consumes it.
            _callbackThreadKillEvent = new AutoResetEvent(false);
            _param = param;
            _stopwatch = new Stopwatch();

            Period = period;
            // Read once here, so Precision never changes afterwards.
            Precision = GetPrecision();

            // Auto-reset (bManualReset false), so each expiry releases one wait, and unnamed, so
            // no other process can open it by name.
            _timerHandle = CreateWaitableTimer(IntPtr.Zero, false, null);
            if (_timerHandle == IntPtr.Zero)
            {
                var error = Marshal.GetLastWin32Error();

                throw new Win32Exception(string.Format("Failed to set native event with error: {0}.", error));
            }
        }

        /// <summary>
        /// This can also run after Dispose without harm: Stop returns early because _running is
        /// false, and the _disposed check skips a second CloseHandle.
        /// </summary>
        ~HighPrecisionTimer()
        {
            Dispose(false);
        }

        #endregion

        #region Implementation of IHighPrecisionTimer

        /// <summary>
        /// Time since the last Start, frozen by Stop and reset to zero by the next Start or
        /// Restart.
        /// </summary>
        public TimeSpan Elapsed
        {
            get { return _stopwatch.Elapsed; }
        }

        public long ElapsedMilliseconds
        {
            get { return _stopwatch.ElapsedMilliseconds; }
        }

        public bool IsRunning
        {
            get { return _running; }
        }

        /// <summary>
        /// Timer period in milliseconds, which Start uses both as the first due time and as the
        /// repeat interval.
        /// </summary>
        public int Period { get; private set; }

        /// <summary>
        /// Smallest timer resolution in milliseconds, as reported by timeGetDevCaps at
        /// construction.
        /// </summary>
        public int Precision { get; }

        public bool IsDisposed
        {
            get { return _disposed; }
        }

        #endregion

        private void CreateCallbackThread()
        {
            // A new thread is built on every Start because a Thread object cannot be started
            // twice, and highest priority shortens the delay between a tick and its callback.
            _callbackThread = new Thread(CallbackThreadProc)
            {
                Priority = ThreadPriority.Highest
            };
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #region Enums

        /// <summary>
        /// Return codes of the Winmm calls; only MMSYSERR_NOERROR is tested, and any other code
        /// appears in the exception text.
        /// </summary>
        private enum MMRESULT : uint
        {
            MMSYSERR_NOERROR = 0, // No error: Success
            MMSYSERR_ERROR = 1, // Unspecified error
            MMSYSERR_BADDEVICEID = 2, // Device ID out of range
            MMSYSERR_NOTENABLED = 3, // Driver failed enable
            MMSYSERR_ALLOCATED = 4, // Device already allocated
            MMSYSERR_INVALHANDLE = 5, // Device handle is invalid
            MMSYSERR_NODRIVER = 6, // No device driver present
            MMSYSERR_NOMEM = 7, // Memory allocation error
            MMSYSERR_NOTSUPPORTED = 8, // Function not supported
            MMSYSERR_BADERRNUM = 9, // Error value out of range
            MMSYSERR_INVALFLAG = 10, // Invalid flag passed
            MMSYSERR_INVALPARAM = 11, // Invalid parameter passed
            MMSYSERR_HANDLEBUSY = 12, // Handle being used simultaneously on another thread (eg callback)
            MMSYSERR_INVALIDALIAS = 13, // Specified alias not found
            MMSYSERR_BADDB = 14, // Bad registry database
            MMSYSERR_KEYNOTFOUND = 15, // Registry key not found
            MMSYSERR_READERROR = 16, // Registry read error
            MMSYSERR_WRITEERROR = 17, // Registry write error
            MMSYSERR_DELETEERROR = 18, // Registry delete error
            MMSYSERR_VALNOTFOUND = 19, // Registry value not found
            MMSYSERR_NODRIVERCB = 20, // Driver does not call DriverCallback
            WAVERR_BADFORMAT = 32, // Unsupported wave format
            WAVERR_STILLPLAYING = 33, // Still something playing
            WAVERR_UNPREPARED = 34, // Header not prepared
        }

        #endregion

        #region Interop

        /// <summary>
        /// Used as the wait timeout, so the callback thread blocks until one of its handles is
        /// signaled.
        /// </summary>
        private const uint INFINITE = 0xFFFFFFFF;

        /// <summary>
        /// Something has signalled.
        /// </summary>
        private const uint WAIT_OBJECT_0 = 0;

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool CancelWaitableTimer(IntPtr hTimer);

        [DllImport("Kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("Kernel32.dll")]
        private static extern IntPtr CreateEvent(
            IntPtr lpEventAttributes,
            bool bManualReset,
            bool bInitialState,
            string lpName);

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateWaitableTimer(
            IntPtr lpTimerAttributes,
            bool bManualReset,
            string lpTimerName);

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool SetWaitableTimer(
            IntPtr hTimer,
            ref long pDueTime,
            int lPeriod,
            IntPtr pfnCompletionRoutine,
            IntPtr lpArgToCompletionRoutine,
            bool fResume);

        [DllImport("Kernel32.dll")]
        private static extern int WaitForMultipleObjects(
            int nCount,
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] lpHandles,
            bool bWaitAll,
            uint dwMilliseconds);

        [DllImport("Winmm.dll")]
        private static extern MMRESULT timeBeginPeriod(uint uPeriod);

        [DllImport("Winmm.dll")]
        private static extern MMRESULT timeEndPeriod(uint uPeriod);

        [DllImport("Winmm.dll")]
        private static extern MMRESULT timeGetDevCaps(ref TIMECAPS ptc, int cbtc);

        #endregion

        #region Nested types

        /// <summary>
        /// The layout must match the native structure, because its marshalled size is passed to
        /// timeGetDevCaps.
        /// </summary>
        private struct TIMECAPS
        {
            public uint wPeriodMin;
            public uint wPeriodMax;
        }

        #endregion

        /// <summary>
        /// Body of the callback thread: it runs one callback per timer expiry until the kill event
        /// wins the wait.
        /// </summary>
        private void CallbackThreadProc()
        {
            // The kill event comes first, so a return of WAIT_OBJECT_0 means stop and
            // WAIT_OBJECT_0 + 1 means the timer fired.
            var handles = new[]
            {
                _callbackThreadKillEvent.SafeWaitHandle.DangerousGetHandle(),
                _timerHandle
            };

            // bWaitAll is false, so the wait returns as soon as either handle is signaled; if both
            // are, the lower index (the kill event) is reported and the loop ends.
            while (WaitForMultipleObjects(handles.Length, handles, false, INFINITE) != WAIT_OBJECT_0)
            {
                // A tick that arrives after Dispose ends the thread without invoking the callback.
                if (_disposed)
                {
                    return;
                }

                // The callback runs on this thread, so expiries that pass while it runs do not
                // queue up; the next wait sees at most one pending expiry.
                _callback(_param);
            }
        }

        /// <summary>
        /// disposing is not used, so the Dispose path and the finalizer path do the same work.
        /// </summary>
        private void Dispose(bool disposing)
        {
            Stop();

            // Keeps a second Dispose call from closing the handle twice.
            if (!_disposed)
            {
                CloseHandle(_timerHandle);
            }

            _disposed = true;
        }

        private int GetPrecision()
        {
            var timeCapabilities = new TIMECAPS();
            // Marshal.SizeOf supplies the byte size of TIMECAPS as the cbtc argument.
            var result = timeGetDevCaps(ref timeCapabilities, Marshal.SizeOf(typeof(TIMECAPS)));
            if (result != MMRESULT.MMSYSERR_NOERROR)
            {
                throw new Win32Exception(string.Format("Failed to retrieve timer precision with error {0}.", result));
            }

            // wPeriodMin is the finest period, in milliseconds, that the multimedia timer
            // supports.
            return (int)timeCapabilities.wPeriodMin;
        }

        /// <summary>
        /// Restarts timer.
        /// </summary>
        public void Restart()
        {
            // Stop must come first because Start returns early while the timer is running; the
            // stopwatch then restarts from zero.
            Stop();
            Start();
        }

        /// <summary>
        /// Starts timer.
        /// </summary>
        public void Start(int dueTime)
        {
            // Only the stored Period changes here; if the timer is already running, Start returns
            // early and the new value takes effect after the next Stop and Start.
            Period = dueTime;
            Start();
        }

        /// <summary>
        /// Starts timer.
        /// </summary>
        public void Start()
        {
            lock (_stateLock)
            {
                // A second Start while running leaves the timer, the thread and the stopwatch
                // untouched.
                if (_running)
                {
                    return;
                }

                _stopwatch.Restart();

                // The thread is waiting before the timer is armed, so the first expiry cannot be
                // missed.
                CreateCallbackThread();
                _callbackThread.Start();

                // A negative due time is relative, in 100-nanosecond units: Period 10 gives
                // -100000, so the first expiry comes 10 ms from now and later ones every Period
                // ms.
                long duetime = -Period * 10000L;
                if (!SetWaitableTimer(
                    _timerHandle,
                    ref duetime,
                    Period,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    false))
                {
                    throw new Win32Exception(
                        string.Format("Failed to set timer with error: {0}.", Marshal.GetLastWin32Error()));
                }

                // Raises the system timer resolution to Precision while running; Stop lowers it again.
                timeBeginPeriod((uint)Precision);

                // Set only after the native timer is armed, so if SetWaitableTimer throws, the
                // timer still counts as stopped.
                _running = true;
            }
        }

        /// <summary>
        /// Stops timer.
        /// </summary>
        public void Stop()
        {
            lock (_stateLock)
            {
                if (!_running)
                {
                    return;
                }

                // Elapsed stays frozen at the value reached when Stop ran.
                _stopwatch.Stop();

                // The timer is cancelled before the thread is told to exit, so no new tick can
                // arrive in between.
                if (!CancelWaitableTimer(_timerHandle))
                {
                    throw new Win32Exception(
                        string.Format("Failed to cancel timer with error: {0}", Marshal.GetLastWin32Error()));
                }

                timeEndPeriod((uint)Precision);

                _callbackThreadKillEvent.Set();
                // When Stop is called from inside the callback, the thread cannot join itself; it
                // sees the kill event on its next wait and exits.
                if (_callbackThread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId &&
                    !_callbackThread.Join(CallbackThreadJoinTimeout))
                {
                    // Thread.Abort(): https://msdn.microsoft.com/en-us/library/ty8d3wta(v=vs.110).aspx
                    // While this method is frequently necessary in single application domains to terminate
                    // a thread, it will not always be effective. The common language runtime does not guarantee
                    // that an aborted thread can be stopped. To determine whether a thread has actually aborted,
                    // use Thread.Join with a timeout value. 
                    try
                    {
                        _callbackThread.Abort();
                    }
                    catch (PlatformNotSupportedException)
                    {
                        // .NET cannot abort a thread. This one takes the kill event when its callback
                        // returns; if Start comes first, the new thread takes it and this one goes on
                        // serving the timer, so one thread still runs the callbacks.
                    }
                }

                // Cleared even when the thread had to be aborted, so a later Start creates a new
                // thread.
                _running = false;
            }
        }
    }
}
