/*
 * Lets bound UI controls run asynchronous work. Execute returns void, as ICommand requires, and
 * awaits ExecuteAsync, which reports any exception from the work to App Center crash tracking and
 * then returns normally. The generic class only wraps typed delegates around the object-based
 * ones, so both share one execution path. Nothing raises CanExecuteChanged on its own; owners call
 * RaiseCanExecuteChanged when the CanExecute answer may change.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;

namespace Ralvavik.Belnetix.Commands
{
    /// <summary>
    /// Runs an asynchronous action; an exception it throws is reported to crash tracking instead
    /// of ending the app.
    /// </summary>
    public class AsyncCommandWithErrorTracking : ICommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Adapts parameterless delegates by ignoring the command parameter. A null canExecute
        /// stays null, so CanExecute falls back to true.
        /// </summary>
        public AsyncCommandWithErrorTracking(Func<Task> execute, Func<bool> canExecute = null)
            : this(_ => execute(), canExecute == null ? (Func<object, bool>)null : _ => canExecute())
        {
        }

        protected AsyncCommandWithErrorTracking(Func<object, Task> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter)
        {
            return _canExecute?.Invoke(parameter) ?? true;
        }

        /// <summary>
        /// This method never throws, since ExecuteAsync catches everything, and it does not check
        /// CanExecute first.
        /// </summary>
        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        public virtual async Task ExecuteAsync(object parameter)
        {
            try
            {
                // A synchronous throw inside _execute lands in the same catch as a faulted task.
                await _execute(parameter);
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class AsyncCommandWithErrorTracking<T> : AsyncCommandWithErrorTracking
    {
        /// <summary>
        /// A parameter of the wrong type fails the cast inside the lambda. During execution that
        /// failure is caught and tracked, but from CanExecute it reaches the caller.
        /// </summary>
        public AsyncCommandWithErrorTracking(Func<T, Task> execute, Func<T, bool> canExecute = null)
            : base(p => execute((T)p), canExecute == null ? (Func<object, bool>)null : p => canExecute((T)p))
        {
        }
    }
}
