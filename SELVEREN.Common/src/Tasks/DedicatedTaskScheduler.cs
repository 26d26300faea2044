/*
 * Runs every task queued to it on one dedicated thread in STA mode. The constructor creates and
 * starts that thread. QueueTask adds tasks to a blocking collection, and the thread drains it in
 * order, so tasks run one at a time in queue order. Dispose closes the queue, waits for the thread
 * to finish, then releases the collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common.Tasks
{
    public class DedicatedTaskScheduler : TaskScheduler
    {
        private readonly CancellationTokenSource _cancellationTokenSource;
        private BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
        private Thread _thread;

        public DedicatedTaskScheduler() : this(ThreadPriority.Normal, $"Task Scheduler Thread {Guid.NewGuid()}", true)
        {
        }

        public DedicatedTaskScheduler(ThreadPriority threadPriority, string threadName, bool isBackground)
        {
            _cancellationTokenSource = new CancellationTokenSource();

            _thread = new Thread(() =>
            {
                try
                {
                    // Blocks while the queue is empty. The loop ends once CompleteAdding has been
                    // called and the queue is drained.
                    foreach (var task in _tasks.GetConsumingEnumerable(_cancellationTokenSource.Token))
                        TryExecuteTask(task);
                }
                catch (OperationCanceledException)
                {
                    // ignored
                }
            })
            {
                Name = threadName,
                IsBackground = isBackground,
                Priority = threadPriority
            };

            // The apartment state has to be set before Start, which lets tasks use COM objects
            // that require a single-threaded apartment.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
        }

        public override int MaximumConcurrencyLevel => 1;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Called with false, nothing is released.
            if (!disposing) return;

            // A second Dispose finds _thread null and skips straight to Cancel.
            if (_thread != null)
            {
                // The worker runs the tasks still queued before it leaves, so no one waits on them forever.
                _tasks.CompleteAdding();
                // Calling Dispose from a task on this scheduler would leave Join waiting for its
                // own thread.
                _thread.Join();
                _tasks.Dispose();

                _tasks = null;
                _thread = null;
            }

            _cancellationTokenSource.Cancel();
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks.ToArray();
        }

        protected override void QueueTask(Task task)
        {
            _tasks.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // On any other thread it returns false, so the task stays queued and runs on the
            // dedicated thread.
            if (Thread.CurrentThread != _thread) return false; // only inline on the dedicated thread

            return TryExecuteTask(task);
        }
    }
}
