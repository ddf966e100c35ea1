/*
 * Wraps an asynchronous delegate as a bindable ICommand that turns itself off while a run is
 * pending. ExecuteAsync checks CanExecute, sets the executing flag and raises CanExecuteChanged,
 * awaits the delegate, then clears the flag and raises the event again in a finally block, so the
 * command comes back on even when the delegate throws. The optional check delegate is combined
 * with the flag. The generic class repeats this with a parameter of type T, and both classes
 * forward the plain ICommand members to their own.
 */
using System;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.Utils.Commands
{
    /// <summary>
    /// A command that runs an asynchronous action. While the action runs the command cannot execute
    /// again; ChangeCanExecute tells bound controls to ask CanExecute anew.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        /// <summary>
        /// True from just before the delegate starts until it completes or faults, so a second
        /// ExecuteAsync call returns at once instead of starting another run.
        /// </summary>
        private bool _isExecuting;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute()
        {
            // A missing check counts as true, so with no check given the command is enabled
            // whenever no run is pending.
            return !_isExecuting && (_canExecute?.Invoke() ?? true);
        }

        public async Task ExecuteAsync()
        {
            if (!CanExecute())
            {
                return;
            }

            _isExecuting = true;
            // Raised after the flag is set so bound controls turn off for the length of the run.
            ChangeCanExecute();
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the finally block and
                // its event run on the caller's context, such as the UI thread.
                await _execute().ConfigureAwait(true);
            }
            finally
            {
                _isExecuting = false;
                ChangeCanExecute();
            }
        }

        public void ChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool System.Windows.Input.ICommand.CanExecute(object parameter) => CanExecute();

        /// <summary>
        /// ICommand.Execute returns void, so it only awaits ExecuteAsync; the parameter is ignored.
        /// </summary>
        async void System.Windows.Input.ICommand.Execute(object parameter) => await ExecuteAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// The typed form of AsyncCommand: the action and the check take the command parameter.
    /// </summary>
    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;
        private bool _isExecuting;

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter)
        {
            return !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);
        }

        public async Task ExecuteAsync(T parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            _isExecuting = true;
            ChangeCanExecute();
            try
            {
                await _execute(parameter).ConfigureAwait(true);
            }
            finally
            {
                _isExecuting = false;
                ChangeCanExecute();
            }
        }

        public void ChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A non-null argument of another type reports false rather than reaching the cast.
        /// </summary>
        bool System.Windows.Input.ICommand.CanExecute(object parameter) => parameter is T || parameter == null ? CanExecute((T)parameter) : false;

        async void System.Windows.Input.ICommand.Execute(object parameter) => await ExecuteAsync((T)parameter).ConfigureAwait(true);
    }
}
