/*
 * View models for assigning materials to a tunnel's regions and staging them along the path.
 * MaterialCollectionViewModel holds one MaterialSequenceViewModel per region model and rebuilds
 * that list from its MaterialCollectionModel after every change that can alter the regions, so
 * indices in both lists line up. Each region view model keeps the sequencing settings the user
 * edits in its own fields and pushes them into its MaterialSequenceModel only when the sequence is
 * applied (or pasted). It then rebuilds its MaterialViewModel children from the model's result.
 * Summary texts for regions, volumes, stages and materials are recomputed from these children each
 * time they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace TunnelDesigner
{
    /// <summary>
    /// Collection-level view model: wraps the material collection model and exposes counts and
    /// summaries built from the region view models it holds as its sequences.
    /// </summary>
    internal class MaterialCollectionViewModel : SequenceViewModel
    {

        #region FIELDS

        /// <summary>
        /// The model this view model mirrors; its MaterialSequences list is the source from which
        /// the region view models are rebuilt.
        /// </summary>
        private MaterialCollectionModel _MaterialCollectionModel;

        #endregion


        #region CONSTRUCTION

        /// <summary>
        /// The base constructor receives the same model; Initialize then creates one region view
        /// model per material sequence already in it.
        /// </summary>
        public MaterialCollectionViewModel(MaterialCollectionModel m, object parentVM) : base(m, parentVM)
        {
            _MaterialCollectionModel = m;
            Initialize();
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Fixed hint text, shown while there is nothing to sequence yet.
        /// </summary>
        public string Advice
        {
            get
            {
                return "Please define tunnel geometry before sequencing materials.";

            }
        }

        /// <summary>
        /// Takes the unit text from the tunnel view model and falls back to "n/a" when there is
        /// none.
        /// </summary>
        public string LengthUnitText
        {
            get
            {
                if (TunnelVM?.LengthUnitText != null)
                    return TunnelVM.LengthUnitText;
                else
                    return "n/a";
            }
        }

        /// <summary>
        /// A new list on every read, cast from the base Sequences; only MaterialSequenceViewModel
        /// entries can be in it.
        /// </summary>
        public IList<MaterialSequenceViewModel> MaterialSequences
        {
            get { return Sequences.Cast<MaterialSequenceViewModel>().ToList(); }
        }

        /// <summary>
        /// The model recomputes the region sections first, so the rebuilt view list and the change
        /// notice reflect the new sections.
        /// </summary>
        public void SetMaterialSections()
        {
            _MaterialCollectionModel.SetMaterialSections();
            UpdateSequence();
            RaisePropertyChanged("SetMaterialSections", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
        }

        /// <summary>
        /// Passes straight through to the model; the view model adds nothing to the search for
        /// regions next to the curves.
        /// </summary>
        public IList<MaterialSequenceModel> GetAdjacentMaterials(IList<ICurve> cs)
        { 
            return _MaterialCollectionModel.GetAdjacentMaterials(cs);
        }

        /// <summary>
        /// Returns false when the model or the rebuild throws, so the caller sees a failure instead
        /// of an exception; on success the view list is rebuilt.
        /// </summary>
        public override bool ReApply(object args)
        {
            try
            {
                string resultString;
                // The model reports a result text that becomes part of the change name, e.g.
                // "ReApply" plus that text, so listeners can tell outcomes apart.
                _MaterialCollectionModel.ReApply(args, out resultString);
                UpdateSequence();
                RaisePropertyChanged("ReApply" + resultString, -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies region definitions by position; when the source list is shorter, its last entry
        /// is reused for all remaining regions.
        /// </summary>
        public bool copyDefinition(IList<MaterialSequenceViewModel> m)
        {
            try
            {
                // An empty source list copies nothing and reports false.
                if (!m.Any())
                    return false;

                // Rebuilds first so MaterialSequences holds exactly one view model per model
                // region, in the same order, before indexing into it.
                UpdateSequence();

                int last = m.Count() - 1;
                for (int i = 0; i < _MaterialCollectionModel.MaterialSequences.Count(); i++)
                {
                    // Clamped index: with 2 source entries and 4 regions, regions 0..3 take
                    // entries 0, 1, 1, 1.
                    int r = Math.Min(i, last);
                    MaterialSequences[i].copyDefinition(m[r]);
                }
                // The copies changed the models, so the view list is rebuilt again from them.
                UpdateSequence();

            }
            catch (Exception)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Counts the region view models, giving "0" when there are none.
        /// </summary>
        public string NumberOfRegions
        {
            get
            {
                if (MaterialSequences == null || !MaterialSequences.Any())
                {
                    return "0";
                               }
                return MaterialSequences.Count().ToString();
            }
            
        }

        /// <summary>
        /// Sums the volumes over regions: a region with children counts them, and one with an empty
        /// list still counts 1.
        /// </summary>
        public string NumberOfVolumes
        {
            get
            {
                if (MaterialSequences == null || !MaterialSequences.Any())
                {
                    return "0";
                }

                int s = 0;
                foreach (MaterialSequenceViewModel m in MaterialSequences)
                {
                    if (m.Sequences != null)
                    {
                        // Math.Max gives a used-but-empty region one volume, e.g. regions with 3,
                        // 0 and 2 children give 3 + 1 + 2 = 6.
                        s += Math.Max(1,m.Sequences.Count());
                    }

                }

                return s.ToString();
            }
        }

        /// <summary>
        /// Counts the stages spanned by every material assignment, from the earliest to the latest
        /// stage inclusive.
        /// </summary>
        public string NumberOfStages
        {
            get
            {
                if (MaterialSequences == null || !MaterialSequences.Any())
                {
                    return "0";
                }

                // -1 marks "no stage seen yet" for both the lowest and highest stage.
                int s = -1;
                int e = -1;
                foreach (MaterialSequenceViewModel m in MaterialSequences)
                {
                    if (m.Materials != null)
                    {
                        foreach (MaterialViewModel mvm in m.Materials)
                        {
                            if (mvm.Staging != null)
                            {
                                foreach (MaterialViewModel.MaterialAssignment a in mvm.Staging)
                                {
                                    // The first assignment seeds both ends; later ones widen the
                                    // range, e.g. stages 4, 2 and 7 give s = 2 and e = 7.
                                    s = (s < 0) ? a.Stage : Math.Min(s, a.Stage);
                                    e = (e < 0) ? a.Stage : Math.Max(e, a.Stage);
                                }
                            }

                        }
                    }

                }

                // Inclusive span: s = 2 and e = 7 give 6 stages; with no assignment at all e stays
                // -1 and the count is 0.
                int stages = (e < 0) ? 0 : e - s + 1;
                return stages.ToString();
            }
        }

        /// <summary>
        /// Names of the distinct materials used in any stage assignment, one per line, or "None"
        /// when there are no regions.
        /// </summary>
        public string MaterialsUsed
        {
            get
            {
                if (MaterialSequences == null || !MaterialSequences.Any())
                {
                    return "None";
                }

                // The set keeps each material ID once, however many stages or regions use it.
                HashSet<string> materials = new HashSet<string>();
                foreach (MaterialSequenceViewModel m in MaterialSequences)
                {
                    if (m.Materials != null)
                    {
                        foreach (MaterialViewModel mvm in m.Materials)
                        {
                            if (mvm.Staging != null)
                            {
                                foreach (MaterialViewModel.MaterialAssignment a in mvm.Staging)
                                {
                                    materials.Add(a.Material.ID);
                                }
                            }

                        }
                    }

                }

                materials.Remove(Proj.ExcavatedMaterialOb().ID);  // Remove excavated materials

                string output = "";

                bool foundprop;
                PropertyData p = default;
                // IDs with no entry in the material library add nothing; a line break follows
                // every name except the one for the set's last ID, e.g. A, B, C give "A", newline,
                // "B", newline, "C".
                foreach (string s in materials)
                {
                    foundprop = TunnelVM.TunnelM.PropertyLibrary.MaterialLibrary.GetProperty(s, out p);
                    if (foundprop)
                        output += p.Name + (materials.Count() > 1 && s != materials.Last() ? Environment.NewLine : "");
                }

                return output;
            }

        }
        #endregion

        #region METHODS

        /// <summary>
        /// Drops all region view models and makes a fresh one for each material sequence in the
        /// model, so the view list always mirrors the model's current order.
        /// </summary>
        private void UpdateSequence()
        {
            this.ClearSequence();
            foreach (MaterialSequenceModel m in _MaterialCollectionModel.MaterialSequences)
            {
                MaterialSequenceViewModel vsm = new MaterialSequenceViewModel(m, this);
                this.AddSequence(vsm);
            }
        }

        /// <summary>
        /// Builds the view list from the model's general Sequences; entries that are not material
        /// sequences get no view model.
        /// </summary>
        private void Initialize()
        {

            foreach (SequenceModel s in _MaterialCollectionModel.Sequences)
            {
                SequenceViewModel v = null;

                if (s is MaterialSequenceModel)
                {
                    v = new MaterialSequenceViewModel(s as MaterialSequenceModel, this);
                    AddSequence(v);
                }

            }

        }
        #endregion

    }
    /// <summary>
    /// View model for one region: holds the editable sequencing settings, applies them to its model
    /// to build the material stages, and offers copy and paste of those settings between regions.
    /// </summary>
    internal class MaterialSequenceViewModel : SequenceViewModel
    {
        #region Fields

        /// <summary>
        /// Commands are created on first read and then reused.
        /// </summary>
        LORRAVIA.RelayCommand _ApplyMaterialSequencingCmd;
        LORRAVIA.RelayCommand _SetMultipleBackfillCmd;
        LORRAVIA.RelayCommand _SetCustomSequencingCmd;
        LORRAVIA.RelayCommand _CopyCmd;
        LORRAVIA.RelayCommand _PasteCmd;

        // Object
        MaterialSequenceModel _MaterialSequenceModel;

        // Sequencing
        string _DefaultMaterialID = "";
        /// <summary>
        /// Type, default material, length, stage interval and offset, and the backfill values are
        /// cached here and reach the model only in OnApplySequenceMaterial; the truncate depths
        /// write to the model at once.
        /// </summary>
        MaterialAssignmentSequenceType _SequenceType;

        /// <summary>
        /// -1 until InitializeWithModel, which the constructor runs, replaces it with the model's
        /// length.
        /// </summary>
        double _SequenceLength = -1;
        double _TruncateStartDepth;
        double _TruncateEndDepth;
        int _StageInterval = 1;
        int _StageOffset;

        string _BackfillDefaultMaterialID = "";
        int _BackfillStageInterval = 1;
        /// <summary>
        /// Backfill offset starts at 1 and the main offset at 0, until the model's values replace
        /// both.
        /// </summary>
        int _BackfillStageOffset = 1;


        #endregion

        #region Construction

        /// <summary>
        /// Settings are read from the model before the child material view models are built from
        /// its current sequence.
        /// </summary>
        public MaterialSequenceViewModel(MaterialSequenceModel m, object parentVM) : base(m, parentVM)
        {
            _MaterialSequenceModel = m;
            InitializeWithModel();
            Initialize();
        }

        /// <summary>
        /// Can be called again to discard unapplied edits; the default materials go through their
        /// property setters, so they raise change notices, while the other values are written to
        /// fields silently.
        /// </summary>
        public void InitializeWithModel()
        {
            // Model to View communication only!!
            _SequenceType = _MaterialSequenceModel.MaterialSequenceType;
            DefaultMaterial = _MaterialSequenceModel.DefaultMaterial;
            _SequenceLength = _MaterialSequenceModel.SequenceLength;
            _StageInterval = _MaterialSequenceModel.StageInterval;
            _StageOffset = _MaterialSequenceModel.StageOffset;

            BackfillDefaultMaterial = _MaterialSequenceModel.BackfillDefaultMaterial;
            _BackfillStageInterval = _MaterialSequenceModel.BackfillStageInterval;
            _BackfillStageOffset = _MaterialSequenceModel.BackfillStageOffset;
        }

        #endregion

        #region Bindings for model data

        /// <summary>
        /// Changing the type only raises a notice; the model keeps its type until the sequence is
        /// applied.
        /// </summary>
        public MaterialAssignmentSequenceType MaterialSequenceType
        {
            get => _SequenceType;
            set
            {
                if (value != _SequenceType)
                {
                    _SequenceType = value;
                    RaisePropertyChanged("MaterialSequenceType", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                }

            }
        }

        /// <summary>
        /// Only the ID is stored; the property is looked up in the tunnel's material library on
        /// each read.
        /// </summary>
        public MaterialProperty DefaultMaterial
        {
            get
            {
                TunnelVM.TunnelM.PropertyLibrary.MaterialLibrary.GetProperty<MaterialProperty>(_DefaultMaterialID, out MaterialProperty mp);
                return mp;
            }

            set
            {

                // A null value is ignored, so the stored ID can be replaced but never cleared
                // through this setter.
                if (value != null)
                {
                    MaterialProperty mp = value;
                    if (_DefaultMaterialID != mp.ID)
                    {
                        _DefaultMaterialID = mp.ID;
                        RaisePropertyChanged("DefaultMaterial", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                    }
                }

            }
        }

        /// <summary>
        /// Written through to the model at once, unlike the cached sequencing settings.
        /// </summary>
        public string DefaultStagedEntityName
        {
            get => _MaterialSequenceModel.DefaultStagedEntityName;

            set
            {
                if (value != _MaterialSequenceModel.DefaultStagedEntityName)
                {
                    _MaterialSequenceModel.DefaultStagedEntityName = value;
                    RaisePropertyChanged("DefaultStagedEntityName", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                }

            }
        }

        /// <summary>
        /// A region can be used only when it has 3D geometry to sequence.
        /// </summary>
        public bool CanUse
        {
            get => Geometry3D != null && Geometry3D.Any();
        }

        /// <summary>
        /// Turning a region off discards its stages and segmenting paths and resets its length;
        /// turning it on changes only the flag.
        /// </summary>
        public bool IsUsed
        {
            get => _MaterialSequenceModel.IsUsed;
            set
            {
                if (value != _MaterialSequenceModel.IsUsed)
                {
                    _MaterialSequenceModel.IsUsed = value;
                    if (!value)
                    {
                        // Removes the child material view models; the model's own sequence is
                        // cleared on the next line.
                        ClearSequence(); // Clear material stages
                        _MaterialSequenceModel.ClearSequence(); // Clear sequence (e.g. path sections)
                        _MaterialSequenceModel.SegmentingPaths.Clear();

                        // Reset sequence length to path length
                        _MaterialSequenceModel.SequenceLength = TunnelVM.Path.Path.Length();
                        // The cached length follows the model here, so the view shows the full
                        // path length again after a region is turned off.
                        this.SequenceLength = _MaterialSequenceModel.SequenceLength;
                    }

                    RaisePropertyChanged("IsUsed", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));

                }
            }
        }

        #region Region sequencing parameters and commands

        /// <summary>
        /// Cached value; it must be above 0 for the apply command to be enabled.
        /// </summary>
        public double SequenceLength
        {
            get => _SequenceLength;
            set
            {
                if (value != _SequenceLength)
                {
                    _SequenceLength = value;
                    RaisePropertyChanged("SequenceLength", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                }

            }
        }

        /// <summary>
        /// Written directly to the model, so HasChanged does not see changes to either truncate
        /// depth.
        /// </summary>
        public double TruncateStartDepth
        {
            get => _MaterialSequenceModel.TruncateStartDepth;
            set
            {
                if (value != _MaterialSequenceModel.TruncateStartDepth)
                {
                    _MaterialSequenceModel.TruncateStartDepth = value;
                    RaisePropertyChanged("TruncateStartDepth", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                }

            }
        }

        public double TruncateEndDepth
        {
            get => _MaterialSequenceModel.TruncateEndDepth;
            set
            {
                if (value != _MaterialSequenceModel.TruncateEndDepth)
                {
                    _MaterialSequenceModel.TruncateEndDepth = value;
                    RaisePropertyChanged("TruncateEndDepth", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                }

            }
        }

        /// <summary>
        /// Cached and compared against the model by HasChanged for the sequential and single
        /// backfill types.
        /// </summary>
        public int StageInterval
        {
            get => _StageInterval;
            set
            {
                if (value != _StageInterval)
                {
                    _StageInterval = value;
                    RaisePropertyChanged("StageInterval", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                }

            }
        }

        public int StageOffset
        {
            get => _StageOffset;
            set
            {
                if (value != _StageOffset)
                {
                    _StageOffset = value;
                    RaisePropertyChanged("StageOffset", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                }

            }
        }

        /// <summary>
        /// Same lookup as DefaultMaterial, by stored ID in the material library, for the backfill
        /// material.
        /// </summary>
        public MaterialProperty BackfillDefaultMaterial
        {
            get
            {

                Tooler.Utils.PropertyLibraryModel lib = TunnelVM.TunnelM.PropertyLibrary.MaterialLibrary;
                lib.GetProperty<MaterialProperty>(_BackfillDefaultMaterialID, out MaterialProperty mp);
                return mp;
            }

            set
            {

                if (value != null)
                {
                    MaterialProperty mp = value;
                    if (_BackfillDefaultMaterialID != mp.ID)
                    {
                        _BackfillDefaultMaterialID = mp.ID;
                        RaisePropertyChanged("BackfillDefaultMaterial", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                    }
                }
            }
        }

        public int BackfillStageInterval
        {
            get => _BackfillStageInterval;
            set
            {
                if (value != _BackfillStageInterval)
                {
                    _BackfillStageInterval = value;
                    RaisePropertyChanged("BackfillStageInterval", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                }

            }
        }

        public int BackfillStageOffset
        {
            get => _BackfillStageOffset;
            set
            {
                if (value != _BackfillStageOffset)
                {
                    _BackfillStageOffset = value;
                    RaisePropertyChanged("BackfillStageOffset", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                }

            }
        }

        #endregion

        /// <summary>
        /// A new list on every read of the child material view models; used by the collection's
        /// stage and material summaries.
        /// </summary>
        public IList<MaterialViewModel> Materials
        {
            get { return Sequences.Cast<MaterialViewModel>().ToList(); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-through properties; the sections come from the model and are not cached here.
        /// </summary>
        public ProfileSection Section2D
        {
            get
            {
                return _MaterialSequenceModel.Section2D;
            }
        }
        public ProfileSection Section
        {
            get
            {
                return _MaterialSequenceModel.Section;
            }
        }

        public string ModelUID
        {
            get
            {
                return _MaterialSequenceModel.ID;
            }
        }

        /// <summary>
        /// Unit text comes from the parent collection; any other parent gives "n/a".
        /// </summary>
        public string LengthUnitText
        {
            get
            {

                if (ParentViewModel is MaterialCollectionViewModel p)
                {
                    return p.LengthUnitText;

                }
                else
                    return "n/a";
            }
        }

        /// <summary>
        /// Same as LengthUnitText with " sections" appended, e.g. "m sections".
        /// </summary>
        public string LengthUnitTextSections
        {
            get
            {

                if (ParentViewModel is MaterialCollectionViewModel p)
                {
                    return p.LengthUnitText + " sections";

                }
                else
                    return "n/a";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reports false without doing anything for a single region.
        /// </summary>
        public override bool ReApply(object args)
        {
            return false;
        }

        /// <summary>
        /// Copies the model-side definition only; the cached view settings and child view models
        /// are not refreshed here.
        /// </summary>
        public bool copyDefinition(MaterialSequenceViewModel m)
        {
            try
            {
                _MaterialSequenceModel.copyDefinition(m._MaterialSequenceModel);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Enabled only through CanApplySequenceMaterial, so the button stays disabled until a
        /// setting differs from the model.
        /// </summary>
        public LORRAVIA.RelayCommand ApplyMaterialSequencingCmd
        {
            get
            {
                if (_ApplyMaterialSequencingCmd == null)
                {
                    _ApplyMaterialSequencingCmd = new LORRAVIA.RelayCommand(p =>
                    { this.OnApplySequenceMaterial(p); }, p =>
                    { return this.CanApplySequenceMaterial(p); }
                    );
                }
                return _ApplyMaterialSequencingCmd;
            }
        }

        /// <summary>
        /// Needs a tunnel, region geometry, a positive sequence length and at least one setting
        /// that differs from the model.
        /// </summary>
        bool CanApplySequenceMaterial(object parameter)
        {
            if (TunnelVM == null)
                return false;
            else
                return Geometry3D != null && Geometry3D.Any() && this.SequenceLength > 0 && this.HasChanged();
        }

        /// <summary>
        /// Runs the apply step without the enable checks of the command.
        /// </summary>
        public void TestApplySequenceMaterial()
        {
            OnApplySequenceMaterial(null);
        }

        /// <summary>
        /// Pushes the cached settings into the model, asks it to build the sequence, then rebuilds
        /// the child view models from whatever sequence the model now holds.
        /// </summary>
        void OnApplySequenceMaterial(object parameter)
        {

            // These writes must come before SequenceGeometry, which builds from the model's
            // values.
            _MaterialSequenceModel.MaterialSequenceType = this.MaterialSequenceType;
            _MaterialSequenceModel.DefaultMaterial = this.DefaultMaterial;
            _MaterialSequenceModel.SequenceLength = this.SequenceLength;
            _MaterialSequenceModel.StageInterval = this.StageInterval;
            _MaterialSequenceModel.StageOffset = this.StageOffset;

            _MaterialSequenceModel.BackfillDefaultMaterial = this.BackfillDefaultMaterial;
            _MaterialSequenceModel.BackfillStageInterval = this.BackfillStageInterval;
            _MaterialSequenceModel.BackfillStageOffset = this.BackfillStageOffset;

            bool success = _MaterialSequenceModel.SequenceGeometry();

            // On failure the user is warned, but the child list is still rebuilt from the model's
            // sequence below.
            if (!success)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("Problem creating material sequence. Are sequencing parameters valid?",
           "Material Sequence", System.Windows.MessageBoxButton.OK,
           System.Windows.MessageBoxImage.Hand);

            }

            // Build material viewmodel sequence
            ClearSequence();

            // One material view model per material model in the new sequence, in the model's
            // order.
            foreach (MaterialModel m in _MaterialSequenceModel.MaterialSequence)
            {
                MaterialViewModel vsm = new MaterialViewModel(m, this);
                this.AddSequence(vsm);
                
            }

            RaisePropertyChanged("ApplyMaterialSequencingCmd", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));

        }

        /// <summary>
        /// Compares cached settings with the model; which settings count depends on the chosen
        /// type.
        /// </summary>
        private bool HasChanged()
        {
            // Model and view need to be different to allow selection
            if (_MaterialSequenceModel.MaterialSequenceType != this.MaterialSequenceType)
                return true;
            // Sequential: default material, length (within 1E-09), interval and offset.
            if (this.MaterialSequenceType == MaterialAssignmentSequenceType.SEQUENTIAL)
            {
                if (_MaterialSequenceModel.DefaultMaterial != this.DefaultMaterial
                    || Math.Abs(_MaterialSequenceModel.SequenceLength - this.SequenceLength) > 1E-09
                    || _MaterialSequenceModel.StageInterval != this.StageInterval
                    || _MaterialSequenceModel.StageOffset != this.StageOffset)
                    return true;
            }

            // Single backfill: the four sequential settings plus the three backfill settings.
            if (this.MaterialSequenceType == MaterialAssignmentSequenceType.SINGLE_BACKFILL)
            {
                if (_MaterialSequenceModel.DefaultMaterial != this.DefaultMaterial
                    || Math.Abs(_MaterialSequenceModel.SequenceLength - this.SequenceLength) > 1E-09
                    || _MaterialSequenceModel.StageInterval != this.StageInterval
                    || _MaterialSequenceModel.StageOffset != this.StageOffset
                    || _MaterialSequenceModel.BackfillDefaultMaterial != this.BackfillDefaultMaterial
                    || _MaterialSequenceModel.BackfillStageInterval != this.BackfillStageInterval
                    || _MaterialSequenceModel.BackfillStageOffset != this.BackfillStageOffset)
                    return true;
            }

            // For any other type, only a change of the type itself counts as a change.
            return false;
        }

        /// <summary>
        /// Both this command and the custom sequencing command only show a message box.
        /// </summary>
        public LORRAVIA.RelayCommand SetMultipleBackfillCmd
        {
            get
            {
                if (_SetMultipleBackfillCmd == null)
                {
                    _SetMultipleBackfillCmd = new LORRAVIA.RelayCommand(p =>
                    { this.OnSetMultipleBackfillCmd(p); }, p =>
                    { return this.CanSetMultipleBackfillCmd(p); }
                    );
                }
                return _SetMultipleBackfillCmd;
            }
        }

        bool CanSetMultipleBackfillCmd(object parameter)
        {
            return true;
        }

        void OnSetMultipleBackfillCmd(object parameter)
        {

            DevExpress.Xpf.Core.DXMessageBox.Show("Multiple Backfill",
        "Coming Soon!", System.Windows.MessageBoxButton.OK,
        System.Windows.MessageBoxImage.Asterisk);

        }

        public LORRAVIA.RelayCommand SetCustomSequencingCmd
        {
            get
            {
                if (_SetCustomSequencingCmd == null)
                {
                    _SetCustomSequencingCmd = new LORRAVIA.RelayCommand(p =>
                    { this.OnSetCustomSequencingCmd(p); }, p =>
                    { return this.CanSetCustomSequencingCmd(p); }
                    );
                }
                return _SetCustomSequencingCmd;
            }
        }

        bool CanSetCustomSequencingCmd(object parameter)
        {
            return true;
        }

        void OnSetCustomSequencingCmd(object parameter)
        {
            DevExpress.Xpf.Core.DXMessageBox.Show("Custom Sequencing",
        "Coming Soon!", System.Windows.MessageBoxButton.OK,
        System.Windows.MessageBoxImage.Asterisk);

        }

        #region Copy_Paste_Methods

        #region CopyCommand

        public LORRAVIA.RelayCommand CopyCmd
        {
            get
            {
                if (_CopyCmd == null)
                {
                    _CopyCmd = new LORRAVIA.RelayCommand(p =>
                    { this.OnCopy(p); }, p =>
                    { return this.CanCopy(p); }
                    );
                }
                return _CopyCmd;
            }
        }

        public string CopySVG { get; set; }

        /// <summary>
        /// Copy needs the tool as parameter and a region that is in use.
        /// </summary>
        bool CanCopy(object parameter)
        {
            if (!(parameter is TunnelDesignerTool tool))
                return false;
            else
                return IsUsed;
        }

        /// <summary>
        /// Stores this view model itself on the tool, so a later paste reads the source's settings
        /// as they are at paste time.
        /// </summary>
        void OnCopy(object parameter)
        {
            TunnelDesignerTool tool = parameter as TunnelDesignerTool;
            tool.CopyPasteClipboard = this;
        }


        #endregion

        #region PasteCommand

        public LORRAVIA.RelayCommand PasteCmd
        {
            get
            {
                if (_PasteCmd == null)
                {
                    _PasteCmd = new LORRAVIA.RelayCommand(p =>
                    { this.OnPaste(p); }, p =>
                    { return this.CanPaste(p); }
                    );
                }
                return _PasteCmd;
            }
        }

        public string PasteSVG { get; set; }

        /// <summary>
        /// Paste needs the tool as parameter, a region view model on its clipboard and a source
        /// other than this region.
        /// </summary>
        bool CanPaste(object parameter)
        {
            if (!(parameter is TunnelDesignerTool)
                || !((((TunnelDesignerTool)parameter).CopyPasteClipboard) is MaterialSequenceViewModel))
                return false;
            else
                return !ReferenceEquals(((TunnelDesignerTool)parameter).CopyPasteClipboard, this);
        }

        /// <summary>
        /// Copies every setting from the clipboard region into this one and applies at once.
        /// </summary>
        void OnPaste(object parameter)
        {
            if (!(parameter is TunnelDesignerTool tool))
                return;

            // CanPaste has already checked that the clipboard holds a region view model.
            MaterialSequenceViewModel m = ((TunnelDesignerTool)parameter).CopyPasteClipboard as MaterialSequenceViewModel;

            this.MaterialSequenceType = m.MaterialSequenceType;
            this.DefaultMaterial = m.DefaultMaterial;
            // If this turns the region off, the sequence length is reset to the path length, but
            // the next line overwrites it with the source's length.
            this.IsUsed = m.IsUsed;
            this.SequenceLength = m.SequenceLength;
            this.TruncateStartDepth = m.TruncateStartDepth;
            this.TruncateEndDepth = m.TruncateEndDepth;
            this.StageInterval = m.StageInterval;
            this.StageOffset = m.StageOffset;

            this.BackfillDefaultMaterial = m.BackfillDefaultMaterial;
            this.BackfillStageInterval = m.BackfillStageInterval;
            this.BackfillStageOffset = m.BackfillStageOffset;

            // Applied directly, without the enable check, so the pasted settings reach the model
            // even when they match it.
            OnApplySequenceMaterial(parameter);

            RaisePropertyChanged("PasteCmd", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
        }

        #endregion

        #endregion


        #endregion

        #region Helpers

        /// <summary>
        /// Sets the context menu icons for copy and paste.
        /// </summary>
        private void Initialize()
        {
            this.CopySVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/ContextMenu", "right-click-copy.svg");
            this.PasteSVG = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("CADModelSpace", "Icons/ContextMenu", "right-click-paste.svg");

            // Builds one child view model per material model already in the model's sequence, as
            // OnApplySequenceMaterial does after a new sequence.
            foreach (MaterialModel m in _MaterialSequenceModel.MaterialSequence)
            {
                SequenceViewModel v = new MaterialViewModel(m, this);
                AddSequence(v);

            }

        }
        #endregion

    }

}
