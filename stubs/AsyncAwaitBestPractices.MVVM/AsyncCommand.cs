// Stand-in for the AsyncAwaitBestPractices.MVVM package (not served here): an ICommand that runs a task, with only
// the members that MainViewModel and LoadBehavior call.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM
{
    public interface IAsyncCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<object, bool> _canExecute;

        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public async void Execute(object parameter) => await _execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
