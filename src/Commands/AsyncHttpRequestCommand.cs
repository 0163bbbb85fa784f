using System;
using System.Threading.Tasks;

namespace Ralvavik.Belnetix.Commands
{
    /// <summary>
    /// A command that starts a server request: a second tap while the request runs is ignored.
    /// </summary>
    public class AsyncHttpRequestCommand : AsyncCommandWithErrorTracking
    {
        private bool _isRunning;

        public AsyncHttpRequestCommand(Func<Task> execute, Func<bool> canExecute = null)
            : base(execute, canExecute)
        {
        }

        public override async Task ExecuteAsync(object parameter)
        {
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
            try
            {
                await base.ExecuteAsync(parameter);
            }
            finally
            {
                _isRunning = false;
            }
        }
    }
}
