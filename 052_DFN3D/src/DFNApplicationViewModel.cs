/*
 * Holds the state of a dialog that places a DFN set into a staged project: which set is chosen,
 * the install and remove stages, and one placement point kept in two frames. The global (Lg)
 * coordinates are always the local (Sm) coordinates plus GlobalOffset. Each Lg setter moves Sm by
 * the same amount. The constructor, SelectedDFN and InitializePlacementPoint reset both frames
 * from box corners. The caller reads the result from DFNToUse, which is built per DFN ID and
 * cached so that edits survive switching between sets, and from the two change flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using LORRAVIA;

using DFN3DModel;

using devDept.Geometry;

namespace DFN3D
{
    /// <summary>
    /// ViewModel for DFN Application
    /// </summary>
    internal class DFNApplicationViewModel : PropertyChangedRaiser
    {
        #region Fields
        
        /// <summary>
        /// Supplies the stage list and the stage ordering used to build RemoveStages.
        /// </summary>
        private IStagedProject _Project;

        /// <summary>
        /// Holds one DFNSetModel per DFN ID, built on first selection, so switching back to a set
        /// returns the same working model.
        /// </summary>
        private Dictionary<string, DFNSetModel> _DFNID2DFNToUse
            = new Dictionary<string, DFNSetModel>();

        private DFNSetModel _SelectedDFN;

        /// <summary>
        /// Local-frame corner from the settings, combined with each selected set's BoxMin to seed
        /// the placement point.
        /// </summary>
        private Point3D _InitBoxMin;

        /// <summary>
        /// Chooses which notification the Lg setters raise: their own name while set, "Location"
        /// otherwise.
        /// </summary>
        private bool _prevent_update;

        private bool _IsPreview;

        /// <summary>
        /// Backing fields for the global-frame coordinates; they hold the Sm values plus
        /// GlobalOffset.
        /// </summary>
        private double _XLg;

        private double _YLg;

        private double _ZLg;
        #endregion


        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DFNApplicationViewModel(IStagedProject proj, 
            Vector3D globalOffset,
            IList<DFNSetModel> dfns,
            DFNApplicationSettings settings)
        {
            _Project = proj;
                        
            //Lg Coords offset
            this.GlobalOffset = globalOffset;
            // Starting values only; InitializePlacementPoint at the end of the constructor
            // overwrites them.
            _XLg = this.GlobalOffset.X;
            _YLg = this.GlobalOffset.Y;
            _ZLg = this.GlobalOffset.Z;

            // Must be set before SelectedDFN, because the SelectedDFN setter calls
            // InitializePlacementPoint, which reads _InitBoxMin.
            _InitBoxMin = settings.LocationSmCoords.Clone() as Point3D;

            DFNSets = new ObservableCollection<DFNSetModel>(dfns);
            SelectedDFN = settings.DFN;
            // Replaces the cache entry the SelectedDFN setter just made for the same ID, so the
            // initial set starts with the model built here.
            this.DFNToUse = new DFNSetModel(settings.DFN, true);
            _DFNID2DFNToUse[settings.DFN.ID] = this.DFNToUse;

            //Top level structure
            var s1 = new ObservableCollection<Stage>(_Project.Stages.ToList());
            // Install stages are exposed read-only, while RemoveStages is rebuilt in place by
            // UpdateRemoveStages.
            InstallStages = new ReadOnlyObservableCollection<Stage>(s1);

            RemoveStages = new ObservableCollection<Stage>();
            // Fills the removal list from the settings install stage, or from the first stage when
            // none is set; First needs at least one project stage, or it throws.
            UpdateRemoveStages(settings.InstallStage ?? InstallStages.First());

            SelectedInstallStage = settings.InstallStage;
            SelectedRemoveStage = settings.RemoveStage;


            // Recomputes both frames once more, now that every field it reads has been assigned.
            InitializePlacementPoint();
        }

        #endregion


        #region Properties

        public DFNSetModel SelectedDFN
        {
            get { return _SelectedDFN; }
            set
            {
                // Null or the same instance is ignored, so the placement point is reset only on a
                // real change of set.
                if (value != _SelectedDFN &&
                    value != null)
                {
                    var s = value;
                    _SelectedDFN = s;
                    // Builds the working model the first time an ID is seen; later selections
                    // reuse the cached one.
                    if(_DFNID2DFNToUse.ContainsKey(s.ID) == false)
                    {
                        var t = new DFNSetModel(s, true);
                        _DFNID2DFNToUse[s.ID] = t;
                    }
                    this.DFNToUse = _DFNID2DFNToUse[s.ID];

                    // InitializePlacementPoint writes the backing fields directly, so the three Lg
                    // notifications are raised here by hand.
                    _prevent_update = true;
                    InitializePlacementPoint();

                    RaisePropertyChanged("XLg");
                    RaisePropertyChanged("YLg");
                    RaisePropertyChanged("ZLg");
                    _prevent_update = false;

                    RaisePropertyChanged("SelectedDFN");
                }
            }
        }

        public DFNSetModel DFNToUse { get; private set; }

        /// <summary>
        /// Local offset 
        /// </summary>
        public Vector3D GlobalOffset { get; private set; }

        public double XLg
        {
            get { return _XLg; }
            set //Global coords. 
            {
                if(value != _XLg)
                {
                    // Shifts the local value by the same delta: with _XLg 100 and XSm 10, setting
                    // 105 gives a diff of 5 and XSm 15.
                    var diff = value - _XLg;

                    _XLg = value;
                    XSm += diff;

                    // Raises "XLg" during a bulk update; otherwise raises "Location" and leaves
                    // "XLg" unannounced.
                    if (_prevent_update)
                    {
                        RaisePropertyChanged("XLg");
                    }
                    else
                    {
                        RaisePropertyChanged("Location");
                    }
                }
            }
        }

        public double YLg
        {
            get { return _YLg; }
            set
            {
                if (value != _YLg)
                {
                    var diff = value - _YLg;

                    _YLg = value;
                    YSm += diff;

                    if (_prevent_update)
                    {
                        RaisePropertyChanged("YLg");
                    }
                    else
                    {
                        RaisePropertyChanged("Location");
                    }
                }
            }
        }

        public double ZLg
        {
            get { return _ZLg; }
            set
            {
                if (value != _ZLg)
                {
                    var diff = value - _ZLg;

                    _ZLg = value;
                    ZSm += diff;

                    if (_prevent_update)
                    {
                        RaisePropertyChanged("ZLg");
                    }
                    else
                    {
                        RaisePropertyChanged("Location");
                    }
                }
            }
        }


        public Stage SelectedInstallStage { get; set; }

        public Stage SelectedRemoveStage { get; set; }

        public bool IsPreview 
        {
            get { return _IsPreview; }
            set
            {
                if(value != _IsPreview)
                {
                    _IsPreview = value;
                    RaisePropertyChanged("IsPreview");
                }
            }
        }

        public ObservableCollection<DFNSetModel> DFNSets { get; private set; }

        public ReadOnlyObservableCollection<Stage> InstallStages { get; private set; }
        public ObservableCollection<Stage> RemoveStages { get; private set; }

        public double XSm { get; private set; }
        public double YSm { get; private set; }
        public double ZSm { get; private set; }

        public bool IsGeometryChanged { get; private set; }
        public bool IsDataOnlyChanged { get; private set; }

        #endregion


        #region Methods
        /// <summary>
        /// Lists, as removal choices, each project stage for which lessThanOrEqual(stage,
        /// install_stage) is false, in project order.
        /// </summary>
        public void UpdateRemoveStages(Stage install_stage)
        {
            this.RemoveStages.Clear();
            foreach(var s in _Project.Stages)
            {
                if(!_Project.lessThanOrEqual(s, install_stage))
                {
                    this.RemoveStages.Add(s);
                }
            }

            // AFTER_LAST is appended in every case, so the list is never empty, even when nothing
            // follows the install stage.
            this.RemoveStages.Add(Stage.AFTER_LAST);
        }

        public bool UpdateDFNs(IReadOnlyList<DFNSetModel> ts, string selected_dfn_id)
        {
            // The list is replaced before the ID is checked, so a false return still leaves the
            // new sets in place.
            DFNSets.Clear();
            foreach (var dfn in ts)
            {
                DFNSets.Add(dfn);
            }

            //Set as current selection
            if (string.IsNullOrEmpty(selected_dfn_id))
                return false;
            DFNSetModel s;
            if (TryGetDFN(selected_dfn_id, out s) == false)
                return false;
            // Assigning the instance already selected does nothing, so the placement point is
            // reset only when the set changes.
            this.SelectedDFN = s;

            return true;
        }

        public void UpdateEditedDFN(DFNSetModel dfn, bool isGeomChg, bool isDatachg)
        {
            // Rebuilds the working model from the edited set and overwrites its cache entry, so a
            // later reselection returns the edited version.
            this.DFNToUse = new DFNSetModel(dfn, true);
            _DFNID2DFNToUse[dfn.ID] = this.DFNToUse;
            this.IsGeometryChanged = isGeomChg;
            this.IsDataOnlyChanged = isDatachg;
        }

        public bool TryGetDFN(string tID, out DFNSetModel s)
        {
            // Linear scan that returns the first set whose ID matches; false and a null result
            // when none does.
            foreach (var dfn in DFNSets)
            {
                if (dfn.ID == tID)
                {
                    s = dfn;
                    return true;
                }
            }
            s = null;
            return false;
        }

        public void SetPlacementPoint(Point3D p, bool is_lg_coords)
        {
            _prevent_update = true;
            // Each Lg value is computed in the global frame: with offset X 90 and a local p.X of
            // 15, XLg becomes 105.
            this.XLg = (is_lg_coords) ?
                p.X :
                p.X + this.GlobalOffset.X;
            this.YLg = (is_lg_coords) ?
                p.Y :
                p.Y + this.GlobalOffset.Y;
            this.ZLg = (is_lg_coords) ?
                p.Z :
                p.Z + this.GlobalOffset.Z;

            // The Sm values are written directly after the Lg setters, so the delta those setters
            // added is overwritten with the exact local value.
            this.XSm = (is_lg_coords) ?
                p.X - this.GlobalOffset.X :
                p.X;
            this.YSm = (is_lg_coords) ?
                p.Y - this.GlobalOffset.Y :
                p.Y;
            this.ZSm = (is_lg_coords) ?
                p.Z - this.GlobalOffset.Z :
                p.Z;
            _prevent_update = false;
        }

        private void InitializePlacementPoint()
        {
            // When no set is selected, or it has no BoxMin, the point falls back to _InitBoxMin
            // alone.
            if (_SelectedDFN?.BoxMin != null)
            {
                var p = Aux.GetMinComponents(_SelectedDFN.BoxMin, _InitBoxMin);
                this.XSm = p.X;
                this.YSm = p.Y;
                this.ZSm = p.Z;
            }
            else
            {
                this.XSm = _InitBoxMin.X;
                this.YSm = _InitBoxMin.Y;
                this.ZSm = _InitBoxMin.Z;
            }

            // Backing fields are set without notification; SelectedDFN raises the Lg changes
            // itself.
            _XLg = this.XSm + this.GlobalOffset.X;
            _YLg = this.YSm + this.GlobalOffset.Y;
            _ZLg = this.ZSm + this.GlobalOffset.Z;
        }
        #endregion
    }
}
