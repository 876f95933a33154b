namespace OperationFrameworkWPF.ViewModel
{
    using CSharpFunctionalExtensions;
    using OperationFramework.OperationImplementations;
    using OperationFrameworkWPF.ViewModel.EditorViewModels;

    /// <summary>
    /// Provides extension methods for <see cref="EditorViewModelDispatcher"/>.
    /// </summary>
    public static class EditorViewModelDispatcherExtensions
    {
        /// <summary>
        /// Combines two <see cref="EditorViewModelDispatcher"/> instances into one.
        /// </summary>
        /// <param name="first">First dispatcher.</param>
        /// <param name="second">Second dispatcher.</param>
        /// <returns>A combined dispatcher.</returns>
        public static EditorViewModelDispatcher ComposeWith(this EditorViewModelDispatcher first, EditorViewModelDispatcher second) => new EditorViewModelDispatcherCombinator(first, second);

        /// <summary>
        /// Represents a combination of two <see cref="EditorViewModelDispatcher"/> instances.
        /// </summary>
        private class EditorViewModelDispatcherCombinator : EditorViewModelDispatcher
        {
            private readonly EditorViewModelDispatcher first;
            private readonly EditorViewModelDispatcher second;

            /// <summary>
            /// Initializes a new instance of the <see cref="EditorViewModelDispatcherCombinator"/> class.
            /// </summary>
            /// <param name="first">First dispatcher.</param>
            /// <param name="second">Second dispatcher.</param>
            public EditorViewModelDispatcherCombinator(EditorViewModelDispatcher first, EditorViewModelDispatcher second)
            {
                this.first = first;
                this.second = second;
            }

            /// <summary>
            /// Dispatches the view model using the first dispatcher, or the second if the first fails.
            /// </summary>
            /// <param name="inOutImplementation">Input/output descriptor.</param>
            /// <returns>Maybe containing the dispatched view model.</returns>
            public Maybe<EditorViewModelBase> DispatchViewModel(OperationInOutImplementation inOutImplementation)
            {
                // Asks the first dispatcher before the second, so when both can build an editor
                // for the same descriptor the first one wins.
                Maybe<EditorViewModelBase> result = this.first.DispatchViewModel(inOutImplementation);
                // Only an empty Maybe falls through to the second dispatcher; chained compositions
                // try each dispatcher in turn from left to right.
                if (result.HasNoValue)
                {
                    result = this.second.DispatchViewModel(inOutImplementation);
                }

                return result;
            }
        }
    }
}
