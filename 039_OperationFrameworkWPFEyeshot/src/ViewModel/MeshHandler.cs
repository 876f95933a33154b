/*
 * Mirrors an operation value that is an entity into a 3D viewport model. When the operation
 * reports a parameter change, the entity shown before is removed and the new value is added. The
 * Visible property toggles the current entity's visibility. Every viewport change is posted
 * through the synchronization context, so it runs on that context rather than on the calling
 * thread.
 */
using System.Collections.Generic;
using System.Threading;

using OperationFramework.OperationImplementations;
using OperationFrameworkWPF.ViewModel.EditorViewModels;

using CSharpFunctionalExtensions;

using devDept.Eyeshot.Entities;
using Entity = devDept.Eyeshot.Entities.Entity;
using devDept.Eyeshot;

namespace OperationFrameworkWPFEyeshot.ViewModel
{
    public class MeshHandler : EditorViewModelBase
    {
        #region Fields

        private readonly Model _viewport_layout;
        private readonly SynchronizationContext _syncContext;

        #endregion Fields

        #region Constructors

        public MeshHandler(
          OperationInOutImplementation inOut,
         Model viewport_layout, SynchronizationContext _syncContext) : base(inOut)
        {
            _viewport_layout = viewport_layout;
            this._syncContext = _syncContext;

            // Remembers the entity held now, so the change handler can later remove exactly that
            // one; it is null when the value is not an entity.
            oldEnt = base.EditValue as Entity;

            if (inOut is IChangeTracked changeTracked)
            {
                changeTracked.ParameterChanged +=
                   () =>
                   {
                       RemveVisibleEnt(oldEnt);
                       // Updated here so that the next change removes the entity being added now.
                       oldEnt = base.EditValue as Entity;
                       UpdateVisibleEnt();
                   };
            }
        }

        #endregion Constructors

        #region Properties
        private bool _visibility = true;
        private Entity oldEnt;

        public bool Visible
        {
            get => _visibility;
            set
            {
                SetAndNotifyPropertyChanged(value, ref _visibility, nameof(Visible));
                if (base.EditValue is Entity)
                {
                    // The posted callback reads _visibility when it runs, not when it was queued.
                    _syncContext.Post(o =>
                    {
                        ((Entity)base.EditValue).Visible = _visibility;
                        _viewport_layout.Invalidate();
                    }, null);
                }
            }
        }

        private void RemveVisibleEnt(Entity oldEnt)
        {
            _syncContext.Post(o =>
            {
                _viewport_layout.Entities.Remove(oldEnt);
                _viewport_layout.Invalidate();
            }, null);
        }

        private void UpdateVisibleEnt()
        {
            _syncContext.Post(o =>
            {
                if (base.EditValue is Entity entity)
                {
                    _viewport_layout.Entities.Add(entity);
                    if (_viewport_layout.Entities.Count == 1) // if there was no visible element prior to this update we want to do a zoom fit.
                    {
                        _viewport_layout.ZoomFit();
                    }
                    _viewport_layout.Entities.Regen();

                    // Applies the current Visible setting to the entity just added, so a hidden
                    // state carries over across parameter changes.
                    entity.Visible = _visibility;
                    _viewport_layout.Invalidate();
                }
            }, null);
        }

        #endregion Properties
    }
}
