namespace OperationFrameworkWPF.Common
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;

    /// <summary>
    /// Represents an asynchronous command for WPF, supporting async execution, error handling, and can-execute logic.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private bool _isExecuting;
        private readonly Func<Task> _execute;
        private readonly Action<Exception> _errorHandler;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Event raised when CanExecute state changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncCommand"/> class.
        /// </summary>
        /// <param name="execute">The asynchronous action to execute.</param>
        /// <param name="errorHandler">The error handler for exceptions.</param>
        /// <param name="canExecute">Optional predicate to determine if the command can execute.</param>
        /// <exception cref="ArgumentException">Thrown if execute or errorHandler is null.</exception>
        public AsyncCommand(Func<Task> execute, Action<Exception> errorHandler, Func<bool> canExecute = null)
        {
            if (execute == null || errorHandler == null)
            {
                // Passing the execute action or error handler as null fails at construction rather
                // than at first execution.
                throw new ArgumentException("execute and errorHandler must both ne non null");
            }

            this._execute = execute;
            this._errorHandler = errorHandler;
            this._canExecute = canExecute;
        }

        /// <summary>
        /// Determines whether the command can execute in its current state.
        /// </summary>
        /// <returns>True if the command can execute; otherwise, false.</returns>
        public bool CanExecute()
        {
            // Blocks a second execution while one is running, whatever the predicate says.
            return !this._isExecuting && (this._canExecute?.Invoke() ?? true);
        }

        /// <summary>
        /// Executes the command asynchronously.
        /// </summary>
        /// <returns>A Task representing the asynchronous operation.</returns>
        public async Task ExecuteAsync()
        {
            if (this.CanExecute())
            {
                try
                {
                    this._isExecuting = true;
                    await this._execute();
                }
                finally
                {
                    // Resets in finally so a faulted run does not leave the command disabled
                    // forever.
                    this._isExecuting = false;
                }
            }

            // Raised even when execution was skipped, so the view re-reads the state once the run
            // ends.
            this.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Raises the <see cref="CanExecuteChanged"/> event.
        /// </summary>
        public void RaiseCanExecuteChanged() => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Determines whether the command can execute in its current state (explicit interface implementation).
        /// </summary>
        /// <param name="parameter">A command-specific parameter.</param>
        /// <returns>True if the command can execute; otherwise, false.</returns>
        bool ICommand.CanExecute(object parameter) => this.CanExecute();

        /// <summary>
        /// Executes the command asynchronously (explicit interface implementation).
        /// </summary>
        /// <param name="parameter">A command-specific parameter.</param>
        void ICommand.Execute(object parameter) => TaskUtilities.FireAndForgetSafeAsync(this.ExecuteAsync(), this._errorHandler);
    }
}
