/*
 * Adds StartNew overloads that take a UI culture and wrap the action so the worker thread's
 * CurrentUICulture is set before the action runs. The other arguments go unchanged to the matching
 * TaskFactory.StartNew overload, so culture-dependent lookups inside the action follow the
 * supplied culture.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace ELBELIA.Devices
{
    internal static class TaskFactoryExtensions
    {
        public static Task StartNew(this TaskFactory taskFactory, Action action, CultureInfo uiCulture)
        {
            return taskFactory.StartNew(() =>
            {
                // Set inside the task body so it applies to whichever thread runs the task.
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                action();
                return;
            });
        }

        public static Task StartNew(this TaskFactory taskFactory, Action action, TaskCreationOptions creationOptions, CultureInfo uiCulture)
        {
            return taskFactory.StartNew(() =>
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                action();
                return;
            }, creationOptions);
        }

        public static Task StartNew(this TaskFactory taskFactory, Action action, CancellationToken cancellationToken,
            TaskCreationOptions creationOptions, TaskScheduler scheduler, CultureInfo uiCulture)
        {
            return taskFactory.StartNew(() =>
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                action();
                return;
            }, cancellationToken, creationOptions, scheduler);
        }
    }
}
