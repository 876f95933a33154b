namespace OperationFrameworkWPF.ViewModel
{
    using CSharpFunctionalExtensions;
    using OperationFramework;
    using OperationFramework.OperationImplementations;
    using OperationFrameworkWPF.ViewModel.EditorViewModels;

    /// <summary>
    /// Provides standard dispatching of editor view models based on value type.
    /// </summary>
    public class StandardEditorViewModelDispatch : EditorViewModelDispatcher
    {
        /// <summary>
        /// Dispatches the view model based on the value type description.
        /// </summary>
        /// <param name="inOutImplementation">Input/output descriptor.</param>
        /// <returns>Maybe containing the dispatched view model.</returns>
        public virtual Maybe<EditorViewModelBase> DispatchViewModel(OperationInOutImplementation inOutImplementation)
        {
            // Descriptors are matched against the shared descriptor instances by equality, so a
            // descriptor that no check matches gets no editor from this dispatcher.
            if (inOutImplementation.Descriptor.TypeDescription == CommonValueTypeDescriptors.fileHandleValueDescription)
            {
                // File editors built here start with an empty initial directory and an empty
                // default file name.
                return new FileEditorViewModel(inOutImplementation, string.Empty, string.Empty);
            }

            if (inOutImplementation.Descriptor.TypeDescription == CommonValueTypeDescriptors.intValueDescription)
            {
                return new IntegerEditorViewModel(inOutImplementation);
            }

            if (inOutImplementation.Descriptor.TypeDescription == CommonValueTypeDescriptors.RealValueDescription)
            {
                return new DoubleEditorViewModel(inOutImplementation);
            }

            // Returning None lets a composed dispatcher fall through to the next one instead of
            // failing here.
            return Maybe.None;
        }
    }
}
