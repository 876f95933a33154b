/*
 * Holds the editable list of tunnel designs behind the tunnel tool. On construction, each library
 * design is copied into a view model, indexed by design ID and shown in TunnelItems.
 * ActiveSequence tracks the selection, and its setter also resolves the owning tunnel through the
 * ID map. Add, copy, paste and delete keep the ID map, the visible list, the name registry and the
 * sets of new, removed and in-use IDs in step. Property-change events from each tunnel move the
 * selection, including a Pre/Post pair that caches and then restores it. UpdateEditedTunnelLibrary
 * or UpdateTunnelLibrary write the session's designs back into the library list the constructor
 * received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 
using devDept.Geometry;

using LORRAVIA;

using TunnelProfilerModel;

using System.IO;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections;
using System.Collections.ObjectModel;

using System.Data;

namespace TunnelDesigner
{
    internal class TunnelToolViewModel : PropertyChangedRaiser
    {
        #region Private Fields
        private object _ActiveSequence;
        private TunnelViewModel _ActiveTunnelDesign;

        /// <summary>
        /// Set by ShowOnlyUsedDesigns. While this is false, ShowAllDesigns has nothing to restore
        /// and returns at once.
        /// </summary>
        private bool _showUsedDesignsOnly = false;

        /// <summary>
        /// These four cache fields are filled when an UpdateSequencesPre event arrives and are read
        /// on UpdateSequencesPost to find the equivalent selection in the rebuilt tunnel.
        /// </summary>
        private Type _CacheSequenceType;
        private string _CacheDesignID;
        private string _CacheSequenceID;
        private string _CacheModelID;

        /// <summary>
        /// set of used tunnel IDs
        /// </summary>
        private HashSet<string> _usedDesignIDs = new HashSet<string>();
        /// <summary>
        /// set of new tunnel IDs
        /// </summary>
        private HashSet<string> _newDesignIDs = new HashSet<string>();
        /// <summary>
        /// set of removed designs
        /// </summary>
        private HashSet<string> _rmDesignIDs = new HashSet<string>();
        #endregion

        #region Constructors
        public TunnelToolViewModel(StagedProject proj, TunnelPropertyData props, IList<TunnelDesignModel> tunnellib)
        {
            Proj = proj;
            TunnelLibrary = tunnellib;
            PropertyLibrary = props;
            // The map is created before Initialize fills it, sized to the library count. It holds
            // every design of the session, including ones filtered out of TunnelItems.
            _DesignID2ViewModel = new Dictionary<string, TunnelViewModel>(TunnelLibrary.Count);

            // In-use IDs are recorded from the library flags at the start. DeleteDesign refuses to
            // remove these designs, and ShowOnlyUsedDesigns keeps only them.
            foreach (var tm in tunnellib.Where(t => t.isInUse))
            {
                _usedDesignIDs.Add(tm.ID);
            }

            Initialize();
        }
        #endregion

        #region Properties
        public StagedProject Proj { get; private set; }
        public LORRAVIA.Units Units
        {
            get
            {
                return Proj.Units;
            }
        }

        public TunnelPropertyData PropertyLibrary { get; private set; }
        public ObservableCollection<PropertyData> MaterialPropertyData { get; private set; }
        public IList<TunnelDesignModel> TunnelLibrary { get; private set; }

        public object ActiveSequence
        {
            get
            {
                return _ActiveSequence;
            }
            set
            {
                // Only a tunnel or a sequence view model is accepted. Any other value, null
                // included, leaves the selection and ActiveTunnelDesign unchanged.
                if (_ActiveSequence != value)
                {
                    if (value is TunnelViewModel || value is SequenceViewModel)
                    {
                        _ActiveSequence = value;
                        ActiveTunnelDesign = GetTunnelDesignFrom(_ActiveSequence);

                        // Material and path sequences reload from their models every time they
                        // become the selection.
                        if (_ActiveSequence is MaterialSequenceViewModel)
                        {
                            (_ActiveSequence as MaterialSequenceViewModel).InitializeWithModel();
                        }
                        if (_ActiveSequence is PathGeometryViewModel)
                        {
                            (_ActiveSequence as PathGeometryViewModel).InitializeWithModel();
                        }

                        RaisePropertyChanged("ActiveSequence");
                    }
                }
            }
        }
        public TunnelViewModel ActiveTunnelDesign
        {
            get
            {
                return _ActiveTunnelDesign;
            }
            private set
            {
                // Assigning the current value raises no notification.
                if (value != _ActiveTunnelDesign)
                {
                    _ActiveTunnelDesign = value;
                    RaisePropertyChanged("ActiveTunnelDesign");
                }
            }
        }
        public ObservableCollection<TunnelViewModel> TunnelItems { get; set; }
        #endregion

        #region Public Methods
        public TunnelViewModel GetTunnelDesignFrom(object obj)
        {
            // A sequence is mapped through its DesignID and a tunnel through its own ID. The
            // result is whatever instance the map holds, or null when the ID is absent or obj is
            // of another type.
            if (obj is SequenceViewModel)
            {
                string designID = (obj as SequenceViewModel).DesignID;
                if (_DesignID2ViewModel.ContainsKey(designID))
                {
                    return _DesignID2ViewModel[designID];
                }
            }
            else if (obj is TunnelViewModel)
            {
                string ID = (obj as TunnelViewModel).ID;
                if (_DesignID2ViewModel.ContainsKey(ID))
                {
                    return _DesignID2ViewModel[ID];
                }
            }
            return null;
        }
        public bool TryGetTunnelDesign(string UID, out TunnelViewModel tsvm)
        {
            // The null check lets this be called after CleanUp or before the map exists without
            // throwing.
            if (_DesignID2ViewModel != null && _DesignID2ViewModel.ContainsKey(UID))
            {
                tsvm = _DesignID2ViewModel[UID];
                return true;
            }
            tsvm = null;
            return false;
        }
        public IList<TunnelViewModel> GetPreviewDesigns()
        {
            // Filters the visible list, so designs hidden by ShowOnlyUsedDesigns are never
            // previewed.
            return TunnelItems.Where(t => t.IsShownIn3DView).ToList();
        }
        public void AddNewDesign()
        {
            // Every new design starts with the base name "New Tunnel" and the first default
            // colour, and is given the shared property library.
            TunnelDesignModel tm = new TunnelDesignModel(Proj as ICAD3DStagedProject, "New Tunnel", TunnelDesignModel.DEFAULT_COLOURS[0]);
            tm.SetPropertyLibrary(PropertyLibrary);

            // The candidate name is first made unique against the registry and then registered
            // under the new ID. A second "New Tunnel" therefore gets a different name from the
            // first.
            string name = Tooler.Utils.Namer.TryGetUniqueName(_TNLNames, tm.Name, 5000);
            name = _TNLNames.AddOrMakeUniqueName(tm.ID, name);
            tm.Name = name;

            TunnelViewModel tsvm = new TunnelViewModel(tm);
            tsvm.PropertyChanged += OnTunnelPropertyChanged;

            _DesignID2ViewModel[tm.ID] = tsvm;
            TunnelItems.Add(tsvm);

            // After the Add the list is never empty, so the new design becomes the selection, and
            // the setter also sets ActiveTunnelDesign.
            ActiveSequence = TunnelItems.Any() ? TunnelItems.Last() : null;
            ActiveTunnelDesign = GetTunnelDesignFrom(_ActiveSequence);
            _newDesignIDs.Add(tm.ID);
        }
        public bool DeleteDesign()
        {
            // The last remaining visible design can never be deleted.
            if (TunnelItems.Count() == 1)
            {
                return false;
            }

            // With nothing selected, the call reports success without removing anything.
            if (_ActiveTunnelDesign == null)
            {
                return true;
            }

            string ID = _ActiveTunnelDesign.ID;
            // In-use designs and IDs missing from the map are refused with false.
            if (!_usedDesignIDs.Contains(ID) && _DesignID2ViewModel.ContainsKey(ID))
            {
                var tsvm = _DesignID2ViewModel[ID];
                int index = TunnelItems.IndexOf(tsvm);

                if (index == -1)
                {
                    return false;
                }

                // The handler is detached before removal so the removed view can no longer move
                // the selection.
                tsvm.PropertyChanged -= OnTunnelPropertyChanged;
                TunnelItems.Remove(tsvm);

                _rmDesignIDs.Add(ID);
                // The selection goes to the item that slides into the removed slot, or to the one
                // before it. Deleting index 1 of 3 selects the new index 1. Deleting index 2 of 3
                // leaves 2 items, so it falls back to index 1.
                int ii = Math.Max(index - 1, 0);

                ActiveSequence = index < TunnelItems.Count() ? TunnelItems[index] : ii < TunnelItems.Count() ? TunnelItems[ii] : null;
                ActiveTunnelDesign = index < TunnelItems.Count() ? TunnelItems[index] : ii < TunnelItems.Count() ? TunnelItems[ii] : null;
                // The map entry is removed last, after the lookups above have used it. Its name
                // stays in the registry.
                _DesignID2ViewModel.Remove(ID);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Replaces the model under an existing view with a copy of a cut or copied model, keeping
        /// the target's ID and display name.
        /// </summary>
        public void Paste(TunnelDesignModel model, TunnelViewModel view)
        {
            //in the following situation we are replacing the view's model with a new model that is coppied from the cut/copied tunnel
            //the view replaces model instance - however, we must copy its ID so that the previous session model can be updated
            if (view.ID == model.ID) { return; }


            if (!_DesignID2ViewModel.ContainsKey(view.TunnelM.ID)) { return; }

            string gotID = view.TunnelM.ID;
            // The old view's ID goes into the removed set, and below the replacement view's ID
            // goes into the new set.
            _rmDesignIDs.Add(view.ID);


            var twm = _DesignID2ViewModel[view.TunnelM.ID];
            // The position is taken before the map entry is dropped, so the replacement can be put
            // back in the same slot.
            int index = TunnelItems.IndexOf(twm);
            _DesignID2ViewModel.Remove(view.TunnelM.ID);

            TunnelDesignModel copyModel = new TunnelDesignModel(model, clone: false);
            copyModel.CloneID(view.TunnelM);

            view.PropertyChanged -= OnTunnelPropertyChanged;
            string restore_name = view.Name;
            // Reassigning the parameter does not change the caller's reference. The new view is
            // reachable only through the map and TunnelItems.
            view = new TunnelViewModel(copyModel);
            view.Name = restore_name;

            _DesignID2ViewModel[view.ID] = view;
            TunnelItems[index] = view;

            _newDesignIDs.Add(view.ID);

            view.PropertyChanged += OnTunnelPropertyChanged;
        }
        public void CleanUp()
        {
            // Each view cleans up first, and then the map is emptied. Lookups fail after this
            // call.
            if (_DesignID2ViewModel == null) { return; }

            foreach (var _k in _DesignID2ViewModel)
            {
                _k.Value?.CleanUp();
            }

            _DesignID2ViewModel.Clear();
        }
        public void CopyDesign()
        {
            // With no selected design or no model behind it, nothing is copied.
            if (_ActiveTunnelDesign == null || _ActiveTunnelDesign.TunnelM == null) { return; }

            TunnelDesignModel tm = _ActiveTunnelDesign.TunnelM;
            TunnelDesignModel duplicate = new TunnelDesignModel(tm, false);


            // The copy's name is its source name plus " Copy", made unique and registered under
            // the duplicate's ID.
            string name = Tooler.Utils.Namer.TryGetUniqueName(_TNLNames, duplicate.Name + " Copy", 5000);
            name = _TNLNames.AddOrMakeUniqueName(duplicate.ID, name);
            duplicate.Name = name;

            TunnelViewModel tsvm = new TunnelViewModel(duplicate);
            tsvm?.Path?.SweepDataParameters.CloneFileNotPath();

            _DesignID2ViewModel[duplicate.ID] = tsvm;
            _newDesignIDs.Add(duplicate.ID);
            tsvm.PropertyChanged += OnTunnelPropertyChanged;
            TunnelItems.Add(tsvm);

            // Unlike AddNewDesign, only ActiveSequence is assigned here, and its setter resolves
            // ActiveTunnelDesign.
            ActiveSequence = TunnelItems.Any() ? TunnelItems.Last() : null;
        }
        public void ShowOnlyUsedDesigns()
        {
            // Hidden designs stay in the map so ShowAllDesigns can restore them.
            foreach (var k in _DesignID2ViewModel)
            {
                if (!_usedDesignIDs.Contains(k.Key))
                {
                    TunnelItems.Remove(k.Value);
                }
            }
            _showUsedDesignsOnly = true;
        }
        public void ShowAllDesigns()
        {
            if (!_showUsedDesignsOnly)
            {
                return;
            }

            // Restored designs are appended at the end, so the order can change. For example, A,
            // B(hidden), C becomes A, C, B.
            foreach (var k in _DesignID2ViewModel)
            {
                if (!_usedDesignIDs.Contains(k.Key) && !TunnelItems.Contains(k.Value))
                {
                    TunnelItems.Add(k.Value);
                }
            }
            _showUsedDesignsOnly = false;
        }
        public void InfusePathPoints()
        {
            // Every mapped design is updated, hidden ones included. Both library update methods
            // call this first.
            foreach (var k in _DesignID2ViewModel)
            {
                TunnelViewModel uppdateable = k.Value;
                uppdateable.InfusePathPoints();
            }
        }
        /// <summary>
        /// Existing library entries are overwritten in place by matching ID. Designs added in this
        /// session are not appended, and deleted ones are not dropped. The method always returns
        /// true.
        /// </summary>
        public bool UpdateEditedTunnelLibrary()
        {
            InfusePathPoints();

            foreach (var tm in TunnelLibrary)
            {
                if (_DesignID2ViewModel.ContainsKey(tm.ID))
                {
                    TunnelViewModel tvm = _DesignID2ViewModel[tm.ID];
                    tm.CloneID(tvm.TunnelM);
                    tm.CopyTunnel(tvm.TunnelM);
                }
            }
            return true;
        }
        public bool UpdateTunnelLibrary()
        {
            InfusePathPoints();

            // The caller's list is cleared and refilled from the map, each entry copied with clone
            // set to true. Deleted designs are gone because they left the map, while hidden
            // designs are kept.
            TunnelLibrary.Clear();
            foreach (var k in _DesignID2ViewModel)
            {
                TunnelViewModel tvm = k.Value;
                if (tvm != null)
                {
                    TunnelDesignModel tm = new TunnelDesignModel(tvm.TunnelM, true);
                    TunnelLibrary.Add(tm);
                }
            }
            return true;
        }
        /// <summary>
        /// The add and remove lists must be computed before Replace, because the comparison needs
        /// the library's old contents.
        /// </summary>
        public void SetMaterialLibrary(IReadOnlyList<PropertyData> p)
        {
            IList<PropertyData> addto, rmfrom;
            PropertyLibrary.MaterialLibrary.GetAddRmItems(p, out addto, out rmfrom);
            PropertyLibrary.MaterialLibrary.Replace(p);

            // The observable copy has the first returned list removed and the second added, so the
            // UI-bound collection follows the replaced library without being rebuilt.
            MaterialPropertyData.RemoveRange(addto);
            MaterialPropertyData.AddRange(rmfrom);
        }
        public void SetSupportLibrary(BCSType support_type, IReadOnlyList<PropertyData> p)
        {
            Tooler.Utils.PropertyLibraryModel lib = null;

            // Only bolt, liner and beam support types have a library. Any other type returns
            // without changes.
            switch (support_type)
            {
                case BCSType.Bolt:
                    lib = PropertyLibrary.BoltLibrary;
                    break;
                case BCSType.Liner:
                    lib = PropertyLibrary.LiningLibrary;
                    break;
                case BCSType.Beam:
                    lib = PropertyLibrary.BeamLibrary;
                    break;
                default:
                    break;
            }

            if (lib == null)
            {
                return;
            }

            IList<PropertyData> addto, rmfrom;
            lib.GetAddRmItems(p, out addto, out rmfrom);
            lib.Replace(p);

            // Every bolt, liner or beam sequence inside a support collection of every visible
            // tunnel gets the same change, but only when the sequence is of the matching kind.
            foreach (var tunnelvm in TunnelItems)
            {
                foreach (var sequence in tunnelvm.Sequences)
                {
                    if (sequence is BCSCollectionViewModel)
                    {
                        foreach (var netsvm in (sequence as BCSCollectionViewModel).Sequences)
                        {
                            if (netsvm is BCSSequenceViewModel svm)
                            {
                                ObservableCollection<PropertyData> suppColl = null;

                                switch (support_type)
                                {
                                    case BCSType.Bolt:
                                        suppColl = svm.bolt_prop_collection;
                                        break;
                                    case BCSType.Liner:
                                        suppColl = svm.liner_prop_collection;
                                        break;
                                    case BCSType.Beam:
                                        suppColl = svm.beam_prop_collection;
                                        break;
                                    default:
                                        break;
                                }

                                if (IsSupportTypeOK(support_type, svm) && suppColl != null)
                                {
                                    suppColl.RemoveRange(addto);
                                    suppColl.AddRange(rmfrom);
                                }
                            }
                        }
                    }
                }
            }
        }
        
        bool IsSupportTypeOK(BCSType support_type, BCSSequenceViewModel svm)
        {
            // The sequence's own flag must match the requested type, and any other type yields
            // false.
            if (support_type == BCSType.Bolt)
            {
                return svm.isBolt;
            }
            if (support_type == BCSType.Liner)
            {
                return svm.isLiner;
            }
            if (support_type == BCSType.Beam)
            {
                return svm.isBeam;
            }

            return false;
        }
        #endregion

        #region Protected Methods
        void Initialize()
        {
            // These icon paths are resolved once here and bound by the toolbar and the model tree.
            CAD2DViewOnSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("TunnelDesigner", "Icons", "2D-view_fill.svg");
            CAD3DViewOnSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("TunnelDesigner", "Icons", "3D-view_fill.svg");
            CAD2D3DViewOnSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("TunnelDesigner", "Icons", "split-view_fill.svg");

            CAD2DViewOffSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("TunnelDesigner", "Icons", "2D-view_stroke.svg");
            CAD3DViewOffSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("TunnelDesigner", "Icons", "3D-view_stroke.svg");
            CAD2D3DViewOffSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("TunnelDesigner", "Icons", "split-view_stroke.svg");

            AddSupportSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("TunnelDesigner", "Icons", "add-tunnel-support.svg");
            PreviewIn3DSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("TunnelDesigner", "Icons", "eye.svg");

            // MaterialPropertyData is a separate observable copy, so SetMaterialLibrary must
            // update it alongside the library.
            MaterialPropertyData = new ObservableCollection<PropertyData>(PropertyLibrary.MaterialLibrary.Items);
            _TNLNames = new NameUtility();

            List<TunnelViewModel> tnlsvm = new List<TunnelViewModel>(TunnelLibrary.Count);
            foreach (TunnelDesignModel tm in TunnelLibrary)
            {
                // Each design is copied with clone set to true, so edits in the tool do not reach
                // the library until one of the update methods runs.
                TunnelDesignModel tmc = new TunnelDesignModel(tm, true);
                tmc.SetPropertyLibrary(PropertyLibrary);
                TunnelViewModel tsvm = new TunnelViewModel(tmc);
                tsvm.PropertyChanged += OnTunnelPropertyChanged;
                _DesignID2ViewModel[tmc.ID] = tsvm;
                tnlsvm.Add(tsvm);

                _TNLNames.Add(tmc.ID, tsvm.Name);
            }
            TunnelItems = new ObservableCollection<TunnelViewModel>(tnlsvm);

            // The backing fields are set directly, so no notification is raised and the material
            // and path reload in the ActiveSequence setter is skipped.
            _ActiveSequence = TunnelItems.Any() ? TunnelItems.First() : null;
            _ActiveTunnelDesign = GetTunnelDesignFrom(_ActiveSequence);
        }
        void OnTunnelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Event names are matched with Contains, and the first matching branch wins. Pre
            // pauses view updates and caches the selection's type, its DesignID, its ID and the
            // design's ID.
            if (e.PropertyName.Contains("UpdateSequencesPre"))
            {
                PauseViewUpdates = true;
                _CacheSequenceType = _ActiveSequence.GetType();
                _CacheSequenceID = (_ActiveSequence is SequenceViewModel) ? (_ActiveSequence as SequenceViewModel).DesignID : "";

                _CacheDesignID = _ActiveTunnelDesign.ID;
                _CacheModelID = (_ActiveSequence is SequenceViewModel) ? (_ActiveSequence as SequenceViewModel).ID : "";

                ActiveSequence = null;
                return;
            }
            else if (e.PropertyName.Contains("UpdateSequencesPost"))
            {
                // Post looks up the rebuilt tunnel by the cached design ID and selects its part of
                // the same type. If no such part exists, the tunnel itself is selected.
                var tvm_ = _DesignID2ViewModel[_CacheDesignID];
                object active = tvm_;
                if (_CacheSequenceType == typeof(ProfileGeometryViewModel))
                {
                    active = tvm_.Profile;
                }
                else if (_CacheSequenceType == typeof(PathGeometryViewModel))
                {
                    active = tvm_.Path;
                }
                else if (_CacheSequenceType == typeof(BCSSequenceViewModel))
                {
                    // Support sequences are searched first, then load sequences, matching both
                    // cached IDs. If Support is null, bcss stays null, the load search is skipped
                    // and the tunnel stays selected.
                    var bcss = tvm_.Support?.Sequences?.Where(i => i.DesignID == _CacheSequenceID && _CacheModelID == i.ID).ToList();
                    if (bcss != null && !bcss.Any())
                    {
                        bcss = tvm_.Load?.Sequences?.Where(i => i.DesignID == _CacheSequenceID && _CacheModelID == i.ID).ToList();
                    }

                    if (bcss != null && bcss.Any())
                    {
                        active = bcss.First();
                    }
                }
                ActiveSequence = active;
                PauseViewUpdates = false;
            }
            else if (e.PropertyName.Contains("SetProfileDefinition") || e.PropertyName.Contains("SetProfileAsOuter"))
            {
                // Profile definition changes always move the selection to the active design's
                // profile.
                ActiveSequence = ActiveTunnelDesign.Profile;
                return;
            }
            else if (e.PropertyName.Contains("AddedBlankSupport"))
            {
                // The display names of the loads and supports sequence types inside the event name
                // decide which collection's last sequence is selected.
                if (e.PropertyName.Contains(SequenceType.LOADS.GetDisplayName()))
                {
                    if (ActiveTunnelDesign.Load.Sequences.Count > 0)
                    {
                        ActiveSequence = ActiveTunnelDesign.Load.Sequences.Last();
                    }
                }
                if (e.PropertyName.Contains(SequenceType.SUPPORTS.GetDisplayName()))
                {
                    if (ActiveTunnelDesign.Support.Sequences.Count > 0)
                    {
                        ActiveSequence = ActiveTunnelDesign.Support.Sequences.Last();
                    }
                }
            }
            else if (e.PropertyName.Contains("AddedSupportCollection"))
            {
                if (e.PropertyName.Contains(SequenceType.LOADS.GetDisplayName()))
                {
                    if (ActiveTunnelDesign.Load != null)
                    {
                        ActiveSequence = ActiveTunnelDesign.Load;
                    }
                }
                if (e.PropertyName.Contains(SequenceType.SUPPORTS.GetDisplayName()))
                {
                    if (ActiveTunnelDesign.Support != null)
                    {
                        ActiveSequence = ActiveTunnelDesign.Support;
                    }
                }
            }
            else if (e.PropertyName.Contains("DrawMode") || e.PropertyName.Contains("DrawPointMode") || e.PropertyName.Contains("DrawMode") || e.PropertyName.Contains("ClearCmd"))
            {
                // Drawing and clear command changes are re-raised under the same name for this
                // view model's listeners.
                RaisePropertyChanged(e.PropertyName);
            }
            else if (e.PropertyName.Contains("ShowIn3DViewCmd"))
            {
                RaisePropertyChanged(e.PropertyName);
            }
        }
        #endregion

        #region Public Fields
        /// <summary>
        /// This flag is true only between an UpdateSequencesPre event and the matching
        /// UpdateSequencesPost.
        /// </summary>
        public bool PauseViewUpdates { get; private set; } = false;
        #endregion

        #region Private Properties
        /// <summary>
        /// This registry maps design IDs to names. AddNewDesign and CopyDesign check new names
        /// against it and register them.
        /// </summary>
        private NameUtility _TNLNames { get; set; }
        private IDictionary<string, TunnelViewModel> _DesignID2ViewModel { get; set; }
        #endregion

        #region Toolbar Buttons
        public string CAD2DViewOnSVG { get; set; }
        public string CAD3DViewOnSVG { get; set; }
        public string CAD2D3DViewOnSVG { get; set; }

        public string CAD2DViewOffSVG { get; set; }
        public string CAD3DViewOffSVG { get; set; }
        public string CAD2D3DViewOffSVG { get; set; }
        #endregion

        #region Model Tree Buttons
        public string AddSupportSVG { get; set; }
        public string PreviewIn3DSVG { get; set; }
        #endregion
    }
}
