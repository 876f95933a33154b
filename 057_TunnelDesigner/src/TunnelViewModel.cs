/*
 * Wraps a TunnelDesignModel for WPF binding: it exposes the tunnel's name, colour and tolerance,
 * and a collection of sequence view models built from the model's sequences. It also provides
 * commands for clearing, copying and pasting, adding boundary-condition collections, advanced
 * options and 3D display. InitializeViewModels fills Sequences from the model. Change events from
 * the child view models arrive in GeometryPropertyChanged, MaterialsPropertyChanged and
 * TestPropertyChangedExtended, which reapply dependent view models in a fixed order and re-raise
 * the event from this object. Whenever the model's sequences may have changed, UpdateSequences
 * detaches the handlers, empties Sequences and rebuilds it, bracketed by the UpdateSequencesPre
 * and UpdateSequencesPost notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using Tooler.Utils;
using LORRAVIA;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Mvvm.UI.Interactivity;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace TunnelDesigner
{
    class TunnelViewModel:PropertyChangedRaiser
    {
        /// <summary>
        /// Property names raised just before and just after UpdateSequences replaces the contents
        /// of Sequences, so listeners can release the old child view models and bind to the new
        /// ones.
        /// </summary>
        public const string UpdateSequencesPre = "UpdateSequencesPre";
        public const string UpdateSequencesPost = "UpdateSequencesPost";

        /// <summary>
        /// Sequences must exist before InitializeViewModels adds to it, so it is created first;
        /// Initialize only sets the icon paths.
        /// </summary>
        public TunnelViewModel(TunnelDesignModel ts)
        {
            _TunnelModel = ts;
            Sequences = new ObservableCollection<SequenceViewModel>();
            Initialize();
            InitializeViewModels();
        }
        public string ID { get { return _TunnelModel.ID; } }
        public string Name 
        { 
            get { return _TunnelModel.Name; } 
            set 
            {
                // Raises only on a real change, capturing the old value before assignment so the
                // event carries both values.
                if (_TunnelModel.Name != value)
                {
                    String oldValue = _TunnelModel.Name;
                    _TunnelModel.Name = value;
                    RaisePropertyChanged("Name", oldValue, _TunnelModel.Name);
                }
            }
        }
        public Color Colour 
        { 
            get { return _TunnelModel.Colour; }
            set
            {
                if (_TunnelModel.Colour != value)
                {
                    Color oldValue = _TunnelModel.Colour;
                    _TunnelModel.Colour = value;
                    RaisePropertyChanged("Colour", oldValue, _TunnelModel.Colour);
                }
            }
        }
        public IStagedProject Proj { get { return _TunnelModel.CADStagedProject; } }
        public ObservableCollection<SequenceViewModel> Sequences { get; private set; }
        public TunnelGeometryViewModel Geometry { get; private set; }
        /// <summary>
        /// Profile and Path stay null until InitializeViewModels meets a TunnelGeometryModel and
        /// assigns Geometry.
        /// </summary>
        public ProfileGeometryViewModel Profile { get { return Geometry?.Profile; } }
        public PathGeometryViewModel Path { get { return Geometry?.Path; } }
        /// <summary>
        /// These lookups scan Sequences on every read and return the first match, or null when none
        /// exists or the cast fails. Materials is matched by runtime type; the others are matched
        /// by SequenceType.
        /// </summary>
        public MaterialCollectionViewModel Materials { get { return (Sequences.FirstOrDefault(s => s is MaterialCollectionViewModel)) as MaterialCollectionViewModel; } }
        public BCSCollectionViewModel Support { get { return Sequences.FirstOrDefault(s => s.Type == SequenceType.SUPPORTS) as BCSCollectionViewModel; } }
        public BCSCollectionViewModel Load { get { return Sequences.FirstOrDefault(s => s.Type == SequenceType.LOADS) as BCSCollectionViewModel; } }
        public SequenceViewModel Groundwater { get { return Sequences.FirstOrDefault(s => s.Type == SequenceType.GWBC); } }
        public SequenceViewModel Dynamic { get { return Sequences.FirstOrDefault(s => s.Type == SequenceType.DYNAMIC); } }
        public SequenceViewModel Displacement { get { return Sequences.FirstOrDefault(s => s.Type == SequenceType.DISPLACEMENTS); } }
        public BCSCollectionViewModel Test { get { return Sequences.FirstOrDefault(s => s.Type == SequenceType.TEST) as BCSCollectionViewModel; } }

        public TunnelDesignModel TunnelM { get { return _TunnelModel; } }

        /// <summary>
        /// Removes only the view model; this method does not change _TunnelModel's own sequence
        /// list.
        /// </summary>
        public void RemoveSequence(SequenceViewModel t)
        {
           Sequences.Remove(t);
        }

        #region Commands

        private RelayCommand _ClearCmd;
        public RelayCommand ClearCmd
        {
            get
            {
                // The command is created on first read and the same instance is returned
                // afterwards, so bindings keep one object; the other commands follow the same
                // pattern.
                if (_ClearCmd == null)
                {
                    _ClearCmd = new RelayCommand(p => OnClear(p), p => CanClear(p));
                }
                return _ClearCmd;
            }
        }
        private bool CanClear(object parameter)
        {
            // Enabled only when the tool is passed as the parameter and the profile has at least
            // one curve.
            if (!(parameter is TunnelDesignerTool)) return false;

            return Profile.GetAllCurves().Any();
        }
        private void OnClear(object parameter)
        {
            var ts = parameter as TunnelDesignerTool;
            Clear();

            RaisePropertyChanged(ViewChange.CLEAR.GetDescription());

        }
        /// <summary>
        /// Sequences of type GEOMETRY are skipped. Every other sequence is cleared and loses its
        /// ViewModelPropertyChanged handler before the model itself is cleared. UpdateSequences
        /// then rebuilds the view models from the cleared model.
        /// </summary>
        public void Clear()
        {
            Profile.ErrorHints.Clear();
            Geometry.ErrorHints.Clear();
            foreach (var s in Sequences)
            {
                if (s.Type == SequenceType.GEOMETRY) continue;
                s.Clear();
                s.PropertyChangedExtended -= ViewModelPropertyChanged;
            }
            _TunnelModel.Clear();
            UpdateSequences();

            RaisePropertyChanged("ClearCmd", -1, -1, SequenceViewModel.AuxChangeRaiserValues( this));
        }

        private RelayCommand _CopyCmd;
        public RelayCommand CopyCmd
        { 
            get 
            {
                if (_CopyCmd == null)
                {
                    _CopyCmd = new RelayCommand(p => OnCopy(p), p => CanCopy(p));
                }
                return _CopyCmd;
            }
        }
        private bool CanCopy(object parameter)
        {
            if (!(parameter is TunnelDesignerTool)) return false;

            // Copying is allowed only once an outer profile is defined.
            return Profile.IsOuterDefined;
        }
        private void OnCopy(object parameter)
        {
            var ts = parameter as TunnelDesignerTool;
            // Places this tunnel's model in the tool's clipboard slot; PasteCmd on another tunnel
            // reads it from there.
            ts.CopyPasteClipboard = _TunnelModel;
        }

        private RelayCommand _PasteCmd;
        public RelayCommand PasteCmd
        {
            get
            {
                if (_PasteCmd == null)
                {
                    _PasteCmd = new RelayCommand(p => OnPaste(p), p => CanPaste(p));
                }
                return _PasteCmd;
            }
        }
        private bool CanPaste(object parameter)
        {
            // Pasting needs a TunnelDesignModel in the clipboard. That model must also differ from
            // this tunnel's own, so a tunnel cannot paste onto itself.
            if (!(parameter is TunnelDesignerTool) || !((parameter as TunnelDesignerTool).CopyPasteClipboard is TunnelDesignModel)) return false;

            var p = (parameter as TunnelDesignerTool).CopyPasteClipboard as TunnelDesignModel;
            return p != _TunnelModel;
        }
        private void OnPaste(object parameter)
        {
            var ts = parameter as TunnelDesignerTool;
            var p = ts.CopyPasteClipboard;
            // Copies the clipboard tunnel into this model. It then applies CloneFileNotPath to the
            // path's sweep parameters and clears the profile error hints, with null checks along
            // the chain.
            _TunnelModel.CopyTunnel(p as TunnelDesignModel);
            _TunnelModel?.Path?.SweepDataParameters?.CloneFileNotPath();
            _TunnelModel?.Profile?.ErrorHints.Clear();

            // Rebuilding first means the events below reach listeners after Sequences holds the
            // new view models.
            UpdateSequences();
            RaisePropertyChanged("PasteCmd", -1, -1, new Dictionary<string, object>() { { "VM", this } });

            // The profile-curves event is run through the rebuilt Geometry's ReApply. Both events
            // are then raised so listeners refresh the profile curves and the sweep path.
            PropertyChangedExtendedEventArgs mArgs = new PropertyChangedExtendedEventArgs("UpdateProfileCurves", -1, -1, SequenceViewModel.AuxChangeRaiserValues(Profile));
            PropertyChangedExtendedEventArgs gArgs = new PropertyChangedExtendedEventArgs("SweepProfileDataPath", -1, -1, SequenceViewModel.AuxChangeRaiserValues(Geometry));

            Geometry.ReApply(mArgs);

            RaisePropertyChanged(this, mArgs);
            RaisePropertyChanged(this, gArgs);
        }

        private RelayCommand _AddBCSupportCmd;
        public RelayCommand AddBCSupportCmd
        {
            get
            {
                if (_AddBCSupportCmd == null)
                {
                    _AddBCSupportCmd = new RelayCommand(p => OnAddBCSupportCmd(p), p => CanAddBCSupportCmd(p));
                }
                return _AddBCSupportCmd;
            }
        }
        private bool CanAddBCSupportCmd(object parameter)
        {
            // Enabled only for a non-null SequenceType whose collection is not yet in Sequences,
            // and only when both a path and an outer curve exist. This keeps at most one
            // collection per type through this command.
            if (parameter is null) return false;
            SequenceType type = (SequenceType)parameter;
            bool exists = Sequences.Any(i => i.Type == type);

            return !exists && Path.Path != null && Profile.OuterCurve != null;
        }
        private void OnAddBCSupportCmd(object parameter)
        {
            // The exact type check guards the unboxing cast on the next line.
            if (parameter.GetType() != typeof(SequenceType)) return; 
            SequenceType type = (SequenceType)parameter;
            // The model is created and registered with the tunnel model first. The view model then
            // wraps it, hooks TestPropertyChangedExtended, subscribes, and joins Sequences.
            TestCollectionModel bsm = new TestCollectionModel(type.GetDescription(), _TunnelModel, type);
            _TunnelModel.AddSequenceModel(bsm);
            var m = new BCSCollectionViewModel(bsm, this);
            m.PropertyChangedExtended += TestPropertyChangedExtended;
            m.Subscribe();
            Sequences.Add(m);

            // The event name carries the enum name, e.g. "AddedSupportCollectionSUPPORTS" for a
            // SUPPORTS collection.
            RaisePropertyChanged("AddedSupportCollection" + type.ToString());
        }
        
        /// <summary>
        /// Does nothing when Path reports that no points were infused. Otherwise it reapplies the
        /// dependent view models with an "Infusion" event.
        /// </summary>
        public void InfusePathPoints()
        {
            var args = new PropertyChangedExtendedEventArgs("Infusion", -1, -1);
            bool infused = Path.InfusePoints(); if (!infused) return;

            // result ANDs the geometry, materials and path reapplies. A missing view model counts
            // as false through ?? false, so with no Materials there is no rebuild. The Test,
            // Support and Load results are ignored.
            bool result = Geometry?.ReApply(args) ?? false;
            result &= Materials?.ReApply(args) ?? false;
            result &= Path?.ReApply(args) ?? false;
            Test?.ReApply(args);
            Support?.ReApply(args);
            Load?.ReApply(args);

            if (result) UpdateSequences();
        }

        private RelayCommand _AdvancedOptionsCmd;
        public RelayCommand AdvancedOptionsCmd
        {
            get
            {
                if (_AdvancedOptionsCmd == null)
                {
                    _AdvancedOptionsCmd = new RelayCommand(p => OnAdvancedOptionsCmd(p), p => CanAdvancedOptionsCmd(p));
                }
                return _AdvancedOptionsCmd;
            }
        }
        private bool CanAdvancedOptionsCmd(object parameter) { return true;  }
        private void OnAdvancedOptionsCmd(object parameter)
        {
            AdvancedOptionsDialog d = new AdvancedOptionsDialog(this);
            d.ShowDialog();
            // Runs only when the modal dialog closes with a confirming result: each
            // BCSSequenceViewModel under Support is reapplied with null arguments before the
            // change is raised.
            if (d.DialogCloseResult)
            {
                if (Support != null && Support.Sequences.Any())
                {
                    foreach (var e in Support.Sequences)
                    {
                        if (e is BCSSequenceViewModel seq) seq.ReApply(null);
                    }
                }
                RaisePropertyChanged("AdvancedOptionsCmd", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
            }
        }

        public double SmallFeatureTol 
        { 
            get { return _TunnelModel.SmallFeatureTol; }
            set 
            {
                // Compares against the model's value, so setting the same tolerance raises
                // nothing.
                if (value != _TunnelModel.SmallFeatureTol)
                {
                    _TunnelModel.SmallFeatureTol = value;
                    RaisePropertyChanged("SmallFeatureTol", -1, -1, null);
                } 
            } 
        }
        /// <summary>
        /// Wraps the short length unit label in parentheses for display beside the tolerance field.
        /// </summary>
        public string LengthUnitText { get { return "(" + Units.GetUnitString(Unit.UnitType.LENGTH, _TunnelModel.Units, Units.LabelLength.SHORT) + ")"; } }
        RelayCommandGestureKey _SmallFeatureTolCmd;
        public RelayCommandGestureKey SmallFeatureTolCmd
        {
            get
            {
                if (_SmallFeatureTolCmd == null)
                {
                    _SmallFeatureTolCmd = new RelayCommandGestureKey(p => OnSmallFeatureTol(p), p => CanSmallFeatureTol(p));
                }
                // GestureKey is set to Return on every read, so the command responds to the Enter
                // key.
                _SmallFeatureTolCmd.GestureKey = Key.Return;
                
                return _SmallFeatureTolCmd;
            }
        }
        private bool CanSmallFeatureTol(object parameter)
        {
            return parameter != null;
        }
        private void OnSmallFeatureTol(object parameter)
        {
            // Accepts only a SpinEdit. Its decimal Value is converted to double and passed through
            // the SmallFeatureTol setter, which ignores unchanged values.
            if (!(parameter is SpinEdit)) return;
            decimal t = (parameter as SpinEdit).Value;

            SmallFeatureTol = Convert.ToDouble(t);
        }
        /// <summary>
        /// Returns an empty string when the profile has no polygonal regions. Otherwise the hint
        /// names the profile bounding-box diagonal as an upper bound and the profile's minimum gap
        /// as a suitable scale. Values above 1 go through RoundToDecimalPlaces(2) and others
        /// through RoundToSigFig(2); for example, a diagonal of 0.5 takes the significant-figure
        /// branch.
        /// </summary>
        public String ProfileEdgeLengthHint
        {
            get
            {
                if (_TunnelModel.Profile.PolygonalRegions2D.Any())
                {
                    var d = new Size3D(_TunnelModel.Profile.BoxMin, _TunnelModel.Profile.BoxMax);
                    var profileBoxDiag = d.Diagonal > 1 ? d.Diagonal.RoundToDecimalPlaces(2) : d.Diagonal.RoundToSigFig(2);
                    
                    double minGap = _TunnelModel.Profile.MinGap;
                    
                    minGap = minGap > 1 ? minGap.RoundToDecimalPlaces(2) : minGap.RoundToSigFig(2);

                    return "[Note: The tolerance should be no larger than " + profileBoxDiag.ToString() + "." + System.Environment.NewLine +
                           "Tolerances on the order of, or smaller than " + minGap.ToString() + " may be suitable;" + System.Environment.NewLine +
                           "however, very small tolerances may cause long processing times.]";
                }
                else return "";
            }
        }
        public bool IsShownIn3DView { get; private set; }
        private RelayCommand _ShowIn3DViewCmd;
        public RelayCommand ShowIn3DViewCmd
        { 
            get
            {
                if (_ShowIn3DViewCmd== null)
                {
                    _ShowIn3DViewCmd = new RelayCommand(OnShowIn3DViewCmd, CanShowIn3DViewCmd);
                }
                return _ShowIn3DViewCmd;
            }
        }
        private bool CanShowIn3DViewCmd(object parameter)
        {
            return Profile.IsOuterDefined;
        }
        private void OnShowIn3DViewCmd(object parameter)
        {
            // Each execution flips the flag and raises "ShowIn3DViewCmd" so the view can read
            // IsShownIn3DView.
            IsShownIn3DView = !IsShownIn3DView; RaisePropertyChanged("ShowIn3DViewCmd");
        }
        #endregion Commands

        /// <summary>
        /// Each child is cleaned up before the collection is emptied; Geometry itself is not reset
        /// here.
        /// </summary>
        public void CleanUp()
        {
            foreach (var s in Sequences) s.CleanUp();
            Sequences.Clear();
        }

        /// <summary>
        /// True when either the profile or the geometry holds error hints. A null Profile or
        /// Geometry compares as not equal to true or false, so it counts as no error.
        /// </summary>
        public bool HasError() { return !Profile?.ErrorHints.IsEmpty() == true || Geometry?.ErrorHints?.IsEmpty() == false; }

        /// <summary>
        /// Detaches the handler that matches each view model's type, and BCS collections also
        /// unsubscribe, so the discarded view models no longer call into this object.
        /// </summary>
        private void UpdateSequences()
        {
            foreach(var seq in Sequences)
            {
                if (seq is TunnelGeometryViewModel) seq.PropertyChangedExtended -= GeometryPropertyChanged;
                else if (seq is MaterialCollectionViewModel) seq.PropertyChangedExtended -= MaterialsPropertyChanged;
                else if (seq is BCSCollectionViewModel b)
                {
                    seq.PropertyChangedExtended -= TestPropertyChangedExtended;
                    (seq as BCSCollectionViewModel).Unsubscribe();
                }
                else if (seq is LoadCollectionViewModel) seq.PropertyChangedExtended -= ViewModelPropertyChanged;
            }

            // Pre is raised before Clear, so listeners still see the old items; Post follows once
            // InitializeViewModels has refilled the collection.
            RaisePropertyChanged(UpdateSequencesPre);
            Sequences.Clear();
            InitializeViewModels();
            RaisePropertyChanged(UpdateSequencesPost);
        }

        #region Private Functions

        /// <summary>
        /// Set only in the constructor; every public property reads through it.
        /// </summary>
        private TunnelDesignModel _TunnelModel { get; set; }
        private void Initialize()
        {
            CopySVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/ContextMenu", "right-click-copy.svg");
            PasteSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/ContextMenu", "right-click-paste.svg");
            ClearSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/ContextMenu", "right-click-delete.svg");
            AddSupportSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("TunnelDesigner", "Icons", "add-tunnel-support.svg");
        }
        /// <summary>
        /// Adds view models in the order of the model's sequences. The geometry model contributes
        /// its Profile, and its Path once an outer profile is defined. It does not add the Geometry
        /// object itself, and continue skips the shared add at the end.
        /// </summary>
        private void InitializeViewModels()
        {
            foreach (var sequence in _TunnelModel.Sequences)
            {
                SequenceViewModel vm = null;
                if (sequence is TunnelGeometryModel)
                {
                    Geometry = new TunnelGeometryViewModel(sequence as TunnelGeometryModel, this);
                    Geometry.PropertyChangedExtended += GeometryPropertyChanged;
                    Sequences.Add(Geometry.Profile);
                    if(Geometry.Profile.IsOuterDefined) Sequences.Add(Geometry.Path);
                    continue;
                }
                else if (sequence is MaterialCollectionModel)
                {
                    // A materials view model is built only when some material sequence has planar
                    // 3D data. Otherwise Materials stays null until MaterialRegionsCmd creates
                    // one.
                    if (sequence.Sequences.Any(g => g.Planar3D.Any())) 
                    {
                        vm = new MaterialCollectionViewModel(sequence as MaterialCollectionModel, this);
                        vm.PropertyChangedExtended += MaterialsPropertyChanged;
                    }
                }
                else if (sequence is TestCollectionModel)
                {
                    // Test collections always get a view model, which is hooked and subscribed to
                    // match the detaching in UpdateSequences.
                    vm = new BCSCollectionViewModel(sequence as TestCollectionModel, this);
                    vm.PropertyChangedExtended += TestPropertyChangedExtended;
                    (vm as BCSCollectionViewModel).Subscribe();
                }

                if (vm != null) { Sequences.Add(vm); }
            }
        }
        /// <summary>
        /// Dispatches on substrings of PropertyName, and the first matching branch wins. tubeResult
        /// starts true, so the error dialog appears only when a branch's geometry reapply fails.
        /// result starts false, so Sequences is rebuilt only when a branch reports success.
        /// </summary>
        private void GeometryPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            bool result = false;
            bool tubeResult = true;
            if (e.PropertyName.Contains("SetProfileDefinition") || e.PropertyName.Contains("UpdateProfileDefinition") || 
                e.PropertyName.Contains("UpdateProfileCurves") || e.PropertyName.Contains("UpdateInnerCurves") ||
                e.PropertyName.Contains("SetProfileAsOuter") || e.PropertyName.Contains("UpdateCustomOrientation") ||
                e.PropertyName.Contains("ProfileRefPt"))
            {
                // for cases when material regions or BCs interfere with profile/path data changes
                IList<MaterialSequenceViewModel> old = Materials?.MaterialSequences;

                // Materials are cleared before geometry is reapplied and restored from the saved
                // list afterwards. For orientation, curve and definition changes the BC
                // collections are reapplied between two Geometry reapplies. The first reapply
                // decides the error dialog and the second decides the rebuild.
                Materials?.Clear();
                tubeResult = Geometry.ReApply(e);
                if (e.PropertyName.Contains("UpdateCustomOrientation") || e.PropertyName.Contains("UpdateProfileCurves") || e.PropertyName.Contains("UpdateProfileDefinition"))
                {
                    Test?.ReApply(e);
                    Support?.ReApply(e);
                    Load?.ReApply(e);
                }

                result = Geometry.ReApply(e);

                Materials?.copyDefinition(old);
                Materials?.ReApply(e);
            }
            else if (e.PropertyName.Contains("IsPartialPath") || e.PropertyName.Contains("TunnelStartDepth") || e.PropertyName.Contains("TunnelEndDepth") || e.PropertyName.Contains("DrawPlaneOrientationPropertyChanged"))
            {
                // Path is reapplied before Geometry, and the rebuild needs both to succeed.
                // Materials and the BC collections follow in every case.
                result = Path.ReApply(e);
                tubeResult = Geometry.ReApply(e);
                result &= tubeResult;

                Materials?.ReApply(e);
                Test?.ReApply(e);
                Support?.ReApply(e);
                Load?.ReApply(e);
            }
            else if (e.PropertyName.Contains("Clear") && e.PropertyChangeContext != null && e.PropertyChangeContext.ContainsKey("VM"))
            {
                // Only a clear coming from the path view model reshapes materials and geometry;
                // any other clear is just re-raised below.
                var sender2 = e.PropertyChangeContext["VM"];
                
                if (sender2 is PathGeometryViewModel )
                {
                    IList<MaterialSequenceViewModel> old = Materials?.MaterialSequences;
                    Materials?.Clear();
                    result = Geometry.ReApply(e);
                    Materials?.copyDefinition(old);
                    Materials?.ReApply(e);
                }
            }
            else if(e.PropertyName.Contains("ExtrudedProfile") || e.PropertyName.Contains("SweepProfileDataPath") || e.PropertyName.Contains("SweepProfileDrawPath"))
            {
                // Unlike the profile branch, the BC collections are reapplied here before
                // Geometry.
                IList<MaterialSequenceViewModel> old = Materials?.MaterialSequences;
                Materials?.Clear();

                Test?.ReApply(e);
                Support?.ReApply(e);
                Load?.ReApply(e);

                result = Geometry.ReApply(e);
                tubeResult = result;

                Materials?.copyDefinition(old);
                Materials?.ReApply(e);
            }
            else if (e.PropertyName.Contains("MaterialRegionsCmd"))
            {
                // Creates the materials view model on demand, then returns early: no error dialog,
                // no rebuild and no re-raise for this event.
                if (Materials == null)
                {
                    var m = new MaterialCollectionViewModel(_TunnelModel.Materials, this);
                    m.PropertyChangedExtended += MaterialsPropertyChanged;
                    Sequences.Add(m);
                }

                Materials.SetMaterialSections();
                Profile.MaterialRegionsInitialized();
                return;
            }
            else if (e.PropertyName.Contains("SetMaterialSections"))
            {
                Profile.MaterialRegionsInitialized();
            }


            // The error dialog comes before the rebuild and before the event is forwarded to this
            // object's listeners.
            if (!tubeResult)
            {
                ShowGeometryErrorMsg();
            }

            if (result) UpdateSequences();

            RaisePropertyChanged(sender, e);

            // On a geometry failure the event is raised a second time with the context's VM entry
            // pointing at Geometry. This lets listeners react to the geometry error hints rather
            // than to the original sender. It is raised only when the context is a dictionary.
            if (!tubeResult && !Geometry.ErrorHints.IsEmpty() && e.PropertyChangeContext is Dictionary<string, object> ctx)
            {
                ctx["VM"] = Geometry;
                RaisePropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// Forwards material events unchanged as this object's own change.
        /// </summary>
        private void MaterialsPropertyChanged(object sender, PropertyChangedExtendedEventArgs args) { RaisePropertyChanged(sender, args); }

        /// <summary>
        /// Forwards only a prefixed name, e.g. "ViewModelPropertyChanged:Name", without values or
        /// context.
        /// </summary>
        private void ViewModelPropertyChanged(object sender, PropertyChangedExtendedEventArgs e) { RaisePropertyChanged("ViewModelPropertyChanged:"+e.PropertyName); }

        /// <summary>
        /// Reading NewValue or OldValue may throw; such exceptions are swallowed, the value is
        /// forwarded as null, and the context is passed on unchanged.
        /// </summary>
        private void RaisePropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            object newValue = null; object oldValue = null;
            try { newValue = e.NewValue; }
            catch (Exception) { }
            try { oldValue = e.OldValue; }
            catch (Exception) { }

            RaisePropertyChanged(e.PropertyName, oldValue, newValue, e.PropertyChangeContext);
        }

        /// <summary>
        /// Profile hints take priority over geometry hints, and a generic message is used when both
        /// are empty.
        /// </summary>
        private void ShowGeometryErrorMsg()
        {
            string title = "Incompatible Geometry";
            string msg = "Please examine the profile and/or path for consistency.";
            if (!Profile.ErrorHints.IsEmpty())
            {
                title = "Unexpected Profile Geometry";
                msg = Profile.ErrorHints.Msg;
            }
            else if (!Geometry.ErrorHints.IsEmpty())
            {
                title = "Incompatible Profile and Path";
                msg = Geometry.ErrorHints.Msg;
            }

            DXMessageBox.Show(msg, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }

        

        private void TestPropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs e) 
        {
            // "isAdvanced" events are dropped entirely and not re-raised.
            if (e.PropertyName == "isAdvanced") return;
            if (e.PropertyName.Contains("OnAddBCSupport"))
            {
                // for cases when material regions or BCs interfere with profile/path data changes
                IList<MaterialSequenceViewModel> old = Materials?.MaterialSequences;
                // During the material and geometry reapply, Support and Load are unsubscribed and
                // the materials handler is detached, so those intermediate changes are not
                // forwarded. Everything is reattached in reverse order afterwards.
                Support?.Unsubscribe();
                Load?.Unsubscribe();
                if (Materials != null) Materials.PropertyChangedExtended -= MaterialsPropertyChanged;

                Materials?.Clear();
                bool result = Geometry.ReApply(e);
                Materials?.copyDefinition(old);
                Materials?.ReApply(e);

                if (Materials != null) Materials.PropertyChangedExtended += MaterialsPropertyChanged;
                Support?.Subscribe();
                Load?.Subscribe();
            }
            RaisePropertyChanged(sender, e); 
        }

        #endregion Private Functions

        #region Context Menu Icons

        /// <summary>
        /// Icon paths for the context menu, filled by Initialize at construction.
        /// </summary>
        public String CopySVG { get; set; }
        public String PasteSVG { get; set; }
        public String ClearSVG { get; set; }
        public String AddSupportSVG { get; set; }

        #endregion Context Menu Icons

    }
}
