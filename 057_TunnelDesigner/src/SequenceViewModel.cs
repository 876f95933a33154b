/*
 * Abstract view model over a SequenceModel, arranged as a tree. Each node holds child sequence
 * view models and a parent that is either another sequence or a TunnelViewModel. AddSequence
 * subscribes the parent's SequencePropertyChanged to each child's PropertyChangedExtended, which
 * re-raises the same name, values and context, so child changes bubble up through every ancestor.
 * Name, IDs and geometry read straight through to the model. At construction the parent chain is
 * walked to find the owning tunnel.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace TunnelDesigner
{
    internal abstract class SequenceViewModel : LORRAVIA.PropertyChangedRaiser
    {
        /// <summary>
        /// Key under which AuxChangeRaiserValues stores the raising view model in the change
        /// context.
        /// </summary>
        public const string VMPropertyName = "VM";
        /// <summary>
        /// ParentViewModel must be assigned before Initialize runs, because Initialize walks it to
        /// find TunnelVM.
        /// </summary>
        public SequenceViewModel(SequenceModel s, object parentVM)
        {
            _SequenceModel = s;
            _Sequences = new ObservableCollection<SequenceViewModel>();
            // Read-only view over _Sequences: outside code sees changes but has to go through
            // AddSequence or RemoveSequence to make them.
            Sequences = new ReadOnlyObservableCollection<SequenceViewModel>(_Sequences);
            this.ParentViewModel = parentVM;
            Initialize();
        }
        protected ObservableCollection<SequenceViewModel> _Sequences;
        public ReadOnlyObservableCollection<SequenceViewModel> Sequences { get; }
        public LORRAVIA.IStagedProject Proj
        {
            get { return _SequenceModel.CADStagedProject; }
        }
        public string Name
        {
            get { return _SequenceModel.Name; }
            set
            {
                if (_SequenceModel.Name != value)
                {
                    string old = _SequenceModel.Name;
                    _SequenceModel.Name = value;
                    // The context carries this view model, so listeners further up the tree can
                    // tell which sequence was renamed.
                    RaisePropertyChanged("Name", old, _SequenceModel.Name, AuxChangeRaiserValues(this));
                }
            }
        }
        public string DesignID
        {
            get { return _SequenceModel.DesignID; }
        }
        public string ID
        {
            get { return _SequenceModel.ID; }
        }
        public SequenceType Type { get { return _SequenceModel.Type; } }
        public IList<devDept.Eyeshot.Entities.Entity> Planar3D { get { return _SequenceModel.Planar3D; } }
        public IList<devDept.Eyeshot.Entities.Entity> Geometry3D { get { return _SequenceModel.Geometry3D; } }
        public object ParentViewModel { get; private set; }
        public TunnelViewModel TunnelVM { get; private set; }

        public abstract bool ReApply(object args);

        public virtual void AddSequence(SequenceViewModel s)
        {
            // This subscription is what lets a child's change events reach this node and then its
            // ancestors.
            s.PropertyChangedExtended += this.SequencePropertyChanged; ;
            this._Sequences.Add(s);
        }
        public virtual void CleanUp()
        {
            // Calls CleanUp on each direct child's model, not on this node's own model, then
            // empties the child list.
            foreach (var s in _Sequences)
            {
                s._SequenceModel.CleanUp();
            }
            _Sequences.Clear();
        }
        public virtual void RemoveSequence(SequenceViewModel s)
        {
            // The child's own subtree is unhooked before the child leaves this node.
            s.ClearSequence();
            s.PropertyChangedExtended -= this.SequencePropertyChanged;
            this._Sequences.Remove(s);
        }
        public virtual void RemoveSelf()
        {
            // The model removes itself first. Then whichever parent type holds this node drops it.
            // With a null parent, or a parent of another type, the view model stays where it is.
            this._SequenceModel.RemoveSelf();
            if (this.ParentViewModel != null && this.ParentViewModel is SequenceViewModel)
            {
                (this.ParentViewModel as SequenceViewModel)?.RemoveSequence(this);
            }
            if (this.ParentViewModel != null && this.ParentViewModel is TunnelViewModel)
            {
                (this.ParentViewModel as TunnelViewModel)?.RemoveSequence(this);
            }
        }
        /// <summary>
        /// Works depth-first through every descendant, unsubscribing and clearing child lists. It
        /// touches only view models, never the models.
        /// </summary>
        public void ClearSequence()
        {
            foreach (var s in this.Sequences)
            {
                s.PropertyChangedExtended -= this.SequencePropertyChanged;
                s.ClearSequence();
            }
            _Sequences.Clear();
        }
        public virtual void Clear()
        {
            // Runs only when the view-model list or the model has children, so clearing an empty
            // sequence raises no event.
            if (Sequences.Any() || _SequenceModel.Sequences.Any())
            {
                ClearSequence();
                _SequenceModel.Clear();
                // The event name is "Clear" plus the description of the sequence type, with -1 for
                // both values, so listeners can tell which kind of sequence was emptied.
                RaisePropertyChanged(("Clear" + this.Type.GetDescription()), -1, -1, null);
            }
        }
        public static Dictionary<String, object> AuxChangeRaiserValues(object t)
        {
            Dictionary<String, object> Output = new Dictionary<String, object>();
            Output[SequenceViewModel.VMPropertyName] = t;
            return Output;
        }

        /// <summary>
        /// Each value is read in its own guard. If one getter throws, that side becomes null, and
        /// the other value and the event still go through.
        /// </summary>
        protected virtual void SequencePropertyChanged(object sender, LORRAVIA.PropertyChangedExtendedEventArgs e)
        {
            object new_val = null;
            object old_val = null;
            try
            {
                new_val = e.NewValue;
            }
            catch (Exception) { }
            try
            {
                old_val = e.OldValue;
            }
            catch (Exception) { }
            RaisePropertyChanged(e.PropertyName,
                                    old_val,
                                    new_val,
                                    e.PropertyChangeContext);

        }
        private void Initialize()
        {
            // The walk stops at a TunnelViewModel, at a parent that is not a sequence view model
            // (null included), or after 1000 hops, so a cycle in the parent chain cannot loop
            // forever. TunnelVM stays null unless a tunnel was reached.
            int step = 0;
            int num_steps_max = 1000;
            object current = ParentViewModel;
            while (!(current is TunnelViewModel) && (current is SequenceViewModel) && (step < num_steps_max))
            {
                current = (current as SequenceViewModel).ParentViewModel;
                ++step;
            }
            if (current is TunnelViewModel)
            {
                TunnelVM = current as TunnelViewModel;
            }

        }
        protected SequenceModel _SequenceModel { get; set; }
    }


}
