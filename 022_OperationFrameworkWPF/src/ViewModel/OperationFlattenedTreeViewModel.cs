namespace OperationFrameworkWPF.ViewModel
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using LORRAVIA;
    using OperationFramework;
    using OperationFramework.OperationConstructors;
    using OperationFramework.OperationImplementations;
    using OperationFrameworkWPF.Common;
    using OperationFrameworkWPF.ViewModel.EditorViewModels;

    /// <summary>
    /// View model for a flattened tree of operations, managing inputs, outputs, intermediates, and execution.
    /// </summary>
    public class OperationFlattenedTreeViewModel : BaseViewModel
    {
        private readonly OperationTree _tree;
        private readonly EditorViewModelDispatcher inputViewModelDispatcher;
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);
        private CancellationTokenSource cancellationTokenSource;
        private Task TreeRunTask;
        private bool _isRunning;
        private NotifyTaskCompletion _treeRunTaskViewModel = NotifyTaskCompletion.TaskLessNotifyTaskCompletion;
        private bool _isComplete;
        private bool _autoRun = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationFlattenedTreeViewModel"/> class.
        /// </summary>
        /// <param name="tree">The operation tree.</param>
        /// <param name="inputViewModelDispatcher">The editor view model dispatcher.</param>
        public OperationFlattenedTreeViewModel(OperationTree tree, EditorViewModelDispatcher inputViewModelDispatcher)
        {
            this._tree = tree;
            this.inputViewModelDispatcher = inputViewModelDispatcher;

            // Initialize inputs
            this.Inputs = new List<EditorViewModelBase>(tree.FetchAllUnBoundInputs()
                .Select(x => inputViewModelDispatcher.DispatchViewModel(x))
                .Select(x => x.Value));

            // Initialize outputs
            this.Outputs = new List<EditorViewModelBase>(tree.FetchAllUnBoundOutputs()
                .Select(x => inputViewModelDispatcher.DispatchViewModel(x))
                .Select(x => x.Value));

            // Initialize intermediates
            this.Itermediates = new List<EditorViewModelBase>(tree.FetchAllBoundIntermediates()
                .Select(x => inputViewModelDispatcher.DispatchViewModel(x))
                .Where(x => x.HasValue)
                .Select(x => x.Value));

            // Subscribe to input change notifications
            foreach (IChangeTracked input in tree.FetchAllUnBoundInputs().OfType<IChangeTracked>())
            {
                // Every change to a tracked unbound input asks for a run, and RunAuto ignores the
                // request while AutoRun is off.
                input.ParameterChanged += this.RunAuto;
            }

            this.IsComplete = false;

            // Initialize commands
            this.RunTree = new AsyncCommand(this.RunTreeFunc, e => throw e, () => !this.AutoRun);
            this.CancelTree = new RelayCommand((o) => this.Cancel(), o => true);
        }

        /// <summary>
        /// Gets the list of input view models.
        /// </summary>
        public IList<EditorViewModelBase> Inputs { get; }

        /// <summary>
        /// Gets the list of output view models.
        /// </summary>
        public IList<EditorViewModelBase> Outputs { get; }

        /// <summary>
        /// Gets the list of intermediate view models.
        /// </summary>
        public IList<EditorViewModelBase> Itermediates { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the tree should automatically run when an input changes.
        /// </summary>
        public bool AutoRun
        {
            get => this._autoRun;
            set
            {
                // Computed before the field changes, so a run is triggered only on a false-to-true
                // switch and not when AutoRun is set to true again.
                bool startedAutoRun = this._autoRun == false && value;

                this.SetAndNotifyPropertyChanged<bool>(value, ref this._autoRun);

                // RunTree's enabled state depends on AutoRun, so the command is told to query
                // CanExecute again.
                this.RunTree.RaiseCanExecuteChanged();

                // Run the tree if AutoRun was enabled
                if (startedAutoRun)
                {
                    this.RunAuto();
                }
            }
        }

        /// <summary>
        /// Gets or sets the view model representing the tree run task.
        /// </summary>
        public NotifyTaskCompletion TreeRunTaskViewModel
        {
            get => this._treeRunTaskViewModel;
            set
            {
                this.SetAndNotifyPropertyChanged<NotifyTaskCompletion>(value, ref this._treeRunTaskViewModel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tree is currently running.
        /// </summary>
        public bool IsRunning
        {
            get => this._isRunning;
            set
            {
                this.SetAndNotifyPropertyChanged<bool>(value, ref this._isRunning);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tree has completed execution.
        /// </summary>
        public bool IsComplete
        {
            get => this._isComplete;
            protected set
            {
                this.SetAndNotifyPropertyChanged<bool>(value, ref this._isComplete);
            }
        }

        /// <summary>
        /// Cancels the running process.
        /// </summary>
        private void Cancel()
        {
            // Cancelling also turns AutoRun off; otherwise the next input change would start a new
            // run straight away.
            this.cancellationTokenSource?.Cancel();
            if (this.AutoRun)
            {
                this.AutoRun = false;
            }
        }

        /// <summary>
        /// Executes the tree asynchronously.
        /// </summary>
        /// <returns>A task representing the operation.</returns>
        private async Task RunTreeFunc()
        {
            this.IsRunning = true;
            this.IsComplete = false;

            // Each run gets a fresh token source; Cancel only reaches the source of the latest
            // run, and the tree cancels an earlier run when a later one starts.
            var tokenSource = this.cancellationTokenSource = new CancellationTokenSource();
            var result = this._tree.RunAsync(new CallContext(tokenSource.Token));

            // The wrapper is published before the await so bindings can follow the run while it is
            // in progress.
            this.TreeRunTaskViewModel = new NotifyTaskCompletion(result);
            try
            {
                await result;

                // Set IsComplete to true if all outputs are complete, unless a later run has
                // started since: that run sets both flags itself.
                bool allOutputsComplete = this.Outputs.All(x => x.IsComplete);
                if (allOutputsComplete && this.cancellationTokenSource == tokenSource)
                {
                    this.IsComplete = true;
                }
            }
            finally
            {
                // Reset in finally so a run that throws or is cancelled does not leave the tree
                // shown as running, but not by an earlier run that ends while a later one runs.
                if (this.cancellationTokenSource == tokenSource)
                    this.IsRunning = false;
            }
        }

        /// <summary>
        /// Runs the tree automatically if AutoRun is enabled.
        /// </summary>
        public void RunAuto()
        {
            if (this._autoRun)
            {
                // Not awaited: when inputs change quickly the tree cancels the earlier run and
                // waits for it, and the latest run's fault shows through TreeRunTaskViewModel.
                this.RunTreeFunc();
            }
        }

        /// <summary>
        /// Gets the command to run the tree.
        /// </summary>
        public AsyncCommand RunTree { get; }

        /// <summary>
        /// Gets the command to cancel the tree execution.
        /// </summary>
        public ICommand CancelTree { get; }
    }
}
