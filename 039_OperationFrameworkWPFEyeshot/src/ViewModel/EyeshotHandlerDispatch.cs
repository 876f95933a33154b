/*
 * Chooses an editor view model for an operation's input or output. Values whose default type is an
 * entity type get a MeshHandler tied to the shared viewport model and synchronization context, and
 * every other type gets no editor.
 */
using System.Threading;

using OperationFramework.OperationImplementations;

using OperationFrameworkWPF.ViewModel.EditorViewModels;

using CSharpFunctionalExtensions;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Entity = devDept.Eyeshot.Entities.Entity;

namespace OperationFrameworkWPFEyeshot.ViewModel
{
    public class EyeshotHandlerDispatch : OperationFrameworkWPF.ViewModel.EditorViewModelDispatcher
    {
        readonly Model viewport_layout;
        readonly SynchronizationContext _syncContext;

        public EyeshotHandlerDispatch(Model viewport_layout, SynchronizationContext _syncContext)
        {
            this.viewport_layout = viewport_layout;
            this._syncContext = _syncContext;
        }

        public Maybe<EditorViewModelBase> DispatchViewModel(OperationInOutImplementation inOutImplementation)
        {
            // IsAssignableFrom also matches subclasses of Entity, so any entity-derived default
            // type qualifies.
            if (typeof(Entity).IsAssignableFrom(inOutImplementation.Descriptor.TypeDescription.DefaultValueType))
                return new MeshHandler(inOutImplementation, viewport_layout, _syncContext);
            else
                return Maybe.None;
        }
    }
}
