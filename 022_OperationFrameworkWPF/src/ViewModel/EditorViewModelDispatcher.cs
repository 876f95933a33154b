/*
 * Declares a mapping from an operation's in/out implementation to an editor view model, where an
 * empty Maybe means no view model.
 */
using CSharpFunctionalExtensions;
using OperationFramework.OperationImplementations;
using OperationFrameworkWPF.ViewModel.EditorViewModels;

namespace OperationFrameworkWPF.ViewModel
{
    public interface EditorViewModelDispatcher
    {
        Maybe<EditorViewModelBase> DispatchViewModel(OperationInOutImplementation inOutImplementation);
    }
}
