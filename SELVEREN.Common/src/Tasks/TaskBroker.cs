/*
 * Runs a delegate on a given scheduler and blocks the caller until it finishes, returning its
 * result. Any exception from the delegate surfaces as an AggregateException from Wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common.Tasks
{
    public class TaskBroker
    {
        private readonly TaskScheduler _taskScheduler;

        public TaskBroker(TaskScheduler taskScheduler)
        {
            if (taskScheduler == null) throw new ArgumentNullException(nameof(taskScheduler));

            _taskScheduler = taskScheduler;
        }

        public virtual void RunTask(Action action)
        {
            // When the caller is already on a DedicatedTaskScheduler's own thread, Wait can run
            // the task inline through TryExecuteTaskInline instead of waiting on the queue.
            Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, _taskScheduler).Wait();
        }

        public virtual T RunTask<T>(Func<T> function)
        {
            var task = Task.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);
            task.Wait();
            return task.Result;
        }
    }
}
