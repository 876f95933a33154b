/*
 * Backs a WPF tool window that edits a library of discrete fracture network sets. Each set is
 * wrapped in a DFNSetViewModel, kept by ID in _ID2SetVM and shown through the DFNSets collection.
 * The constructor deep-copies the incoming set models into view models, and UpdateDFNLibrary later
 * rebuilds DFNLibrary from the map, while _newDFNIDs, _rmDFNIDs and AnyDFNEdited record whether
 * anything changed. Relay commands add, delete, copy, preview and regenerate sets, and all of them
 * are disabled while the shared BackgroundWorkState reports work in progress. Events from every
 * set go through OnDFNSetPropertyChanged, which re-raises 3D view actions and keeps a snapshot in
 * _PrevActiveSet that CancelWork puts back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using CADModelSpace;

using DFN3DModel;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using DevExpress.Xpf.Core;

using LORRAVIA;

using Tooler;
using Tooler.Utils;

namespace DFN3D
{
  internal class DFN3DToolViewModel : PropertyChangedRaiser
  {
    #region Fields

    #region Tool Commmands
    /// <summary>
    /// Each command is created on the first read of its property and cached here, so bindings
    /// always get the same instance.
    /// </summary>
    private RelayCommand _AddNewDFNSetCmd;
    private RelayCommand _DeleteDFNSetCmd;
    private RelayCommand _CopyDFNSetCmd;
    private RelayCommand _PreviewDFNCmd;
    private RelayCommand _RegenerateDFNSetCmd;
    private RelayCommand _RegenerateDFNCmd;
    #endregion 

    /// <summary>
    /// Set by ShowOnlyUsedDFNSets and cleared by ShowAllDFNSets, which does nothing while this is
    /// false.
    /// </summary>
    private bool _showUsedDesignsOnly;
    /// <summary>
    /// Set by every event forwarded from a set, including section toggles and background-work
    /// notices, and never reset here; AnyDFNChanges reports it.
    /// </summary>
    private bool AnyDFNEdited;

    /// <summary>
    /// Holds either a DFNSetViewModel or a DFNViewModel, because the ActiveDFN setter rejects
    /// anything else.
    /// </summary>
    private object _ActiveDFN;
    private DFNSetViewModel _ActiveSet;
    /// <summary>
    /// Snapshot of the active set taken by PreCancelWork and restored by CancelWork.
    /// </summary>
    private DFNSetViewModel _PrevActiveSet;
    /// <summary>
    /// Backing fields for three mutually exclusive section-plane toggles.
    /// </summary>
    private bool _IsXYPlane, _IsYZPlane, _IsXZPlane;
    #endregion

    #region Private members
    /// <summary>
    /// The same instance is handed to every set view model, so background work started in any set
    /// disables this tool's commands through the Can checks.
    /// </summary>
    private BackgroundWorkState DoWorkState = new BackgroundWorkState(false);
    /// <summary>
    /// IDs of sets in use elsewhere. Such sets can't be deleted and are the only ones kept by
    /// ShowOnlyUsedDFNSets. The constructor replaces this set.
    /// </summary>
    private HashSet<string> _usedDFNIDs = new HashSet<string>();
    /// <summary>
    /// Change tracking for AnyDFNChanges. A set that is added and later deleted or replaced ends up
    /// in both sets.
    /// </summary>
    private HashSet<string> _newDFNIDs = new HashSet<string>();
    private HashSet<string> _rmDFNIDs = new HashSet<string>();

    /// <summary>
    /// Box given to newly added sets; the constructor overwrites it.
    /// </summary>
    private Point3D DefaultBoxMin = new Point3D(0, 0, 0);
    private Point3D DefaultBoxMax = new Point3D(10, 10, 10);

    #endregion
    #region Proprties
    public Project Proj { get; private set; }

    public Units Units { get; private set; }

    public Vector3D GlobalOffset { get; private set; }

    /// <summary>
    /// UpdateDFNLibrary points this at a new list, so callers should read it again after that call.
    /// </summary>
    public IList<DFNSetModel> DFNLibrary { get; private set; }

    public PropertyLibraryModel DFNPropertyLibrary { get; private set; }

    /// <summary>
    /// Bound copy of the property library items, refreshed by UpdateDFNProperties.
    /// </summary>
    public ObservableCollection<PropertyData> DFNPropertyData { get; private set; }

    public object ActiveDFN
    {
      get => _ActiveDFN;
      // A null value or any other type is ignored, so assigning null keeps the current selection.
      // On a change, ActiveSet follows through GetDFNSetFrom, which for a single DFN returns the
      // set that owns it.
      set
      {
        if (_ActiveDFN != value)
        {
          if (value is DFNSetViewModel || value is DFNViewModel)
          {
            _ActiveDFN = value;
            ActiveSet = GetDFNSetFrom(_ActiveDFN);
            RaisePropertyChanged("ActiveDFN");
          }
        }
      }
    }

    public DFNSetViewModel ActiveSet
    {
      get => _ActiveSet;
      private set
      {
        if (value != _ActiveSet)
        {
          _ActiveSet = value;
          RaisePropertyChanged("ActiveSet");
        }
      }
    }
    /// <summary>
    /// The visible sets. While only used sets are shown, this can be a subset of _ID2SetVM.
    /// </summary>
    public ObservableCollection<DFNSetViewModel> DFNSets { get; set; }

    public bool IsXYChecked
    {
      get => _IsXYPlane;
      // Turning one plane on turns the other two off. The nested setters stop recursing because
      // their value is then unchanged. Turning a plane off leaves the others alone.
      set
      {
        if (value != _IsXYPlane)
        {
          _IsXYPlane = value;
          if (_IsXYPlane)
          {
            IsXZChecked = false;
            IsYZChecked = false;
          }
          RaisePropertyChanged("IsXYChecked");
        }
      }
    }
    public bool IsYZChecked
    {
      get => _IsYZPlane;
      set
      {
        if (value != _IsYZPlane)
        {
          _IsYZPlane = value;
          if (_IsYZPlane)
          {
            IsXYChecked = false;
            IsXZChecked = false;
          }
          RaisePropertyChanged("IsYZChecked");
        }
      }
    }
    public bool IsXZChecked
    {
      get => _IsXZPlane;
      set
      {
        if (value != _IsXZPlane)
        {
          _IsXZPlane = value;
          if (_IsXZPlane)
          {
            IsXYChecked = false;
            IsYZChecked = false;
          }
          RaisePropertyChanged("IsXZChecked");
        }
      }
    }

    /// <summary>
    /// Tracks set names by set ID so that new and copied sets get unique names.
    /// </summary>
    private NameUtility _DFNSetNames { get; set; }

    /// <summary>
    /// Every set view model by ID, including sets hidden by ShowOnlyUsedDFNSets. Deletion and Paste
    /// remove entries.
    /// </summary>
    private IDictionary<string, DFNSetViewModel> _ID2SetVM { get; set; }
    #endregion
    /// <summary>
    /// Resolves the owning set from the map: a DFNViewModel through its DFNID, and a set through
    /// its own ID. It returns null for null, for other types and for unknown IDs. For a set it
    /// returns the registered instance, which is not necessarily the one passed in.
    /// </summary>
    public DFNSetViewModel GetDFNSetFrom(object obj)
    {
      if (obj is DFNViewModel)
      {
        string dfn_id = (obj as DFNViewModel).DFNID;
        if (_ID2SetVM.ContainsKey(dfn_id))
        {
          return _ID2SetVM[dfn_id];
        }
      }
      else if (obj is DFNSetViewModel)
      {
        string dfnset_id = (obj as DFNSetViewModel).ID;
        if (_ID2SetVM.ContainsKey(dfnset_id))
        {
          return _ID2SetVM[dfnset_id];
        }
      }

      return null;
    }

    #region Constructor
    public DFN3DToolViewModel(Project proj, Vector3D globalOffset, IReadOnlyList<PropertyData> jprops, IList<DFNSetModel> dfns, IList<string> usedDFNIDs, string selected_dfn_id, Point3D bmin, Point3D bmax)
    {
      Proj = proj;
      Units = proj.Units;
      GlobalOffset = globalOffset;
      DFNLibrary = dfns;
      DFNPropertyLibrary = new PropertyLibraryModel(jprops);
      _ID2SetVM = new Dictionary<string, DFNSetViewModel>(DFNLibrary.Count);
      _usedDFNIDs = new HashSet<string>(usedDFNIDs);

      // If either corner is null, both defaults are used, so a given corner is never paired with a
      // default one.
      DefaultBoxMin = (bmin == null || bmax == null) ? new Point3D(0, 0, 0) : bmin;
      DefaultBoxMax = (bmin == null || bmax == null) ? new Point3D(10, 10, 10) : bmax;
      // Runs last because it reads DFNLibrary, DFNPropertyLibrary and _ID2SetVM, which are set
      // above.
      Initialize(selected_dfn_id);
    }
    #endregion

    #region Custom methods

    /// <summary>
    /// Clones the active set so that CancelWork can put it back. OnDFNSetPropertyChanged calls this
    /// whenever a set has no pending changes and no error, so the snapshot is the last applied
    /// valid state.
    /// </summary>
    public void PreCancelWork()
    {
      if (_ActiveSet != null)
      {
        _PrevActiveSet = new DFNSetViewModel(_ActiveSet, true);
      }
    }

    /// <summary>
    /// Calls Cleanup on every registered set view model, hidden ones included, then empties the
    /// map. DFNSets itself is left as it is.
    /// </summary>
    public void CleanUp()
    {
      if (_ID2SetVM == null)
        return;

      foreach (DFNSetViewModel dsetvm in _ID2SetVM.Values)
      {
        dsetvm?.Cleanup();
      }
      _ID2SetVM.Clear();
    }
    #endregion

    #region Commands

    #region AddNewDFNCmd
    public RelayCommand AddNewDFNSetCmd
    {
      get
      {
        if (_AddNewDFNSetCmd == null)
        {
          _AddNewDFNSetCmd = new RelayCommand(
              p => OnAddNewDFNSetCmd(p), p => CanAddNewDFNSetCmd(p));
        }
        return _AddNewDFNSetCmd;
      }
    }

    bool CanAddNewDFNSetCmd(object parameter)
    {
      return !DoWorkState.InProgress;
    }

    /// <summary>
    /// Needs at least one property, because the new set takes the first property's ID and colour
    /// along with the default box. The name goes through Namer.TryGetUniqueName and then
    /// AddOrMakeUniqueName, which also records it under the new set's ID for later uniqueness
    /// checks.
    /// </summary>
    void OnAddNewDFNSetCmd(object parameter)
    {
      // Add default DFN
      var pProps = DFNPropertyLibrary.Items;
      if (!pProps.Any())
        return;

      PropertyData pData = pProps.First();
      Color defaultColor = ColourManagement.ConvertColour(pData.Colour);
      DFNSetModel model = new DFNSetModel("DFN", pData.ID, defaultColor, DefaultBoxMin, DefaultBoxMax);

      string uniqueDFNSetName = Namer.TryGetUniqueName(_DFNSetNames, model.Name);
      uniqueDFNSetName = _DFNSetNames.AddOrMakeUniqueName(model.ID, uniqueDFNSetName);
      model.Name = uniqueDFNSetName;

      DFNSetViewModel setVM = new DFNSetViewModel(Proj, GlobalOffset, DFNPropertyLibrary, model, DoWorkState);
      setVM.PropertyChangedExtended += OnDFNSetPropertyChanged;
      _ID2SetVM[model.ID] = setVM;
      DFNSets.Add(setVM);
      // The new set is last in DFNSets, so it becomes the selection; ActiveSet is then resolved
      // again from the map.
      ActiveDFN = DFNSets.Any() ? DFNSets.Last() : null;
      ActiveSet = GetDFNSetFrom(_ActiveDFN);
      _newDFNIDs.Add(model.ID);
    }
    #endregion

    #region DeleteDFNCmd
    public RelayCommand DeleteDFNSetCmd
    {
      get
      {
        if (_DeleteDFNSetCmd == null)
        {
          _DeleteDFNSetCmd = new RelayCommand(
              p => OnDeleteDFNSetCmd(p), p => CanDeleteDFNSetCmd(p));
        }
        return _DeleteDFNSetCmd;
      }
    }

    bool CanDeleteDFNSetCmd(object parameter)
    {
      return !DoWorkState.InProgress;
    }

    void OnDeleteDFNSetCmd(object parameter)
    {
      string errmsg;
      if (!DeleteDFNSet(out errmsg))
      {
        DXMessageBox.Show(errmsg, "Delete Set", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Returns false with a message when only one set remains or the active set is in use. Returns
    /// true without deleting anything when no set is active. A false return with an empty message
    /// means the active set was missing from the map or the list.
    /// </summary>
    private bool DeleteDFNSet(out string errmsg)
    {
      errmsg = "";
      if (DFNSets.Count() == 1)
      {
        errmsg = "Can not delete " + DFNSets.First().Name + "." +
            System.Environment.NewLine + "There must be at least one discrete fracture network (DFN) defined.";
        return false;
      }

      if (_ActiveSet == null)
        return true;

      if (_usedDFNIDs.Contains(_ActiveSet.ID))
      {
        errmsg = "Can not delete " + _ActiveSet.Name + "." +
            System.Environment.NewLine + "The DFN is in use, it can not be deleted at the moment.";
        return false;
      }

      string UID = _ActiveSet.ID;

      if (_ID2SetVM.ContainsKey(UID))
      {
        DFNSetViewModel dcvm = _ID2SetVM[UID];
        int selIdx = DFNSets.IndexOf(dcvm);
        if (selIdx == -1)
          return false;

        // Delete DFN
        dcvm.PropertyChangedExtended -= OnDFNSetPropertyChanged;
        dcvm.HasChangesPending = false;
        DFNSets.Remove(dcvm);
        _rmDFNIDs.Add(UID);

        // Selects the set that moved into the old index, otherwise the one before it. Example:
        // deleting index 2 of 3 leaves 2 sets, so index 2 is out of range and index 1, the new
        // last set, is chosen. Deleting index 0 of 3 selects the set formerly at index 1.
        int nextselIdx = System.Math.Max(selIdx - 1, 0);
        ActiveDFN = (selIdx < DFNSets.Count()) ? DFNSets[selIdx]
            : (nextselIdx < DFNSets.Count()) ? DFNSets[nextselIdx] : null;
        _ID2SetVM.Remove(UID);
        return true;
      }
      return false;
    }

    #endregion

    #region Copy
    public RelayCommand CopyDFNSetCmd
    {
      get
      {
        if (_CopyDFNSetCmd == null)
        {
          _CopyDFNSetCmd = new RelayCommand(
              p => OnCopyDFNSetCmd(p), p => CanCopyDFNSetCmd(p));
        }
        return _CopyDFNSetCmd;
      }
    }

    bool CanCopyDFNSetCmd(object parameter)
    {
      // Copying is blocked while the active set has errors or unapplied changes, so the clone
      // reflects its applied state.
      return !DoWorkState.InProgress && ActiveSet != null && !ActiveSet.HasError && !ActiveSet.HasChangesPending;
    }

    void OnCopyDFNSetCmd(object parameter)
    {
      if (ActiveDFN == null)
      {
        DXMessageBox.Show("Please select a DFN from which to copy.", "Copy",
            MessageBoxButton.OK, MessageBoxImage.Information);
        return;
      }

      CopyDFNSet();
    }

    /// <summary>
    /// Swaps the set with setVM's ID for a fresh view model built only from the model's name,
    /// default property, colour and box. Nothing happens if both IDs match or if setVM's ID isn't
    /// registered. The replacement keeps the old displayed name and list index, and the old ID is
    /// recorded as removed while the new view model's ID is recorded as added.
    /// </summary>
    public void Paste(DFNSetModel model, DFNSetViewModel setVM)
    {
      if (setVM.ID == model.ID)
        return;

      if (!_ID2SetVM.ContainsKey(setVM.ID))
        return;

      /*  This defines some difficulties because plugin wrappers are tied to the ID
       *  To overcome this we deep copy the set VM (model) again and replace elsewhere.
       */

      _ = setVM.ID;

      _rmDFNIDs.Add(setVM.ID);

      var oldSetVM = _ID2SetVM[setVM.ID];
      int selIdx = DFNSets.IndexOf(oldSetVM);

      _ID2SetVM.Remove(setVM.ID);

      // New Set Model
      DFNSetModel setm = new DFNSetModel(
          model.Name, model.DefaultPropertyID, model.DefaultPropertyColor, model.BoxMin, model.BoxMax);

      setVM.PropertyChangedExtended -= OnDFNSetPropertyChanged;
      string chkName = setVM.Name;
      setVM = new DFNSetViewModel(Proj, GlobalOffset, DFNPropertyLibrary, setm, DoWorkState);
      setVM.Name = chkName;
      _ID2SetVM[setVM.ID] = setVM;
      DFNSets[selIdx] = setVM;
      _newDFNIDs.Add(setVM.ID);
      setVM.PropertyChangedExtended += OnDFNSetPropertyChanged;
    }

    /// <summary>
    /// Clones the active set, names it from the active name plus " Copy" made unique, then
    /// registers it under newSet.ID, tracks it as new, subscribes to its events and selects it.
    /// </summary>
    private void CopyDFNSet()
    {
      if (_ActiveSet == null)
        return;

      // CLONE
      DFNSetViewModel newSet = new DFNSetViewModel(_ActiveSet, false);

      // Set a unique and easy to read name
      string uniqueName = Namer.TryGetUniqueName(_DFNSetNames, newSet.Name + " Copy");
      uniqueName = _DFNSetNames.AddOrMakeUniqueName(newSet.ID, uniqueName);
      newSet.Name = uniqueName;

      _ID2SetVM[newSet.ID] = newSet;
      _newDFNIDs.Add(newSet.ID);
      newSet.PropertyChangedExtended += OnDFNSetPropertyChanged;

      DFNSets.Add(newSet);
      ActiveDFN = DFNSets.Any() ? DFNSets.Last() : null;
    }
    #endregion

    /// <summary>
    /// Removes from DFNSets every set whose ID isn't in _usedDFNIDs. The sets stay in _ID2SetVM, so
    /// ShowAllDFNSets can bring them back and UpdateDFNLibrary still includes them.
    /// </summary>
    public void ShowOnlyUsedDFNSets()
    {
      foreach (KeyValuePair<string, DFNSetViewModel> kv in _ID2SetVM)
      {
        if (!_usedDFNIDs.Contains(kv.Key))
        {
          DFNSets.Remove(kv.Value);
        }
      }
      _showUsedDesignsOnly = true;
    }

    public void ShowAllDFNSets()
    {
      if (!_showUsedDesignsOnly)
        return;

      // Re-added sets go to the end of DFNSets, so their original order is not restored. The flag
      // check above and the membership check below prevent adding them twice.
      foreach (KeyValuePair<string, DFNSetViewModel> kv in _ID2SetVM)
      {
        if (!_usedDFNIDs.Contains(kv.Key) && !DFNSets.Contains(kv.Value))
        {
          DFNSets.Add(kv.Value);
        }
      }
      _showUsedDesignsOnly = false;
    }

    /// <summary>
    /// True once any set was added, deleted or replaced, or once any set event has arrived.
    /// </summary>
    public bool AnyDFNChanges()
    {
      return _newDFNIDs.Any() || _rmDFNIDs.Any() || AnyDFNEdited;
    }

    /// <summary>
    /// Rebuilds DFNLibrary as deep copies of every registered set, hidden ones included, in the
    /// map's enumeration order rather than the order of DFNSets. A set qualifies for an extra step
    /// when its properties changed but its geometry did not, it holds a cross-jointed DFN, and it
    /// already exists in the library. Such a set is first given the stored model through
    /// SetCrossJointsImpliedGeometryChanged.
    /// </summary>
    public void UpdateDFNLibrary()
    {
      List<DFNSetModel> setModels = new List<DFNSetModel>();
      foreach (KeyValuePair<string, DFNSetViewModel> kv in _ID2SetVM)
      {
        var dsetvm = kv.Value;
        if (dsetvm != null)
        {
          if (!dsetvm.HasGeometryChanged && dsetvm.HasPropertyChanged)
          {
            var cjs = dsetvm.DFNItems.Any(d => d is CrossJointedDFNViewModel);
            var hasCJSetModel = DFNLibrary.Any(dsetm => dsetm.ID == dsetvm.ID);
            if (cjs && hasCJSetModel)
            {
              var dsetmodel = DFNLibrary.First(dset => dset.ID == dsetvm.ID);
              dsetvm.SetCrossJointsImpliedGeometryChanged(dsetmodel);
            }
          }

          var mod = new DFNSetModel(dsetvm.DFNSet, true);
          setModels.Add(mod);
        }
      }
      // The old list is emptied before the property is pointed at the new one, so anyone holding
      // the old reference sees an empty list.
      DFNLibrary.Clear();
      DFNLibrary = setModels;
    }

    public void SetDFNPropertyLibrary(IReadOnlyList<PropertyData> p)
    {
      DFNPropertyLibrary.Replace(p);
      UpdateDFNProperties();
    }

    /// <summary>
    /// Refreshes the bound property list, which is left empty when the library has no items. It
    /// then updates the active DFN's property, then every imported DFN in the visible sets. Other
    /// DFN kinds in those sets are not touched here.
    /// </summary>
    public void UpdateDFNProperties()
    {
      IReadOnlyList<PropertyData> propLib = DFNPropertyLibrary.Items;
      if (propLib == null || !propLib.Any())
      {
        propLib = new List<PropertyData>();
      }
      // Update the Main viewModel collection
      DFNPropertyData.Clear();
      DFNPropertyData.AddRange(propLib);

      // Apply the changes to sets
      DFNViewModel dfnvm = ActiveDFN as DFNViewModel;
      if (dfnvm != null)
      {
        dfnvm.UpdateDFNProperty();
      }

      foreach (var dsetvm in DFNSets)
      {
        if (dsetvm != null && dsetvm.DFNItems != null)
        {
          bool anyImported = dsetvm.DFNItems.ToList().Any(d => d is ImportDFNViewModel);
          if (anyImported)
          {
            foreach (var dfnvm1 in dsetvm.DFNItems)
            {
              if (dfnvm1 is ImportDFNViewModel impvm)
              {
                impvm.UpdateDFNProperty();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Looks up any registered set, visible or not. A null map or an unknown ID yields false with a
    /// null result.
    /// </summary>
    public bool TryGetDFN(string UID, out DFNSetViewModel dcvm)
    {
      if (_ID2SetVM != null && _ID2SetVM.ContainsKey(UID))
      {
        dcvm = _ID2SetVM[UID];
        return true;
      }

      dcvm = null;
      return false;
    }

    public RelayCommand PreviewDFNCmd
    {
      get
      {
        if (_PreviewDFNCmd == null)
        {
          _PreviewDFNCmd = new RelayCommand(
              p => OnPreviewDFNCmd(p), p => CanPreviewDFNCmd(p));
        }
        return _PreviewDFNCmd;
      }
    }

    bool CanPreviewDFNCmd(object parameter)
    {
      // Preview is offered only for an error-free active set that still has changes pending.
      return !DoWorkState.InProgress && ActiveSet != null && ActiveSet.HasChangesPending && !ActiveSet.HasError;
    }

    void OnPreviewDFNCmd(object parameter)
    {
      ActiveSet.DoPendingChanges();
      // Raising a change for PreviewDFNCmd makes bindings read the command property again after
      // the changes are applied.
      RaisePropertyChanged("PreviewDFNCmd");
    }

    internal bool IsWorkInProgress { get { return DoWorkState.InProgress; } }

    #region Randomize DFN
    public RelayCommand RegenerateDFNSetCmd
    {
      get
      {
        if (_RegenerateDFNSetCmd == null)
        {
          _RegenerateDFNSetCmd = new RelayCommand(
              p => OnRandomizeSetCmd(p), p => CanRandomizeSetCmd(p));
        }
        return _RegenerateDFNSetCmd;
      }
    }

    bool CanRandomizeSetCmd(object parameter)
    {
      // Requires an idle state, a ready active set and at least one item implementing
      // IStochasticDFNVM.
      bool canRandomizeSet = !DoWorkState.InProgress && ActiveSet != null && ActiveSet.IsSetReady;

      if (!canRandomizeSet)
        return false;

      bool any_stochaDFN = ActiveSet.DFNItems.Any(d => d is IStochasticDFNVM);
      return any_stochaDFN;
    }

    void OnRandomizeSetCmd(object parameter)
    {
      var activeSet = ActiveSet;
      if (activeSet == null)
        return;

      // Automatically executes PreviewDFNCmd
      activeSet.RegenerateStochasticDFN();

      // Just in case preview button is disabled for some reason.
      OnPreviewDFNCmd(null);
    }
    #endregion

    #region Randomize DFN
    /// <summary>
    /// Icon URIs, resolved once in Initialize.
    /// </summary>
    public string BoundingBoxSVG { get; private set; }
    public string XYClippingPlaneSVG { get; private set; }
    public string XZClippingPlaneSVG { get; private set; }
    public string YZClippingPlaneSVG { get; private set; }
    public string RandomizeDFNSVG { get; private set; }
    public string RandomizeSetSVG { get; private set; }


    public RelayCommand RegenerateDFNCmd
    {
      get
      {
        if (_RegenerateDFNCmd == null)
        {
          _RegenerateDFNCmd = new RelayCommand(
              p => OnRandomizeDFNCmd(p), p => CanRandomizeDFNCmd(p));
        }
        return _RegenerateDFNCmd;
      }
    }

    bool CanRandomizeDFNCmd(object parameter)
    {
      // Only a selected single StochasticDFNViewModel in an error-free set can be regenerated.
      return !DoWorkState.InProgress && ActiveSet != null && !ActiveSet.HasError && ActiveDFN != null && ActiveDFN is StochasticDFNViewModel;
    }

    void OnRandomizeDFNCmd(object parameter)
    {
      if (!(ActiveDFN is StochasticDFNViewModel stochdfn))
        return;

      // Automatically executes PreviewDFNCmd
      stochdfn.RegenerateCmd.Execute(parameter);

      // Just in case preview button is disabled for some reason.
      OnPreviewDFNCmd(null);
    }
    #endregion
    #endregion

    /// <summary>
    /// Central handler for events from every set. Names are matched with Contains, so any property
    /// name containing a token takes that branch. Section toggles and background-work notices are
    /// forwarded and end the handling early. All other events then refresh or clear the 3D view and
    /// may request a zoom fit.
    /// </summary>
    private void OnDFNSetPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
    {
      AnyDFNEdited = true;

      if (e.PropertyName.Contains("AddXYSectionCmd"))
      {
        RaisePropertyChanged(View3DViewModel.ActionType.XYSECTION.GetDescription(), IsXYChecked);
        return;
      }

      if (e.PropertyName.Contains("AddYZSectionCmd"))
      {
        RaisePropertyChanged(View3DViewModel.ActionType.YZSECTION.GetDescription(), IsYZChecked);
        return;
      }

      if (e.PropertyName.Contains("AddXZSectionCmd"))
      {
        RaisePropertyChanged(View3DViewModel.ActionType.XZSECTION.GetDescription(), IsXZChecked);
        return;
      }


      if (e.PropertyName.Contains(View3DViewModel.ActionType.DOBACKGROUNDWORK.GetDescription()))
      {
        RaisePropertyChanged(View3DViewModel.ActionType.DOBACKGROUNDWORK.GetDescription(), e.NewValue);
        return;
      }


      // Update properties based on what is avilabale
      if (e.PropertyName.Contains("ImportDFNCmd"))
      {
        UpdateDFNProperties();
      }

      // Automatically select new DFN if one is added
      if (e.PropertyName.Contains("ImportDFNCmd") ||
          e.PropertyName.Contains("AddParallelDFNCmd") ||
          e.PropertyName.Contains("AddCrossJointedDFNCmd") ||
          e.PropertyName.Contains("AddBaecherDFNCmd") ||
          e.PropertyName.Contains("DuplicateDFN"))
      {
        // Newly added or duplicated DFNs are last in the active set, so the last item is selected.
        ActiveDFN = ActiveSet?.DFNItems?.Last();
      }

      // Notify work cancelation so that plugin data can be updated
      if (e.PropertyName.Contains("NotifyWorkCancel"))
      {
        // Restores _PrevActiveSet, which replaces the current set object before the view refresh
        // below.
        CancelWork();
      }

      // Reads ActiveSet without a null check, so a set is expected to be active whenever set
      // events arrive. Only a state with no pending changes and no error refreshes the cancel
      // snapshot.
      if (!ActiveSet.HasChangesPending)
      {
        if (!ActiveSet.HasError)
          PreCancelWork();
        RaisePropertyChanged(View3DViewModel.ActionType.REFRESH3DVIEW.GetDescription(), sender);
      }
      else
      {
        RaisePropertyChanged(View3DViewModel.ActionType.CLEARVIEW.GetDescription(), sender);
      }

      // Edits to the box bounds and imports change the extents, so the view is asked to zoom to
      // fit.
      if (e.PropertyName.Contains("Xmin") ||
          e.PropertyName.Contains("Xmax") ||
          e.PropertyName.Contains("Ymin") ||
          e.PropertyName.Contains("Ymax") ||
          e.PropertyName.Contains("Zmin") ||
          e.PropertyName.Contains("Zmax") ||
          e.PropertyName.Contains("ImportDFNCmd"))
      {
        RaisePropertyChanged(View3DViewModel.ActionType.ZOOMFIT.GetDescription(), sender);
      }
    }

    public void CancelActiveSectionView()
    {

      // Returns early when no plane is on. Otherwise clearing all three raises a change only for
      // the plane that was set.
      if (!IsXYChecked && !IsYZChecked && !IsXZChecked)
        return;

      IsXYChecked = false;
      IsYZChecked = false;
      IsXZChecked = false;
    }

    /// <summary>
    /// Puts the snapshot back in place of the current set with the same ID. For items that still
    /// exist, the name, end condition, open-at flags and properties are copied from the current set
    /// onto the snapshot, so those edits survive while everything else returns to the snapshot.
    /// Nothing happens without a snapshot or when its set is gone from DFNSets.
    /// </summary>
    public void CancelWork()
    {
      if (_PrevActiveSet == null)
        return;

      DFNSetViewModel setVM = DFNSets.FirstOrDefault(dset => dset.ID == _PrevActiveSet.ID);
      if (setVM == null)
        return;

      _PrevActiveSet.Name = setVM.Name; // jsut in case it changed
      // Reset those which are still there
      foreach (DFNViewModel dfnvm in _PrevActiveSet.DFNItems)
      {
        DFNViewModel dfnvmPrev = setVM.DFNItems.FirstOrDefault(dfn => dfn.ID == dfnvm.ID);
        if (dfnvmPrev == null)
          continue;

        // Set only info
        dfnvm.Name = dfnvmPrev.Name;
        dfnvm.EndCondition = dfnvmPrev.EndCondition;
        dfnvm.OpenAtExcavationContact = dfnvmPrev.OpenAtExcavationContact;
        dfnvm.OpenAtExternalContact = dfnvmPrev.OpenAtExternalContact;
        dfnvm.OpenAtMaterialContact = dfnvmPrev.OpenAtMaterialContact;
        dfnvm.OpenAtSurfaceContact = dfnvmPrev.OpenAtSurfaceContact;
        // When both sides are cross-jointed, their three properties are copied instead of
        // DFNProperty. When only one side is cross-jointed, DFNProperty is copied.
        if (dfnvm is CrossJointedDFNViewModel crossJointedDFNViewModel)
        {
          if (dfnvmPrev is CrossJointedDFNViewModel vm)
          {
            crossJointedDFNViewModel.BeddingProperty = vm.BeddingProperty;
            crossJointedDFNViewModel.CrossJoint1Property = vm.CrossJoint1Property;
            crossJointedDFNViewModel.CrossJoint2Property = vm.CrossJoint2Property;
            continue;
          }
        }

        dfnvm.DFNProperty = dfnvmPrev.DFNProperty;
      }

      // Update with this clone
      _PrevActiveSet.PropertyChangedExtended += OnDFNSetPropertyChanged;
      // The snapshot becomes the live set: it is registered in the map, placed at the old set's
      // index and selected. Selecting it also moves ActiveSet to it through the map.
      _ID2SetVM[_PrevActiveSet.ID] = _PrevActiveSet;
      int setIdx = -1;
      if (DFNSets.Contains(setVM))
      {
        setIdx = DFNSets.FindIndex(d => d.ID == _PrevActiveSet.ID);
        DFNSets[setIdx] = _PrevActiveSet;
      }
      else
      {
        setIdx = DFNSets.Count();
        DFNSets.Add(_PrevActiveSet);
      }

      ActiveDFN = DFNSets[setIdx];
      // Listeners are told once the restored set is in place.
      OnCancelBackgroundWorkDone?.Invoke(this, new System.EventArgs());
    }

    internal event System.EventHandler OnCancelBackgroundWorkDone;

    /// <summary>
    /// Runs once from the constructor. Each library set is deep-copied with its geometry material
    /// names cleared, then wrapped in a view model that shares DoWorkState. The view model is
    /// registered by ID and its name is recorded for uniqueness.
    /// </summary>
    private void Initialize(string selected_dfn_id)
    {
      // Initialize svg icons for 3D view managing
      BoundingBoxSVG = AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "cube.svg");
      XYClippingPlaneSVG = AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "xy_pln.svg");
      XZClippingPlaneSVG = AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "xz_pln.svg");
      YZClippingPlaneSVG = AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "yz_pln.svg");
      RandomizeDFNSVG = AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "randomise_selected.svg");
      RandomizeSetSVG = AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "randomise_set.svg");

      // Property data - update binding
      DFNPropertyData = new ObservableCollection<PropertyData>(DFNPropertyLibrary.Items);

      // To create unique set names
      _DFNSetNames = new NameUtility();

      // Create set view models
      List<DFNSetViewModel> setVMList = new List<DFNSetViewModel>(DFNLibrary.Count);
      foreach (DFNSetModel setm in DFNLibrary)
      {
        // DeepCopy - so we can play with it safely ...
        DFNSetModel modSetm = new DFNSetModel(setm, true);

        // Remove material names from previous uses
        foreach (DFNModel dfnm in modSetm.DFNItems)
        {
          foreach (Entity geom in dfnm.Geometry)
          {
            geom.MaterialName = "";
          }
        }

        DFNSetViewModel setVM = new DFNSetViewModel(Proj, GlobalOffset, DFNPropertyLibrary, modSetm, DoWorkState);
        setVM.PropertyChangedExtended += OnDFNSetPropertyChanged;

        _ID2SetVM[modSetm.ID] = setVM;
        setVMList.Add(setVM);
        _DFNSetNames.Add(modSetm.ID, setVM.Name);
      }

      // Create collection
      DFNSets = new ObservableCollection<DFNSetViewModel>(setVMList);
      var dfnIDs = DFNLibrary.Select(d => d.ID).ToHashSet();
      // Selects the set whose ID matches selected_dfn_id, otherwise the first set, otherwise null.
      // The fields are set directly, so no change notifications are raised during construction.
      _ActiveDFN = (dfnIDs.Contains(selected_dfn_id)) ? DFNSets.First(dvm => dvm.ID == selected_dfn_id) :
          DFNSets.Any() ? DFNSets.First() : null;
      _ActiveSet = GetDFNSetFrom(_ActiveDFN);

      // Takes the first cancel snapshot so that CancelWork has a state to return to.
      PreCancelWork();
    }
  }
}
