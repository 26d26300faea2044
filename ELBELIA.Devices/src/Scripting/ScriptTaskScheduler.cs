using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Scripting;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;

namespace ELBELIA.Devices.Scripting
    {
    /// <summary>
    /// Provides a task scheduler and thread on which to run tasks.
    /// </summary>
    /// <seealso href="http://msdn.microsoft.com/en-us/library/ee789351.aspx">TaskScheduler Class</seealso>
    public class ScriptTaskScheduler : TaskScheduler, IDisposable
        {
        private readonly string _threadName;

        private readonly object _taskLock = new object();

        private bool _stopScheduler;

        private BlockingCollection<Task> _tasks = new BlockingCollection<Task>();

        private Thread _thread;

        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptTaskScheduler"/> class.
        /// </summary>
        /// <seealso href="http://msdn.microsoft.com/en-us/library/ee789351.aspx">TaskScheduler Class</seealso>
        public ScriptTaskScheduler()
            : this(Guid.NewGuid().ToString())
            {
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptTaskScheduler"/> class.
        /// </summary>
        /// <param name="name">The name of the task scheduler.</param>
        /// <seealso href="http://msdn.microsoft.com/en-us/library/ee789351.aspx">TaskScheduler Class</seealso>
        public ScriptTaskScheduler(string name)
            {
            this._threadName = name;

            if (string.IsNullOrEmpty(name))
                {
                this._threadName = Guid.NewGuid().ToString();
                }

            this.RunTasks();
            }

        #endregion

        /// <summary>
        /// Gets the maximum concurrency level this <b>TaskScheduler</b> is able to support.
        /// </summary>
        /// <value>The maximum concurrency level.</value>
        /// <seealso
        ///     href="http://msdn.microsoft.com/en-us/library/system.threading.tasks.taskscheduler.maximumconcurrencylevel.aspx">TaskScheduler.MaximumConcurrencyLevel Property</seealso>
        public override int MaximumConcurrencyLevel
            {
            get
                {
                return 1;
                }
            }

        /// <summary>
        /// Gets whether the scheduler is currently executing a task.
        /// </summary>
        /// <value><see langword="true"/> if the scheduler is currently executing a task; otherwise, <see langword="false"/>.</value>
        public bool CurrentlyExecutingTask
            {
            get;
            private set;
            }

        /// <summary>
        /// Gets the number of tasks remaining to be processed by the scheduler.
        /// </summary>
        /// <value>The number of remaining tasks.</value>
        public int RemainingTasks
            {
            get
                {
                lock (this._taskLock)
                    {
                    return this._tasks == null ? 0 : this._tasks.Count;
                    }
                }
            }

        /// <summary>
        /// Releases all resources used by this <b>ScriptTaskScheduler</b> object.
        /// </summary>
        public void Dispose()
            {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            }

        /// <summary>
        /// Method called by a public Dispose() method and the Finalize() method.
        /// </summary>
        /// <param name="disposing">Indicates whether this method is being called by a public Dispose() method
        /// or the Finalize() method.</param>
        protected virtual void Dispose(bool disposing)
            {
            if (disposing)
                {
                lock (this._taskLock)
                    {
                    this._stopScheduler = true;
                    if (this._tasks != null)
                        {
                        this._tasks.CompleteAdding();
                        this._cancellationTokenSource.Cancel();
                        }
                    }
                if (this._thread != null && this._thread != Thread.CurrentThread)
                    {
                    // wait for the task thread to exit (called from a task on it, it exits once that task returns)
                    bool exited = this._thread.Join(400);

                    if (!exited)
                        {
                        // something bad is happening in the thread; .NET cannot abort it, so give it longer
                        this._thread.Join(2000);
                        }
                    }

                if (this._tasks != null)
                    {
                    this._tasks.Dispose();
                    this._tasks = null;
                    this._cancellationTokenSource.Dispose();
                    this._cancellationTokenSource = null;
                    }
                }
            }

        /// <summary>
        /// For debugger support only, generates an enumerable of <b>Task</b> instances currently queued to the scheduler waiting to be executed.
        /// </summary>
        /// <returns>An enumerable that allows a debugger to traverse the tasks currently queued to this scheduler.</returns>
        /// <seealso
        ///     href="http://msdn.microsoft.com/en-us/library/dd270693.aspx">TaskScheduler.GetScheduledTasks method</seealso>
        protected override IEnumerable<Task> GetScheduledTasks()
            {
            lock (this._taskLock)
                {
                return this._tasks == null ? new List<Task>() : this._tasks.ToList<Task>();
                }
            }

        /// <summary>
        /// Queues a <see cref="Task"/> to the this scheduler.
        /// </summary>
        /// <param name="task">The <see cref="Task"/> to be queued.</param>
        protected override void QueueTask(Task task)
            {
            lock (this._taskLock)
                {
                if (this._tasks != null)
                    {
                    this._tasks.Add(task);
                    }
                }
            }

        /// <summary>
        /// Determines whether a <b>Task</b> may be inlined.
        /// </summary>
        /// <param name="task">The <b>Task</b> to be executed.</param>
        /// <param name="taskWasPreviouslyQueued"><b>True</b> if the task was previously queued; otherwise, <b>false</b>.</param>
        /// <returns><b>True</b> if <paramref name="task"/> was successfully executed inline; otherwise, <b>false</b>.</returns>
        /// <remarks>
        /// Tasks are only executed inline when the calling thread is the scheduler's own thread.
        /// </remarks>
        /// <seealso
        ///     href="http://msdn.microsoft.com/en-us/library/ee789351.aspx">How to: Create a Task scheduler that limits the degree of concurrency</seealso>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
            // reject execution of tasks from other threads
            if (Thread.CurrentThread != this._thread)
                {
                return false;
                }
            return this.TryExecuteTask(task);
            }

        /// <summary>
        /// Runs the tasks.
        /// </summary>
        private void RunTasks()
            {
            this._thread = new Thread(
                () =>
                    {
                    try
                        {
                        while (!this._stopScheduler)
                            {
                            try
                                {
                                foreach (Task task in this._tasks.GetConsumingEnumerable(this._cancellationTokenSource.Token))
                                    {
                                    lock (this._taskLock)
                                        {
                                        if (this._stopScheduler)
                                            {
                                            break;
                                            }
                                        this.CurrentlyExecutingTask = true;
                                        }
                                    this.TryExecuteTask(task);

                                    lock (this._taskLock)
                                        {
                                        this.CurrentlyExecutingTask = false;
                                        }
                                    }
                                }
                            catch (OperationCanceledException)
                                {
                                // terminates the loop, does not indicate an error
                                }
                            catch (ObjectDisposedException)
                                {
                                // terminates the loop, does not indicate an error
                                }
                            }
                        }
                    catch (ThreadAbortException ex)
                        {
                        // the device has killed this thread
                        if (ex.ExceptionState is KeyboardInterruptException)
                            {
                            // reset the abort, so the thread just ends
                            Thread.ResetAbort();
                            }
                        else
                            {
                            throw;
                            }
                        }
                    finally
                        {
                        lock (this._taskLock)
                            {
                            this.CurrentlyExecutingTask = false;
                            }
                        }
                    })
                {
                    Name = string.Format(CultureInfo.InvariantCulture, "{0}", this._threadName), 
                    IsBackground = true, 
                    CurrentCulture = CultureInfo.CurrentCulture, 
                    CurrentUICulture = CultureInfo.CurrentUICulture
                };

            try
                {
                if (OperatingSystem.IsWindows())
                    {
                    this._thread.SetApartmentState(ApartmentState.MTA);
                    }
                this._thread.Start();
                }
            catch (ThreadStartException x)
                {
                Console.WriteLine(x.Message);
                Console.Write(x.StackTrace);
                }
            }

        /// <summary>
        /// Stops the scheduler by preventing the scheduler from processing any more queued tasks.
        /// </summary>
        public void StopScheduler()
            {
            lock (this._taskLock)
                {
                this._stopScheduler = true;
                }
            }
        }
    }
