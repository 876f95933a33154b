/*
 * Wraps a DFNSetModel for WPF binding. It exposes the set's bounding-box extents as validated
 * properties, keeps an ObservableCollection of per-item view models in step with the model's DFN
 * list, and offers relay commands to import geometry files, add new items, clear the set and
 * request section views. Extent edits and child-item changes only set the HasGeometryChanged,
 * HasPropertyChanged and HasChangesPending flags. The extent-dependent regeneration runs only when
 * DoPendingChanges is called, and it is handed out as a BackgroundWorkUnit through a
 * property-changed notification. A BackgroundWorkState passed in by the creator blocks edits and
 * commands while work runs, and NotifyWorkComplete or NotifyWorkCancel clear it. Child view models
 * report changes through PropertyChangedExtended, which this class subscribes to when items are
 * added and detaches on replace, clear and Cleanup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using Microsoft.Win32;
using DevExpress.Xpf.Core;

using devDept.Geometry;
using devDept.Eyeshot;
using Environment = System.Environment;
using devDept.Eyeshot.Entities;
using Tooler;
using Tooler.Utils;
using LORRAVIA;
using DFN3DModel;


namespace DFN3D
{
    /// <summary>
    /// Implements IDataErrorInfo so that WPF binding shows the min/max messages built by the
    /// indexer. Notification names raised here, such as command names or "ReplaceDFN", also serve
    /// as signals to whoever listens to this object.
    /// </summary>
    internal class DFNSetViewModel : PropertyChangedRaiser, IDataErrorInfo
    {
        #region *** construction and initialization ***

        /// <summary>
        /// The copy constructor hands this same object to the copy, so the original and the copy
        /// read one InProgress flag.
        /// </summary>
        internal BackgroundWorkState IsWork;

        /// <summary>
        /// Stores the references and creates the collections before InitializeViewModels runs,
        /// because AddDFNVMItem adds to both DFNItems and _DFNNames. The view models for the
        /// model's existing DFN items are then built, and the property-grid entries are filled
        /// last.
        /// </summary>
        public DFNSetViewModel(Project proj, Vector3D globalffset, PropertyLibraryModel propLib, DFNSetModel dfn, BackgroundWorkState work_state)
        {
            Proj = proj;
            GlobalOffset = globalffset;
          
            DFNPropertyLibray = propLib;
            IsWork = work_state;


            _DFNSet = dfn;
          

            // Filled with the names of the existing items during InitializeViewModels, and
            // consulted whenever an item is added, replaced or duplicated so that names stay
            // distinct.
            _DFNNames = new NameUtility();
            
            _PropertyGridItems = new ObservableCollection<PropertyGridItem>();
            DFNItems = new ObservableCollection<DFNViewModel>();

            // Read-only wrapper over _PropertyGridItems, so entries added later to the private
            // collection show through it.
            PropertyGridItems = new ReadOnlyObservableCollection<PropertyGridItem>(_PropertyGridItems);

            InitializeViewModels();
            InitializePropertyGrid();
        }

        /// <summary>
        /// Builds a new DFNSetModel from d's model, passing cloneIDs on to that constructor, and
        /// reuses d's project, offset, property library and work state.
        /// </summary>
        public DFNSetViewModel(DFNSetViewModel d, bool cloneIDs)
                :
            this(d.Proj, d.GlobalOffset, d.DFNPropertyLibray, new DFNSetModel(d._DFNSet, cloneIDs),
                 d.IsWork)
        {
            // The chained constructor leaves both flags false, so they are copied afterwards to
            // keep any unsaved-change state of the source.
            HasGeometryChanged = d.HasGeometryChanged;
            HasPropertyChanged = d.HasPropertyChanged;
        }

        internal bool DoWorkInBackground { get; private set; } = true; // always true: was used to test various scenarios

        #endregion

        #region *** model/business ***

        private ObservableCollection<PropertyGridItem> _PropertyGridItems;
        private DFNSetModel _DFNSet;
       
        public string ID => _DFNSet.ID;
        /// <summary>
        /// Only a real change counts: assigning the same name raises nothing and leaves
        /// HasPropertyChanged as it was.
        /// </summary>
        public string Name
        {
            get => _DFNSet.Name;
            set
            {
                if(_DFNSet.Name != value)
                {
                    string oldValue = _DFNSet.Name;
                    _DFNSet.Name = value;
                    // A rename is a non-geometry change, so only HasPropertyChanged is set.
                    HasPropertyChanged = true;
                    RaisePropertyChanged("Name", oldValue, _DFNSet.Name);
                }
            }
        }

        public DFNSetModel DFNSet => _DFNSet;
        public Project Proj { get; private set; }



        public Vector3D GlobalOffset { get; private set; }

        // set of dfn's we can pick from: DON'T COPY SO WE JUST GET A REFERENCE TO IT
        public PropertyLibraryModel DFNPropertyLibray { get; private set;}

        // DFN's are ViewModels so we can affect UI as they are added and removed
        public ObservableCollection<DFNViewModel> DFNItems { get; private set;}

        // the props are dynamically generated and data bound i.e. DON'T introduce setter's on props exposed
        public ReadOnlyObservableCollection<PropertyGridItem> PropertyGridItems { get; protected set; }

        #region ** for section views **
        /// <summary>
        /// Each item in Section items corresponds to one section view which is a list of ICurves, the result of slicer intersection
        /// </summary>
        public List<IList<ICurve>> SectionItems { get; private set; }
        #endregion

        #endregion

        #region *** properties ***

        #region ** envelope properties **

        /// <summary>
        /// The six extent setters share one pattern. Each refuses edits while work runs, ignores an
        /// unchanged value and writes the model first. Only when the whole box is valid does it
        /// flag a geometry change and record a pending update. Lowering a minimum enlarges the box,
        /// so value &lt; oldvalue is passed as the extrapolate flag: X1 going from 0 to -10 gives
        /// true, while 0 to 5 gives false.
        /// </summary>
        [Category("Box Min"), DisplayName("X1")]
        public double Xmin
        {
            get => _DFNSet.BoxMin.X;
            set
            {
                // WorkInProgress shows a message box and returns true while background work runs,
                // so the typed value is dropped.
                if (WorkInProgress())  return;

                if (_DFNSet.BoxMin.X != value)
                {
                    double oldvalue = _DFNSet.BoxMin.X;
                    // HasError goes through the indexer, which compares the current Xmin and Xmax,
                    // so the model must already hold the new value when that check runs.
                    _DFNSet.BoxMin.X = value; // set this first

                    if (!HasError)
                    {
                        HasGeometryChanged = true;
                        // When the box is invalid, the model keeps the value but no pending update
                        // is recorded until a later edit makes the box valid again.
                        UpdateExtentDependentGeometry(value < oldvalue); // do this only if no error
                    }

                    // The partner extent is raised too, so that its validation message is
                    // re-evaluated against the new value. The fracture count is refreshed along
                    // with it.
                    RaisePropertyChanged("Xmin", value);
                    RaisePropertyChanged("Xmax", value);                   
                    RaisePropertyChanged("NumberOfFractures", value);
                }
            }
        }



        [Category("Box Min"), DisplayName("Y1")]
        public double Ymin
        {
            get => _DFNSet.BoxMin.Y;
            set
            {
                if (WorkInProgress()) return;
                if (_DFNSet.BoxMin.Y != value)
                {
                    double oldvalue = _DFNSet.BoxMin.Y;
                    _DFNSet.BoxMin.Y = value; // set this first

                    if (!HasError)
                    {
                        HasGeometryChanged = true;
                        UpdateExtentDependentGeometry(value < oldvalue); // do this only if no error
                    }

                    RaisePropertyChanged("Ymin", value);
                    RaisePropertyChanged("Ymax", value);
                    RaisePropertyChanged("NumberOfFractures", value);
                }
            }
        }

        [Category("Box Min"), DisplayName("Z1")]
        public double Zmin
        {
            get => _DFNSet.BoxMin.Z;
            set
            {
                if (WorkInProgress()) return;
                if (_DFNSet.BoxMin.Z != value)
                {
                    double oldvalue = _DFNSet.BoxMin.Z;
                    _DFNSet.BoxMin.Z = value; // set this first

                    if (!HasError)
                    {
                        HasGeometryChanged = true;
                        UpdateExtentDependentGeometry(value < oldvalue);
                    }

                    RaisePropertyChanged("Zmin", value);
                    RaisePropertyChanged("Zmax", value);
                    RaisePropertyChanged("NumberOfFractures", value);
                }
            }
        }

        /// <summary>
        /// For the max extents, raising the value enlarges the box, so value &gt; oldvalue is
        /// passed as the extrapolate flag: X2 going from 100 to 150 gives true.
        /// </summary>
        [Category("Box Max"), DisplayName("X2")]
        public double Xmax
        {
            get => _DFNSet.BoxMax.X;
            set
            {
                if (WorkInProgress()) return;

                if(_DFNSet.BoxMax.X != value)
                {
                    double oldvalue = _DFNSet.BoxMax.X;
                    _DFNSet.BoxMax.X = value; // set this first

                    if (!HasError)
                    {
                        HasGeometryChanged = true;
                        UpdateExtentDependentGeometry(value > oldvalue);
                    }

                    RaisePropertyChanged("Xmax", value);
                    RaisePropertyChanged("Xmin", value);                    
                    RaisePropertyChanged("NumberOfFractures", value);
                }
            }
        }

        [Category("Box Max"), DisplayName("Y2")]
        public double Ymax
        {
            get => _DFNSet.BoxMax.Y;
            set
            {
                if (WorkInProgress()) return;
                if (_DFNSet.BoxMax.Y != value)
                {
                    double oldvalue = _DFNSet.BoxMax.Y;
                    _DFNSet.BoxMax.Y = value; // set this first

                    if (!HasError)
                    {
                        HasGeometryChanged = true;
                        UpdateExtentDependentGeometry(value > oldvalue);
                    }

                    RaisePropertyChanged("Ymax", value);
                    RaisePropertyChanged("Ymin", value);
                    RaisePropertyChanged("NumberOfFractures", value);
                }
            }
        }

        [Category("Box Max"), DisplayName("Z2")]
        public double Zmax
        {
            get => _DFNSet.BoxMax.Z;
            set
            {
                if (WorkInProgress()) return;
                if (_DFNSet.BoxMax.Z != value)
                {
                    double oldvalue = _DFNSet.BoxMax.Z;
                    _DFNSet.BoxMax.Z = value; // set this first

                    if (!HasError)
                    {
                        HasGeometryChanged = true;
                        UpdateExtentDependentGeometry(value > oldvalue);
                    }

                    RaisePropertyChanged("Zmax", value);
                    RaisePropertyChanged("Zmin", value);
                    RaisePropertyChanged("NumberOfFractures", value);
                }
            }
        }

        /// <summary>
        /// Forwards the model's static block name so views can refer to it without the model type.
        /// </summary>
        public static string BoundingBoxBlockName
        {
            get => DFNSetModel.BoundingBoxBlockName;
        }

        /// <summary>
        /// Forwards to the model, which builds the box edges from its current BoxMin and BoxMax.
        /// </summary>
        public IList<LinearPath> GetBoundingBoxEdges()
        {
            return _DFNSet.GetBoundingBoxEdges();
        }
        #endregion

        #region ** summary info **

        // this might overflow int's if we ask for too many fractures
        [Category("Summary"), DisplayName("Number of Fractures"), ReadOnly(true)]
        public string NumberOfFractures
        {
            get
            {

                // Sums NumberOfJoints over every item in the model. Items of 120 and 80 joints
                // give "200", and an empty set gives "0". It is returned as text because it is
                // shown read-only in the grid.
                int ret = 0;
                foreach (var dfn in _DFNSet.DFNItems)
                {
                    ret += dfn.NumberOfJoints;
                }
                return ret.ToString();
            }
        }

        // build a string containing each property name delimited by new line

        [Category("Summary"), DisplayName("Properties Used"), ReadOnly(true)]
        public string JointPropertiesUsed
        {
            get
            {
                // first get a list of properties all joints are using
                HashSet<string> props = new HashSet<string>();

                // The HashSet keeps each property ID once, even when several items use it.
                foreach (var dfn in _DFNSet.DFNItems)
                {
                    props.Add(dfn.DFNPropertyID);

                    // the x-joints might have at most 2 objects with different properties
                    if (dfn is CrossJointedDFNModel)
                    {
                        CrossJointedDFNModel cm = dfn as CrossJointedDFNModel;
                        props.Add(cm.CrossJoint1PropertyID);
                        props.Add(cm.CrossJoint2PropertyID);
                    }
                }

                // now build the string containing the names of each property

                string ret = "";
                foreach(var prop in props)
                {
                    PropertyData pd;
                    // Each ID is resolved against the property library to get its display name.
                    DFNPropertyLibray.GetProperty(prop, out pd);

                    // A newline follows every name except the last. IDs A and B with names "Rock"
                    // and "Clay" give "Rock", a newline, then "Clay", in the set's enumeration
                    // order.
                    ret += pd.Name + (prop != props.Last() ? Environment.NewLine : "");
                }

                return ret;
            }
        }
        #endregion

        #region ** for IDataErrorInfo implementation (wpf databinding support) **

        /// <summary>
        /// The set is in error if the Error text is non-empty. Otherwise it is in error if any
        /// child view model reports HasError.
        /// </summary>
        public bool HasError => string.IsNullOrEmpty(Error) ? DFNItems.Any(d => d.HasError): true;
        /// <summary>
        /// Most commands use this as their enable condition: no background work running and no
        /// validation error.
        /// </summary>
        public bool IsSetReady => !IsWork.InProgress && !HasError;
       
        // Set to true when any property of this DFN set or any of this set's child DFN's
        // requires graphical updating i.e. geometry  position, or appearance
        public bool HasGeometryChanged { get; private set; }

        // set to true if any property in this set (not the child DFN's) or any child's DFN change
        // e.g. name, property used for joints
        // note those properties cannot be affect by regenerating the DFN's i.e. both are tied to user interaction
        public bool HasPropertyChanged { get; private set; }
       
        /// <summary>
        /// The whole-object error required by IDataErrorInfo, computed through the indexer with the
        /// key "Error".
        /// </summary>
        public string Error => this["Error"];

        /// <summary>
        /// WPF calls this with a bound property name. An empty result means valid, and otherwise
        /// each failing check adds one line.
        /// </summary>
        public string this[string property]
        {
            get
            {
                // Reflection fetches the DisplayName attribute, such as "X1", so the message names
                // the field as the grid shows it. A property that is unknown or has no DisplayName
                // yields an empty name, and the text falls back to a generic one.
                string result = "";
               
                string propName = ((typeof(DFNSetViewModel)
                                  .GetProperty(property)
                                  ?.GetCustomAttributes(typeof(DisplayNameAttribute), true)
                                  ?.FirstOrDefault()) as DisplayNameAttribute)?.DisplayName ?? string.Empty;

                // two things to check: Xmin is less than or equal to Xmax and
                //                      vice versa. Similarly for y and z

                if((DFNViewModel.IsProperty(property, "Xmin") && (Xmax <= Xmin)) ||
                    (DFNViewModel.IsProperty(property, "Ymin") && (Ymax <= Ymin)) ||
                    (DFNViewModel.IsProperty(property, "Zmin") && (Zmax <= Zmin)))
                {
                    // Equal bounds also fail, because the test is <=. With Xmin = 5 and Xmax = 5,
                    // asking for "Xmin" returns "X1 value should be less than max value." followed
                    // by a newline.
                    result += (string.IsNullOrEmpty(propName) ? "Min value " : propName) + " value should be less than max value."  + Environment.NewLine;
                }

                if ((DFNViewModel.IsProperty(property, "Xmax") && (Xmax <= Xmin)) ||
                    (DFNViewModel.IsProperty(property, "Ymax") && (Ymax <= Ymin)) ||
                    (DFNViewModel.IsProperty(property, "Zmax") && (Zmax <= Zmin)))
                {
                    result += (string.IsNullOrEmpty(propName) ? "Max value " : propName) + " value should be greater than min value" + Environment.NewLine;
                }
                return result;               
            }
        }

        #endregion

        #endregion

        #region *** methods ***

        /// <summary>
        /// Detaches this set's handler from every child view model, so children stop forwarding
        /// their changes into it. Call it before dropping the set.
        /// </summary>
        public void Cleanup()
        {
            foreach (var dfn in DFNItems)
            {
                dfn.PropertyChangedExtended -= OnDFNPropertyChanged;
            }
        }

        /// <summary>
        /// Gives the new model a unique name, swaps the model inside the set, builds a matching
        /// view model through GetDFNViewModel and moves the event subscription from the old view
        /// model to the new one.
        /// </summary>
        public void ReplaceDFN(DFNViewModel old_vm, DFNModel old_dfn, DFNModel new_dfn)
        {
            // add new name and get back the name in case it has already been used
            string name = Tooler.Utils.Namer.TryGetUniqueName(_DFNNames, new_dfn.Name, 5000);
            name = _DFNNames.AddOrMakeUniqueName(new_dfn.ID, name);
            // The final name is written back onto the model so that the model and the name
            // registry agree.
            new_dfn.Name = name;

            _DFNSet.ReplaceDFN(old_dfn, new_dfn);
            var new_vm = GetDFNViewModel(new_dfn);
            new_vm.PropertyChangedExtended += this.OnDFNPropertyChanged;


            // remove this item

            old_vm.PropertyChangedExtended -= this.OnDFNPropertyChanged;

            // Replacing at the found index keeps the item's position in the UI list. If the old
            // view model is not in the list, the new one is appended.
            int index = DFNItems.IndexOf(old_vm);

            if (index < 0) DFNItems.Add(new_vm);
            else DFNItems[index] = new_vm;

            HasGeometryChanged = true;
            // Listeners learn of the swap through this notification name, since the collection
            // change alone does not say which item was replaced.
            RaisePropertyChanged("ReplaceDFN");
        }

        /// <summary>
        /// Compares each cross-jointed item with the cross-jointed item of the same ID in dold, an
        /// earlier state of the set. When both applied property combinations are positive,
        /// HasGeometryChanged is set to whether they differ: old 1 and new 2 give true, while 2 and
        /// 2 give false and can clear a flag set earlier. Items with no match, or with a
        /// combination of 0 or less, leave the flag unchanged, and each later matched pair
        /// overwrites the result of an earlier one.
        /// </summary>
        public void SetCrossJointsImpliedGeometryChanged(DFNSetModel dold)
        {
            foreach (var d in _DFNSet.DFNItems.Where(d=>(d as CrossJointedDFNModel)!=null).Cast<CrossJointedDFNModel>())
            {
                if (dold.DFNItems.Any(old => old.ID == d.ID && (old as CrossJointedDFNModel) != null))
                {
                    int c1 = (dold.DFNItems.First(old => old.ID == d.ID) as CrossJointedDFNModel).GetAppliedPropertyCombination();
                    int c2 = d.GetAppliedPropertyCombination();

                    if (c1 > 0 && c2 > 0) HasGeometryChanged = !(c1 == c2);
                }
            }
        }

        #region UPDATING GEOMETRY SCENARIOS
        // When the X,Y,Z extents of the set change, the geometry depending on them must be updated.
        // Such changes are only flagged as pending and are processed on demand
        // by explicitly calling DoPendingChanges, which does the work in the background.

        internal bool HasChangesPending { get; set; }

        /// <summary>
        /// DoUpdateGeometry is switched on only around the call, so UpdateExtentDependentGeometry
        /// gets past its early return and dispatches the work using the accumulated extrapolate
        /// flag.
        /// </summary>
        internal void DoPendingChanges()
        {
            DoUpdateGeometry = true;
            UpdateExtentDependentGeometry(_IsExtrapolate);
            DoUpdateGeometry = false;
            // Cleared last, because UpdateExtentDependentGeometry sets HasChangesPending again
            // whenever there are items.
            HasChangesPending = false;
        }

        // set only while pending changes are being processed
        private bool DoUpdateGeometry { get; set; }

        /// <summary>
        /// ORed across edits, so one enlarging edit among several is remembered. Lowering X1 gives
        /// true, and a later lowering of X2 gives false but leaves the flag true.
        /// </summary>
        bool _IsExtrapolate = false;
        /// <summary>
        /// When called from a setter or an import, this only records the request. HasChangesPending
        /// is assigned rather than ORed: with no child items, nothing is pending. Only when
        /// DoPendingChanges has set DoUpdateGeometry does it dispatch the work.
        /// </summary>
        void UpdateExtentDependentGeometry(bool is_extrapolate)
        {
            _IsExtrapolate |= is_extrapolate;

            HasChangesPending = DFNItems.Any();

            if (!DoUpdateGeometry)
                return;
            
            if(DoWorkInBackground)
            {
                // InProgress is set before dispatching so that setters and commands are blocked at
                // once. The work unit's completion or cancel callback clears it.
                IsWork.InProgress = true;

                BackgroundWorkUnit bwu = new BackgroundWorkUnit(DoExtentUpdate, NotifyWorkComplete, NotifyWorkCancel, "Updating stochastic DFN(s) ...");                      
                // The work unit carries DoExtentUpdate, the completion and cancel callbacks and a
                // progress caption. It is passed as the value of a notification named by the
                // DOBACKGROUNDWORK action's description, for whichever listener handles that name.
                RaisePropertyChanged(DFN3D.View3DViewModel.ActionType.DOBACKGROUNDWORK.GetDescription(), bwu);
            } else
            {
                // The synchronous path passes no work unit, and it never sets InProgress.
                DoExtentUpdate(null);
            }
        }

        #endregion

        /// <summary>
        /// Shows a modal notice when work is running, then returns the flag so the caller can
        /// abandon its action.
        /// </summary>
        internal bool WorkInProgress()
        {
            if (IsWork.InProgress)
            {
                DXMessageBox.Show("Please wait for progress to complete.",
                                  "Work in progress",
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
            }
            return IsWork.InProgress;
        }

        // event to support dialog ok/cancel button if user presses either while
        // changes are pending.

        internal event EventHandler OnBackgroundWorkDone;

        /// <summary>
        /// NumberOfFractures is raised because regeneration can change the joint counts. InProgress
        /// is cleared before OnBackgroundWorkDone fires, so its handlers already see the set as
        /// ready.
        /// </summary>
        internal void NotifyWorkComplete()
        {
            RaisePropertyChanged("NotifyWorkComplete");
            RaisePropertyChanged("NumberOfFractures");
            IsWork.InProgress = false;
            if (OnBackgroundWorkDone != null)
                OnBackgroundWorkDone(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Cancelling only releases the busy flag. The fracture count is not refreshed and
        /// OnBackgroundWorkDone does not fire.
        /// </summary>
        internal void NotifyWorkCancel()
        {
            IsWork.InProgress = false;
            RaisePropertyChanged("NotifyWorkCancel");
        }
        /// <summary>
        /// Each stochastic child first runs its own pending update, given true and the work unit,
        /// which is null on the synchronous path. The model then updates its extent-dependent
        /// geometry with the accumulated extrapolate flag. Children that are not stochastic are
        /// skipped here.
        /// </summary>
        private void DoExtentUpdate(BackgroundWorkUnit bwk)
        {
  
            foreach (var dfn_vm in DFNItems)
            {
                if (dfn_vm is StochasticDFNViewModel) ((StochasticDFNViewModel)dfn_vm).DoPendingUpdate(true, bwk);
            }

            _DFNSet.UpdateExtentDependentGeometry(_IsExtrapolate);
        }

        #endregion

        #region *** commands ***

        #region adding/removing DFN

        private RelayCommand _ImportDFNCmd;
        /// <summary>
        /// The command is created on first access and cached. Executing it runs the import, and its
        /// enable state comes from CanImportDFNCmd.
        /// </summary>
        public RelayCommand ImportDFNCmd
        {
            get
            {
                return _ImportDFNCmd
                        ??
                       (_ImportDFNCmd = new RelayCommand(p =>
                                        {
                                            OnImportDFNCmd(p);
                                        },
                                        p =>
                                        {
                                            return CanImportDFNCmd(p);
                                        }));              
            }
        }

        // called by xaml databinding to see if command UI should be enabled
        private bool CanImportDFNCmd(object parameter)
        {
            // The parameter must be a Window because it becomes the owner of the file dialog.
            return parameter is Window && IsSetReady;
        }

        // this gets called when user presses import dfn cmd
        private void OnImportDFNCmd(object parameter)
        {
            Window win = parameter as Window;
            try
            {
                // The first filter entry combines every supported extension, and several files may
                // be picked at once.
                OpenFileDialog ofd = new OpenFileDialog
                {
                    Filter = "All compatible file types (*.*)|*.dwg;*.dxf;*.obj;*.stl|CAD drawings (*.dwg)|*.dwg|Drawing Exchange Format (*.dxf)|*.dxf|OBJ File (*.obj)|*.obj|STL File (*.stl)|*.stl",
                    Multiselect = true,
                    AddExtension = true,
                    CheckFileExists = true,
                    CheckPathExists = true
                };

                if (ofd.ShowDialog(win) == true)
                {

                    // only dwg/dxf, obj and stl files are imported

                    List<string> dwgfiles = ofd.FileNames.Where(f => Misc.IsAutoDeskFile(f)).ToList();
                    // The files are split by type. A selected file that matches none of the types
                    // is silently ignored.
                    List<string> objfiles = ofd.FileNames.Where(f => DFNImport.IsFileType(f, ".obj")).ToList();
                    List<string> stlfiles = ofd.FileNames.Where(f => DFNImport.IsFileType(f, ".stl")).ToList();

                    // When nothing importable was picked, a message is shown and no state changes.
                    if( !dwgfiles.Any() && !objfiles.Any() && !stlfiles.Any())
                    {
                        DXMessageBox.Show("Currently, only .dwg, .dxf files may be imported.",
                                          "File type not supported",
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Exclamation);
                        return;
                    }

                    // initial set will be that of the dFN set

                    Point3D BoundingBoxMin = null;
                    Point3D BoundingBoxMax = null;

                    // The set's envelope is captured before import, so the imported bounds can be
                    // compared against it afterwards.
                    Point3D bmin = _DFNSet.BoxMin;
                    Point3D bmax = _DFNSet.BoxMax;

                    string invalid_dfn_files = "";
                    int files = 0;

                    // convert the global offset into a translation
                    Vector3D global_offset = new Vector3D(0, 0, 0);

                    // A nonzero offset, one whose length exceeds 1e-06, is negated and applied as
                    // a translation to the imported geometry. An offset of (1000, 2000, 0) becomes
                    // (-1000, -2000, 0).
                    if(GlobalOffset.Length>1e-06)
                    {
                        global_offset = GlobalOffset.Clone() as Vector3D;
                        global_offset.Negate();
                    }

                    // DWG/DXF, then OBJ, then STL. Each handler returns how many files it read and
                    // appends the names of unreadable files to invalid_dfn_files.
                    files +=  DoAutocadFiles(dwgfiles, global_offset, ref BoundingBoxMin, ref BoundingBoxMax, ref invalid_dfn_files);
                    files +=  DoOBJFiles(objfiles, global_offset, ref BoundingBoxMin, ref BoundingBoxMax, ref invalid_dfn_files);
                    files +=  DoSTLFiles(stlfiles, global_offset, ref BoundingBoxMin, ref BoundingBoxMax, ref invalid_dfn_files);

                    // A single message lists every file that yielded nothing usable.
                    if (!string.IsNullOrEmpty(invalid_dfn_files))
                    {
                        DXMessageBox.Show("There is no importable dfn geometry in file: " + Environment.NewLine
                            + Environment.NewLine
                            + invalid_dfn_files
                            + Environment.NewLine
                            + Environment.NewLine
                            + "DFN Tool only handles geometry with surface area.",
                                          "No importable geometry.",
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Asterisk);
                    }

                    // When no file was read, the command returns before touching any flags.
                    if (files <= 0) return;

                    // if there are any stochastic dfn's extrapolation must be set if the new bounding box exceeds
                    // the envelop defined by bmin and bmax
                    if (_DFNSet.DFNItems.Any(d => d as IStochasticDFNModel != null))
                    {
                        // Extrapolation is needed when the combined imported box passes the prior
                        // envelope on any axis. With bmin.X = 0 and an imported minimum X of -5,
                        // it is true. This only records a pending update, which DoPendingChanges
                        // processes.
                        bool extrapolate = BoundingBoxMin.X < bmin.X || BoundingBoxMin.Y < bmin.Y || BoundingBoxMin.Z < bmin.Z || BoundingBoxMax.X > bmax.X || BoundingBoxMax.Y > bmax.Y || BoundingBoxMax.Z > bmax.Z;
                        UpdateExtentDependentGeometry(extrapolate);
                        
                    }

                    // just let interested parties know the geometry has been updated so they can regenerate buffers if necessary
                    HasGeometryChanged = true;
                    RaisePropertyChanged("ImportDFNCmd");                     
                }    

            } catch (Exception) { }           
        }

        /// <summary>
        /// ImportDXFDWG fills layerData for each file. Every layer first becomes a colour property
        /// in the library, and then each layer holding meshes or blocks becomes one ImportDFNModel.
        /// The return value counts files read, not models created.
        /// </summary>
        private int DoAutocadFiles(IList<string> autocad_files, Vector3D offset, ref Point3D bmin, ref Point3D bmax, ref string invalid_dfn_files)
        {
            int files = 0;
            IList<DFNImport.DXFDWGLayerData> layerData = null;
            foreach (var f in autocad_files)
            {
                bool imported = DFNImport.ImportDXFDWG(f, offset, ref layerData);
                               
                if(!imported)
                {
                    invalid_dfn_files += f + Environment.NewLine; continue;
                } else
                {
                    files++;

                    // build a list of property names and colors from the layers
                    Dictionary<string, string> property_names  = new Dictionary<string, string>();                  
                    Dictionary<string, System.Drawing.Color> colors = new Dictionary<string, System.Drawing.Color>();

                    // add new properties and save which id to use with which layer name in order to construct DFNModels

                    foreach(var ld in layerData)
                    {
                        string layer_name = ld.Name;
                        var layer_color = ld.Colour;
                        // The new property is named after the layer and takes the layer's colour.
                        ColourPropertyData cpd = new ColourPropertyData(layer_name, layer_color.ToMediaColor());

                        DFNPropertyLibray.AddPropertyData(cpd);
                        // Both maps are keyed by layer name, so a repeated layer name keeps the
                        // property and colour of its last occurrence.
                        property_names[layer_name] = cpd.ID;
                        colors[layer_name] = layer_color;
                    }

                    foreach (var ld in layerData)
                    {                       
                        string layer_name = ld.Name;
                        IList<Entity> E = ld.MeshEntities;
                        IDictionary<Block, BlockReference> B = ld.Blocks;                        
       
                        // A layer with neither meshes nor blocks produces no model, though its
                        // property was still added to the library above.
                        if (E.Any() || B.Any())
                        {
                            int totalfractures = ld.NumberOfFractures;

                            // The model name is the raw layer name and is not passed through
                            // _DFNNames. FileName holds the source file name without its path.
                            ImportDFNModel dfn_model = new ImportDFNModel(_DFNSet, layer_name, E, B, totalfractures, property_names[layer_name], colors[layer_name])
                            { FileName = Path.GetFileName(f) };

                            _DFNSet.AddDFN(dfn_model);
                            var dfn_vm = new ImportDFNViewModel(this,dfn_model);
                            dfn_vm.PropertyChangedExtended += this.OnDFNPropertyChanged;
                            DFNItems.Add(dfn_vm);

                            // The running bounds widen to the component-wise minimum and maximum
                            // over all imported models.
                            bmin = bmin == null ? dfn_model.BoxMin : Aux.GetMinComponents(bmin, dfn_model.BoxMin);
                            bmax = bmax == null ? dfn_model.BoxMax : Aux.GetMaxComponents(bmax, dfn_model.BoxMax);
                        }
                    }                   
                }
            }

            return files;
        }

        /// <summary>
        /// Returns 0 without reading any file when the property library is empty, so those files
        /// are neither counted nor listed as invalid. Each file read becomes one ImportDFNModel
        /// that uses the first library property and its colour.
        /// </summary>
        private int DoOBJFiles(IList<string> obj_files, Vector3D offset, ref Point3D bmin, ref Point3D bmax, ref string invalid_dfn_files)
        {
            // check if we have properties first

            IReadOnlyList<PropertyData> property_names = DFNPropertyLibray.Items;
            if (!property_names.Any()) return 0;

            int files = 0;
            IList<Entity> entities = null;
            foreach (string f in obj_files)
            {
                bool imported = DFNImport.ImportOBJ(f, offset, ref entities);

                if (!imported)
                {
                    invalid_dfn_files += f + Environment.NewLine; continue;
                }
                else
                {
                    files++;

                    // add one imported model using the first property
                    int totalfractures = 0;
                    for (int i = 0; i < entities.Count(); i++)
                    {
                        Entity E = entities[i];
                        Mesh mesh = E as Mesh;
                        // Only Mesh entities count toward the fracture total, at one per triangle:
                        // meshes of 10 and 4 triangles give 14, and other entity types add 0.
                        totalfractures += (mesh != null) ? mesh.Triangles.Count() : 0;
                    }

                    PropertyData propertyData = property_names.First();
                    var color = ColourManagement.ConvertColour(propertyData.Colour);

                    // OBJ import yields entities only, so the model gets an empty block map.
                    Dictionary<Block, BlockReference> blocks = new Dictionary<Block, BlockReference>();


                    // The file name, extension included, serves as both the model name and
                    // FileName.
                    string layer_name = Path.GetFileName(f);
                    ImportDFNModel dfn_model = new ImportDFNModel(_DFNSet, layer_name, entities, blocks, totalfractures, propertyData.ID,
                                                                  color)
                    { FileName = layer_name };

                    _DFNSet.AddDFN(dfn_model);
                    var dfn_vm = new ImportDFNViewModel(this, dfn_model);
                    dfn_vm.PropertyChangedExtended += OnDFNPropertyChanged;
                    DFNItems.Add(dfn_vm);

                    bmin = bmin == null ? dfn_model.BoxMin : Aux.GetMinComponents(bmin, dfn_model.BoxMin);
                    bmax = bmax == null ? dfn_model.BoxMax : Aux.GetMaxComponents(bmax, dfn_model.BoxMax);
                }
            }

            return files;
        }

        /// <summary>
        /// Follows the same steps as DoOBJFiles, reading each file through ImportSTL: nothing is
        /// read when the library is empty, every file gets the first property, and the fracture
        /// count is the total of mesh triangles.
        /// </summary>
        private int DoSTLFiles(IList<string> stl_files, Vector3D offset, ref Point3D bmin, ref Point3D bmax, ref string invalid_dfn_files)
        {
            // check if we have properties first
            IReadOnlyList<PropertyData> property_names = DFNPropertyLibray.Items;

            if (!property_names.Any()) return 0;

            int files = 0;
            IList<Entity> entities = null;
            foreach (string f in stl_files)
            {
                bool imported = DFNImport.ImportSTL(f, offset, ref entities);

                if (!imported)
                {
                    invalid_dfn_files += f + Environment.NewLine; continue;
                }
                else
                {
                    files++;
                    // add one imported model using the first property
                    int totalfractures = 0;
                    for (int i = 0; i < entities.Count(); i++)
                    {
                        Entity E = entities[i];
                        Mesh mesh = E as Mesh;
                        totalfractures += (mesh != null) ? mesh.Triangles.Count() : 0;
                    }

                    PropertyData propertyData = property_names.First();
                    var color = ColourManagement.ConvertColour(propertyData.Colour);

                    Dictionary<Block, BlockReference> blocks = new Dictionary<Block, BlockReference>();


                    string layer_name = Path.GetFileName(f);
                    ImportDFNModel dfn_model = new ImportDFNModel(_DFNSet, layer_name, entities, blocks, totalfractures, propertyData.ID,
                                                                  color)
                    { FileName = layer_name };

                    _DFNSet.AddDFN(dfn_model);
                    var dfn_vm = new ImportDFNViewModel(this, dfn_model);
                    dfn_vm.PropertyChangedExtended += OnDFNPropertyChanged;
                    DFNItems.Add(dfn_vm);

                    bmin = bmin == null ? dfn_model.BoxMin : Aux.GetMinComponents(bmin, dfn_model.BoxMin);
                    bmax = bmax == null ? dfn_model.BoxMax : Aux.GetMaxComponents(bmax, dfn_model.BoxMax);
                }
            }

            return files;
        }

        #region * add dfn derived models

        private RelayCommand _AddParallelDFNCmd;
        /// <summary>
        /// Created on first access and cached, like the other commands of this class.
        /// </summary>
        public RelayCommand AddParallelDFNCmd
        {
            get
            {
                return _AddParallelDFNCmd
                        ??
                    (_AddParallelDFNCmd = new RelayCommand(p =>
                    {
                        OnAddParallelDFNCmd(p);
                    },
                    p =>
                    {
                        return CanAddParallelDFNCmd(p);
                    }));
            }
        }

        /// <summary>
        /// Enabled only while no work is running and the set has no validation error.
        /// </summary>
        private bool CanAddParallelDFNCmd(object parameter)
        {
            return IsSetReady;
        }

        // this gets called when user presses add parallel command button
        private void OnAddParallelDFNCmd(object parameter)
        {
            // "Parallel" is the base name. A repeated add gets a distinct variant from the name
            // registry below.
            ParallelDFNModel dfn = new ParallelDFNModel(_DFNSet, "Parallel");

            // add new name and get back the name in case it has already been used
            string name = Tooler.Utils.Namer.TryGetUniqueName(_DFNNames, dfn.Name, 5000);
            name = _DFNNames.AddOrMakeUniqueName(dfn.ID, name);
            dfn.Name = name;

            // The model is added to the set before its view model is built, so the view model
            // wraps an item that already belongs to the set.
            _DFNSet.AddDFN(dfn);

            ParallelDFNViewModel pd_vm = new ParallelDFNViewModel(this, dfn);
            pd_vm.PropertyChangedExtended += OnDFNPropertyChanged;

            DFNItems.Add(pd_vm);

            // A new item always changes the geometry. The notification named after the command
            // lets listeners react to this specific addition.
            HasGeometryChanged = true;
            RaisePropertyChanged("AddParallelDFNCmd");
        }

        private RelayCommand _AddCrossJointedDFNCmd;
        public RelayCommand AddCrossJointedDFNCmd
        {
            get
            {
                return _AddCrossJointedDFNCmd
                        ??
                    (_AddCrossJointedDFNCmd = new RelayCommand(p =>
                    {
                        OnAddCrossJointedDFNCmd(p);
                    },
                    p =>
                    {
                        return CanAddCrossJointedDFNCmd(p);
                    }));
            }
        }

        private bool CanAddCrossJointedDFNCmd(object parameter)
        {
            return IsSetReady;
        }

        // this gets called when user presses add crossjointed command button
        private void OnAddCrossJointedDFNCmd(object parameter)
        {
            // Follows the same sequence as adding a parallel item, with "Cross-Jointed" as the
            // base name.
            CrossJointedDFNModel dfn = new CrossJointedDFNModel(_DFNSet, "Cross-Jointed");

            // add new name and get back the name in case it has already been used
            string name = Tooler.Utils.Namer.TryGetUniqueName(_DFNNames, dfn.Name, 5000);
            name = _DFNNames.AddOrMakeUniqueName(dfn.ID, name);
            dfn.Name = name;

            _DFNSet.AddDFN(dfn);

            CrossJointedDFNViewModel cjd_vm = new CrossJointedDFNViewModel(this, dfn);
            cjd_vm.PropertyChangedExtended += OnDFNPropertyChanged;

            DFNItems.Add(cjd_vm);

            HasGeometryChanged = true;
            RaisePropertyChanged("AddCrossJointedDFNCmd");
        }

        private RelayCommand _AddBaecherDFNCmd;
        public RelayCommand AddBaecherDFNCmd
        {
            get
            {
                return _AddBaecherDFNCmd
                        ??
                    (_AddBaecherDFNCmd = new RelayCommand(p =>
                    {
                        OnAddBaecherDFNCmd(p);
                    },
                    p =>
                    {
                        return CanAddBaecherDFNCmd(p);
                    }));
            }
        }

        private bool CanAddBaecherDFNCmd(object parameter)
        {
            return IsSetReady;
        }

        // this gets called when user presses add baecher command button
        private void OnAddBaecherDFNCmd(object parameter)
        {
            // Follows the same sequence again, with "Baecher" as the base name.
            BaecherDFNModel dfn = new BaecherDFNModel(_DFNSet, "Baecher");

            // add new name and get back the name in case it has already been used
            string name = Tooler.Utils.Namer.TryGetUniqueName(_DFNNames, dfn.Name, 5000);
            name = _DFNNames.AddOrMakeUniqueName(dfn.ID, name);
            dfn.Name = name;

            _DFNSet.AddDFN(dfn);

            BaecherDFNViewModel bd_vm = new BaecherDFNViewModel(this, dfn);
            bd_vm.PropertyChangedExtended += OnDFNPropertyChanged;

            DFNItems.Add(bd_vm);

            HasGeometryChanged = true;
            RaisePropertyChanged("AddBaecherDFNCmd");
        }
        #endregion



        /// <summary>
        /// Executes RegenerateCmd on every child implementing IStochasticDFNVM, and skips the
        /// others through the null-conditional call. HasGeometryChanged is set even when no child
        /// is stochastic.
        /// </summary>
        public void RegenerateStochasticDFN()
        {
            foreach (var d in DFNItems)
            {
                (d as IStochasticDFNVM)?.RegenerateCmd.Execute(null);
            }

            HasGeometryChanged = true;
        }

        private RelayCommand _ClearDFNsCmd;
        public RelayCommand ClearDFNsCmd
        {
            get
            {
                return _ClearDFNsCmd
                        ??
                    (_ClearDFNsCmd = new RelayCommand(p =>
                    {
                        OnClearDFNsCmd(p);
                    },
                    p =>
                    {
                        return CanClearDFNsCmd(p);
                    }));
            }
        }

        // called by xaml databinding to see if command UI should be enabled
        private bool CanClearDFNsCmd(object parameter)
        {
            // Unlike the other commands, this one ignores validation errors: it needs only at
            // least one item and no running work.
            return DFNItems.Any() && !IsWork.InProgress;
        }

        // this gets called when user presses clear, deletes all dfn's and returns
        // to a life before dfn
        private void OnClearDFNsCmd(object parameter)
        {
            // Handlers are detached before the collections are emptied, so the removed view models
            // no longer forward their changes into this set.
            foreach (var dfn in DFNItems)
            {
                dfn.PropertyChangedExtended -= OnDFNPropertyChanged;
            }

            _DFNSet.Clear();
            DFNItems.Clear();

            HasGeometryChanged = true;
            RaisePropertyChanged("ClearDFNsCmd");
        }

        #endregion

        #region slice view

        /// <summary>
        /// The three section commands share one enable test. Each only raises a notification named
        /// after itself, so the section is built by whoever handles that name.
        /// </summary>
        private RelayCommand _AddXYSectionCmd;
        public RelayCommand AddXYSectionCmd
        {
            get
            {
                return _AddXYSectionCmd
                        ??
                  (_AddXYSectionCmd = new RelayCommand(p => { OnSectionView("AddXYSectionCmd"); }, p => { return CanSectionView(p); }));
            }
        }
        private RelayCommand _AddYZSectionCmd;
        public RelayCommand AddYZSectionCmd
        {
            get
            {
                return _AddYZSectionCmd
                        ??
                  (_AddYZSectionCmd = new RelayCommand(p => { OnSectionView("AddYZSectionCmd"); }, p => { return CanSectionView(p); }));
            }
        }
        private RelayCommand _AddXZSectionCmd;
        public RelayCommand AddXZSectionCmd
        {
            get
            {
                return _AddXZSectionCmd
                        ??
                  (_AddXZSectionCmd = new RelayCommand(p => { OnSectionView("AddXZSectionCmd"); }, p => { return CanSectionView(p); }));
            }
        }

        // called by xaml databinding to see if command UI should be enabled
        private bool CanSectionView(object parameter)
        {
            return IsSetReady;
        }

        // this gets called when user presses one of the add section command buttons
        private void OnSectionView(string cmd_name)
        {
            this.RaisePropertyChanged(cmd_name);
        }

        #endregion

        #endregion

        #region *** event handling ***

        /// <summary>
        /// Classifies a forwarded child change by substring. A name containing "DFNProperty" or
        /// "Name" counts as a non-geometry change; any other name, such as a geometry parameter,
        /// sets HasGeometryChanged and marks a pending update. Flags are only ORed here and never
        /// cleared.
        /// </summary>
        private void OnDFNPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Because each update potentially affects the graphics, only update those
            // properties which don't directly or indirectly generate geometry changes?

            bool isNonGeometryChange = IsNonGeometryPropertyChange(args.PropertyName);

            // geometry change is the complement of above

            HasPropertyChanged |= isNonGeometryChange;
            // A delete counts as a geometry change, since its name matches none of the
            // non-geometry patterns.
            HasGeometryChanged |= !isNonGeometryChange;

            bool isDeleteDFN = IsDeleteDFN(args.PropertyName);

            // deleting a DFN doesn't leave any changes pending, so the background
            // work never acts on an item that has been removed

            HasChangesPending |= !(isNonGeometryChange || isDeleteDFN);

            // The child's notification is re-raised under the same name with its new value, so
            // listeners of the set see every child change.
            RaisePropertyChanged(args.PropertyName, args.NewValue);
        }

        private bool IsDeleteDFN(string property_name)
        {
            // Matches any name containing "DeleteCmd".
            return property_name.Contains("DeleteCmd");
        }

        private bool IsNonGeometryPropertyChange(string property_name)
        {
            // Substring matching is broad: any name containing "Name", "FileName" for example,
            // counts as non-geometry.
            return property_name.Contains("DFNProperty") ||
                   property_name.Contains("BeddingProperty") ||
                   property_name.Contains("CrossJoint1Property") ||
                   property_name.Contains("CrossJoint2Property") ||
                   property_name.Contains("Name");
        }

        #endregion

        #region *** support for dynamic user interface ***

        /// <summary>
        /// The caller supplies the model to add. It is renamed uniquely, added to the set and then
        /// wrapped and subscribed through AddDFNVMItem.
        /// </summary>
        internal void DuplicateDFN(DFNModel d)
        {
            // add new name and get back the name in case it has already been used

            string name = Tooler.Utils.Namer.TryGetUniqueName(_DFNNames, d.Name, 5000);
            name = _DFNNames.AddOrMakeUniqueName(d.ID, name);
            d.Name = name;

            _DFNSet.AddDFN(d);

            AddDFNVMItem(d);

            RaisePropertyChanged("DuplicateDFN");
        }

        private void InitializeViewModels()
        {
            // The icon URIs are resolved from the DFN3D Icons folder before the items are wrapped,
            // for binding to the add and import buttons.
            AddParallelSVG    = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "add_parallel_dfn.svg");
            AddCrossJointSVG  = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "add_crossjoint_dfn.svg");
            ImportDFNSVG      = CADModelSpace.AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "import.svg");

            // Wraps every item already in the model, which is how a loaded or copied set fills its
            // list.
            foreach (var d in _DFNSet.DFNItems)
            {
                AddDFNVMItem(d);
            }           
        }

        /// <summary>
        /// A model whose type GetDFNViewModel does not recognize is skipped completely: it is not
        /// shown, not subscribed to and not named.
        /// </summary>
        private void AddDFNVMItem(DFNModel d)
        {

            DFNViewModel dVM = GetDFNViewModel(d);
            if (dVM != null)
            {
                dVM.PropertyChangedExtended += OnDFNPropertyChanged;
                DFNItems.Add(dVM);

                // store name in dictionary
                _DFNNames.Add(dVM.ID, dVM.Name);
            }
        }

        private DFNViewModel GetDFNViewModel(DFNModel dfn)
        {
            DFNViewModel dVM = null;

            // The type tests run in order and the first match wins. Six model types are
            // recognized, and any other type yields null.
            if (dfn is ImportDFNModel)
                dVM = new ImportDFNViewModel(this, dfn as ImportDFNModel);
            else if (dfn is ParallelDFNModel)
                dVM = new ParallelDFNViewModel(this, dfn as ParallelDFNModel);
            else if (dfn is CrossJointedDFNModel)
                dVM = new CrossJointedDFNViewModel(this, dfn as CrossJointedDFNModel);
            else if (dfn is BaecherDFNModel)
                dVM = new BaecherDFNViewModel(this, dfn as BaecherDFNModel);
            else if (dfn is VenezianoDFNModel)
                dVM = new VenezianoDFNViewModel(this, dfn as VenezianoDFNModel);
            else if (dfn is VoronoiDFNModel)
                dVM = new VoronoiDFNViewModel(this, dfn as VoronoiDFNModel);

            return dVM;
        }

        /// <summary>
        /// Maps item IDs to names. Every add, replace and duplicate in this class consults it.
        /// </summary>
        private NameUtility _DFNNames { get; set; }

        // support for showing collection of dynamic controls
        private void InitializePropertyGrid()
        {
            // The six extents come first, then the two read-only summary fields. Each string
            // repeats the name of a property of this class, so renaming one of those properties
            // requires changing its string here.
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "Xmin" });
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "Ymin" });
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "Zmin" });
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "Xmax" });
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "Ymax" });
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "Zmax" });


            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "NumberOfFractures" });
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "JointPropertiesUsed" });
        }

        #endregion

        #region *** data ***

        /// <summary>
        /// Set once in InitializeViewModels and read by the view for button icons.
        /// </summary>
        public string AddParallelSVG { get; set; }
        public string AddCrossJointSVG { get; set; }
        public string ImportDFNSVG { get; set; }
        #endregion
    }
}
