/*
 * Abstract staged project that owns a keyed list of PropertyData, exposes it as a read-only
 * collection, a keyed view and filtered, sorted collection views, and keeps each property type's
 * ViewOrder values gap-free as items come and go. InitializeProperties must run before anything
 * touches the library: it creates the list and subscribes the ViewOrder handler, then lets
 * subclasses add default properties and build their views over it. Edits through
 * ChangePropertyData, RemovePropertyData and UpdatePropertyDataViewOrder raise a "PropertyLibrary"
 * notification and then call RefreshAllPropertyLibraries, so subclass views re-filter and re-sort.
 * The class also remembers a default and a last-selected property ID per runtime type, holds
 * results and background-task state for UI binding, and copies stage group assignments from parent
 * geometry onto derived nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Data;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA.IO;
using LORRAVIA.StageFactors;
using static LORRAVIA.CAD3DGraph;

namespace LORRAVIA
{
    public abstract class CAD3DProject : StagedProject, ICAD3DProject
    {
        public static readonly string AFFECTS_MATERIAL_OVERLAY = "MaterialOverlay";

        public const string SurfaceParameterization = "Surface Parameterization";
        public const string AnyActiveBackGroundTaskToShowProperty = "AnyActiveBackGroundTaskToShow";
        public const string ResultsRefreshProperty = "ResultsRefreshed";
        public const string AssignProperty = "Assign property";
        public const string ImportXYZRGBOp = "ImportXYZRGB";

        protected PropertyList _propertyLibrary;
        /// <summary>
        /// Maps the exact runtime type of a PropertyData to an ID, not to the instance, so lookups
        /// return whatever library entry carries that ID at the time.
        /// </summary>
        private Dictionary<Type, string> _defaultPropertyLookup = new Dictionary<Type, string>();
        private Dictionary<Type, string> _lastSelectedPropertyLookup = new Dictionary<Type, string>();
        protected ReadOnlyCollection<PropertyData> _roPropertyLibrary;

        protected abstract void RefreshAllPropertyLibraries();
        protected abstract void CreateDefaultProperties(bool createDefaultProperties);
        protected abstract void InitializeAllPropertyLibraries();
        protected abstract void InitializeUsedPropertyLibrary();

        /// <summary>
        /// Builds a new point on every read, so a caller that changes the returned point leaves the
        /// default untouched.
        /// </summary>
        public Point3D ExternalExpansionFactorDefault
        {
            get => new Point3D(1, 1, 1);
        }

        protected CAD3DProject(string location, bool tempLoc, ILongActionHandler longActionHandler, string tempTitle)
            : base(location, tempLoc, longActionHandler, tempTitle)
        {
        }

        // app needs to override this
        public virtual void notifyFem()
        {
            RaisePropertyChanged("FEMeshNode");
        }

        public virtual void notifyComputeBuilt()
        {
            RaisePropertyChanged("ComputeBuilt");
        }

        public void OnGeomExternalChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
        }

        /// <summary>
        /// Only a "GeometryNodeAppliedProperty" change refreshes the used-properties view, so its
        /// filter re-checks which properties are applied; _usedProperties must already be set by
        /// InitializeUsedPropertyLibrary.
        /// </summary>
        public void OnGeometryNodeAppliedPropertyChanged(object sender,
            PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "GeometryNodeAppliedProperty")
            {
                this._usedProperties.Refresh();
            }
        }

        /// <summary>
        /// Keeps ViewOrder a dense 0..n-1 sequence within each PropertyType, with int.MaxValue
        /// meaning "not yet placed"; only the first item of NewItems or OldItems is looked at.
        /// </summary>
        public void OnPropertyLibraryCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        var new_item = args.NewItems[0] as PropertyData;

                        // An item that arrives with a ViewOrder already set keeps it; only
                        // unplaced items are moved to the end.
                        if (new_item.ViewOrder != int.MaxValue)
                        {
                            break;
                        }

                        // The count already includes the new item, so with two existing items of
                        // the type the count is 3 and the new item gets ViewOrder 2.
                        var count = _propertyLibrary.Where(x => x.PropertyType.Equals(new_item.PropertyType)).Count();
                        new_item.ViewOrder = count - 1;
                        break;
                    }


                // Closing the gap: removing the item at ViewOrder 1 from orders 0, 1, 2 turns the
                // third item's 2 into 1; unplaced items and removals of unplaced items change
                // nothing.
                case NotifyCollectionChangedAction.Remove:
                    {
                        var old_item = args.OldItems[0] as PropertyData;
                        var old_view = old_item.ViewOrder;

                        if (old_view == int.MaxValue)
                        {
                            break;
                        }

                        foreach (var item in _propertyLibrary.Where(x => x.PropertyType.Equals(old_item.PropertyType))
                                     .ToList())
                        {
                            if (item.ViewOrder != int.MaxValue && item.ViewOrder > old_view)
                            {
                                item.ViewOrder--;
                            }
                        }

                        break;
                    }


                // These actions leave ViewOrder values as they are.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        }

        /// <summary>
        /// Handlers attach straight to the underlying list's CollectionChanged, so the list has to
        /// exist when subscribing.
        /// </summary>
        public event NotifyCollectionChangedEventHandler PropertyLibraryCollectionChanged
        {
            add => _propertyLibrary.CollectionChanged += value;
            remove => _propertyLibrary.CollectionChanged -= value;
        }

        /// <summary>
        /// The wrapper is made once and wraps the live list rather than copying it, so later adds
        /// and removes show through it.
        /// </summary>
        public ReadOnlyCollection<PropertyData> PropertyLibrary
        {
            get
            {
                if (_roPropertyLibrary == null)
                {
                    _roPropertyLibrary = new ReadOnlyCollection<PropertyData>(_propertyLibrary);
                }

                return _roPropertyLibrary;
            }
        }

        /// <summary>
        /// Same list, seen through its keyed read-only interface for lookup by ID.
        /// </summary>
        public IReadOnlyObservableKeyedCollection<string, PropertyData> KeyedPropertyLibrary
            => _propertyLibrary;

        protected ICollectionView _usedProperties { get; set; }

        public ICollectionView UsedProperties
        {
            get
            {
                // Refreshing on every read makes a binding see the current filter result, not a
                // stale one.
                _usedProperties.Refresh();
                return _usedProperties;
            }
        }

        /// <summary>
        /// Null is ignored; a later call with an object of the same runtime type replaces the
        /// earlier ID.
        /// </summary>
        public void SetDefaultProperty(PropertyData newDefault)
        {
            if (newDefault == null)
            {
                return;
            }

            _defaultPropertyLookup[newDefault.GetType()] = newDefault.ID;
        }

        /// <summary>
        /// Returns null when no default was set for exactly this type (a base type does not match
        /// subclasses) or when no library entry has the stored ID any more.
        /// </summary>
        public PropertyData GetDefaultProperty(Type propType)
        {
            if (_defaultPropertyLookup.ContainsKey(propType))
            {
                return this.PropertyLibrary.Where(x => x.ID == _defaultPropertyLookup[propType]).FirstOrDefault();
            }

            return null;
        }


        /// <summary>
        /// Same scheme as SetDefaultProperty, kept in a separate lookup so a selection never
        /// changes the default.
        /// </summary>
        public void SetLastSelectedProperty(PropertyData propertyData)
        {
            if (propertyData == null)
            {
                return;
            }

            _lastSelectedPropertyLookup[propertyData.GetType()] = propertyData.ID;
        }

        /// <summary>
        /// Null when nothing was selected for this exact type or the selected ID has left the
        /// library.
        /// </summary>
        public PropertyData GetLastSelectedProperty(Type propType)
        {
            if (_lastSelectedPropertyLookup.ContainsKey(propType))
            {
                return this.PropertyLibrary.Where(x => x.ID == _lastSelectedPropertyLookup[propType]).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// True maps to VALID and false to COMPUTE_FILE in the undo/redo manager; the getter reads
        /// the manager's own flag.
        /// </summary>
        public virtual bool IsComputeFileValid
        {
            get => this.UndoRedoManager.IsComputeValid;
            set
            {
                if (value)
                {
                    this.UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.VALID);
                }
                else
                {
                    this.UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.COMPUTE_FILE);
                }
            }
        }

        /// <summary>
        /// Loaded derived nodes stop inheriting group information, so TryInheritForAllDerivedNodes
        /// skips them and keeps the groupings that were loaded; the graph collections are then
        /// refreshed.
        /// </summary>
        public override void notifyAfterLoad(out string log)
        {
            base.notifyAfterLoad(out log);

            foreach (var node in GeomGraph.Nodes)
            {
                if (node is DerivedGeometryNode dn)
                {
                    dn.ShouldInheritGroupInformation = false;
                }
            }

            GeomGraph.RefreshCollections();
        }


        // DO NOT CALL THIS FUNCTION IF PropData IS IN THE PROJECT's PropertyLibrary
        // ESPECIALLY PLZ DONT CALL IT FROM addPropData UI ACTION
        // INSTEAD USE CHANGE AND UPDATE PROP DATA TO APPEND AND REPLACE PROPERTIES
        public virtual bool AddPropertyData(PropertyData data)
            => false;

        /// <summary>
        /// Copies the incoming data into the instance already in the library with copyFrom, so
        /// views and other holders of that instance keep it; an unknown ID returns false without
        /// adding anything.
        /// </summary>
        public bool ChangePropertyData(PropertyData data)
        {
            bool bRes = false;
            if (_propertyLibrary.Contains(data.ID))
            {
                this._propertyLibrary[data.ID].copyFrom(data);
                this.RaisePropertyChanged("PropertyLibrary", this._propertyLibrary, this._propertyLibrary);

                RefreshAllPropertyLibraries();

                bRes = true;
            }

            return bRes;
        }

        /// <summary>
        /// Base versions do nothing and return false or null; subclasses supply the behaviour.
        /// </summary>
        public virtual bool FlushPropertyData()
            => false;

        public virtual FunctionLibrary GetFunctionLibrary()
            => null;

        public virtual bool IsMaterialUsed(PropertyData prop, Stage s)
            => false;

        /// <summary>
        /// Raises both library notifications and rebuilds subclass views without changing any data.
        /// </summary>
        public void RefreshPropertyData()
        {
            RaisePropertyChanged("PropertyLibrary", this._propertyLibrary, this._propertyLibrary);
            RaisePropertyChanged("KeyedPropertyLibrary");
            RefreshAllPropertyLibraries();
        }

        /// <summary>
        /// The match is by ID, since the argument may be a different object from the stored one;
        /// notifications and the view refresh run only when the list reports a removal, and a
        /// Remove change event lets OnPropertyLibraryCollectionChanged close the ViewOrder gap.
        /// </summary>
        public virtual bool RemovePropertyData(PropertyData data)
        {
            PropertyData inLib = null;
            foreach (var lib in this._propertyLibrary)
            {
                if (lib.ID == data.ID)
                {
                    inLib = lib;
                }
            }

            // Remove it from model
            bool bRes = this._propertyLibrary.Remove(inLib);

            // Notify if this actually happened
            if (bRes)
            {
                // Notify that it changed
                this.RaisePropertyChanged("PropertyLibrary", this._propertyLibrary, this._propertyLibrary);

                RefreshAllPropertyLibraries();
            }

            return bRes;
        }

        /// <summary>
        /// Upsert by ID: a known ID is copied in place, an unknown one goes to AddPropertyData,
        /// which returns false in this base class, so adding works only where a subclass overrides
        /// it.
        /// </summary>
        public bool UpdatePropertyData(PropertyData data)
        {
            bool bRes = false;

            if (this._propertyLibrary.Contains(data.ID))
            {
                bRes = this.ChangePropertyData(data);
            }
            else
            {
                bRes = this.AddPropertyData(data);
            }

            return bRes;
        }

        public bool isPropertyIDPresent(string ID)
        {
            return this._propertyLibrary.Contains(ID);
        }

        /// <summary>
        /// The input's order becomes ViewOrder for the type of its first element; an empty input
        /// returns true and changes nothing.
        /// </summary>
        public bool UpdatePropertyDataViewOrder(IEnumerable<PropertyData> prop_data)
        {
            if (prop_data.Any() == false)
            {
                return true;
            }

            var type = prop_data.First().PropertyType;

            foreach (var pd in this._propertyLibrary)
            {
                // The index is the entry's position in prop_data; an entry not found there ends
                // with the count of prop_data, placing it after every listed one.
                var index = 0;
                foreach (var ppd in prop_data)
                {
                    if (ppd.ID == pd.ID)
                    {
                        break;
                    }

                    index++;
                }

                // Example: prop_data [B, A] gives B 0 and A 1; an entry C of the same type not in
                // the list gets 2; entries of other types keep their ViewOrder even if they appear
                // in prop_data.
                if (pd.PropertyType.Equals(type))
                {
                    pd.ViewOrder = index;
                }
            }

            this.RaisePropertyChanged("PropertyLibrary", this._propertyLibrary, this._propertyLibrary);

            RefreshAllPropertyLibraries();

            return true;
        }

        /// <summary>
        /// IsInstanceOfType accepts instances of dataType and of any type derived from it.
        /// </summary>
        protected void InitPropDataLib(ReadOnlyCollection<PropertyData> mainPropLib,
            out CollectionViewSource viewSource, out ICollectionView subPropLib, Type dataType, bool sortLib)
        {
            var filter = new Predicate<object>(p => dataType.IsInstanceOfType(p));
            
            InitPropDataLib(mainPropLib, out viewSource, out subPropLib, filter, sortLib);
        }

        /// <summary>
        /// The handler is subscribed before default properties are created, so defaults added with
        /// an unplaced ViewOrder get numbered; the views are built only after the list holds them.
        /// </summary>
        protected void InitializeProperties(bool createDefaultProperties)
        {
            _propertyLibrary = new PropertyList();
            _propertyLibrary.CollectionChanged += OnPropertyLibraryCollectionChanged;

            CreateDefaultProperties(createDefaultProperties);

            InitializeAllPropertyLibraries();

            InitializeUsedPropertyLibrary();

            InitializeDefaultGroups();
        }

        /// <summary>
        /// Wraps the main library in a new CollectionViewSource, filters its view, and, when
        /// sortLib is set, sorts ascending by ViewOrder; both the source and its view go back to
        /// the caller.
        /// </summary>
        protected void InitPropDataLib(ReadOnlyCollection<PropertyData> mainPropLib,
            out CollectionViewSource viewSource, out ICollectionView subPropLib, Predicate<object> filter,
            bool sortLib)
        {
            viewSource = new CollectionViewSource();
            viewSource.Source = mainPropLib;

            subPropLib = viewSource.View;
            subPropLib.Filter = filter;

            if (sortLib)
            {
                subPropLib.SortDescriptions.Clear();
                subPropLib.SortDescriptions.Add(new SortDescription("ViewOrder", ListSortDirection.Ascending));
            }
        }

        #region Results logic

        private bool _resultsAvailable;
        private bool _resultsNotificationFlag;
        private string _backGroundTaskName;
        private int _backGroundTaskProgress;
        private string _backGroundTaskInformation;

        /// <summary>
        /// Provides a method for checking if any results are currentry available.
        /// IE: Will return false if no results are loaded otherwise has a value of true.
        /// Provides the basis for UI enable/disable elements on the presence of results to be displayed.
        /// </summary>
        public bool ResultsAvailable
        {
            get => _resultsAvailable;
            // Notifies only on an actual change, passing the opposite of the new value as the old
            // value.
            protected set
            {
                if (_resultsAvailable != value)
                {
                    _resultsAvailable = value;
                    RaisePropertyChanged("ResultsAvailable", !value, value);
                }
            }
        }

        /// <summary>
        /// Bool that changes in-place to indicate the results data has been refreshed. This could mean
        /// a result has been added, removed or reanalysed and there is now a new set of results.
        /// </summary>
        public bool ResultsNotificationFlag
        {
            get => _resultsNotificationFlag;
            // Notifies on every set, even with the same value, so any assignment signals a
            // refresh.
            set
            {
                _resultsNotificationFlag = value;
                RaisePropertyChanged("ResultsNotificationFlag");
            }
        }

        /// <summary>
        /// Raises the AnyActiveBackGroundTaskToShow name so bindings re-read that property.
        /// </summary>
        public void NotifyOfBackGroundTaskChange()
        {
            RaisePropertyChanged(CAD3DProject.AnyActiveBackGroundTaskToShowProperty);
        }

        #region Progress logic

        /// <summary>
        /// Name, progress and information each notify only when the new value differs from the
        /// stored one.
        /// </summary>
        public string BackGroundTaskName
        {
            get => _backGroundTaskName;
            set
            {
                if (_backGroundTaskName != value)
                {
                    _backGroundTaskName = value;
                    RaisePropertyChanged(nameof(BackGroundTaskName));
                }
            }
        }

        public int BackGroundTaskProgress
        {
            get => _backGroundTaskProgress;
            set
            {
                if (_backGroundTaskProgress != value)
                {
                    _backGroundTaskProgress = value;
                    RaisePropertyChanged(nameof(BackGroundTaskProgress));
                }
            }
        }

        public string BackGroundTaskInformation
        {
            get => _backGroundTaskInformation;
            set
            {
                if (_backGroundTaskInformation != value)
                {
                    _backGroundTaskInformation = value;
                    RaisePropertyChanged(nameof(BackGroundTaskInformation));
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// A public delegate field rather than an event; TryInheritForAllDerivedNodes invokes it
        /// with the nodes whose grouping it updated.
        /// </summary>
        public GroupingChangedEventHandler NodeGroupingChanged;

        /// <summary>
        /// For each derived node still flagged to inherit, collects its parents and, stage by
        /// stage, gives it the group its parents agree on.
        /// </summary>
        protected void TryInheritForAllDerivedNodes()
        {
            var changedInheritNodes = new List<CAD3DNode>();

            foreach (var node in GeomGraph.Nodes)
            {
                if (node is DerivedGeometryNode dn 
                    && dn.ShouldInheritGroupInformation )
                {
                    if (dn.ParentOperation != null)
                    {
                        IEnumerable<CAD3DNode> parents = null;

                    // A DivideAllOperationNode maps each result UID back to a single source node;
                    // if the map, the entry or a CAD3DNode source is missing, parents stays null
                    // and the node is skipped.
                    if (dn.ParentOperation is DivideAllOperationNode dao)
                        {
                            if (dao.UIDToSourceGeometry != null
                                && dao.UIDToSourceGeometry.TryGetValue(
                                key: node.UID,
                                value: out var source)
                                && source.IGN is CAD3DNode sGN)
                            {
                                parents = new List<CAD3DNode>() { sGN };
                            }
                        }
                        else
                        {
                            parents = dn.ParentOperation.Parents.ToList();
                        }

                    if (parents != null)
                    {
                            foreach (var stage in Stages)
                            {
                            // Parents without a group for the stage are ignored; the others must
                            // all hold the same group (compared with !=).
                            bool isSameStageParent = true;
                                GroupModel sameStageGroup = null;
         
                                foreach (var parent in parents)
                                {
                                GroupModel groupToTest = parent.NodeGrouping[stage];
                                    
                                if (groupToTest != null)
                                    {
                                        if (sameStageGroup is null)
                                        {
                                            sameStageGroup = groupToTest;
                                        }
                                        else
                                        {
                                            if (sameStageGroup != groupToTest)
                                            {
                                                isSameStageParent = false;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Example: groups G1 and G1 give G1; G1 and none give G1; G1 and
                                // G2 leave the stage unchanged; no group on any parent writes null
                                // for the stage.
                                if (isSameStageParent)
                                {
                                dn.NodeGrouping.Update(stage, sameStageGroup);
                                    // Added once per stage that was written, so a node can appear
                                    // in the list several times.
                                    changedInheritNodes.Add(dn);
                                }
                            }
                        }
                    }
                }
            }

            if (changedInheritNodes.Any())
            {
                // Only GeometryNode instances are passed on; with no handler set nothing is
                // called.
                NodeGroupingChanged?.Invoke(changedInheritNodes.Where(n => n is GeometryNode)
                    .Cast<GeometryNode>());
            }
        }

        /// <summary>
        /// A new list each call, so callers can change it without touching the library.
        /// </summary>
        public virtual List<PropertyData> GetPropertyList()
        {
            return PropertyLibrary.ToList();
        }

        public CAD3DGraph GeomGraph {
            get => _geomGraph;
        }

        protected CAD3DGraph _geomGraph;

        /// <summary>
        /// ImportXYZRGB reads ps by position as graph, name, entity and a final string, passing
        /// null in the fourth argument; wrong types become null through as, and any other action
        /// name returns null.
        /// </summary>
        public override UndoableAction GetAppropriateAction(string actionName, params object[] ps)
        {
            if (actionName == ImportXYZRGBOp)
            {
                return new AddPrimitiveGeomAction(
                    ps[0] as CAD3DGraph,
                    ps[1] as string,
                    ps[2] as Entity,
                    null,
                    ps[3] as string);
            }

            return null;
        }

        public DefinedTextureModelsRepository Textures
        {
            get => _textures;
        }

        public NodeTextureMappingModelRepository NodeTextureModels
        {
            get => _nodeTextureModels;
        }

        protected DefinedTextureModelsRepository _textures = new DefinedTextureModelsRepository();
        protected NodeTextureMappingModelRepository _nodeTextureModels = new NodeTextureMappingModelRepository();

        #region ICAD3DProject

        /// <summary>
        /// Explicit interface members forward to the base project's values.
        /// </summary>
        string ICAD3DProject.Location => base.Location;

        string ICAD3DProject.Title => base.Title;

        Units ICAD3DProject.Units => base.Units;

        #endregion

        /// <summary>
        /// Texture files are carried from the old location to the new one after a save; the result
        /// flag and log text are returned together.
        /// </summary>
        public override (bool success_flag, string error_message) SavePostProcess(string oldLocation, string newLocation)
        {
            var res = TexturesSaveLoad.SaveTextureFiles(this, oldLocation, newLocation,
                out var log_str);

            return (res, log_str);
        }
        
        public abstract void SignalOverlayTableUpdates();
    }
}
