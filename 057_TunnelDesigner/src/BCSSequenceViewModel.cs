/*
 * Wraps one support sequence model (a TestSequenceModel) for the UI. Most properties read and
 * write straight through to the model and raise PropertyChanged only when the value differs.
 * Boolean flags derived from ent_type and application_mode let the view switch between bolt,
 * liner, beam and load layouts. Subscribe attaches handlers to this object, the model's bolt
 * application properties, its linear direction and the tunnel view model; they turn relevant
 * changes into a "SupportUpdate" notification or invalidate the model's inflated geometry, and
 * Unsubscribe detaches the same four handlers. Placing a support runs through OnAddBCSupport,
 * which on a DONE selection builds SupportApplicationData from picked regions and a point (Front)
 * or from picked sub-curves and their adjacent materials (other modes) and passes it to the
 * model's Consume.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using TDProfiler = TunnelDesigner;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

using TDModelSpace2D;
using TDModelSpace3D;
using CADModelSpace;
using CADModelSpace2D;

using LORRAVIA;
using System.ComponentModel;



namespace TunnelDesigner
{
    /// <summary>
    /// View model for one support sequence (bolt, liner, beam or load); nearly every member
    /// forwards to the wrapped TestSequenceModel.
    /// </summary>
    class BCSSequenceViewModel : SequenceViewModel
    {
        /// <summary>
        /// The wrapped model, assigned once in the constructor; nearly every member dereferences
        /// it, so it has to be set before any of them is used.
        /// </summary>
        private TestSequenceModel _BCSSequenceModel;

        /// <summary>
        /// Backing cache for di: it stays null until di is first read, and setting it back to null
        /// makes the next read reload the distances from the model.
        /// </summary>
        public ObservableCollection<double> di_;

        /// <summary>
        /// UI-only flag with no counterpart in the model; the isAdvanced property is its only
        /// reader and writer.
        /// </summary>
        private bool isAdvanced_;

        /// <summary>
        /// Returns the model's B-rep tolerance unchanged.
        /// </summary>
        public double GetBrepTol()
        {
            return _BCSSequenceModel.GetBrepTol();
        }



        /// <summary>
        /// Only a SectorBCModel boundary condition yields the model's boundary curves. For any
        /// other bc_model, including null because the is test fails on null, a new empty list is
        /// returned instead.
        /// </summary>
        public List<ICurve> getBCBOUndary()
        {
            List <ICurve> list=new List<ICurve>();
            if (!(bc_model is SectorBCModel))
            {
                return list;
            }

            list = _BCSSequenceModel.getBCBOUndary();
            return list;

        }

        /// <summary>
        /// Passes path and profile unchanged to the model and returns its pair of point and vector
        /// lists as-is.
        /// </summary>
        public Tuple<List<Point3D>, List<Vector3D>> get_3d_side_locations(ICurve path, ICurve profile)
        {
            return _BCSSequenceModel.get_3d_side_locations( path,  profile) ;
        }



        /// <summary>
        /// Same delegation as get_3d_side_locations, but for the inflated bolt locations.
        /// </summary>
        public Tuple<List<Point3D>, List<Vector3D>> get_3d_side_bolt_inflated_locations(ICurve path, ICurve profile)
        {
            return _BCSSequenceModel.get_3d_side_bolt_inflated_locations(path, profile);
        }

        public List<Entity> get_3d_side_beam_inflated_curves(ICurve path)
        {
            return _BCSSequenceModel.get_3d_side_beam_inflated_curves(path);
        }

        public List<Entity> get_3d_side_beam_inflated_regions(ICurve path)
        {
            return _BCSSequenceModel.get_3d_side_beam_inflated_regions(path);
        }

        public Tuple<List<Point3D>, List<Vector3D>> get_3d_side_load_inflated_locations(ICurve path, ICurve profile)
        {
            return _BCSSequenceModel.get_3d_side_load_inflated_locations(path, profile);
        }

        /// <summary>
        /// The entity stored in the model's application_data, which is the same object Consume
        /// receives inside a SupportApplicationData.
        /// </summary>
        public Entity ent {
                    
                    get
                        {
                        return this._BCSSequenceModel.application_data.entity;
                        }

        }

      

        public bool isConventional
        {
            get
            {
                return _BCSSequenceModel.is_conventional;
            }
        }


        /// <summary>
        /// The setter writes into the model without raising PropertyChanged. AddBCSupportEvent uses
        /// it to turn None into Front before raising its own event.
        /// </summary>
        public TunnelBCApplication application_mode
        {
            get
            {
                return this._BCSSequenceModel.application_data.application_mode;

            }

            set
            {
                this._BCSSequenceModel.application_data.application_mode = value;
            }

        }

        /// <summary>
        /// Read-only; the isBolt, isBeam, isLiner, isLoad and related flags below are all computed
        /// from this value.
        /// </summary>
        public BCSType ent_type
        {
            get
            {
                return this._BCSSequenceModel.ent_type_;
            }
        }


        /// <summary>
        /// The setter compares against the current getter value, so writing the same value does
        /// nothing and raises no event. A real change raises the RaisePropertyChanged overload that
        /// carries AuxChangeRaiserValues(this).
        /// </summary>
        public double offset_start
        {
            get
            {
                return this._BCSSequenceModel.offset_start;
            }

            set
            {
                if (value != offset_start)
                {
                    this._BCSSequenceModel.offset_start = value;
                    RaisePropertyChanged("offset_start", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));

                }

            }
        }


        /// <summary>
        /// This setter has no equality check, so every assignment raises SyncRegion, even when the
        /// value is unchanged.
        /// </summary>
        public int SyncRegion
        {
            get
            {
                return this._BCSSequenceModel.SyncRegion;
            }

            set
            {
                this._BCSSequenceModel.SyncRegion = value;
                RaisePropertyChanged("SyncRegion");

            }
        }




        public bool ApplicationDefined
        {
            get
            {
                return this._BCSSequenceModel.ApplicationDefined;
            }

        }

        /// <summary>
        /// Comes from the tunnel's profile rather than from this sequence, so every sequence of the
        /// same tunnel sees the same region list.
        /// </summary>
        public IReadOnlyList<ProfileSection> Regions
        {
            get
            {
                return this.TunnelVM.Profile.PolygonalRegions;
            }
        }

        /// <summary>
        /// Taken from the tunnel model on each read rather than stored per sequence.
        /// </summary>
        public LORRAVIA.Units Units
        {
            get
            {
                return this.TunnelVM.TunnelM.Units;
            }
        }
        /// <summary>
        /// Walks two levels up the parent chain. Only a BCSCollectionViewModel parent whose own
        /// parent is a TunnelViewModel yields real unit text; any other chain returns "n/a".
        /// </summary>
        public string LengthUnitText
        {
            get
            {
                var collv = ParentViewModel as BCSCollectionViewModel;
                if (collv != null)
                {
                    var tvvm = collv.ParentViewModel as TunnelViewModel;
                    if (tvvm != null)
                    {
                        return tvvm.LengthUnitText;
                    }

                }
                return "n/a";
            }
        }

        /// <summary>
        /// The stage number is stored as given; this setter makes no range check against the
        /// tunnel's stages and only notifies when the value changes.
        /// </summary>
        public int InstallStage
        {
            get
            {
                return this._BCSSequenceModel.InstallStage;
            }

            set
            {
                if (value != InstallStage)
                {
                    this._BCSSequenceModel.InstallStage = value;
                    RaisePropertyChanged("InstallStage");

                }

            }

        }
        public int RemoveStage
        {
            get
            {
                return this._BCSSequenceModel.RemoveStage;
            }

            set
            {
                if (value != RemoveStage)
                {
                    this._BCSSequenceModel.RemoveStage = value;
                    RaisePropertyChanged("RemoveStage");
                }

            }

        }

        public bool isRemoved
        {
            get
            {
                return this._BCSSequenceModel.isRemoved;
            }

            set
            {
                if (value != isRemoved)
                {
                    this._BCSSequenceModel.isRemoved = value;
                    RaisePropertyChanged("isRemoved");
                }


            }

        }



        /// <summary>
        /// Compares against the model field directly rather than through the getter; otherwise it
        /// behaves like offset_start, including the auxiliary notification payload.
        /// </summary>
        public double offset_end
        {
            get
            {
                return this._BCSSequenceModel.offset_end;
            }

            set
            {
                if (value != this._BCSSequenceModel.offset_end)
                {
                    this._BCSSequenceModel.offset_end = value;
                    RaisePropertyChanged("offset_end", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));

                }

            }
        }



        /// <summary>
        /// Tests only ent_type and ignores application_mode, so it always equals isLiner.
        /// </summary>
        public bool isSideLiner
        {

            get
            {
                return _BCSSequenceModel.ent_type_ == BCSType.Liner;
            }
        }



        /// <summary>
        /// A change raises the auxiliary-payload notification, the same as the offsets.
        /// </summary>
        public bool isAdvanced
        {
            get
            {
                return isAdvanced_;
            }
            set
            {
                if (isAdvanced_ != value)
                {
                    isAdvanced_ = value;
                    RaisePropertyChanged("isAdvanced", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
                }
            }
        }


        /// <summary>
        /// True only in Side mode; Front and None both give false.
        /// </summary>
        public bool isSide
        {
            get
            {
                return this.application_mode == TunnelBCApplication.Side;

            }

        }

        /// <summary>
        /// A constant true; no model state is read.
        /// </summary>
        public bool isSyncDefined
        {
            get
            {
                return true;
            }

        }

        public SyncMode syncMode
        {
            get
            {
                return this._BCSSequenceModel.syncMode;
            }
            set
            {
                if (this._BCSSequenceModel.syncMode != value)
                {

                    this._BCSSequenceModel.syncMode = value;
                    RaisePropertyChanged("syncMode");
                }
            }
        }


        public bool isBolt
        {
            get
            {
                return _BCSSequenceModel.ent_type_ == BCSType.Bolt;
            }

        }

        public bool isBeam
        {
            get
            {
                return _BCSSequenceModel.ent_type_ == BCSType.Beam;
            }

        }

        /// <summary>
        /// Requires both a bolt type and Side mode; a Front bolt or a Side liner gives false.
        /// </summary>
        public bool isBoltSide
        { 
            get
            {
                return this.isBolt && this.isSide;
                
            
            }
        }
        /// <summary>
        /// Every type except Beam counts as orientable, so bolts, liners and loads return true.
        /// </summary>
        public bool isOrientable
        {
            get
            {
                return _BCSSequenceModel.ent_type_ != BCSType.Beam;
            }
        }

        public bool isLiner
        {

            get
            {
                return _BCSSequenceModel.ent_type_ == BCSType.Liner;
            }
        }

        public bool isLoad
        {
            get
            {
                return _BCSSequenceModel.ent_type_ == BCSType.Load;
            }
        }

        /// <summary>
        /// Only bolts and liners can be auto-removed; beams and loads return false.
        /// </summary>
        public bool isAutoRemovable
        {
            get
            {
                return _BCSSequenceModel.ent_type_ == BCSType.Bolt || _BCSSequenceModel.ent_type_ == BCSType.Liner;
            }
        }

        public bool isAutoRemoveInExcavation
        {
            get
            {
                return _BCSSequenceModel.IsAutoRemoveInExcavation;
            }
            set
            {
                if (value != isAutoRemoveInExcavation)
                {
                    _BCSSequenceModel.IsAutoRemoveInExcavation = value;
                    RaisePropertyChanged("isAutoRemovedInExcavation");
                }

            }
        }


        /// <summary>
        /// The beam axis of the beam application properties.
        /// </summary>
        public BeamAxis.AxisType beam_Axis
        {
            get
            {
                return this._BCSSequenceModel.beam_application_prop.Axis;
            }

            set
            {
                // beam_DirectionTitle is raised as well because that label is computed from Axis.
                if (value != this._BCSSequenceModel.beam_application_prop.Axis)
                {
                   
                    this._BCSSequenceModel.beam_application_prop.Axis = value;
                    RaisePropertyChanged("beam_Axis");
                    RaisePropertyChanged("beam_DirectionTitle");
                }
            }
        }


        /// <summary>
        /// Two cases only: IMIN gives "Imin Direction:" and every other axis value gives "Imax
        /// Direction:".
        /// </summary>
        public string beam_DirectionTitle
        {

            get
            {
                if (this._BCSSequenceModel.beam_application_prop.Axis == BeamAxis.AxisType.IMIN)
                {
                    return "Imin Direction:";
                }

                return "Imax Direction:";

            }
        }


        public BeamAxis.AxisDirectionType beam_AxisDirection
        {

            get
            {
                return this._BCSSequenceModel.beam_application_prop.AxisDirection;
            }

            set
            {

                // isBeamVector and isBeamTrend are raised too, since both are derived from
                // AxisDirection.
                if (value != this._BCSSequenceModel.beam_application_prop.AxisDirection)
                {
                    this._BCSSequenceModel.beam_application_prop.AxisDirection = value;
                    RaisePropertyChanged("beam_AxisDirection");
                    RaisePropertyChanged("isBeamVector");
                    RaisePropertyChanged("isBeamTrend");

                }
            }
        }

        public BeamApplicationProperties beam_application_prop
        {

            get { return _BCSSequenceModel.beam_application_prop; }

            set
            {
                if (value != _BCSSequenceModel.beam_application_prop)
                {
                    _BCSSequenceModel.beam_application_prop = value;
                    RaisePropertyChanged("beam_application_prop");

                }
            }
        }

        /// <summary>
        /// VECTOR and TREND_PLUNGE are tested separately, so for any other direction value both
        /// this flag and isBeamTrend are false.
        /// </summary>
        public bool isBeamVector
        {
            get
            {
               return beam_application_prop.AxisDirection == BeamAxis.AxisDirectionType.VECTOR;

            }

        }

        /// <summary>
        /// A constant false, whatever the type or application mode.
        /// </summary>
        public bool isBoltFront
        {
            get
            {
                return false;

            }

        }

        public bool isBeamTrend
        {
            get
            {
                 return beam_application_prop.AxisDirection == BeamAxis.AxisDirectionType.TREND_PLUNGE;

            }
        }
        


        public BoltApplicationProperties bolt_application_prop
        {

            get { return _BCSSequenceModel.bolt_application_prop; }

            set
            {
                if (value != _BCSSequenceModel.bolt_application_prop)
                {
                    _BCSSequenceModel.bolt_application_prop = value;
                    RaisePropertyChanged("bolt_application_prop");

                }
            }
        }




        public LoadConditions load_prop {
            
            get {
                return this._BCSSequenceModel.load_prop;
                }
            set
                {

                if (value != _BCSSequenceModel.load_prop)
                    {
                    _BCSSequenceModel.load_prop = value;
                    RaisePropertyChanged("load_prop");
                    }
                }
            }

        /// <summary>
        /// The three property collections are filled in the constructor from the tunnel's property
        /// library. An ObservableCollection built from a sequence copies its items, so later
        /// library additions only appear if a collection is reassigned.
        /// </summary>
        public ObservableCollection<PropertyData> bolt_prop_collection
        {

            get;
            set;
        }

        public ObservableCollection<PropertyData> liner_prop_collection
        {

            get;
            set;
        }
        public ObservableCollection<PropertyData> beam_prop_collection
        {

            get;
            set;
        }


        /// <summary>
        /// Null assignments are ignored and keep the current lining. After Subscribe, a real change
        /// also produces "SupportUpdate" through TestSequenceViewModel_PropertyChanged.
        /// </summary>
        public PropertyData liner_prop
        {
            get 
            {

                return _BCSSequenceModel.liner_prop;

            }

            set
            {
                
                    if (value!=null && value != _BCSSequenceModel.liner_prop)
                    {
                        _BCSSequenceModel.liner_prop = value as LiningData;

                        RaisePropertyChanged("liner_prop");

                    }
                
                
                
            }
        }
        /// <summary>
        /// Same pattern as liner_prop: null is ignored and a change also leads to "SupportUpdate"
        /// once subscribed.
        /// </summary>
        public PropertyData beam_prop
        {
            get
            {

                return _BCSSequenceModel.beam_prop;

            }

            set
            {
                
                    if (value != null && value != _BCSSequenceModel.beam_prop)
                    {
                        _BCSSequenceModel.beam_prop = value as BeamData;

                        RaisePropertyChanged("beam_prop");

                    }
                
                
                
            }
        }
        /// <summary>
        /// Same pattern as liner_prop, for the bolt property data.
        /// </summary>
        public PropertyData bolt_prop
        {
            get
            {

                return _BCSSequenceModel.bolt_prop;

            }

            set
            {

                if (value != null && value != _BCSSequenceModel.bolt_prop)
                {
                    _BCSSequenceModel.bolt_prop = value as BoltData;

                    RaisePropertyChanged("bolt_prop");


                }

                

            }
        }

        /// <summary>
        /// Loaded once from the model's GetDistances on first read and then cached. Later model
        /// changes are not reflected until di_ is cleared or di is reassigned; the setter raises no
        /// notification.
        /// </summary>
        public ObservableCollection<double> di
        {

            get
            {
                if (this.di_ == null)
                {
                    var l=_BCSSequenceModel.GetDistances();

                    di_ = new ObservableCollection<double>(l);


                }
                return di_;
            }

            set
            {
                this.di_ = value;
            }
        }

        public LinearDirection linear_direction
        {
            
            get { return _BCSSequenceModel.linear_direction; }

            set
            {
                if (value!=_BCSSequenceModel.linear_direction)
                {
                    _BCSSequenceModel.linear_direction = value;
                    RaisePropertyChanged("linear_direction");

                }
            }


        }

        /// <summary>
        /// Read-only here; getBCBOUndary checks its runtime type to decide whether to return any
        /// curves.
        /// </summary>
        public IBCModel bc_model
        {
            get
            {
                return _BCSSequenceModel._bc_model;
            }

        }

        /// <summary>
        /// Returns the model's support locations unchanged.
        /// </summary>
        public List<Point3D> GetLocations()
        {
            return _BCSSequenceModel.GetLocations();

        }

        /// <summary>
        /// Passes the region index and the start and end bounds straight to the model.
        /// </summary>
        public List<double> GetAllT(int region_id,double start, double end)
        {
            return _BCSSequenceModel.GetAllT(region_id, start, end);
        }

        public List<Region> GetAllPlanes(int region_id, double start, double end)
        {
            return _BCSSequenceModel.GetAllPlanes(region_id, start, end);
        }


        /// <summary>
        /// Builds a single preview entity in the model from a reference point, a center, an
        /// orientation, a region and an entity.
        /// </summary>
        public Entity GetPreview3D(Point3D ref_point, Point3D center, Vector3D orientation, Region reg, Entity ent)
        {
            return _BCSSequenceModel.GetPreview3D(ref_point, center, orientation, reg, ent);
        }

        public Entity GetInflated()
        {
            return _BCSSequenceModel.GetInflated();
        }

        public ICurve GetApplicationCurve()
        {
            return _BCSSequenceModel.GetApplicationCurve();

        }
        public ICurve GetProfileContour()
        {
            return this._BCSSequenceModel.GetProfileContour();

        }
        public Entity GetPreview()
        {
            return _BCSSequenceModel.GetPreview();

        }
        public Entity GetPreviewRegionMesh()
        {
            return _BCSSequenceModel.GetPreviewRegionMesh();

        }
        /// <summary>
        /// The three property collections are copied from the tunnel library here. Event handlers
        /// are not attached until Subscribe is called.
        /// </summary>
        public BCSSequenceViewModel(TestSequenceModel m,object parentVM) :base(m,parentVM)
        {
            _BCSSequenceModel = m;

            this.bolt_prop_collection = new ObservableCollection<PropertyData>(this.TunnelVM.TunnelM.PropertyLibrary.BoltLibrary.Items);

            this.liner_prop_collection = new ObservableCollection<PropertyData>(this.TunnelVM.TunnelM.PropertyLibrary.LiningLibrary.Items);
            this.beam_prop_collection = new ObservableCollection<PropertyData>(this.TunnelVM.TunnelM.PropertyLibrary.BeamLibrary.Items);

             

        }

        /// <summary>
        /// Handlers attach to the bolt_application_prop and linear_direction instances held at this
        /// moment; Unsubscribe detaches from whichever instances are held when it runs, so the two
        /// calls are meant to be paired.
        /// </summary>
        public void Subscribe()
        {
            this.PropertyChanged += TestSequenceViewModel_PropertyChanged;
            this._BCSSequenceModel.bolt_application_prop.PropertyChanged += Bolt_application_prop_PropertyChanged;
            this._BCSSequenceModel.linear_direction.PropertyChanged += Linear_direction_PropertyChanged;
            this.TunnelVM.PropertyChanged += TunnelViewModel_PropertyChanged;

        }

        /// <summary>
        /// A change to any of the three support property selections becomes one "SupportUpdate"
        /// notification; all other property names are ignored.
        /// </summary>
        private void TestSequenceViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "beam_prop" || e.PropertyName == "bolt_prop" || e.PropertyName == "liner_prop")
            {
                RaisePropertyChanged("SupportUpdate", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));

            }
        }

        /// <summary>
        /// First recurses into every child BCSSequenceViewModel in _Sequences, then detaches its
        /// own four handlers. When _Sequences is null it returns before detaching anything.
        /// </summary>
        public void Unsubscribe()
        {
            if (this._Sequences == null)
            {
                return;
            }
            foreach (SequenceViewModel item in this._Sequences)
            {
                var t = item as BCSSequenceViewModel;
                if (t != null)
                {
                    t.Unsubscribe();
                }
            }


            this.PropertyChanged -= TestSequenceViewModel_PropertyChanged;
            this._BCSSequenceModel.bolt_application_prop.PropertyChanged -= Bolt_application_prop_PropertyChanged;
            this._BCSSequenceModel.linear_direction.PropertyChanged -= Linear_direction_PropertyChanged;
            this.TunnelVM.PropertyChanged -= TunnelViewModel_PropertyChanged;
        }


        /// <summary>
        /// Names containing "ExtrudeLength" return early, because they would otherwise match the
        /// "Extrude" test below.
        /// </summary>
        private void TunnelViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {


            if (e.PropertyName.Contains("ExtrudeLength"))
            {

                return;
            }


            // This is substring matching: any name containing one of these fragments, for example
            // "XProfileRefPt", makes the model drop its inflated geometry through
            // InvalidateInflated.
            if (e.PropertyName.Contains("SetProfileDefinition") ||
                e.PropertyName.Contains("UpdateProfileDefinition") ||
                e.PropertyName.Contains("SetProfileAsOuter") ||
                e.PropertyName.Contains("ProfileRefPt") ||
                e.PropertyName.Contains("XProfileRefPt") ||
                e.PropertyName.Contains("UpdateProfileCurves") ||
                e.PropertyName.Contains("YProfileRefPt") ||
                e.PropertyName.Contains("TunnelStartDepth") ||
                e.PropertyName.Contains("TunnelEndDepth") ||
                e.PropertyName.Contains("Extrude") ||
                e.PropertyName.Contains("Sweep") ||
                e.PropertyName.Contains("DrawPlaneOrientationPropertyChanged"))
            {

                ((this._SequenceModel as TestSequenceModel))?.InvalidateInflated();
            }
        }

        /// <summary>
        /// Only the normalized_text change of the linear direction counts as a support update.
        /// </summary>
        private void Linear_direction_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "normalized_text")
            {
                RaisePropertyChanged("SupportUpdate", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));

            }
        }



        /// <summary>
        /// Horizontal or vertical spacing, length, and any property whose name contains "Offset"
        /// raise "SupportUpdate"; other bolt settings do not.
        /// </summary>
        private void Bolt_application_prop_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "HorizontalSpacing" || e.PropertyName == "VerticalSpacing" || e.PropertyName == "Length" || e.PropertyName.Contains("Offset"))
            {

                RaisePropertyChanged("SupportUpdate", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));
            }
        }

        /// <summary>
        /// The model's error text is received into outerr but not used, and true is returned in
        /// every case.
        /// </summary>
        public override bool ReApply(object args)
        {
            string outerr;
            this._BCSSequenceModel.ReApply(args, out outerr);
            return true;


        }

       

        /// <summary>
        /// When no mode is set it defaults to Front before announcing the event, so a later
        /// OnAddBCSupport takes the Front branch unless the mode is changed in between.
        /// </summary>
        public void AddBCSupportEvent(object sender)
        {

            if (this.application_mode== TunnelBCApplication.None)
            {
                this.application_mode = TunnelBCApplication.Front;
            }

             RaisePropertyChanged("AddBCSupportEvent", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));

            
        }

        /// <summary>
        /// Every action other than DONE is ignored. In Front mode, bolts need a picked region plus
        /// a point, while other types need only regions. Every non-Front mode, including None, goes
        /// to the sector path.
        /// </summary>
        public void OnAddBCSupport(TDModelSpace2D.SelectedItemsArgs args)
        {
            if (args.Action != MSAction.DONE)
            {
                return;

            }
            if (this.application_mode == TunnelBCApplication.Front)
            {
                if (this.ent_type == BCSType.Bolt)
                {
                    this.CommitFlatSupport(args );
                }
                else
                {
                    this.CommitFlatSupportWithOffset(args   );
                }

            }
            else
            {
                this.CommitSectorSupport(args);
            }

            // Raised after the commit helper returns, even when that helper applied nothing.
            RaisePropertyChanged("OnAddBCSupport", -1, -1, SequenceViewModel.AuxChangeRaiserValues(this));

        }

        /// <summary>
        /// Collects the string EntityData of each selected Region as a material reference. It
        /// applies a zero-length path at the origin, so no point pick is needed, and leaves the
        /// from and to bounds open at double.MinValue and double.MaxValue.
        /// </summary>
        private void CommitFlatSupportWithOffset(TDModelSpace2D.SelectedItemsArgs args)
        {


            List<string> region_ref_names = new List<string>();


            var items = args.Items;





            foreach (object item in items)
            {
                if (item is Region)
                {
                    Region r = item as Region;
                    if (r.EntityData != null && r.EntityData is string)
                    {
                        region_ref_names.Add(r.EntityData as string);
                    }
                }

            }

            ConsumeFlat(new LinearPath(new List<Point3D>() { new Point3D(0, 0, 0), new Point3D(0, 0, 0) }), region_ref_names, double.MinValue, double.MaxValue);



        }

        private void CommitFlatSupport(TDModelSpace2D.SelectedItemsArgs args)
        {
            bool any_region = args.Items.Any(g => g is Region);
            bool any_point = args.Items.Any(g => g is Point3D);

            // The selection must contain both a Region and a Point3D; otherwise nothing is
            // applied.
            if ((!any_region | !any_point))
            {
                return;
            }


            List<Region> regions = args.Items.Where(g => g is Region).Cast<Region>().ToList();

            // Only the first picked point is used; any further points are ignored.
            Point3D center = args.Items.First(g => g is Point3D) as Point3D;





            // Always true here, since the guard above already required a region and a point.
            if (regions.Any() & any_point)
            {
                 

                List<string> region_ref_names = new List<string>();




                foreach (Region reg in regions)
                {
                    if (reg.EntityData != null && reg.EntityData is string)
                    {

                        region_ref_names.Add(reg.EntityData as string);
                    }

                }


                // The cloned point is used for both ends, giving a zero-length LinearPath that
                // marks the picked location.
                Point3D padded_center = (center.Clone()) as Point3D;

                LinearPath path = new LinearPath(new Point3D[] { padded_center, padded_center });

                ConsumeFlat(path, region_ref_names, double.MinValue, double.MaxValue);




            }



        }


        

        /// <summary>
        /// Each SubICurve adds its individual pieces to one composite curve, and separately a
        /// SequenceSubCurve tagged with its adjacent materials; other items are skipped. For
        /// example, picking sub-curves of 3 and 2 pieces gives a 5-piece CompositeCurve and two
        /// SequenceSubCurve entries.
        /// </summary>
        private void CommitSectorSupport(TDModelSpace2D.SelectedItemsArgs args)
        {

            IList<object> items = args.Items;

            List<ICurve> list = new List<ICurve>();
            List<SequenceSubCurve> adj_materials=new List<SequenceSubCurve>();


            foreach (object item in items)
            {
                if (item is SubICurve)
                {
                    var sc = item as SubICurve;

                    foreach (var c in sc.GetSubCurves())
                    {
                        list.AddRange(c.GetIndividualCurves());
                    }

                    SequenceSubCurve ssc=new SequenceSubCurve(sc.ICurveEntity, sc.StartPt, sc.AuxPt, sc.EndPt);
                    var materials=this.TunnelVM.Materials.GetAdjacentMaterials(ssc.GetSubCurves());
                    ssc.SetAdjacentMaterials(materials);
                    
                    adj_materials.Add(ssc);


                }

            }

            var ccurve = new CompositeCurve(list, false);
            this.Consume(ccurve, adj_materials);
        }





        /// <summary>
        /// Only the first reference name is used. It is matched by ModelUID against the tunnel's
        /// material sequences, and the matching index, not the name, goes into the Front
        /// SupportApplicationData. No names or no match means nothing is consumed.
        /// </summary>
        private void ConsumeFlat(Entity ent_, List<string> region_ref_names, double from, double to)
        {
            if (ent_ == null || region_ref_names.Count < 1)
            {
                return;

            }
            int count = 0;

            count = this.TunnelVM.Materials.MaterialSequences.Count;

            int ref_index = -1;




            for (int i = 0; i < count; i++)
            {

                // A missing sequence gives null through the null-conditional chain. The names are
                // never null because only non-null EntityData strings are collected, so such
                // entries simply never match.
                if (TunnelVM?.Materials?.MaterialSequences[i]?.ModelUID == region_ref_names.First())
                {

                    ref_index = i;
                    break;
                }





            }

            if (ref_index == -1)
            {

                return;



            }

            SupportApplicationData spad = new SupportApplicationData(TunnelBCApplication.Front, ent_, ref_index,from,to);
            this._BCSSequenceModel.Consume(spad);




        }

        /// <summary>
        /// Rejects a curve with no pieces, or one whose parameter domain has t0 equal to t1.
        /// Otherwise it uses the midpoint of the outer profile's bounding box as the Side center;
        /// for example, a box from (-5,-3,0) to (5,7,0) gives (0,2,0).
        /// </summary>
        private void Consume(ICurve ent_, List<SequenceSubCurve> sub_curves)
        {
            int ent_length = ent_.GetIndividualCurves().Length;
            bool isPoint = ent_.Domain.t0 == ent_.Domain.t1;

            if (ent_length == 0 | isPoint)
            {
                return;
            }

            Entity outer_curve = this.TunnelVM.Profile.OuterCurve2D as Entity;

            Point3D center = (outer_curve.BoxMax + outer_curve.BoxMin) / 2d;


            SupportApplicationData spad = new SupportApplicationData(TunnelBCApplication.Side, ent_, center, sub_curves);
            this._BCSSequenceModel.Consume(spad);


        }


        /// <summary>
        /// Forwards to the model's CleanUp only when the base model field holds a
        /// TestSequenceModel; otherwise it does nothing.
        /// </summary>
        public override void CleanUp()
        {
            (this._SequenceModel as TestSequenceModel)?.CleanUp();

        }


    }
}
