// Stand-in for the AsyncAwaitBestPractices and AsyncAwaitBestPractices.MVVM packages.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        /// <summary>
        /// Runs the task without awaiting it; an exception goes to onException.
        /// </summary>
        public static void SafeFireAndForget(this Task task, in Action<Exception> onException = null, in bool continueOnCapturedContext = false)
        {
            Run(task, onException, continueOnCapturedContext);
        }

        private static async void Run(Task task, Action<Exception> onException, bool continueOnCapturedContext)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex) when (onException != null)
            {
                onException(ex);
            }
        }
    }
}

namespace AsyncAwaitBestPractices.MVVM
{
    public class AsyncCommand<T> : ICommand
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<object, bool> _canExecute;
        private readonly Action<Exception> _onException;

        public AsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _onException = onException;
        }

        /// <summary>
        /// Handlers are dropped here; the package's command raises this event from
        /// RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        /// <summary>
        /// A non-T parameter throws InvalidCastException here, not the package's
        /// InvalidCommandParameterException.
        /// </summary>
        public void Execute(object parameter) => _execute((T)parameter).SafeFireAndForget(_onException);
    }
}
