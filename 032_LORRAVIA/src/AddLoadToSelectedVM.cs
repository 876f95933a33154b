/*
 * Backs the dialog that creates or edits a load on the selected edges, vertices or faces of a CAD
 * project. Most bindable properties read and write the `AddLoadToSelectedModel`, its
 * `LoadPropertyData` and its stage-factor setting, and raise change notifications. In auto-preview
 * mode, each of these reruns `PreviewLoad`: any notification from this view model, a
 * `CurrentStage` change in the view context, a stage-factor row edit, or a flagged change of the
 * linear direction. `PreviewLoad` samples points for the applied entity level, builds arrow meshes
 * and magnitude labels, and hands them to the project's temporary geometry. `OnOkay` validates,
 * records the node name and copies stage factors into the load. Closing the window detaches
 * handlers and unhides the node being edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using LORRAVIA.UserInterface;
using LORRAVIA.StageFactors;
using DisplayAttribute = System.ComponentModel.DataAnnotations.DisplayAttribute;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Controls;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Owns no geometry itself: the model holds the load data, and the project's temporary geometry
    /// shows the preview.
    /// </summary>
    public class AddLoadToSelectedVM : LORRAVIA.GenericViewModel.DialogViewModelBase
    {
        private AddLoadToSelectedModel _model;
        /// <summary>
        /// Created only when the model carries a ponded water load, so each member that touches it
        /// first checks `_model.PondedWaterLoad`.
        /// </summary>
        private PondedLoadingModel _pondedModel;

        /// <summary>
        /// Entity level the load is applied to. It selects the unit captions and which of the edge,
        /// vertex or face draw-data builders `PreviewLoad` uses.
        /// </summary>
        private EntityLevel _appliedOn;
        /// <summary>
        /// In edit mode the edited node is hidden while the dialog is open, and this flag is also
        /// passed to `ChangeAllMagnitudes`.
        /// </summary>
        private bool _isEdit;
        /// <summary>
        /// When set, previews run on every change and the manual preview button is hidden.
        /// </summary>
        private bool _autoPreview;
        private readonly CADProjectViewContext _viewContext;
        private LoadGeometryNode _editedNode;

        /// <summary>
        /// Lazily filled cache of the ponded-condition combo selection; null until the getter first
        /// runs or the view sets it.
        /// </summary>
        private PondedLoadCondition _PondedWaterComboBoxSelection;
        private string _WindowTitle = "";
        
        public AddLoadToSelectedVM(AddLoadToSelectedModel model, EntityLevel appliedOn, bool isEdit = false, string title = "",
            CADProjectViewContext viewContext = null, bool autoPreview = false, LoadGeometryNode editedNode = null)
        {
            _model = model;
            _appliedOn = appliedOn;
            _isEdit = isEdit;
            _WindowTitle = title;
            _autoPreview = autoPreview;
            _viewContext = viewContext;
            _editedNode = editedNode;

            // These subscriptions are undone in `OnWindowClosed`, so the model's setting and rows
            // do not keep calling back into a closed dialog.
            _model.LoadStageFactorsSetting.PropertyChanged += OnStageFactorsSettingPropertyChanged;
            foreach (var s in _model.LoadStageFactorsSetting.StageFactors)
            {
                s.PropertyChanged += StageFactor_PropertyChanged;
            }

            if (_model.PondedWaterLoad != null)
                _pondedModel = new PondedLoadingModel(_model.Project);

            if (_viewContext != null && _autoPreview)
            {
                // The model flags a real direction change with `LinearDirChanged`. The handler
                // previews only then and clears the flag, so later notifications from the
                // direction object do not redraw until the flag is set again.
                LinearDir.PropertyChanged += (s, e) =>
                {
                    if (_model.LinearDirChanged)
                    {
                        PreviewLoad();
                        _model.LinearDirChanged = false;
                    }
                };
                _viewContext.PropertyChanged += PropertyChanged_PreviewLoad;
                // Any notification from this view model redraws the preview, including
                // `NotifyPropertyChanged(null)` after a load type change.
                PropertyChanged += (s, e) => { PreviewLoad(); };
            }

            if (_isEdit && _editedNode != null)
            {
                // Hides the existing load while it is edited, so only the preview of the new
                // values shows; `ShowHiddenLoad` undoes this on close.
                _editedNode.hide_from_visibility_tree = true;
            }

            // `OnWindowClosed` runs when the dialog closes by any route, not only through
            // `OnOkay`.
            Closing += (sender, args) => OnWindowClosed();
        }

        public override string DefaultTitle => "Add Load to Selected";

        public string WindowTitle
        {
            // An empty title, which is the constructor default, falls back to `DefaultTitle`.
            get => _WindowTitle != "" ? _WindowTitle : DefaultTitle;
            set
            {
                if (_WindowTitle != value)
                {
                    _WindowTitle = value;
                    NotifyPropertyChanged("WindowTitle");
                }
            }
        }

        #region Load Name
        public string LoadName
        {
            get { return _model.LoadPropertyData.Name; }
            set
            {
                if (_model.LoadPropertyData.Name != value)
                {
                    _model.LoadPropertyData.Name = value;
                    NotifyPropertyChanged("LoadName");
                }
            }
        }
        #endregion

        public System.Windows.Media.Color LoadColour {
            get {
                return _model.LoadPropertyData.Colour;
            }
            set {
                if (_model.LoadPropertyData.Colour != value)
                {
                    _model.LoadPropertyData.Colour = value;
                    NotifyPropertyChanged("LoadColour");
                }
            }
        }

        #region Load Type
        public List<LoadConditions.LoadType> LoadTypes { get { return _model.LoadTypes; } }
        /// <summary>
        /// The type combo appears only when there is a choice, that is when the model offers two or
        /// more load types.
        /// </summary>
        public bool LoadComboVisibility { get { return LoadTypes.Count > 1; } }
        public LoadConditions.LoadType LoadTypeIndex
        {
            get { return _model.LoadPropertyData.LoadTypeIndex; }
            set
            {
                if (_model.LoadPropertyData.LoadTypeIndex != value)
                {
                    _model.LoadPropertyData.LoadTypeIndex = value;
                    // The model is rebuilt for the new type before the colour is reset, so the
                    // rest of the dialog reads data that matches the type.
                    _model.UpdateLoadType(_appliedOn);
                    SetDefaultLoadColour();

                    // Notify all in case there are other things like applicability messages listening.
                    NotifyPropertyChanged(null);
                }
            }
        }

        public bool IsPondedWaterLoad => (LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER);

        #endregion

        /// <summary>
        /// Sets the colour through the `LoadColour` setter, so the change raises its own
        /// notification and, in auto-preview mode, a redraw. The ponded palette is used only when
        /// the type is ponded water and the model has a ponded load; otherwise the first general
        /// default applies.
        /// </summary>
        private void SetDefaultLoadColour()
        {
            if (LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER && _model.PondedWaterLoad != null)
            {
                LoadColour = PondedWaterLoad.DEFAULT_PONDED_WATER_COLOURS[0];
                return;
            }

            LoadColour = LoadConditions.DEFAULT_COLOURS[0];
        }

        #region Load Action
        public bool LoadActionVisibility { get { return _model.UseLoadActions; } }
        /// <summary>
        /// Builds a fresh list of every `eLoadAction` value on each read, in the enum's declared
        /// order.
        /// </summary>
        public List<LoadConditions.eLoadAction> LoadActionValues { get {
                List<LoadConditions.eLoadAction> values = new List<LoadConditions.eLoadAction>();
                foreach (LoadConditions.eLoadAction myCode in Enum.GetValues(typeof(LoadConditions.eLoadAction)))
                {
                    values.Add(myCode);
                }
                return values;
            }
        }
        public LoadConditions.eLoadAction LoadAction
        {
            get { return _model.LoadAction; }
            set
            {
                if (_model.LoadAction != value)
                {
                    _model.LoadAction = value;
                    NotifyPropertyChanged("LoadAction");
                    // After the action changes, the model recomputes its magnitudes so stored
                    // values follow the new action.
                    _model.UpdateMagnitudes();
                }
            }
        }
        #endregion

        #region Magnitude

        /// <summary>
        /// Caption above the magnitude input: ponded water is entered as a total head, uniform and
        /// elevation loads as a magnitude, and any other type gets no caption.
        /// </summary>
        public string MagnitudeHeader
        {
            get {
                switch (LoadTypeIndex)
                {
                    case LoadConditions.LoadType.UNIFORM:
                        return "Magnitude";
                    case LoadConditions.LoadType.ELEVATION:
                        return "Magnitude";
                    case LoadConditions.LoadType.PONDED_WATER:
                        return "Total Head";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Unit caption for the elevation gradient, built from the project's short unit labels.
        /// Faces use pressure per length, and edges use force over the length label followed by the
        /// literal 2. Vertices and any other level get an empty string.
        /// </summary>
        public string DeltaUnitText
        {
            get {
                if (_appliedOn == EntityLevel.FACE)
                {
                    return "(" + _model.LoadPropertyData.StagedProject.GetUnits().pressure(Units.LabelLength.SHORT) +
                        "/" + _model.LoadPropertyData.StagedProject.GetUnits().length(Units.LabelLength.SHORT) + ")";
                }
                else if (_appliedOn == EntityLevel.EDGE)
                {
                    return "(" + _model.LoadPropertyData.StagedProject.GetUnits().force(Units.LabelLength.SHORT) +
                        "/" + _model.LoadPropertyData.StagedProject.GetUnits().length(Units.LabelLength.SHORT) + "2)";
                }
                return "";
            }
        }

        public bool UniformMagnitudeVisibility { get { return LoadTypeIndex == LoadConditions.LoadType.UNIFORM; } }
        public double UniformMagnitude
        {
            get {
                return _model.LoadPropertyData.UniformLoad.Magnitude;
            }
            set {
                if (_model.LoadPropertyData.UniformLoad.Magnitude != value)
                {
                    _model.LoadPropertyData.UniformLoad.Magnitude = value;
                    // Besides storing the value on the uniform load, the model spreads it to all
                    // magnitudes and receives whether this is an edit.
                    _model.ChangeAllMagnitudes(_isEdit, value);
                    NotifyPropertyChanged("UniformMagnitude");
                }
            }
        }

        public ToolTip MagnitudeToolTip
        {
            get
            {
                new ToolTip();
                switch (LoadTypeIndex)
                {
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Both captions end with a unit suffix, so they follow the load type and entity level
        /// through `MagnitudeUnitText` and `DeltaUnitText`.
        /// </summary>
        public string HighestElevationText { get { return "Magnitude at Highest Elevation " + MagnitudeUnitText; } }
        public string LoadGradientText { get { return "Load Gradient " + DeltaUnitText; } }
        /// <summary>
        /// Picks the unit by load type first, then by entity level. Ponded water gives a length
        /// (total head). A face elevation load gives pressure, and other face loads give force over
        /// the length label followed by 2. An edge gives force per length. Anything else, such as a
        /// vertex, gives plain force.
        /// </summary>
        public string MagnitudeUnitText
        {
            get
            {
                Units units = _model.LoadPropertyData.StagedProject.GetUnits();
                if (LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER)
                {
                    return "(" + units.length(Units.LabelLength.SHORT) + ")";
                }
                else if (_appliedOn == EntityLevel.FACE)
                {
                    if (LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
                    {
                        return "(" + units.pressure(Units.LabelLength.SHORT) + ")";
                    }
                    return "(" + units.force(Units.LabelLength.SHORT) + "/" + units.length(Units.LabelLength.SHORT) + "2)"; 
                }
                else if (_appliedOn == EntityLevel.EDGE)
                {
                    return "(" + units.force(Units.LabelLength.SHORT) + "/" + units.length(Units.LabelLength.SHORT) + ")";
                }
                return "(" + units.force(Units.LabelLength.SHORT) + ")";
            }
        }

        /// <summary>
        /// These two flags are complements, letting the view switch between the elevation inputs
        /// and the other magnitude inputs.
        /// </summary>
        public bool MagnitudeVisibility { get { return LoadTypeIndex == LoadConditions.LoadType.ELEVATION; } }
        public bool MagnitudeInvisibility { get { return !(LoadTypeIndex == LoadConditions.LoadType.ELEVATION); } }

        public double MagnitudeAtHighestElevation
        {
            get { return _model.LoadPropertyData.ElevationLoad.TopElevationMagnitude; }
            set
            {
                if (_model.LoadPropertyData.ElevationLoad.TopElevationMagnitude != value)
                {
                    _model.LoadPropertyData.ElevationLoad.TopElevationMagnitude = value;
                    NotifyPropertyChanged("MagnitudeAtHighestElevation");
                    // Each elevation input change makes the model recompute the elevation-based
                    // magnitudes from the top value and the gradient.
                    _model.SetElevationMagnitudes();
                }
            }
        }

        public double LoadGradient
        {
            get { return _model.LoadPropertyData.ElevationLoad.DeltaElevationPerUnitLength; }
            set
            {
                if (_model.LoadPropertyData.ElevationLoad.DeltaElevationPerUnitLength != value)
                {
                    _model.LoadPropertyData.ElevationLoad.DeltaElevationPerUnitLength = value;
                    NotifyPropertyChanged("LoadGradient");
                    _model.SetElevationMagnitudes();
                }
            }
        }

        public bool LinearOrientationVisibility { get { return !(LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER); } }

        #region Linear Orientation Direction

        /// <summary>
        /// The getter returns the model's direction object, which the constructor also listens to
        /// when auto-preview is on.
        /// </summary>
        public LinearDirection LinearDir
        {
            get
            {
                return _model.LinearDir;
            }
            set
            {
                if (_model.LinearDir != value)
                {
                    _model.LinearDir = value;
                    NotifyPropertyChanged("LinearDir");
                }

            }
        }
        #endregion
        #endregion
        #region Excess Pore Pressure

        /// <summary>
        /// Shown only when the model enables excess pore pressure for this load.
        /// </summary>
        public bool ExcessPorePressureVisiblity { get { return _model.ExcessPorePressure; } }

        public bool LoadCreatesExcessPorePressure
        {
            get { return _model.LoadPropertyData.IsLoadExcessPP; }
            set
            {
                if (_model.LoadPropertyData.IsLoadExcessPP != value)
                {
                    _model.LoadPropertyData.IsLoadExcessPP = value;
                    NotifyPropertyChanged("LoadCreatesExcessPorePressure");
                }
            }
        }

        #endregion
        #region Stage Factors

        public bool IsProjectStaged => _model.IsProjectStaged;

        public IReadOnlyObservableCollection<Stage> Stages
        {
            // Unstaged projects expose no stage list; the stage-related commands and bindings also
            // return null or false in that case.
            get { return (IsProjectStaged ? _model.LoadPropertyData.StagedProject.Stages : null); }
        }

        /// <summary>
        /// The setter raises nothing here. The setting raises `InstallStage`, and
        /// `OnStageFactorsSettingPropertyChanged` forwards it to the view.
        /// </summary>
        public Stage InstallStage
        {
            get { return _model.LoadStageFactorsSetting.InstallStage; }
            set { _model.LoadStageFactorsSetting.InstallStage = value; }
        }

        public ObservableCollection<Stage> RemovalStages
        {
            get { return _model.LoadStageFactorsSetting.RemovalStages; }
        }

        public Stage RemovalStage
        {
            get { return _model.LoadStageFactorsSetting.RemovalStage; }
            set { _model.LoadStageFactorsSetting.RemovalStage = value; }
        }

        public bool ApplyStageFactors
        {
            get { return _model.LoadPropertyData.ApplyStageFactors; }
            set
            {
                if (_model.LoadPropertyData.ApplyStageFactors != value)
                {
                    _model.LoadPropertyData.ApplyStageFactors = value;
                    NotifyPropertyChanged("ApplyStageFactors");
                }
            }
        }

        public ObservableCollection<LoadStageFactors> StageFactors
        {
            get { return _model.LoadStageFactorsSetting.StageFactors; }
        }

        /// <summary>
        /// Binding the stage-factor grid uses for its stage column. The converter receives the
        /// staged project as its parameter to map between text and `Stage` objects. Returns null
        /// for unstaged projects.
        /// </summary>
        public Binding StageBinding
        {
            get
            {
                if (!IsProjectStaged)
                    return null;
                return new Binding("Stage")
                {
                    Converter = new StringToStageConverter(),
                    ConverterParameter = _model.LoadPropertyData.StagedProject
                };
            }
        }

        public string GridHeaderColumnOne
        {
            get
            {
                // The column title comes from the `DisplayName` attribute on
                // `LoadStageFactors.Stage`, passed through `getActualDisplayName` with the project
                // units.
                return PropertyData.getActualDisplayName(typeof(LoadStageFactors).GetProperty("Stage").GetCustomAttribute<DisplayNameAttribute>().DisplayName, _model.LoadPropertyData.StagedProject.GetUnits());
            }
        }

        public string GridHeaderColumnTwo
        {
            get
            {
                // Ponded water rows hold a total head rather than a factor, so the second column
                // uses a fixed length-based display template instead of the `MagnitudeFactor`
                // attribute.
                if (LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER)
                {
                    return PropertyData.getActualDisplayName("load : Total Head (%u) : %length", _model.LoadPropertyData.StagedProject.GetUnits());
                }
                else
                {
                    string name = typeof(LoadStageFactors).GetProperty("MagnitudeFactor").GetCustomAttribute<DisplayNameAttribute>().DisplayName;
                    return PropertyData.getActualDisplayName(name, _model.LoadPropertyData.StagedProject.GetUnits());
                }
            }
        }

        /// <summary>
        /// A new `RelayCommand` is created on every read; it wraps the same add and can-add methods
        /// each time.
        /// </summary>
        public ICommand AddStageCommand { get { return new RelayCommand(AddStageFactors, CanAddStageFactors); } }

        private bool CanAddStageFactors(object parameter)
        {
            if (!IsProjectStaged)
                return false;
            else
                return _model.LoadStageFactorsSetting.CanAddStageFactors();
        }

        private void AddStageFactors(object parameter)
        {
            // The new row is subscribed so its edits trigger a preview. `OnWindowClosed` detaches
            // every row still in the collection at close.
            LoadStageFactors newStage = _model.LoadStageFactorsSetting.AddStageFactors();
            if (newStage != null)
                newStage.PropertyChanged += StageFactor_PropertyChanged;
            NotifyPropertyChanged("StageFactors");
        }

        /// <summary>
        /// Only `LoadStageFactors` senders count, and only in auto-preview mode.
        /// </summary>
        private void StageFactor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is LoadStageFactors && _autoPreview)
            {
                PreviewLoad();
            }
        }

        public ICommand RemoveStageCommand { get { return new RelayCommand(RemoveStageFactors, CanRemoveStageFactors); } }

        private bool CanRemoveStageFactors(object parameter)
        {
            if (!IsProjectStaged)
                return false;
            else
                return _model.LoadStageFactorsSetting.CanRemoveStageFactors();
        }

        /// <summary>
        /// Set by the view from the grid's selection; an empty or null selection makes removal fall
        /// back to the last row.
        /// </summary>
        public IEnumerable<LoadStageFactors> SelectedStageFactors { get; set; }
        private void RemoveStageFactors(object parameter)
        {
            if (SelectedStageFactors != null && SelectedStageFactors.Any())
            {
                // A copy of the selection is taken first, so removal works on a fixed list rather
                // than on the live selection.
                var collection = new List<LoadStageFactors>(SelectedStageFactors);
                _model.LoadStageFactorsSetting.RemoveStageFactors(collection);
            }
            else
            {
                _model.LoadStageFactorsSetting.RemoveStageFactor(StageFactors.Last());
            }
            NotifyPropertyChanged("StageFactors");
        }

        /// <summary>
        /// Unstaged projects always pass, since they have no stage factors to check; otherwise the
        /// setting decides.
        /// </summary>
        public bool VerifyStageFactors()
        {
            if (!IsProjectStaged)
                return true;
            else
                return _model.LoadStageFactorsSetting.StageFactorsValid();
        }

        private Stage GetLatestStage()
        {
            Stage current = _model.LoadPropertyData.StagedProject.Stages[0];
            foreach (LoadStageFactors factor in StageFactors)
                if (_model.LoadPropertyData.StagedProject.lessThan(current, factor.Stage))
                    current = factor.Stage;

            // If the latest stage has a factor, we want to add another stage factor. If we have
            // not maxed out on stages in our project, give us a chance to set it to a higher stage.
            if (StageFactors.Count > 0 && _model.LoadPropertyData.StagedProject.Stages.Count - 1 > _model.LoadPropertyData.StagedProject.getIndex(current))
            {
                current = _model.LoadPropertyData.StagedProject.Stages[_model.LoadPropertyData.StagedProject.getIndex(current) + 1];
            }
            return current;
        }

        #region Property change events

        /// <summary>
        /// A new install stage also raises `RemovalStages`, so the view re-reads the removal
        /// choices offered alongside the install stage.
        /// </summary>
        private void OnStageFactorsSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InstallStage")
            {
                NotifyPropertyChanged("InstallStage");
                NotifyPropertyChanged("RemovalStages");
            }
            else if (e.PropertyName == "RemovalStage")
            {
                NotifyPropertyChanged("RemovalStage");
            }
        }
        #endregion
        #endregion
        #region Ponded Water Load
        public bool TotalHeadVisibility { get { return LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER; } }
        
        /// <summary>
        /// Total head can be typed only for a ponded load that is not derived from another node.
        /// </summary>
        public bool IsTotalHeadEnabled => _model.PondedWaterLoad != null && !_model.PondedWaterLoad.isDerived();

        public double TotalHead
        {
            // Reads 0.0 when there is no ponded load; writes are ignored in that case.
            get { return _model.PondedWaterLoad != null ? _model.PondedWaterLoad.TotalHead : 0.0; }
            set
            {
                if (_model.PondedWaterLoad != null && _model.PondedWaterLoad.TotalHead != value)
                {
                    _model.PondedWaterLoad.TotalHead = value;
                    NotifyPropertyChanged("TotalHead");
                }
            }
        }

        public ObservableCollection<PondedLoadCondition> PondedLoadConditions
        {
            // Returns null without a ponded load, which is also the case in which `_pondedModel`
            // was never created.
            get { return (_model.PondedWaterLoad == null) ? null : _pondedModel.PondedLoadConditions; }
            set
            {
                if (_pondedModel.PondedLoadConditions != value)
                {
                    _pondedModel.PondedLoadConditions = value;
                    NotifyPropertyChanged("PondedLoadConditions");
                }
            }
        }

        public PondedLoadCondition PondedWaterComboBoxSelection
        {
            get
            {
                if (_model.PondedWaterLoad == null)
                {
                    return null;
                }

                // On first read, picks the condition whose UID matches the load's
                // `attached_to_water_node_id`, falling back to index 0 when none matches. With no
                // conditions at all, a new empty `PondedLoadCondition` stands in. The result is
                // cached, so later reads do not search again.
                if (_PondedWaterComboBoxSelection == null)
                {
                    int index = 0;
                    for (int i = 0; i < PondedLoadConditions.Count; i++)
                    {
                        if (_model.PondedWaterLoad.attached_to_water_node_id == PondedLoadConditions[i].UID)
                        {
                            index = i;
                            break;
                        }
                    }

                    if (PondedLoadConditions == null || PondedLoadConditions.Count == 0)
                    {
                        _PondedWaterComboBoxSelection = new PondedLoadCondition();
                    }
                    else
                    {
                        _PondedWaterComboBoxSelection = PondedLoadConditions[index];
                    }
                }

                return _PondedWaterComboBoxSelection;
            }

            set
            {
                if (_PondedWaterComboBoxSelection != value)
                {
                    _PondedWaterComboBoxSelection = value;
                    // The new selection is written back to the load before notifying.
                    // `IsTotalHeadEnabled` is raised too, since the attachment can change whether
                    // the load counts as derived.
                    UpdatePondedDerivedId();
                    NotifyPropertyChanged("PondedWaterComboBoxSelection");
                    NotifyPropertyChanged("IsTotalHeadEnabled");
                }
            }
        }

        /// <summary>
        /// Update the DerivedPondedId with the UID of the PondedLoadCondition selected by the user.
        /// </summary>
        private void UpdatePondedDerivedId()
        {
            // Reads through the getter, which at this point returns the value the setter just
            // stored.
            _model.PondedWaterLoad.attached_to_water_node_id = PondedWaterComboBoxSelection.UID;
        }


        #endregion
        #region Preview functionality

        /// <summary>
        /// With auto-preview on, the view redraws by itself, so the button is hidden.
        /// </summary>
        public bool PreviewButtonVisibility => !_autoPreview;

        private ICommand _previewCommand;
        public ICommand PreviewCommand
        {
            get
            {
                // Created once and reused, unlike the stage commands.
                return _previewCommand ?? (_previewCommand = new RelayCommand(OnPreview, CanPreview));
            }
        }
        private bool CanPreview(object obj)
        {
            // Uses the same test as the start of `PreviewLoad`. It passes false as the second
            // validation argument, where `OnOkay` passes true.
            if ((_viewContext == null) || (!_model.ValidateParameters(_appliedOn, false)))
                return false;
            else
                return true;
        }
        private void OnPreview(object obj)
        {
            PreviewLoad();
        }

        /// <summary>
        /// Only a change of the view's current stage matters here, because stage factors and the
        /// install/removal window depend on it.
        /// </summary>
        private void PropertyChanged_PreviewLoad(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentStage" && _autoPreview)
            {
                PreviewLoad();
            }
        }
        /// <summary>
        /// Rebuilds the whole preview on each call. If the inputs fail validation or there is no
        /// view context, it ends any existing preview instead of drawing stale arrows.
        /// </summary>
        private void PreviewLoad()
        {
            if ((_viewContext == null) || (!_model.ValidateParameters(_appliedOn, false)))
            {
                _model.Project.GeomGraph.TemporaryGeom.EndPreview();
                return;
            }

            // Need to update stage factors in case it was rewritten.
            _model.LoadPropertyData.StageFactors.Clear();
            foreach (LoadStageFactors factor in _model.LoadStageFactorsSetting.StageFactors)
                _model.LoadPropertyData.StageFactors.Add(factor.Stage, factor);

            List<Tuple<Entity, string, PropertyData, LabelModel>> BCvolGroupToDraw = null;
            
            // Arrows are drawn only inside the load's active window: the current stage is at or
            // after the install stage and before the removal stage. For example, with install at
            // stage 2 and removal at stage 5, stages 2 to 4 draw. At stage 5 the list stays null,
            // and null is what the temporary geometry receives.
            if ((InstallStage == null || !_model.Project.lessThan(_viewContext.CurrentStage, InstallStage)) &&
                (RemovalStage == null || !_model.Project.lessThanOrEqual(RemovalStage, _viewContext.CurrentStage)))
            {
                BCvolGroupToDraw = new List<Tuple<Entity, string, PropertyData, LabelModel>>();

                // Load Icon size
                double pointDiscretization = GetPointDiscretization();

                BoundaryBCDrawData LoadIconPt = null;
                if (_appliedOn == EntityLevel.EDGE)
                    LoadIconPt = UpdateLoadEdgeDrawData(pointDiscretization);
                else if (_appliedOn == EntityLevel.VERTEX)
                    LoadIconPt = UpdateLoadVertexDrawData();
                else if (_appliedOn == EntityLevel.FACE)
                    LoadIconPt = UpdateLoadFaceDrawData(pointDiscretization);

                // Points, magnitudes and normals are parallel lists read at the same index `i`,
                // and the loop length comes from the points list.
                if (LoadIconPt != null && LoadIconPt.draw_pts != null && LoadIconPt.draw_pts.Count > 0)
                {
                    var textFont = new Font("Arial", 8f, System.Drawing.FontStyle.Bold);
                    System.Drawing.Color textColor = ThemeControl.GetViewportColor("NodeTextColor");
                    System.Drawing.Color labelBackColor = ThemeControl.GetViewportColor("ViewCubeText");
                    
                    for (int i = 0; i < LoadIconPt.draw_pts.Count; i++)
                    {
                        string magnitude = LoadIconPt.draw_magnitudes[i];
                        // Each label sits on its point, shifted by the fixed (0, 30) offset, and
                        // shows the formatted magnitude text.
                        var label = new TextLabelWithOffset(LoadIconPt.draw_pts[i], magnitude, textFont, textColor, labelBackColor, new Point2D(0, 30)) { is_nodal = false, is_custom = true };
                        label.Alignment = ContentAlignment.MiddleCenter;

                        var labelModel = new BCTextLabelModel(LoadIconPt.draw_pts[i].ToString(),
                            LoadIconPt.draw_pts[i], label);

                        var normal = LoadIconPt.draw_normals[i];
                        var enttity = CreateOneArrow(LoadIconPt.draw_pts[i], normal);
                        // Each preview item pairs the arrow mesh with the load's data and its
                        // label model; the string slot is left empty.
                        var it = new Tuple<Entity, string, PropertyData, LabelModel>(enttity, "", _model.LoadPropertyData, labelModel);
                        BCvolGroupToDraw.Add(it);
                    }
                }
            }

            _model.Project.GeomGraph.TemporaryGeom.SetLoadForSelectedPreview(BCvolGroupToDraw);
        }

        /// <summary>
        /// Sets the sampling spacing to a tenth of the diagonal of the external shell's bounding
        /// box. For example, corners (0,0,0) and (30,40,0) give a diagonal of 50 and a spacing of
        /// 5. If there is no bounding box, 100 is used.
        /// </summary>
        private double GetPointDiscretization()
        {
            Point3D min, max;
            if (!_model.Project.GeomGraph.BoundingBoxOfExternalShell(out min, out max))
                return 100.0;
            double chord = Math.Abs(min.DistanceTo(max));
            return chord / 10;
        }

        /// <summary>
        /// A load with a constant normal uses it as given, ignoring the flip flag. Otherwise the
        /// piece's own normal is used, reversed when `LinearDir.FlipDirection` is set.
        /// </summary>
        private Vector3D GetNormal(EntityPiece piece, LoadConditions prop)
        {
            if (prop.isConstantNormal())
                return prop.getConstantNormal();
            Vector3D normal = new Vector3D(piece.GetNormal().ToArray());
            if (LinearDir.FlipDirection)
                normal *= -1;
            return normal;
        }

        /// <summary>
        /// Builds an arrow along the reversed normal, rotates it, then reflects it across a plane
        /// perpendicular to that direction. The plane passes through `one + 0.35 * normal`, with
        /// distances measured in units of the normal's length.
        /// </summary>
        private devDept.Eyeshot.Entities.Mesh CreateOneArrow(Point3D one, Vector3D normal)
        {
            Vector3D vecArrowDirection = new Vector3D(-normal.X, -normal.Y, -normal.Z);
            devDept.Eyeshot.Entities.Mesh arrow = devDept.Eyeshot.Entities.Mesh.CreateArrow(one, vecArrowDirection, 0.015, 0.4, 0.1, 0.3, 4,
                devDept.Eyeshot.Entities.Mesh.natureType.Smooth, devDept.Eyeshot.Entities.Mesh.edgeStyleType.Sharp);
            arrow.Rotate(Math.PI, one, one);

            Transformation mirterTrans = new Transformation();
            var mirrorPlane = one + (normal * 0.7 / 2);
            mirterTrans.Mirror(mirrorPlane, vecArrowDirection);
            arrow.TransformBy(mirterTrans);

            // Copies the load's WPF colour channel by channel into the `System.Drawing` colour the
            // mesh uses.
            arrow.Color = System.Drawing.Color.FromArgb(_model.LoadPropertyData.Colour.A, _model.LoadPropertyData.Colour.R, _model.LoadPropertyData.Colour.G, _model.LoadPropertyData.Colour.B);
            arrow.ColorMethod = colorMethodType.byLayer;
            // The bounding box and normals are refreshed after the transforms, so the mesh is
            // drawn and culled with its final geometry.
            Geometer.UpdateBoundingBox(arrow);
            arrow.UpdateNormals();
            return arrow;
        }

        /// <summary>
        /// Samples each edited edge every `pointDiscretization` along its length. Entities that are
        /// not a `LinearPath` give no points and are skipped. Ponded water and other types match
        /// neither branch and return empty lists, so `PreviewLoad` draws nothing for them.
        /// </summary>
        private BoundaryBCDrawData UpdateLoadEdgeDrawData(double pointDiscretization)
        {
            LoadConditions propData = _model.LoadPropertyData;

            if (propData == null)
                return null;

            List<Point3D> ptToDraw = new List<Point3D>();
            List<Vector3D> normalToDraw = new List<Vector3D>();
            List<string> magnitudeToDraw = new List<string>();
            double factor = 1;
            
            // With stage factors applied, the factor is the one in force at the current stage: the
            // latest row at or before it, else the default factor.
            if (propData.ApplyStageFactors)
                factor = propData.StageFactors[_viewContext.CurrentStage].MagnitudeFactor;

            Point3D[] pointOnAEdge;
            if (propData.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
            {
                foreach (EntityPiece ep in _model.EditedSubents)
                {
                    if (ep.Entity != null)
                    {
                        pointOnAEdge = (ep.Entity as LinearPath)?.GetPointsByLength(pointDiscretization);
                        if (pointOnAEdge != null)
                        {
                            foreach (var pdOne in pointOnAEdge)
                            {
                                // The normal is computed per sampled point but depends only on the
                                // piece, so all points on one edge share it.
                                var normal = GetNormal(ep, propData);
                                normalToDraw.Add(normal);
                                magnitudeToDraw.Add(string.Format("{0:G4}", propData.Magnitude(_viewContext.CurrentStage, pdOne)));
                            }
                            ptToDraw.AddRange(pointOnAEdge);
                        }
                    }
                }
            }
            else if (propData.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
            {
                foreach (var ep in _model.EditedSubents)
                {
                    pointOnAEdge = (ep.Entity as LinearPath)?.GetPointsByLength(pointDiscretization);
                    if (ep.Entity != null && pointOnAEdge != null)
                    {
                        for (int i = 0; i < pointOnAEdge.Length; i++)
                        {
                            var normal = GetNormal(ep, propData);
                            normalToDraw.Add(normal);
                            // Elevation labels show the top magnitude and the gradient, both
                            // scaled by the stage factor. For example, a top of 10, a gradient of
                            // 2 and a factor of 0.5 give "5 / 1".
                            magnitudeToDraw.Add(string.Format("{0:G4} / ", propData.ElevationLoad.TopElevationMagnitude * factor) +
                                string.Format("{0:G4}", propData.ElevationLoad.DeltaElevationPerUnitLength * factor));
                        }
                        ptToDraw.AddRange(pointOnAEdge);
                    }
                }
            }

            return new BoundaryBCDrawData(ptToDraw, normalToDraw, magnitudeToDraw);
        }

        /// <summary>
        /// Works only on the vertex-level pieces of the selection. Vertex positions come from the
        /// Eyeshot `Point` entity of each piece.
        /// </summary>
        private BoundaryBCDrawData UpdateLoadVertexDrawData()
        {
            var tempEntityPieces = _model.EditedSubents.Where(s => s.EntityLevel == EntityLevel.VERTEX).ToList();

            LoadConditions propData = _model.LoadPropertyData;
            if (propData == null)
                return null;
            
            List<Point3D> ptToDraw = new List<Point3D>();
            List<Vector3D> normalToDraw = new List<Vector3D>();
            List<string> magnitudeToDraw = new List<string>();
            double factor = 1;
            
            if (propData.ApplyStageFactors)
                factor = propData.StageFactors[_viewContext.CurrentStage].MagnitudeFactor;

            if (propData.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
            {
                foreach (var piece in tempEntityPieces)
                {
                    if (piece.Entity != null)
                    {
                        var normal = GetNormal(piece, propData);
                        normalToDraw.Add(normal);

                        if (piece.Entity is devDept.Eyeshot.Entities.Point entity)
                        {
                            ptToDraw.Add(entity.Position);
                            magnitudeToDraw.Add(string.Format("{0:G4}", propData.Magnitude(_viewContext.CurrentStage, entity.Position)));
                        }
                    }
                }
            }
            else if (propData.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
            {
                foreach (var piece in tempEntityPieces)
                {
                    if (piece.Entity != null)
                    {
                        var normal = GetNormal(piece, propData);
                        normalToDraw.Add(normal);

                        if (piece.Entity is devDept.Eyeshot.Entities.Point entity)
                            ptToDraw.Add(entity.Position);

                        magnitudeToDraw.Add(string.Format("{0:G4} / ", propData.ElevationLoad.TopElevationMagnitude * factor) +
                            string.Format("{0:G4}", propData.ElevationLoad.DeltaElevationPerUnitLength * factor));
                    }
                }
            }

            return new BoundaryBCDrawData(ptToDraw, normalToDraw, magnitudeToDraw);
        }

        /// <summary>
        /// First gathers each face's plane, boundary curves, region and normal.
        /// `LoadFaceView.getNormal` then uses these lists to find the normal at any sampled point.
        /// </summary>
        private BoundaryBCDrawData UpdateLoadFaceDrawData(double pointDiscretization)
        {
            List<Tuple<Plane, List<ICurve>, devDept.Eyeshot.Entities.Region>> allFaceGeom = new List<Tuple<Plane, List<ICurve>, devDept.Eyeshot.Entities.Region>>();

            LoadConditions propData = _model.LoadPropertyData;
            List<Point3D> ptToDraw = new List<Point3D>();
            List<Vector3D> normalToDraw = new List<Vector3D>();
            List<string> magnitudeToDraw = new List<string>();
            double factor = 1;
            
            if (propData.ApplyStageFactors)
                factor = propData.StageFactors[_viewContext.CurrentStage].MagnitudeFactor;
            List<Vector3D> normals = new List<Vector3D>();
            Plane face = null;
            List<ICurve> bdry = null;
            devDept.Eyeshot.Entities.Region region = null;

            var entityPieces = _model.EditedSubents.Where(s => s.EntityLevel == EntityLevel.FACE).ToList();
            foreach (var piece in entityPieces)
            {
                // face, bdry and region are reused. Each tuple takes the values getFaceGeometry
                // gives for that piece.
                Geometer.getFaceGeometry(piece, out face, out bdry, out region);

                allFaceGeom.Add(new Tuple<Plane, List<ICurve>, devDept.Eyeshot.Entities.Region>(face, bdry, region));
                normals.Add(GetNormal(piece, propData));
            }

            switch (propData.LoadTypeIndex)
            {
                case LoadConditions.LoadType.UNIFORM:
                case LoadConditions.LoadType.PONDED_WATER:
                    // Check if there are previously defined points to maintain the same sampling.
                    var previous_list = propData.UniformLoad.Points;
                    if (previous_list != null && previous_list.Count > 0)
                    {
                        // Stored sample points are reused, so the preview matches the load's
                        // existing sampling. Their stored magnitudes are scaled by the current
                        // stage factor.
                        foreach (LoadPoint pt in propData.UniformLoad.Points)
                        {
                            var normal = LoadFaceView.getNormal(pt.Point, allFaceGeom, normals, propData);
                            normalToDraw.Add(normal);

                            
                            ptToDraw.Add(pt.Point);
                            magnitudeToDraw.Add(string.Format("{0:G4}", pt.Magnitude * factor));
                        }
                    }
                    else
                    {
                        // With no stored points, each selected entity is converted to a mesh and
                        // its bounding curves are sampled at the same spacing as edges. Magnitudes
                        // are evaluated per point for the current stage.
                        var allCorners = Geometer.getEntityFromEntityPieces(_model.EditedSubents);
                        devDept.Eyeshot.Entities.Mesh mesh;
                        foreach (var entity in allCorners)
                        {
                            mesh = Geometer.ConvertToMesh(entity.Item1);
                            List<Point3D[]> curvesPointsEachFace = Geometer.getBoundingCurves(mesh).Select(one => (one as LinearPath)?.GetPointsByLength(pointDiscretization)).ToList();

                            foreach (Point3D[] curvePoints in curvesPointsEachFace)
                            {
                                if (curvePoints != null)
                                {
                                    foreach (Point3D pd in curvePoints)
                                    {
                                        var normal = LoadFaceView.getNormal(pd, allFaceGeom, normals, propData);
                                        normalToDraw.Add(normal);
                                        magnitudeToDraw.Add(string.Format("{0:G4}", propData.Magnitude(_viewContext.CurrentStage, pd)));
                                    }
                                    ptToDraw.AddRange(curvePoints);
                                }
                            }
                        }
                    }
                    break;
                case LoadConditions.LoadType.ELEVATION:
                    // Elevation previews on faces always use the elevation load's own stored
                    // points.
                    foreach (LoadPoint pt in propData.ElevationLoad.Points)
                    {
                        var normal = LoadFaceView.getNormal(pt.Point, allFaceGeom, normals, propData);
                        normalToDraw.Add(normal);

                        ptToDraw.Add(pt.Point);
                        magnitudeToDraw.Add(string.Format("{0:G4} / ", propData.ElevationLoad.TopElevationMagnitude * factor) +
                            string.Format("{0:G4}", propData.ElevationLoad.DeltaElevationPerUnitLength * factor));
                    }
                    break;
            }
            return new BoundaryBCDrawData(ptToDraw, normalToDraw, magnitudeToDraw);
        }

        /// <summary>
        /// Reverses the hiding done in the constructor for edit mode.
        /// </summary>
        private void ShowHiddenLoad()
        {
            if (_isEdit && _editedNode != null)
            {
                _editedNode.hide_from_visibility_tree = false;
            }
        }


        #endregion
        /// <summary>
        /// Runs on `Closing`. It detaches the view-context, setting and row handlers so they stop
        /// triggering previews, then unhides the edited load.
        /// </summary>
        public void OnWindowClosed()
        {
            if (_viewContext != null)
                _viewContext.PropertyChanged -= PropertyChanged_PreviewLoad;
            _model.LoadStageFactorsSetting.PropertyChanged -= OnStageFactorsSettingPropertyChanged;
            foreach (var s in _model.LoadStageFactorsSetting.StageFactors)
            {
                s.PropertyChanged -= StageFactor_PropertyChanged;
            }

            ShowHiddenLoad();
        }
        public override void OnOkay(object parameter)
        {
            // Validation is run with true here, where preview runs pass false. If it fails, the
            // dialog stays open.
            if (!_model.ValidateParameters(_appliedOn, true))
                return;
            if (!VerifyStageFactors())
            {
                MessageBox.Show("Stage factors invalid.");
                return;
            }

            // The stage handler is detached before committing, so a stage change during the rest
            // of `OnOkay` cannot redraw the preview.
            if (_viewContext != null)
                _viewContext.PropertyChanged -= PropertyChanged_PreviewLoad;

            // Registers the load's ID with a default name chosen from the load type and entity
            // level.
            _model.Project.GeomGraph.NodeNames.Add(_model.LoadPropertyData.ID, AddLoadToSelectedModel.GetDefaultPropertyName(LoadTypeIndex, _appliedOn));
            if (ApplyStageFactors)
            {
                // Stage factors are committed to the load only when they are applied; the
                // dictionary is cleared first, then refilled from the grid rows keyed by stage.
                _model.LoadPropertyData.StageFactors.Clear();
                foreach (LoadStageFactors factor in StageFactors)
                    _model.LoadPropertyData.StageFactors.Add(factor.Stage, factor);
            }
            base.OnOkay(parameter);
        }
    }
}
