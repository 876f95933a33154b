using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using TunnelDesigner.Model;
using LORRAVIA;



namespace TunnelDesigner
{
    /// <summary>
    /// Each constructor runs BlankInit, so every instance starts with application data for its
    /// mode, the first bolt, liner and beam properties of the project, a uniform load of magnitude
    /// 1 and bolt spacings of 3. copyProperties, WriteHeader, WriteProps and ReadProps each list
    /// the settings by hand, so a new setting survives cloning and saving only if it is added to
    /// each of them.
    /// </summary>
    public class TestSequenceModel : SequenceModel
    {
        #region SPECIFICS
        /// <summary>
        /// Set to true only by Consume (a side sector model with all three vectors, or a front
        /// model that exists), or taken over by copyProperties or ReadProps; BlankInit, the start
        /// of Consume, getBCBOUndary after a failed update and BuildInflated after an exception set
        /// it back to false.
        /// </summary>
        public bool ApplicationDefined { get; set; }
        /// <summary>
        /// True when the mode held in application_data is Side; like the two properties below, it
        /// reads through application_data without a null check, so application_data has to be set
        /// first.
        /// </summary>
        public bool isSide { get { return application_mode_ == TunnelBCApplication.Side; } }
        public TunnelBCApplication application_mode_ { get { return application_data.application_mode; } }
        /// <summary>
        /// The active boundary-condition model; ReadHeader and ReadSeqModels replace it, and the
        /// sampling methods return empty results when it is null or a FlatBCModel.
        /// </summary>
        public LORRAVIA.IBCModel _bc_model { get { return application_data._bc_model; } }
        /// <summary>
        /// Replaced as a whole by BlankInit, Consume and copyProperties (which stores a clone of
        /// the source's data), so a reference kept to an earlier object does not follow later
        /// changes.
        /// </summary>
        public SupportApplicationData application_data { get; private set; }
        // For ease of use
        public BCSType ent_type_;
        /// <summary>
        /// Recomputed by Consume from the tunnel's outer curve and read back from the header; it
        /// selects the graph-based route in getBCBOUndary and ReApply, and makes ReadSeqModels
        /// attach the tunnel's own outer curve to each sub-curve.
        /// </summary>
        public bool is_conventional;
        public bool is_on_outer;
        public double offset_start;
        /// <summary>
        /// The initializer of 300 never survives construction, because BlankInit, which every
        /// constructor calls, sets offset_start to 0 and offset_end to 100000.
        /// </summary>
        public double offset_end = 300;

        /// <summary>
        /// InstallStage stays 0 unless BlankInit runs in front mode, which sets it to -1;
        /// RemoveStage starts at 1. Both are saved and read as plain integers.
        /// </summary>
        public int InstallStage;
        public int RemoveStage = 1;

        /// <summary>
        /// Tolerance used to rebuild the swept surface before sampling; BuildInflated asks Aux for
        /// the same value directly.
        /// </summary>
        public double GetBrepTol()
        {
            return Aux.GetBrepTolerance(_Tunnel);
        }

        /// <summary>
        /// Conventional applications count as on the outer curve without any check. Otherwise the
        /// entity ID stored on the tunnel's outer curve is compared with the ID on each sub-curve's
        /// entity, and the first match gives true; no sub-curves, or no match, gives false.
        /// </summary>
        public bool isOnOuter()
        {
            if (is_conventional)
            {
                return true;
            }
            Tuple<string, string> correct = GetUIIfExist(_Tunnel?.Profile?.OuterCurve2D);
            foreach (SequenceSubCurve subc in application_data?.subcurves)
            {
                if (GetUIIfExist(subc.ICurveEntity).Item1 == correct.Item1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both tables are keyed by this model's ID, so removing that key drops every vector and
        /// point list that Consume added for it.
        /// </summary>
        public void ClearInsertion()
        {
            _Tunnel?.Geometry?.ProfileInsertions?.Remove(ID);
            _Tunnel?.Geometry?.ProfileInsertionPoints?.Remove(ID);
        }

        public override void RemoveSelf()
        {
            // Insertions are cleared first, so the tunnel geometry keeps no vectors under the ID
            // of a removed model.
            ClearInsertion();
            base.RemoveSelf();
        }

        /// <summary>
        /// Takes new application data and rebuilds what depends on it. The cached surface is
        /// dropped and ApplicationDefined goes false first, so a non-curve entity leaves the model
        /// undefined and the insertion tables untouched. In side mode with at least one model, old
        /// entries under ID are removed and each SectorBCModel with v1, v_mid and v2 set is added
        /// once per polygonal region. In front mode the model counts as defined as soon as a
        /// _bc_model exists.
        /// </summary>
        public void Consume(SupportApplicationData app_data)
        {
            inflated = null;
            application_data = app_data;
            ApplicationDefined = false;
            if (!(application_data.entity is ICurve))
            {
                return;
            }

            // Computed for every curve entity, whatever the mode, from this data against the
            // tunnel's current outer curve.
            is_conventional = application_data.isConventional(_Tunnel.Profile.OuterCurve2D);

            if (app_data.application_mode == TunnelBCApplication.Side)
            {
                // Side data with an empty or null models list adds nothing and leaves
                // ApplicationDefined false; the null-conditional makes a null list compare as
                // false instead of throwing.
                if (app_data.models?.Count >= 1)
                {
                    foreach (ProfileSection key in _Tunnel.Profile.PolygonalRegions)
                    {
                        // Old insertions under this ID are removed before adding, since Add would
                        // append to them.
                        _Tunnel.Geometry.ProfileInsertions.Remove(ID);
                        _Tunnel.Geometry.ProfileInsertionPoints.Remove(ID);
                    }

                    foreach (LORRAVIA.IBCModel model in app_data.models)
                    {
                        // Only SectorBCModel entries carry the v1, v_mid and v2 directions stored
                        // here; other model types pass through with no effect.
                        SectorBCModel sb = model as SectorBCModel;
                        if (sb != null)
                        {
                            // Add runs once per region with the same key; TunnelInsertion.Add appends
                            // to the vectors already held under it, so every sector model is kept.
                            foreach (ProfileSection key in _Tunnel.Profile.PolygonalRegions)
                            {
                                string nodeGuid = ID;
                                // A sector model missing any of the three vectors is skipped. The
                                // vectors go in the order v1, v_mid, v2, and the end points in
                                // end_ponts order, each copied into a Vector3D with the same
                                // coordinates.
                                if (sb != null && sb.v1 != null && sb.v2 != null && sb.v_mid != null)
                                {
                                    List<Vector3D> vectors = new List<Vector3D>{ sb.v1, sb.v_mid, sb.v2 };
                                    _Tunnel.Geometry.ProfileInsertions.Add(nodeGuid, vectors);

                                    List<Vector3D> points = new List<Vector3D>();
                                    foreach (Point3D pt3 in sb.end_ponts)
                                    {
                                        points.Add(new Vector3D(pt3.X, pt3.Y, pt3.Z));
                                    }
                                    _Tunnel.Geometry.ProfileInsertionPoints.Add(nodeGuid, points);
                                    // Becomes true on the first complete sector model and stays
                                    // true even when later models are incomplete.
                                    ApplicationDefined = true;
                                }
                            }
                        }
                    }
                }
            }
            if (app_data.application_mode == TunnelBCApplication.Front)
            {
                if (app_data._bc_model != null)
                {
                    // Front data needs only a model; no insertions are written for it.
                    ApplicationDefined = true;
                }
            }
        }

        /// <summary>
        /// Joins the two enum descriptions with " on "; descriptions "Bolt" and "Side" would give
        /// "Bolt on Side".
        /// </summary>
        public static string GetDefaultNameByType(BCSType ent_type, TunnelBCApplication application_mode)
        {
            string on = application_mode.GetDescription();
            string type = ent_type.GetDescription();
            return type + " on " + on;
        }


        /// <summary>
        /// for shapshot
        /// </summary>
        /// <param name="p"></param>
        public TestSequenceModel(TestCollectionModel c, BCSType ent_type, TunnelBCApplication application_mode) :
            base("", SequenceType.SUPPORTS, c)
        {
            FileLabel = "TestSequenceModel";

            // BlankInit must come first: it creates linear_direction, which ConfigureEnittyType
            // changes, and it resets ent_type_ to Load, which ConfigureEnittyType then overwrites
            // with the requested type.
            BlankInit(application_mode);
            ConfigureEnittyType(ent_type);
            // The name is derived from the constructor arguments, after the type has been applied.
            Name = GetDefaultNameByType(ent_type, application_mode);
        }



        /// <summary>
        /// Records the type; only loads change linear_direction, and other types keep the
        /// LinearDirection that BlankInit created.
        /// </summary>
        private void ConfigureEnittyType(BCSType ent_type)
        {
            ent_type_ = ent_type;

            // By default load should be aplied opposite direction
            if (ent_type_ == BCSType.Load)
            {
                linear_direction.FlipDirection = true;
            }
        }

        /// <summary>
        /// Restores every setting to its default and replaces application_data for the given mode:
        /// front mode gets a two-point LinearPath at the origin, the two-vertex shape that
        /// get_locations requires, and InstallStage -1; side mode gets the same path, an origin
        /// point and an empty sub-curve list. Any other mode keeps the current application_data.
        /// The bolt, liner and beam properties come from the first entry of each project list,
        /// which First throws on when that list is empty, and become null when the entry is not of
        /// the expected type.
        /// </summary>
        public void BlankInit(TunnelBCApplication application_mode)
        {
            ApplicationDefined = false;
            if (application_mode == TunnelBCApplication.Front)
            {
                InstallStage = -1;
                application_data = new SupportApplicationData(
                    TunnelBCApplication.Front,
                    new LinearPath(new List<Point3D> { new Point3D(), new Point3D() }),
                    -1,
                    double.MinValue,
                    double.MaxValue
                    );
            }
            else
            {
                if (application_mode == TunnelBCApplication.Side)
                {
                    application_data = new SupportApplicationData(
                        TunnelBCApplication.Side,
                        new LinearPath(new List<Point3D> { new Point3D(), new Point3D() }),
                        new Point3D(),
                        new List<SequenceSubCurve>()
                        );
                }
            }

            bolt_prop = Aux.GetBoltProperties(CADStagedProject).First() as LORRAVIA.BoltData;
            liner_prop = Aux.GetLinerProperties(CADStagedProject).First() as LORRAVIA.LiningData;
            beam_prop = Aux.GetBeamProperties(CADStagedProject).First() as LORRAVIA.BeamData;

            load_prop = new DesignerLoadConditions(CADStagedProject, "Load", LORRAVIA.LoadConditions.LoadAttachmentType.SOLID);
            load_prop.LoadTypeIndex = LORRAVIA.LoadConditions.LoadType.UNIFORM;
            load_prop.UniformLoad.Magnitude = 1;
            // Unrealated stuff
            ent_type_ = BCSType.Load;
            offset_start = 0;
            double max_dist = 100000;
            offset_end = max_dist;
            // A fresh LinearDirection, so any FlipDirection set earlier is lost; a type-specific
            // flip has to be applied after this method.
            linear_direction = new LinearDirection();
            linear_direction.DirectionType = LinearDirectionType.LINEAR_DIRECTION_NORMAL;
            bolt_application_prop = new BoltApplicationProperties();
            bolt_application_prop.Length = 3;
            bolt_application_prop.Orientation = LineElementProperty.OrientationType.NORMAL;
            bolt_application_prop.HorizontalSpacing = 3;
            bolt_application_prop.VerticalSpacing = 3;
            bolt_application_prop.HorizontalOffset = 0;
            bolt_application_prop.VerticalOffset = 0;

            beam_application_prop = new BeamApplicationProperties();
            
            // Region 0 and automatic sync; ValidateSyncRegion pulls SyncRegion back to 0 later if
            // the profile has fewer regions.
            SyncRegion = 0;
            syncMode = SyncMode.Auto;
        }

        /// <summary>
        /// For extraction purpose only
        /// </summary>
        /// <param name="p"></param>
        public TestSequenceModel(object parent) :
            base("", SequenceType.SUPPORTS, parent)
        {
            // Used when reading saved data: side mode and the Load type are set here, and fromXML
            // then overwrites mode, type and properties from the file.
            FileLabel = "TestSequenceModel";

            BlankInit(TunnelBCApplication.Side);
        }

        #endregion

        #region PUBLIC

        public LORRAVIA.LinearDirection linear_direction { get; set; }

        public bool isRemoved { get; set; }
        public bool IsAutoRemoveInExcavation { get; set; }
        public SyncMode is_auto_;
        public SyncMode syncMode
        {
            get
            {
                return is_auto_;
            }

            set
            {
                if (value != is_auto_)
                {
                    is_auto_ = value;
                }
            }
        }
        public int SyncRegion_;
        /// <summary>
        /// Index into the profile's polygonal regions. The setter accepts any value;
        /// ValidateSyncRegion, called from ReApply, resets values at or above the region count to
        /// 0, so with 3 regions an index of 3 becomes 0 and 2 is kept.
        /// </summary>
        public int SyncRegion
        {
            get
            {
                return SyncRegion_;
            }
            set
            {
                SyncRegion_ = value;
            }
        }
        /// <summary>
        /// The spacing and offset values in the bolt settings also set the station spacing of the
        /// beam and load sampling methods, not only of bolts.
        /// </summary>
        public LORRAVIA.BoltApplicationProperties bolt_application_prop { get; set; }
        public LORRAVIA.BeamApplicationProperties beam_application_prop { get; set; }
        public LORRAVIA.LoadConditions load_prop { get; set; }

        /// <summary>
        /// Shared with the project's property lists: BlankInit and ReadProps fetch these objects
        /// from the project, copyProperties assigns the same references, and WriteProps saves only
        /// their IDs.
        /// </summary>
        public LORRAVIA.BeamData beam_prop { get; set; }
        public LORRAVIA.LiningData liner_prop { get; set; }
        public LORRAVIA.BoltData bolt_prop { get; set; }

        /// <summary>
        /// Copies every setting from another TestSequenceModel and returns without change for any
        /// other type. Bolt, liner and beam properties and the cached surface are shared by
        /// reference, the bolt and beam application settings are new objects built from the
        /// source's, and application_data is cloned. When the source was defined, Consume runs
        /// again so that the tunnel's insertion tables gain entries under this instance's ID.
        /// </summary>
        public override void copyProperties(LORRAVIA.PropertyData other)
        {
            if (!(other is TestSequenceModel)) return;

            base.copyProperties(other);
            TestSequenceModel o = other as TestSequenceModel;

            bolt_prop = o.bolt_prop;
            liner_prop = o.liner_prop;
            // The source's load settings are copied into this instance's existing load_prop, which
            // BlankInit has always created by this point.
            load_prop.copyProperties(o.load_prop);
            beam_prop = o.beam_prop;
            beam_prop.copyProperties(o.beam_prop);
            bolt_application_prop = new BoltApplicationProperties(o.bolt_application_prop);
            beam_application_prop = new BeamApplicationProperties(o.beam_application_prop);

            if (o.application_data!= null)
            {
                application_data = o.application_data.Clone() as SupportApplicationData;
            }

            ent_type_ = o.ent_type_;
            offset_start = o.offset_start;
            offset_end = o.offset_end;

            linear_direction = new LinearDirection(o.linear_direction);

            // The same surface object as the source's; Consume below sets it back to null when
            // ApplicationDefined is true, so only an undefined copy keeps it.
            inflated = o.inflated;
            InstallStage = o.InstallStage;
            RemoveStage = o.RemoveStage;
            isRemoved = o.isRemoved;
            SyncRegion = o.SyncRegion;
            IsAutoRemoveInExcavation = o.IsAutoRemoveInExcavation;
            ApplicationDefined = o.ApplicationDefined;
            is_conventional = o.is_conventional;
            if (ApplicationDefined)
            {
                // Consume also recomputes is_conventional from the current profile, which is why
                // the source's value is assigned again right after.
                this.Consume(application_data);
            }
            is_conventional = o.is_conventional;
            syncMode = o.syncMode;
        }

        /// <summary>
        /// Returns null unless the parent is a TestCollectionModel. The new instance is built with
        /// the source's type and mode, so BlankInit creates data of the matching mode, and
        /// copyProperties then replaces its defaults.
        /// </summary>
        public override object DeepClone(object parentModel)
        {
            if (!(parentModel is TestCollectionModel)) return null;

            TestSequenceModel newProfile = new TestSequenceModel(parentModel as TestCollectionModel, ent_type_, application_mode_);
            newProfile.copyProperties(this);
            return newProfile;
        }

        /// <summary>
        /// Rebuilds side-mode application data from the tunnel's current profile and always reports
        /// false with an empty message. The cached surface is dropped and the sync region checked
        /// first. Conventional models take the first curve from getBCBOUndary, wrap it as one
        /// sub-curve through its start, middle vertex and end, and consume it centred on the box
        /// centre at z = 0; other side models consume the curve and sub-curves GetUpdated returns,
        /// only when it reports success. Front mode gets only the sync-region check.
        /// </summary>
        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            inflated = null;
            ICurve outer_2d = _Tunnel.Profile.OuterCurve2D;
            // Centre of the outer curve's bounding box: with BoxMin (-5, -3, 0) and BoxMax (5, 7,
            // 0) it is (0, 2, 0).
            Point3D center = ((outer_2d as Entity).BoxMax + (outer_2d as Entity).BoxMin) / 2;
            ValidateSyncRegion();

            if (application_data?.application_mode == TunnelBCApplication.Side)
            {
                if (is_conventional)
                {
                    List<ICurve> appCurve = getBCBOUndary();
                    if (appCurve.Count >= 1 && appCurve[0] != null)
                    {
                        // A clone, so Regen and the later Consume work on a copy and not on the
                        // curve getBCBOUndary returned.
                        ICurve outer = (appCurve.First() as Entity).Clone() as ICurve;
                        Entity outer_2d_entity = outer as Entity;

                        // Regenerated only when no vertices exist yet, because the middle point is
                        // taken from the vertex array.
                        if (outer_2d_entity.Vertices == null)
                        {
                            Aux.Regen(outer_2d_entity);
                        }

                        if (outer_2d_entity != null)
                        {
                            // At least two vertices are needed for a start, middle and end; with
                            // fewer, the application data stays as it was.
                            if (outer_2d_entity.Vertices?.Length >= 2)
                            {
                                // Integer division: 5 vertices give index 2, the true middle, and
                                // 4 vertices also give index 2, the vertex just past the middle.
                                int mid = outer_2d_entity.Vertices.Length/2;

            
                                // The sub-curve keeps the tunnel's own outer curve as its entity,
                                // while the application entity is the cloned boundary curve.
                                SequenceSubCurve subcurve = new SequenceSubCurve(
                                _Tunnel.Profile.OuterCurve2D,
                                outer.StartPoint,
                                outer_2d_entity.Vertices[mid],
                                outer.EndPoint
                                );
                                SupportApplicationData app_dat = new SupportApplicationData(
                                    TunnelBCApplication.Side,
                                    outer,
                                    new Point3D(center.X, center.Y, 0),
                                    new List<SequenceSubCurve> { subcurve }
                                    );
                                Consume(app_dat);
                            }
                        }    
                    }
                }
                else
                {
                    // test validity
                    Tuple<bool, ICurve, List<SequenceSubCurve>> correct_subcurves = application_data.GetUpdated(_Tunnel.Profile.OuterCurve2D, _Tunnel.Profile.InnerCurves2D);
                    // Only a successful update (Item1) replaces the data; on failure the old
                    // application data and insertions stay as they are.
                    if (correct_subcurves.Item1)
                    {
                        ICurve push_out = correct_subcurves.Item2;
                        List<SequenceSubCurve> subcurves = correct_subcurves.Item3;

                        SupportApplicationData app_dat = new SupportApplicationData(
                       TunnelBCApplication.Side,
                       push_out,
                       center,
                       subcurves
                       );
                        Consume(app_dat);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// With no tunnel, profile or region list the count is 0, so every non-negative SyncRegion
        /// is reset to 0 along with the model's region; negative values pass through untouched.
        /// </summary>
        private void ValidateSyncRegion()
        {
            int region_count = _Tunnel?.Profile?.PolygonalRegions2D?.Count ?? 0;
            if (SyncRegion >= region_count)
            {
                SyncRegion = 0;
                _bc_model?.ResetRegion(0);
            }
        }

        /// <summary>
        /// Reads the entity ID and tunnel model ID stored in a curve's EntityData. A null curve,
        /// data of another type, or either ID missing all give the same pair of empty strings, so
        /// callers cannot tell these cases apart.
        /// </summary>
        public static Tuple<string, string> GetUIIfExist(ICurve ent)
        {
            string id = "";
            string tunnelID = "";
            Tuple<string, string> toRet = new Tuple<string, string>(id, tunnelID);

            if (ent == null)
            {
                return toRet;
            }
            object data = (ent as Entity)?.EntityData;
            if (data == null || !(data is EntityID))
            {
                return toRet;
            }

            EntityID ei = data as EntityID;

            if (ei?.ID == null || ei?.TunnelModelID == null)
            {
                return toRet;
            }

            return new Tuple<string, string>(ei?.ID, ei?.TunnelModelID);
        }

        /// <summary>
        /// Writes type, direction, mode and the active boundary-condition model; the bc_type label
        /// written here is what ReadHeader and ReadSeqModels use to pick the class to create, so
        /// _bc_model must be non-null when saving.
        /// </summary>
        private void WriteHeader(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            xData.Item("ent_type_", LORRAVIA.EnumViewConverter.GetEnumFileLabel(ent_type_));
            xData.Add(linear_direction.toXML(new LORRAVIA.XObjectElement("linear_direction", linear_direction.GetType()), xDoc)); ;
            xData.Item("application_mode_", LORRAVIA.EnumViewConverter.GetEnumFileLabel(application_data.application_mode));
            xData.Item("bc_type", _bc_model.FileLabel);
            xData.Add(_bc_model.toXML(new LORRAVIA.XObjectElement("_bc_model", _bc_model.GetType()), xDoc));
            xData.Item("is_conventional", is_conventional);
        }

        /// <summary>
        /// Mirrors WriteHeader. Each read uses the current value as its default, so a missing key
        /// keeps what the constructor set. A bc_type of FlatBCModel or SectorBCModel creates a
        /// fresh model before its XML is read; any other label reads into the existing model. The
        /// model and sub-curve lists are emptied at the end so ReadSeqModels fills them from
        /// scratch.
        /// </summary>
        private void ReadHeader(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc, ref String temp_bc_type)
        {
            temp_bc_type = "";
            string read_ent_type = xData.Item("ent_type_", LORRAVIA.EnumViewConverter.GetEnumFileLabel(ent_type_));
            ent_type_ = (BCSType)LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(BCSType), read_ent_type);
            linear_direction.fromXML(xData.ObjectElement("linear_direction"), xDoc);
            string app_mode = xData.Item("application_mode_", LORRAVIA.EnumViewConverter.GetEnumFileLabel(application_data.application_mode));
            // Only the mode field changes; the rest of application_data stays as the constructor
            // built it.
            application_data.application_mode = (TunnelBCApplication)LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(TunnelBCApplication), app_mode);
            temp_bc_type = xData.Item("bc_type", _bc_model.FileLabel);
            if (temp_bc_type == "FlatBCModel")
            {
                application_data._bc_model = new FlatBCModel(0, 0, 0);
            } else if (temp_bc_type == "SectorBCModel")
            {
                application_data._bc_model = new SectorBCModel();
            }
            // Reads the first element named _bc_model, which WriteHeader writes before the
            // per-model elements.
            _bc_model.fromXML(xData.ObjectElement("_bc_model"), xDoc);
            application_data.models.Clear();
            application_data.subcurves.Clear();
            is_conventional = xData.Item("is_conventional", is_conventional);
        }

        /// <summary>
        /// Each sub-curve is stored as its two IDs plus its three points as nine numbers, while the
        /// curve itself goes into the document's ArbitraryData as a clone under a key built from ID
        /// and the sub-curve's position; the models follow as further _bc_model elements.
        /// </summary>
        private void WriteSeqModels(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc) {
            // No actual phasing model yet
            List<SequenceSubCurve> scs = application_data.subcurves;
            int n_subcurves = xData.Item("n_sub_curves", scs.Count);
            LORRAVIA.XObjectElement xSubcurves = new LORRAVIA.XObjectElement("points", scs.GetType());
            for (int i = 0; i < n_subcurves; i++)
            {
                LORRAVIA.XObjectElement xSubcurve = new LORRAVIA.XObjectElement("Point", scs[i].GetType());

                Point3D p1 = scs[i].StartPt;
                Point3D p2 = scs[i].AuxPt;
                Point3D p3 = scs[i].EndPt;
                Tuple<string, string> guids = GetUIIfExist(scs[i].ICurveEntity);
                xSubcurve.Item("SubcurveEntityID", guids.Item1);
                xSubcurve.Item("TunnelEntityID", guids.Item2);
                xSubcurve.Item("p1.x", p1.X);
                xSubcurve.Item("p1.y", p1.Y);
                xSubcurve.Item("p1.z", p1.Z);

                xSubcurve.Item("p2.x", p2.X);
                xSubcurve.Item("p2.y", p2.Y);
                xSubcurve.Item("p2.z", p2.Z);

                xSubcurve.Item("p3.x", p3.X);
                xSubcurve.Item("p3.y", p3.Y);
                xSubcurve.Item("p3.z", p3.Z);

                xSubcurves.Add(xSubcurve);
                // For an ID of abc and i = 2 the key is <!Tunnel>abcsubcurves2; ReadSeqModels
                // builds the same key, so the model's ID must be the same when reading as when
                // writing.
                xDoc.ArbitraryData["<!Tunnel>" + ID + "subcurves" + i.ToString()] = (scs[i].ICurveEntity as Entity).Clone();
            }
            xData.Add(xSubcurves);

            int n_models = xData.Item("n_models", application_data.models.Count);
            for (int i = 0; i < n_models; i++)
            {
                xData.Add(application_data.models[i].toXML(new LORRAVIA.XObjectElement("_bc_model", application_data.models[i].GetType()), xDoc));
            }
        }

        /// <summary>
        /// Rebuilds the sub-curves and models written by WriteSeqModels. A sub-curve whose curve is
        /// neither found in ArbitraryData nor replaced by the conventional outer curve is dropped.
        /// Every extra model is built with the class named in the header, and the first of them
        /// becomes the active model.
        /// </summary>
        private void ReadSeqModels(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc, String temp_bc_type)
        {
            List<SequenceSubCurve> scs = application_data.subcurves;
            int n_subcurves = xData.Item("n_sub_curves", 0);
            LORRAVIA.XObjectElement xSubcurves = xData.ObjectElement("points");
            if (xSubcurves != null)
            {
                int j = 0;
                foreach (LORRAVIA.XObjectElement xSubcurve in xSubcurves.ObjectElements())
                {
                    ICurve entity = null;
                    Point3D p1 = new Point3D();
                    Point3D p2 = new Point3D();
                    Point3D p3 = new Point3D();
                    string sid = xSubcurve.Item("SubcurveEntityID", "");
                    string tid = xSubcurve.Item("TunnelEntityID", "");

                    p1.X = xSubcurve.Item("p1.x", p1.X);
                    p1.Y = xSubcurve.Item("p1.y", p1.Y);
                    p1.Z = xSubcurve.Item("p1.z", p1.Z);

                    p2.X = xSubcurve.Item("p2.x", p2.X);
                    p2.Y = xSubcurve.Item("p2.y", p2.Y);
                    p2.Z = xSubcurve.Item("p2.z", p2.Z);

                    p3.X = xSubcurve.Item("p3.x", p3.X);
                    p3.Y = xSubcurve.Item("p3.y", p3.Y);
                    p3.Z = xSubcurve.Item("p3.z", p3.Z);
                    if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "subcurves" + j.ToString()))
                    {
                        entity = xDoc.ArbitraryData["<!Tunnel>" + ID + "subcurves" + j.ToString()] as ICurve;
                    }
                    // Even when a stored clone exists, a conventional model discards it for the
                    // tunnel's current outer curve.
                    if (is_conventional)
                    {
                        entity = _Tunnel.Profile.OuterCurve2D;
                    }

                    // EntityData is set on the curve object itself, which for conventional models
                    // is the tunnel's outer curve, so GetUIIfExist on that curve returns these IDs
                    // afterwards.
                    if (entity != null)
                    {
                        (entity as Entity).EntityData = new EntityID(sid, tid);
                        SequenceSubCurve subc = new SequenceSubCurve(entity, p1, p2, p3);
                        application_data.subcurves.Add(subc);
                        j++;
                    }
                }
            }
            // The first "_bc_model" element is the header model; the per-model elements follow it
            // in the order they were written.
            int n_models = xData.Item("n_models", 0);
            // With an unrecognised bc_type no model is created, the list stays empty, and the
            // header model remains active.
            for (int i = 0; i < n_models; i++)
            {
                LORRAVIA.IBCModel temp_bc_model = null;
                if(temp_bc_type == "FlatBCModel")
                {
                    temp_bc_model = new FlatBCModel(0, 0, 0);
                } else if (temp_bc_type == "SectorBCModel")
                {
                    temp_bc_model = new SectorBCModel();
                }
                if(temp_bc_model != null)
                {
                    temp_bc_model.fromXML(new LORRAVIA.XObjectElement(xData.Elements("_bc_model").ElementAt(i + 1)), xDoc);
                    application_data.models.Add(temp_bc_model);
                }
            }
            // The header model is replaced by the first listed model whenever any were read.
            if (application_data.models.Count > 0)
            {
                application_data._bc_model = application_data.models.First();
            }
        }

        /// <summary>
        /// Stores clones of the application entity and the cached surface; when no surface was
        /// cached, the next sampling call after loading builds it.
        /// </summary>
        private void WriteEntities(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            if (application_data.entity != null)
            {
                xDoc.ArbitraryData["<!Tunnel>" + ID + "entity"] = application_data.entity.Clone();
            }

            if (inflated != null)
            {
                xDoc.ArbitraryData["<!Tunnel>" + ID + "inflated"] = inflated.Clone();
            }
        }

        /// <summary>
        /// Restores the application entity and, when present, the cached surface, a Brep being
        /// regenerated and rebuilt at 0.01 before use. Absent keys leave the current values in
        /// place.
        /// </summary>
        private void ReadEntities(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "entity"))
            {
                application_data.entity = xDoc.ArbitraryData["<!Tunnel>" + ID + "entity"] as Entity;
            }

            if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "inflated"))
            {
                inflated = xDoc.ArbitraryData["<!Tunnel>" + ID + "inflated"] as Entity;
                if (inflated is Brep)
                {
                    (inflated as Brep).Regen(0.01);
                    (inflated as Brep).Rebuild(0.01, false);
                }
            }
        }

        /// <summary>
        /// Saves property objects by ID only, so ReadProps must find the same IDs in the project;
        /// liner_prop, bolt_prop and beam_prop must be non-null here.
        /// </summary>
        public void WriteProps(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            xData.Item("offset_start", offset_start);
            xData.Item("offset_end", offset_end);

            xData.Item("bolt_application_prop.HorizontalSpacing", bolt_application_prop.HorizontalSpacing);
            xData.Item("bolt_application_prop.VerticalSpacing", bolt_application_prop.VerticalSpacing);
            xData.Item("bolt_application_prop.Length", bolt_application_prop.Length);
            xData.Item("bolt_application_prop.HorizontalOffset", bolt_application_prop.HorizontalOffset);
            xData.Item("bolt_application_prop.VerticalOffset", bolt_application_prop.VerticalOffset);

            xData.Item("AxisDirection", LORRAVIA.EnumViewConverter.GetEnumFileLabel(beam_application_prop.AxisDirection));
            xData.Item("Axis", LORRAVIA.EnumViewConverter.GetEnumFileLabel(beam_application_prop.Axis));

            xData.Item("beam_application_prop.AxisVectorX", beam_application_prop.AxisVectorX);
            xData.Item("beam_application_prop.AxisVectorY", beam_application_prop.AxisVectorY);
            xData.Item("beam_application_prop.AxisVectorZ", beam_application_prop.AxisVectorZ);
            xData.Item("beam_application_prop.AxisTrend", beam_application_prop.AxisTrend);
            xData.Item("beam_application_prop.AxisPlunge", beam_application_prop.AxisPlunge);

            xData.Item("liner_id", liner_prop.ID);
            xData.Item("bolt_id", bolt_prop.ID);
            xData.Item("beam_id", beam_prop.ID);

            xData.Item("InstallStage", InstallStage);
            xData.Item("RemoveStage", RemoveStage);
            xData.Item("isRemoved", isRemoved);

            xData.Item("syncMode", LORRAVIA.EnumViewConverter.GetEnumFileLabel(syncMode));
            xData.Item("sync_region_id", SyncRegion);

            xData.Add(load_prop.toXML(new LORRAVIA.XObjectElement("load_prop", load_prop.GetType()), xDoc));

            xData.Item("ApplicationDefined", ApplicationDefined);
            xData.Item("IsAutoRemoveInExcavation", IsAutoRemoveInExcavation);
        }

        /// <summary>
        /// Reads in WriteProps order, each value defaulting to the current one except the sync
        /// region, whose default is 0, and the three property IDs, whose default is empty.
        /// Properties are looked up by ID, and each becomes null when the lookup does not yield the
        /// expected type.
        /// </summary>
        public void ReadProps(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc) {
            offset_start = xData.Item("offset_start", offset_start);
            offset_end = xData.Item("offset_end", offset_end);

            bolt_application_prop.HorizontalSpacing = xData.Item("bolt_application_prop.HorizontalSpacing", bolt_application_prop.HorizontalSpacing);
            bolt_application_prop.VerticalSpacing = xData.Item("bolt_application_prop.VerticalSpacing", bolt_application_prop.VerticalSpacing);
            bolt_application_prop.Length = xData.Item("bolt_application_prop.Length", bolt_application_prop.Length);
            bolt_application_prop.HorizontalOffset = xData.Item("bolt_application_prop.HorizontalOffset", bolt_application_prop.HorizontalOffset);
            bolt_application_prop.VerticalOffset = xData.Item("bolt_application_prop.VerticalOffset", bolt_application_prop.VerticalOffset);

            string read_dir = xData.Item("AxisDirection", LORRAVIA.EnumViewConverter.GetEnumFileLabel(beam_application_prop.AxisDirection));
            beam_application_prop.AxisDirection = (LORRAVIA.BeamAxis.AxisDirectionType)LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(LORRAVIA.BeamAxis.AxisDirectionType), read_dir);
            string read_axis = xData.Item("Axis", LORRAVIA.EnumViewConverter.GetEnumFileLabel(beam_application_prop.Axis));
            beam_application_prop.Axis = (LORRAVIA.BeamAxis.AxisType)LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(LORRAVIA.BeamAxis.AxisType), read_axis);

            beam_application_prop.AxisVectorX = xData.Item("beam_application_prop.AxisVectorX", beam_application_prop.AxisVectorX);
            beam_application_prop.AxisVectorY = xData.Item("beam_application_prop.AxisVectorY", beam_application_prop.AxisVectorY);
            beam_application_prop.AxisVectorZ = xData.Item("beam_application_prop.AxisVectorZ", beam_application_prop.AxisVectorZ);
            beam_application_prop.AxisTrend = xData.Item("beam_application_prop.AxisTrend", beam_application_prop.AxisTrend);
            beam_application_prop.AxisPlunge = xData.Item("beam_application_prop.AxisPlunge", beam_application_prop.AxisPlunge);

            String read_liner_id = xData.Item("liner_id", "");
            String read_bolt_id = xData.Item("bolt_id", "");
            String read_live_id = xData.Item("beam_id", "");

            LORRAVIA.PropertyData liner;
            Aux.GetLinerPropertyFromID(CADStagedProject, read_liner_id, out liner);
            liner_prop = liner as LORRAVIA.LiningData;

            LORRAVIA.PropertyData bolt;
            Aux.GetBoltPropertyFromID(CADStagedProject, read_bolt_id, out bolt);
            bolt_prop = bolt as LORRAVIA.BoltData;

            LORRAVIA.PropertyData beam;
            Aux.GetBeamPropertyFromID(CADStagedProject, read_live_id, out beam);
            beam_prop = beam as LORRAVIA.BeamData;

            InstallStage = xData.Item("InstallStage", InstallStage);
            RemoveStage = xData.Item("RemoveStage", RemoveStage);
            isRemoved = xData.Item("isRemoved", isRemoved);

            string ch_syncModel = xData.Item("syncMode", LORRAVIA.EnumViewConverter.GetEnumFileLabel(syncMode));
            syncMode = (SyncMode)LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(SyncMode), ch_syncModel);
            int ch_sync_region = xData.Item("sync_region_id", 0);
            // Assigned without a range check; ValidateSyncRegion resets an out-of-range index at
            // the next ReApply.
            SyncRegion = ch_sync_region;

            load_prop.fromXML(xData.ObjectElement("load_prop"), xDoc);

            ApplicationDefined = xData.Item("ApplicationDefined", ApplicationDefined);
            IsAutoRemoveInExcavation = xData.Item("IsAutoRemoveInExcavation", IsAutoRemoveInExcavation);
        }

        private void Validate()
        {
            if (_bc_model is FlatBCModel)
            {
            }
        }
        /// <summary>
        /// Public xml support interface
        /// </summary>
        /// <param name="xData"></param>
        /// <param name="xDoc"></param>

        public override void fromXML(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // The order matters: ReadHeader creates the model, clears the lists, reads the
            // is_conventional value that ReadSeqModels needs and hands over the bc_type label;
            // ReadEntities and ReadProps then fill the rest in the same order toXML writes it.
            String bc_type = "";
            base.fromXML(xData, xDoc);
            ReadHeader(xData, xDoc, ref bc_type);
            ReadSeqModels(xData, xDoc, bc_type);
            ReadEntities(xData, xDoc);
            ReadProps(xData, xDoc);
        }

        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // Base data first, then the four blocks in the order fromXML reads them.
            base.toXML(xData, xDoc);
            WriteHeader(xData, xDoc);
            WriteSeqModels(xData, xDoc);
            WriteEntities(xData, xDoc);
            WriteProps(xData, xDoc);
            Validate();

            return xData;
        }

        /// <summary>
        /// Support arbitrary entity creation
        /// </summary>
        private Entity inflated;

        /// <summary>
        /// Region index from the active model; GetPreview and GetPreviewRegionMesh treat -1 and
        /// values at or above the region count as no region. It needs application_data and its
        /// _bc_model to be set.
        /// </summary>
        private int region_reference { get { return application_data._bc_model.region_ref;  } }

        /// <summary>
        /// Overwritten by every get_locations call, so it holds only the latest preview grid.
        /// </summary>
        public List<Point3D> locations { get; private set; }

        /// <summary>
        /// Sections of the support surface at every horizontal spacing along the tunnel path, as
        /// regions (see get_3d_side_beam_inflated_regions); built anew on each read, so a caller may
        /// move them.
        /// </summary>
        public List<Entity> _mesh_region { get { return get_3d_side_beam_inflated_regions(_Tunnel.Path.Path); } }

        /// <summary>
        /// Collects the planar regions of one material-sequence region whose start depth lies in
        /// the range widened by 0.01 on each side: with start 10 and end 20, a depth of 9.995 is
        /// kept and 9.98 is skipped. Only the first Planar3D entity of each entry is taken, cast to
        /// Region. Region -1 gives an empty list.
        /// </summary>
        public List<Region> GetAllPlanes(int region_id, double start, double end)
        {
            var tol = 0.01;
            List<Region> planes = new List<Region>();
            if (region_id == -1) return planes;

            if (_Tunnel.Materials.MaterialSequences[region_id].Sequences.Count == 0)
            {
                double depth_start = _Tunnel.Materials.MaterialSequences[region_id].TruncateStartDepth;
                double depth_end = _Tunnel.Materials.MaterialSequences[region_id].TruncateEndDepth;
                if (depth_start < start - tol || depth_start > end + tol)
                {
                    return planes;
                }
                planes.Add(_Tunnel.Materials.MaterialSequences[region_id].Planar3D.First() as Region);
            }
            else
            {
                foreach (var model in _Tunnel.Materials.MaterialSequences[region_id].MaterialSequence)
                {
                    double depth_start = model.D0;
                    double depth_end = model.D1;

                    if (depth_start < start - tol || depth_start > end + tol)
                    {
                        continue;
                    }
                    planes.Add(model.Planar3D.First() as Region);
                }
            }
            return planes;
        }

        /// <summary>
        /// Same depth filter as GetAllPlanes, but returns path parameters: each accepted segmenting
        /// path's TStart, or the path's start parameter t0 when the region has no segmenting paths
        /// and its truncated start depth is in range.
        /// </summary>
        public List<double> GetAllT(int region_id, double start, double end)
        {
            var tol = 0.01;
            List<double> planes = new List<double>();
            if (region_id == -1) return planes;

            if (_Tunnel.Materials.MaterialSequences[region_id].SegmentingPaths.Count == 0)
            {
                double depth_start = _Tunnel.Materials.MaterialSequences[region_id].TruncateStartDepth;
                double depth_end = _Tunnel.Materials.MaterialSequences[region_id].TruncateEndDepth;

                if (depth_start < start - tol || depth_start > end + tol)
                {
                    return planes;
                }
                planes.Add(_Tunnel.Path.Path.Domain.t0);
            }
            else
            {
                foreach (var model in _Tunnel.Materials.MaterialSequences[region_id].SegmentingPaths)
                {
                    double depth_start = model.StartLength;
                    double depth_end = model.EndLength;

                    if (depth_start < start - tol || depth_start > end + tol)
                    {
                        continue;
                    }
                    planes.Add(model.TStart);
                }
            }
            return planes;
        }

        /// <summary>
        /// Returns the parameter bounds of the segment around volume_central. A segment qualifies
        /// only when volume_central lies strictly between its TStart and TEnd; its TStart is added,
        /// and its TEnd as well when it is the last segment. With segments [0, 0.4] and [0.4, 1],
        /// 0.5 gives [0.4, 1], 0.2 gives [0], and exactly 0.4 gives an empty list. Without
        /// segmenting paths the whole domain, t0 and t1, is returned.
        /// </summary>
        public List<double> GetFrontBackT(int region_id, double volume_central)
        {
            List<double> planes = new List<double>();
            if (region_id == -1) return planes;

            if (_Tunnel.Materials.MaterialSequences[region_id].SegmentingPaths.Count == 0)
            {
                planes.Add(_Tunnel.Path.Path.Domain.t0);
                planes.Add(_Tunnel.Path.Path.Domain.t1);
            }
            else
            {
                SubPathParameters last = _Tunnel.Materials.MaterialSequences[region_id].SegmentingPaths.Last();

                foreach (var model in _Tunnel.Materials.MaterialSequences[region_id].SegmentingPaths)
                {
                    if (model.TStart < volume_central && model.TEnd > volume_central)
                    {
                        planes.Add(model.TStart);
                        if (model == last)
                        {
                            planes.Add(model.TEnd);
                        }
                    }

                }
            }
            return planes;
        }

        /// <summary>
        /// Lists the start length of every segmenting path plus the end length of the last one, so
        /// segments [0, 40] and [40, 100] give [0, 40, 100]. Without segmenting paths it returns 0
        /// and the full path length; region -1 gives an empty list.
        /// </summary>
        public List<double> GetDinstances(int region_id, double volume_central)
        {
            List<double> distancess = new List<double>();
            if (region_id == -1) return distancess;

            if (_Tunnel.Materials.MaterialSequences[region_id].SegmentingPaths.Count == 0)
            {
                distancess.Add(0);
                distancess.Add(_Tunnel.Path.Path.Length());
            }
            else
            {
                SubPathParameters last = _Tunnel.Materials.MaterialSequences[region_id].SegmentingPaths.Last();

                foreach (var model in _Tunnel.Materials.MaterialSequences[region_id].SegmentingPaths)
                {
                    distancess.Add(model.StartLength);
                    if (model == last)
                    {
                        distancess.Add(model.EndLength);
                    }
                }
            }
            return distancess;
        }

        /// <summary>
        /// Samples a 2D profile by arc length from the length at its start parameter up to, but not
        /// including, the length at its end, one sample every discretization_2d, which has to be
        /// positive for the loop to end. A length of 10 with a step of 3 gives samples at 0, 3, 6
        /// and 9. Sampling stops early when a length cannot be turned into a parameter.
        /// </summary>
        public Tuple<List<Point3D>, List<Vector3D>> get_2d_side_locations(ICurve profile, double discretization_2d = 1)
        {
            List<Vector3D> normals_2d = new List<Vector3D>();
            List<Point3D> locations_2d = new List<Point3D>();

            double low;
            profile.GetLengthFromParam(profile.Domain.t0, out low);

            double high;
            profile.GetLengthFromParam(profile.Domain.t1, out high);

            BrepOperations bo = new BrepOperations();
            bool is_forward = bo.IsOrientedClockwise(profile, _Tunnel.Profile.Outer2DCenter);
            for (double i = low; i < high; i += discretization_2d)
            {
                double param;
                if (!profile.GetParamFromLength(i, out param))
                {
                    break;
                }
                // Crossing the tangent with +Z gives its clockwise perpendicular in the XY plane:
                // tangent (1, 0, 0) gives (0, -1, 0). It keeps the tangent's length, so it is not
                // a unit vector.
                Vector3D normal_2d = Vector3D.Cross(profile.TangentAt(param), new Vector3D(0, 0, 1));
                Point3D location_2d = profile.PointAt(param);
                normal_2d.Z = 0;
                // Reversed when the profile winds clockwise around the outer centre, so the
                // normals point to the same side whichever direction the curve runs.
                if (is_forward)
                {
                    normal_2d *= -1;
                }

                locations_2d.Add(location_2d);
                normals_2d.Add(normal_2d);
            }

            return new Tuple<List<Point3D>, List<Vector3D>>(locations_2d, normals_2d);
        }

        /// <summary>
        /// Turns the normals into points so both lists can go into PointCloud objects; fresh
        /// objects are made on each call, so transforming them leaves the shared 2D samples
        /// unchanged for the next path station.
        /// </summary>
        private Tuple<List<Point3D>, List<Point3D>> CopyPoints(Tuple<List<Point3D>, List<Vector3D>> in_)
        {
            List<Point3D> out2 = new List<Point3D>();
            List<Point3D> out1 = new List<Point3D>();

            for (int i = 0; i < in_.Item1.Count; i++)
            {
                out1.Add(new Point3D(in_.Item1[i].X, in_.Item1[i].Y, in_.Item1[i].Z));
            }

            for (int i = 0; i < in_.Item2.Count; i++)
            {
                out2.Add(new Point3D(in_.Item2[i].X, in_.Item2[i].Y, in_.Item2[i].Z));
            }

            return new Tuple<List<Point3D>, List<Point3D>>(out1, out2);
        }

        /// <summary>
        /// Builds beam lines across the swept surface. For each parametric surface of each face,
        /// the u and v bounds come from inverting its tessellation vertices: domain_min and
        /// domain_width end up holding the smallest and largest u, domain_max and domain_height the
        /// smallest and largest v. Stations start at horizontal_offset along the path and repeat
        /// every horizontal_spacing, so with offset 1, spacing 3 and a path 10 long they lie at 1,
        /// 4 and 7. At each station one line of surface points is evaluated across the full u
        /// range.
        /// </summary>
        public List<Entity> get_3d_side_beam_inflated_curves(ICurve path)
        {
            List<Entity> three_d_inflated_entities = new List<Entity>();
            if (_bc_model == null || _bc_model is FlatBCModel)
            {
                return three_d_inflated_entities;
            }

            if (inflated == null)
            {
                BuildInflated();
            }

            if (inflated == null)
            {
                return three_d_inflated_entities;
            }

            double horizontal_spacing = bolt_application_prop.HorizontalSpacing;
            // Spacing below 0.2 is raised to 0.2, which keeps the station count bounded for tiny
            // or zero input.
            horizontal_spacing = horizontal_spacing < .2 ? .2 : horizontal_spacing;

            double horizontal_offset = bolt_application_prop.HorizontalOffset;
            // A negative offset counts as the same distance from the path start.
            horizontal_offset = Math.Abs(horizontal_offset);

            Dictionary<double, List<Point3D>> droid = new Dictionary<double, List<Point3D>>(
                new AuxilaryAlgorithms.DoubleEqualityComparer());
            Dictionary<double, Surface> surface_droid = new Dictionary<double, Surface>();

            Brep solid = inflated as Brep;
            double tolerance = GetBrepTol();
            // Caches the path parameter for each station length, so each station is looked up once
            // even when several surfaces are sampled.
            var domain_to_length = new Dictionary<double, double>();
            BrepOperations.Rebuild(ref solid, tolerance);
            foreach (Brep.Face face in (inflated as Brep).Faces)
            {
                foreach (Surface surf in face.Parametric)
                {
                    double domain_min = double.MaxValue;
                    double domain_max = double.MaxValue;
                    double domain_width = double.MinValue;
                    double domain_height = double.MinValue;
                    foreach (Point3D vertex in face.Tessellation.First().Vertices)
                    {
                        double domain_u;
                        double domain_v;
                        Vector2D pr;
                        if (surf.PointInversion(vertex, 0.0000000001, out domain_u, out domain_v, out pr))
                        {
                            domain_min = Math.Min(domain_min, domain_u);
                            domain_max = Math.Min(domain_max, domain_v);
                            domain_width = Math.Max(domain_width, domain_u);
                            domain_height = Math.Max(domain_height, domain_v);
                        }
                    }

                    Point3D start = surf.Evaluate(domain_min, domain_max);
                    Point3D end = surf.Evaluate(domain_width, domain_max);
                    var tot_length = path.Length();
                    var tot_radial_width = start.DistanceTo(end);
                    double rad_infl_depth = horizontal_spacing;

                    // Converts a step of 0.1 length units into u: a u range of 2 across a straight
                    // distance of 4 between the surface's first and last points along u gives
                    // 0.05, about 40 points per line.
                    double delta_radial_domain = 0.1 * (domain_width - domain_min) / tot_radial_width;
                    double delta_height_domain = rad_infl_depth * (domain_height - domain_max) / tot_length;
                    double start_height_domain = horizontal_offset * (domain_height - domain_max) / tot_length;
                    double lame_height_extension = 0.1 * (domain_height - domain_max) / tot_length;

                    int index = 0;
                    var droid_tot = 0.0;
                    droid_tot += horizontal_offset;
                    while (droid_tot < tot_length)
                    {
                        if (!domain_to_length.ContainsKey(droid_tot))
                        {
                            double param_val;
                            path.GetParamFromLength(droid_tot, out param_val);
                            domain_to_length[droid_tot] = param_val;
                        }


                        // Maps the path parameter linearly into the surface's v range: t0 = 0, t1
                        // = 2, parameter 0.5 and v from 1 to 3 give 0.25 * 2 + 1 = 1.5.
                        var domain_v_ = ((domain_to_length[droid_tot] - path.Domain.t0) /
                            (path.Domain.t1 - path.Domain.t0)) * (domain_height - domain_max) + domain_max;
                        // The station index restarts at 0 for each surface, so station k of every
                        // surface appends to the same list and becomes part of one polyline.
                        if (!droid.ContainsKey(index))
                        {
                            droid.Add(index, new List<Point3D>());
                        }
                        surface_droid[index] = surf;

                        double start_radial_domain = domain_min;
                        while (start_radial_domain < domain_width)
                        {
                            var new_dot = surf.Evaluate(start_radial_domain, domain_v_);
                            droid[index].Add(new_dot);
                            start_radial_domain += delta_radial_domain;
                        }
                        index++;
                        droid_tot += horizontal_spacing;
                    }
                }
            }

            foreach (var line in droid)
            {
                LinearPath lp = new LinearPath(line.Value);
                three_d_inflated_entities.Add(lp);
            }

            return three_d_inflated_entities;
        }

        /// <summary>
        /// Turns each beam line into a region through BuildBeamAuxRegion. A line whose points are
        /// collinear within 0.01 gets the path point nearest its start appended as an extra vertex,
        /// since collinear vertices alone enclose no area; other lines are used as they are, and
        /// entities that are not LinearPath are skipped.
        /// </summary>
        public List<Entity> get_3d_side_beam_inflated_regions(ICurve path)
        {
            BrepOperations bo = new BrepOperations();
            var paths = get_3d_side_beam_inflated_curves(path);
            List<Entity> cbbregions = new List<Entity>();
            foreach (var p in paths)
            {
                if (p is LinearPath)
                {
                    LinearPath lp = p as LinearPath;
                    Segment3D s;
                    if (lp.IsLinear(0.01, out s))
                    {
                        double initial_param;
                        path.Project(lp.StartPoint, out initial_param);
                        Point3D t_ = path.PointAt(initial_param);
                        List<Point3D> super_set_p = new List<Point3D>((lp as Entity).Vertices);
                        super_set_p.Add(t_);
                        lp = new LinearPath(super_set_p);
                    }
                    cbbregions.Add(bo.BuildBeamAuxRegion(lp));
                }
            }

            return cbbregions;
        }

        /// <summary>
        /// Produces bolt positions and directions on the swept surface. It first settles the sign
        /// of the normals from the profile's winding and the path type, then builds station lines
        /// across the surface in the same way as get_3d_side_beam_inflated_curves, and finally
        /// walks each line in a fixed parameter step, giving at each step a point and the cross
        /// product of the line's tangent with the tunnel path's tangent. It returns empty lists for
        /// no model, a FlatBCModel, or a surface that cannot be built.
        /// </summary>
        public Tuple<List<Point3D>, List<Vector3D>> get_3d_side_bolt_inflated_locations(ICurve path, ICurve curve_2d)
        {
            List<Point3D> all_points = new List<Point3D>();
            List<Vector3D> all_normal = new List<Vector3D>();
            Tuple<List<Point3D>, List<Vector3D>> three_d_inflated_entities = new Tuple<List<Point3D>, List<Vector3D>>(all_points, all_normal);

            if (_bc_model == null || _bc_model is FlatBCModel)
            {
                return three_d_inflated_entities;
            }
            BrepOperations bo = new BrepOperations();
            // Starting value for the normal sign; the branches below replace or invert it
            // according to the path type.
            bool drilled_outilne_is_clockwise = !bo.IsOrientedClockwise(curve_2d, _Tunnel.Profile.Outer2DCenter);

            if (_Tunnel.Path.PathType == TunnelPathType.DATA || _Tunnel.Path.PathType == TunnelPathType.PLANAR_DRAW)
            {
                try
                {
                    if (_Tunnel.Path.PathType == TunnelPathType.DATA || _Tunnel.Path.PathType == TunnelPathType.PLANAR_DRAW)
                    {
                        // Uses uprotected API, might fail, adversarial W&C could result in wrong orientation
                        Entity curve_2d_ = (curve_2d as Entity).Clone() as Entity;
                        Plane profile_plane = _Tunnel.Profile.GetProfilePlane();
                        Transformation profile_transformation = _Tunnel.Profile.GetProfileTransformation();
                        curve_2d_.TransformBy(profile_transformation);
                        profile_plane.Flip();
                        // Checked in 3D, on the profile moved into place and seen against the
                        // flipped profile plane; an exception anywhere in this block keeps
                        // whatever value the flag had reached.
                        drilled_outilne_is_clockwise = !bo.IsOrientedClockwise(curve_2d_ as ICurve, _Tunnel.Profile.OuterCenter, profile_plane);
                        // ... and extrusion direction could be flipped, although this seems to be WAD in RFC and might be common
                        if (_Tunnel.Path.ExtrudeParameters.Depth < 0)
                        {
                            drilled_outilne_is_clockwise = !drilled_outilne_is_clockwise;
                        }
                    }
                }
                catch
                {
                    // no op
                }
            }
            else
            {
                // Inflated orientation can also be chnaged by custom orientation - thus must also flip the meaning of the normal
                Vector3D cdo = _Tunnel.Profile.CustomOrientation.Item1.Vector;
                Vector3D cdo_clone = cdo.Clone() as Vector3D;
                Vector3D up = new Vector3D(0, 1, 0);

                // Only the Y component of the custom orientation counts: (0, -1, 0) gives -1 and
                // inverts the sign, while (1, 0, 0) gives 0 and leaves it.
                if (Vector3D.Dot(cdo_clone, up) < 0)
                {
                    drilled_outilne_is_clockwise = !drilled_outilne_is_clockwise;
                }
            }

            if (inflated == null)
            {
                BuildInflated();
            }

            if (inflated == null)
            {
                return three_d_inflated_entities;
            }

            double horizontal_spacing = bolt_application_prop.HorizontalSpacing;
            horizontal_spacing = horizontal_spacing < .2 ? .2 : horizontal_spacing;
            double vertical_spacing = bolt_application_prop.VerticalSpacing;
            vertical_spacing = vertical_spacing < .2 ? .2 : vertical_spacing;

            double horizontal_offset = bolt_application_prop.HorizontalOffset;
            horizontal_offset = Math.Abs(horizontal_offset);
            double start_t;
            // only_west depends on whether the vertical spacing maps to a negative parameter on
            // the 2D curve; for data and planar-draw paths it is always false.
            curve_2d.GetParamFromLength(vertical_spacing, out start_t);
            bool only_west = start_t < 0;
            if (_Tunnel.Path.PathType == TunnelPathType.DATA || _Tunnel.Path.PathType == TunnelPathType.PLANAR_DRAW)
            {
                only_west = false;
            }

            Dictionary<double, List<Point3D>> droid = new Dictionary<double, List<Point3D>>(
                new AuxilaryAlgorithms.DoubleEqualityComparer());
            Dictionary<double, Surface> surface_droid = new Dictionary<double, Surface>();

            Brep solid = inflated as Brep;
            double tolerance = GetBrepTol();
            var domain_to_length = new Dictionary<double, double>();
            BrepOperations.Rebuild(ref solid, tolerance);
            foreach (Brep.Face face in (inflated as Brep).Faces)
            {
                foreach (Surface surf in face.Parametric)
                {
                    double domain_min = double.MaxValue;
                    double domain_max = double.MaxValue;
                    double domain_width = double.MinValue;
                    double domain_height = double.MinValue;
                    foreach (Point3D vertex in face.Tessellation.First().Vertices)
                    {
                        double domain_u;
                        double domain_v;
                        Vector2D pr;
                        if (surf.PointInversion(vertex, 0.0000000001, out domain_u, out domain_v, out pr))
                        {
                            domain_min = Math.Min(domain_min, domain_u);
                            domain_max = Math.Min(domain_max, domain_v);
                            domain_width = Math.Max(domain_width, domain_u);
                            domain_height = Math.Max(domain_height, domain_v);
                        }
                    }

                    Point3D start = surf.Evaluate(domain_min, domain_max);
                    Point3D end = surf.Evaluate(domain_width, domain_max);
                    var tot_length = path.Length();
                    var tot_radial_width = start.DistanceTo(end);
                    double rad_infl_depth = horizontal_spacing;

                    double delta_radial_domain = 0.1 * (domain_width - domain_min) / tot_radial_width;
                    double delta_height_domain = rad_infl_depth * (domain_height - domain_max) / tot_length;
                    double start_height_domain = horizontal_offset * (domain_height - domain_max) / tot_length;
                    double lame_height_extension = 0.1 * (domain_height - domain_max) / tot_length;

                    int index = 0;
                    var droid_tot = 0.0;
                    droid_tot += horizontal_offset;
                    while (droid_tot < tot_length)
                    {
                        if (!domain_to_length.ContainsKey(droid_tot))
                        {
                            double param_val;
                            path.GetParamFromLength(droid_tot, out param_val);
                            domain_to_length[droid_tot] = param_val;
                        }


                        var domain_v_ = ((domain_to_length[droid_tot] - path.Domain.t0) /
                            (path.Domain.t1 - path.Domain.t0)) * (domain_height - domain_max) + domain_max;
                        if (!droid.ContainsKey(index))
                        {
                            droid.Add(index, new List<Point3D>());
                        }

                        surface_droid[index] = surf;

                        double start_radial_domain = domain_min;
                        while (start_radial_domain < domain_width)
                        {
                            var new_dot = surf.Evaluate(start_radial_domain, domain_v_);
                            droid[index].Add(new_dot);
                            start_radial_domain += delta_radial_domain;
                        }
                        index++;
                        droid_tot += horizontal_spacing;
                    }
                }
            }

            foreach (var line in droid)
            {
                LinearPath lp = new LinearPath(line.Value);
                lp.Regen(0.01);
                // Use raw locations to derrive transformation
                Point3D[] locs = lp.GetPointsByLength(vertical_spacing);
                double len_start; lp.GetLengthFromParam(lp.Domain.t0, out len_start);
                double len_end; lp.GetLengthFromParam(lp.Domain.t1, out len_end);
                if (locs.Any())
                {
                    double u0 = 0;
                    path.Project(locs.First(), out u0);
                    // One path tangent per line, taken at the projection of its first sample; when
                    // TangentAt yields null the path's start tangent is used.
                    Vector3D orientation = path.TangentAt(u0);
                    if (orientation == null)
                    {
                        orientation = path.StartTangent;
                    }
                    double np;
                    // The parameter at length vertical_spacing serves as a fixed parameter step
                    // from t0 to t1; a step of 0 yields a single point and ends the loop.
                    lp.GetParamFromLength(vertical_spacing, out np);

                    var domain = lp.Domain;
                    Surface surface = surface_droid[line.Key];

                    double cur_t = lp.Domain.t0;
                    while (cur_t < lp.Domain.t1)
                    {
                        Tuple<Point3D, Vector3D> p = GetPointOrientation(surface, cur_t, lp, orientation);
                        Vector3D normal = p.Item2;
                        // Each flag inverts the normal, so when both are set the two inversions
                        // cancel.
                        if (only_west)
                        {
                            normal *= -1;
                        }
                        if (drilled_outilne_is_clockwise)
                        {
                            normal *= -1;
                        }
                        all_points.Add(p.Item1);
                        all_normal.Add(normal);

                        if (np == 0)
                        {
                            break;
                        }
                        cur_t += np;
                    }
                }
            }
            return three_d_inflated_entities;
        }

        /// <summary>
        /// Returns the profile point at cur_t and the cross product of the profile's tangent there
        /// with tang; the vector is not normalized.
        /// </summary>
        private Tuple<Point3D, Vector3D> GetPointOrientation(Surface surf, double cur_t, ICurve profile, Vector3D tang)
        {
            Point3D pt = profile.PointAt(cur_t);
            double id;
            double jd;
            Vector2D jab;
            surf.PointInversion(pt, 0.01, out id, out jd, out jab);

            Vector3D orien = Vector3D.Cross(profile.TangentAt(cur_t), tang);
            return new Tuple<Point3D, Vector3D>(pt, orien);
        }

        /// <summary>
        /// Produces load points on the swept surface: for each surface, one line at its lowest v
        /// and one 0.1 path-length units below its highest v, then three samples per line at its
        /// start, middle and end. The normal is the line's tangent crossed with the path tangent at
        /// the projection of the line's first vertical_spacing sample, inverted when either
        /// only_west or the clockwise flag holds. It returns empty lists for no model, a
        /// FlatBCModel, no surface or fewer than two lines, and at most six points otherwise.
        /// </summary>
        public Tuple<List<Point3D>, List<Vector3D>> get_3d_side_load_inflated_locations(ICurve path, ICurve curve_2d)
        {
            List<Point3D> all_points = new List<Point3D>();
            List<Vector3D> all_normal = new List<Vector3D>();
            Tuple<List<Point3D>, List<Vector3D>> three_d_inflated_entities = new Tuple<List<Point3D>, List<Vector3D>>(all_points, all_normal);

            if (_bc_model == null || _bc_model is FlatBCModel)
            {
                return three_d_inflated_entities;
            }
            BrepOperations bo = new BrepOperations();

            if (inflated == null)
            {
                BuildInflated();
            }

            if (inflated == null)
            {
                return three_d_inflated_entities;
            }

            double horizontal_spacing = bolt_application_prop.HorizontalSpacing;
            horizontal_spacing = horizontal_spacing < .2 ? .2 : horizontal_spacing;
            double vertical_spacing = bolt_application_prop.VerticalSpacing;
            vertical_spacing = vertical_spacing < .2 ? .2 : vertical_spacing;

            Dictionary<double, List<Point3D>> droid = new Dictionary<double, List<Point3D>>(
                new AuxilaryAlgorithms.DoubleEqualityComparer());
            Dictionary<double, Surface> surface_droid = new Dictionary<double, Surface>();

            Brep solid = inflated as Brep;
            double tolerance = GetBrepTol();
            BrepOperations.Rebuild(ref solid, tolerance);
            bool drilled_outilne_is_clockwise = !bo.IsOrientedClockwise(curve_2d, _Tunnel.Profile.Outer2DCenter);

            if (_Tunnel.Path.PathType == TunnelPathType.DATA || _Tunnel.Path.PathType == TunnelPathType.PLANAR_DRAW)
            {
                // Custom orientation could flip profile orientation
                try
                {
                    if (_Tunnel.Path.PathType == TunnelPathType.DATA || _Tunnel.Path.PathType == TunnelPathType.PLANAR_DRAW)
                    {
                        Entity curve_2d_ = (curve_2d as Entity).Clone() as Entity;
                        Plane profile_plane = _Tunnel.Profile.GetProfilePlane();
                        Transformation profile_transformation = _Tunnel.Profile.GetProfileTransformation();
                        curve_2d_.TransformBy(profile_transformation);
                        // Unlike the bolt method, the unflipped profile plane is used here and the
                        // result is taken without negation.
                        drilled_outilne_is_clockwise = bo.IsOrientedClockwise(curve_2d_ as ICurve, _Tunnel.Profile.OuterCenter, profile_plane);

                        if (_Tunnel.Path.ExtrudeParameters.Depth < 0)
                        {
                            drilled_outilne_is_clockwise = !drilled_outilne_is_clockwise;
                        }
                    }
                }
                catch
                {
                    // no op
                }
            }
            else
            {
                Vector3D cdo = _Tunnel.Profile.CustomOrientation.Item1.Vector;
                Vector3D cdo_clone = cdo.Clone() as Vector3D;
                Vector3D up = new Vector3D(0, 1, 0);

                if (Vector3D.Dot(cdo_clone, up) < 0)
                {
                    drilled_outilne_is_clockwise = !drilled_outilne_is_clockwise;
                }
            }
            double start_t;
            curve_2d.GetParamFromLength(vertical_spacing, out start_t);
            bool only_west = start_t < 0;
            if (_Tunnel.Path.PathType == TunnelPathType.DATA || _Tunnel.Path.PathType == TunnelPathType.PLANAR_DRAW)
            {
                only_west = false;
            }

            foreach (Brep.Face face in (inflated as Brep).Faces)
            {
                foreach (Surface surf in face.Parametric)
                {
                    double domain_min = double.MaxValue;
                    double domain_max = double.MaxValue;
                    double domain_width = double.MinValue;
                    double domain_height = double.MinValue;
                    foreach (Point3D vertex in face.Tessellation.First().Vertices)
                    {
                        double domain_u;
                        double domain_v;
                        Vector2D pr;
                        if (surf.PointInversion(vertex, 0.0000000001, out domain_u, out domain_v, out pr))
                        {
                            domain_min = Math.Min(domain_min, domain_u);
                            domain_max = Math.Min(domain_max, domain_v);
                            domain_width = Math.Max(domain_width, domain_u);
                            domain_height = Math.Max(domain_height, domain_v);
                        }
                    }

                    Point3D start = surf.Evaluate(domain_min, domain_max);
                    Point3D end = surf.Evaluate(domain_width, domain_max);
                    var tot_length = path.Length();
                    var tot_radial_width = start.DistanceTo(end);

                    double delta_radial_domain = 0.1 * (domain_width - domain_min) / tot_radial_width;
                    // Converts 0.1 units of path length into v; the second line sits this far
                    // below the top of the v range.
                    double delta_height_domain = 0.1 * (domain_height - domain_max) / tot_length;

                    // Both lines of every surface use keys 0 and 1, so the lower lines of all
                    // surfaces share one list and the upper lines the other.
                    int index = 0;
                    var droid_parameter = domain_max;
                    surface_droid[index] = surf;
                    if (!droid.ContainsKey(index))
                    {
                        droid.Add(index, new List<Point3D>());
                    }
                    double start_radial_domain = domain_min;
                    while (start_radial_domain < domain_width)
                    {
                        var new_dot = surf.Evaluate(start_radial_domain, droid_parameter);
                        droid[index].Add(new_dot);
                        start_radial_domain += delta_radial_domain;
                    }

                    index++;
                    droid_parameter = domain_height - delta_height_domain;
                    surface_droid[index] = surf;
                    if (!droid.ContainsKey(index))
                    {
                        droid.Add(index, new List<Point3D>());
                    }
                    start_radial_domain = domain_min;
                    while (start_radial_domain < domain_width)
                    {
                        var new_dot = surf.Evaluate(start_radial_domain, droid_parameter);
                        droid[index].Add(new_dot);
                        start_radial_domain += delta_radial_domain;
                    }
                    index++;
                }
            }

            // Fewer than two lists means no surface was sampled.
            if (droid.Count < 2)
            {
                return three_d_inflated_entities;
            }
            // Only the first and last lists in enumeration order are kept.
            var first_kvp = droid.First();
            var last_kvp = droid.Last();
            droid.Clear();
            droid[first_kvp.Key] = first_kvp.Value;
            droid[last_kvp.Key] = last_kvp.Value;

            foreach (var line in droid)
            {
                LinearPath lp = new LinearPath(line.Value);
                lp.Regen(0.01);
                // Use raw locations to derrive transformation
                Point3D[] locs = lp.GetPointsByLength(vertical_spacing);
                double len_start; lp.GetLengthFromParam(lp.Domain.t0, out len_start);
                double len_end; lp.GetLengthFromParam(lp.Domain.t1, out len_end);
                // With end lengths 0 and 8, the values passed to PointAt and TangentAt are 0, 4
                // and 8.
                double len_mid = (len_start + len_end) / 2;
                if (locs.Any())
                {
                    List<double> lens = new List<double>();
                    lens.Add(len_start);
                    lens.Add(len_mid);
                    lens.Add(len_end);
                    double param;
                    path.Project(locs.First(), out param);
                    foreach (var len in lens)
                    {
                        Point3D res_pt = lp.PointAt(len);
                        surface_droid[line.Key].PointInversion(res_pt, 0.01, out double u, out double v, out var bn);
                        Vector3D orientation = path.TangentAt(param);
                        if (orientation == null)
                        {
                            orientation = path.StartTangent;
                        }
                        Vector3D vert_orien = Vector3D.Cross(lp.TangentAt(len), orientation);
                        if (only_west || drilled_outilne_is_clockwise)
                        {
                            vert_orien *= -1;
                        }
                        all_points.Add(res_pt);
                        all_normal.Add(vert_orien);
                    }
                }
            }
            return three_d_inflated_entities;
        }

        /// <summary>
        /// Places side points by moving 2D profile samples to stations along the path. The profile
        /// is sampled every VerticalSpacing and the path every HorizontalSpacing, both at least
        /// 0.2; each path point is projected onto a clone of the path, and From2DTo3D moves the 2D
        /// samples to that station. Normals are transformed, normalized and passed through
        /// ConverVectorBolt with linear_direction. Four path points and 25 profile samples give 100
        /// points and 100 normals, grouped by station.
        /// </summary>
        public Tuple<List<Point3D>, List<Vector3D>> get_3d_side_locations(ICurve path, ICurve profile)
        {
            var horizontal_spacing = bolt_application_prop.HorizontalSpacing;
            horizontal_spacing = horizontal_spacing < .2 ? .2 : horizontal_spacing;
            // The clamped value is written back into bolt_application_prop, so calling this method
            // changes the stored VerticalSpacing when it was below 0.2.
            bolt_application_prop.VerticalSpacing = bolt_application_prop.VerticalSpacing < .2 ? .2 : bolt_application_prop.VerticalSpacing;

            var path_points = path.GetPointsByLength(horizontal_spacing);
            Tuple<List<Point3D>, List<Vector3D>> normals_2d = get_2d_side_locations(profile,
                bolt_application_prop.VerticalSpacing);

            List<Point3D> locations_3d = new List<Point3D>(normals_2d.Item1.Count);
            List<Vector3D> normals_3d = new List<Vector3D>(normals_2d.Item2.Count);

            ICurve path_clone = (path as Entity).Clone() as ICurve;
            LORRAVIA.LinearDirection direction = linear_direction;

            for (int i = 0; i < path_points.Length; i++)
            {
                // Clone member variables
                var normals_2d_clone = CopyPoints(normals_2d);
                PointCloud pr3 = new PointCloud(normals_2d_clone.Item1);
                PointCloud pr = new PointCloud(normals_2d_clone.Item2);

                // Build transformation
                double projec;
                // Projection onto the clone gives the parameter whose point and tangent define the
                // station's frame.
                path_clone.Project(path_points[i], out projec);

                Point3D init_3 = path_clone.PointAt(projec);
                Vector3D tang_3 = path_clone.TangentAt(projec);

                Transformation transform = From2DTo3D(init_3, tang_3);

                // Convert local coordinates to global coordinates
                pr3.TransformBy(transform);

                locations_3d.AddRange(pr3.Vertices);

                List<Vector3D> transformed_normals = new List<Vector3D>(pr.Vertices.Length);
                for (int j = 0; j < pr.Vertices.Length; j++)
                {
                    Vector3D normal_to_profile = new Vector3D(pr.Vertices[j].X, pr.Vertices[j].Y, pr.Vertices[j].Z);
                    normal_to_profile.TransformBy(transform);
                    normal_to_profile.Normalize();

                    Vector3D b1 = Model.LinearOrientationConverters.ConverVectorBolt(direction, normal_to_profile);
                    transformed_normals.Add(b1);
                }
                normals_3d.AddRange(transformed_normals);
            }
            return new Tuple<List<Point3D>, List<Vector3D>>(locations_3d, normals_3d);
        }

        /// <summary>
        /// Only bolts use the stored offsets; every other type gets (0, 0).
        /// </summary>
        public Tuple<double, double> GetOffset()
        {
            if (ent_type_ == BCSType.Bolt)
            {
                return new Tuple<double, double>(bolt_application_prop.HorizontalOffset, bolt_application_prop.VerticalOffset);
            }
            return new Tuple<double, double>(0, 0);
        }

        /// <summary>
        /// Bolts use their stored spacings. Other types use one eighth of the 2D entity's
        /// bounding-box diagonal in both directions, with a diagonal of 100 (so 12.5) when no box
        /// exists; a 30 by 40 box has diagonal 50 and gives 6.25.
        /// </summary>
        public Tuple<double, double> GetSpacing(Entity ent2d)
        {
            if (ent_type_ == BCSType.Bolt)
            {
                return new Tuple<double, double>(bolt_application_prop.HorizontalSpacing, bolt_application_prop.VerticalSpacing);
            }
            double diag = 100;
            if (ent2d != null && ent2d.BoxMin != null)
            {
                diag = ent2d.BoxSize.Diagonal;
            }

            double diag_8 = diag / 8;
            return new Tuple<double, double>(diag_8, diag_8);
        }

        /// <summary>
        /// Lays a grid over a 2D region mesh, shifted so that its origin lies on the first vertex
        /// of a two-point LinearPath; any other line shape gives an empty list. Points are tried
        /// out to four times the largest absolute box coordinate in each direction, in all four
        /// quadrants, and kept when inside both the bounding box, within 0.01, and the region built
        /// from the mesh boundary. Spacings come from GetSpacing, raised to at least 0.2.
        /// </summary>
        private List<Point3D> get_locations(Entity ent2d, Entity tranlation_line)
        {
            if ((tranlation_line == null) || !(tranlation_line is LinearPath) || !((tranlation_line as LinearPath).Vertices.Length == 2))
            {
                return new List<Point3D>();
            }

            LinearPath orientation_line = (tranlation_line as LinearPath);

            Transformation shift = new Translation(new Vector3D(new Point3D(), orientation_line.Vertices[0]));

            // Regenerated when no bounding box exists yet, because the box feeds GetSpacing, the
            // grid extent and the inside test.
            if (ent2d.BoxMax == null) ent2d.Regen(0.01);

            var spacing_ = GetSpacing(ent2d);

            var spacing_x = spacing_.Item1;
            var spacing_y = spacing_.Item2;

            spacing_x = spacing_x < .2 ? .2 : spacing_x;
            spacing_y = spacing_y < .2 ? .2 : spacing_y;

            var offset_point = (ent2d.BoxMax + ent2d.BoxMin) / 2.0;

            var min = ent2d.BoxMin;
            var max = ent2d.BoxMax;
            locations = new List<Point3D>(1000);

            // With a box from (-10, -4) to (6, 8) this is 10, so x and y run from 0 to 40.
            double largest = Math.Max(Math.Max(Math.Abs(max.X), Math.Abs(max.Y)), Math.Max(Math.Abs(min.X), Math.Abs(min.Y)));
            Region support = new Region(Geometer.getBoundingCurvesManifold(ent2d as Mesh));
            Point2D[] actions = {
                    new Point2D(1, 1),
                    new Point2D(-1, -1),
                    new Point2D(1, -1),
                    new Point2D(-1, 1),
            };
            for (double x = 0; x <= 4 * largest; x += spacing_x)
            {
                for (double y = 0; y <= 4 * largest; y += spacing_y)
                {
                    for (int i = 0; i < actions.Length; i++)
                    {
                        // These two checks prevent duplicate points: the origin is tried only with
                        // the first sign pair, and a point on an axis only with (1, 1) and (-1,
                        // -1). For x = 3, y = 0 that gives (3, 0) and (-3, 0); for x = 3, y = 2
                        // all four sign pairs give (±3, ±2).
                        if (x != 0 || y != 0 || i <= 0)
                        {
                            if ((x != 0 && y != 0) || i <= 1)
                            {
                                Point3D hit_pr = new Point3D(x * actions[i].X, y * actions[i].Y, 0);
                                hit_pr.TransformBy(shift);
                                if (Utility.IsPointInside(hit_pr, min, max, 0.01) && support.IsPointInside(hit_pr))
                                {
                                    locations.Add(hit_pr);
                                }
                            }
                        }
                    }
                }
            }
            return locations;
        }
        #endregion

        #region PREVIEW SERIES

        public ICurve GetApplicationCurve()
        {
            return application_data.entity as ICurve;
        }

        public ICurve GetProfileContour()
        {
            return _Tunnel.Profile.OuterCurve2D;
        }



        /// <summary>
        /// A 0.01 by 0.01 rectangle mesh, returned by GetPreviewRegionMesh when the region
        /// reference is unset or out of range.
        /// </summary>
        public Entity CreateDummy()
        {
            return Region.CreateRectangle(.01, .01, false).ConvertToMesh(0, Mesh.natureType.Smooth);
        }

        /// <summary>
        /// A clone, so callers can transform the mesh without changing the profile's region.
        /// </summary>
        public Entity GetPreviewRegionMesh()
        {
            int region_count = _Tunnel?.Profile?.PolygonalRegions2D?.Count ?? 0;
            if (region_reference == -1 || region_reference >= region_count)
            {
                return CreateDummy();
            }
            return _Tunnel.Profile.PolygonalRegions2D[region_reference].Msh.Clone() as Entity;
        }

        /// <summary>
        /// Return preview point with best fit based on spacing and bounding box
        /// 2D equivalent - locations in 2D applied directly
        /// </summary>
        /// <returns></returns>
        public Entity GetPreview()
        {
            // An unset or out-of-range reference gives no preview.
            int region_count = _Tunnel?.Profile?.PolygonalRegions2D?.Count ?? 0;
            if (region_reference == -1 || region_reference >= region_count)
            {
                return null;
            }
            // In front mode application_data.entity is the two-point LinearPath from BlankInit, so
            // the grid is centred on that path's first vertex.
            ProfileSection sct = _Tunnel.Profile.PolygonalRegions2D[region_reference];
            List<Point3D> pts = get_locations(sct.Msh, application_data.entity);
            PointCloud cpt = new PointCloud(pts);
            return cpt;
        }

        /// <summary>
        /// Empty when no preview exists; otherwise a new list holding the preview cloud's vertices.
        /// </summary>
        public List<Point3D> GetLocations()
        {
            var raw = GetPreview();
            if (raw == null)
            {
                return new List<Point3D>();
            }
            List<Point3D> adversarial_copy = raw.Vertices.ToList();
            return adversarial_copy;
        }

        /// <summary>
        /// Builds the frame for one path station. The target plane passes through center with its X
        /// axis the cross product of the path direction and +Z and its Y axis +Z, so a direction
        /// (1, 0, 0) gives X = (0, -1, 0). When the direction is parallel to Z, +Y replaces +Z in
        /// both roles, so (0, 0, 1) gives X = (-1, 0, 0) and Y = (0, 1, 0). A translation by minus
        /// the profile's 2D reference point is composed into the result.
        /// </summary>
        public Transformation From2DTo3D(Point3D center, Vector3D orientation)
        {
            Point3D originp = new Point3D(0, 0, 0);
            Point3D targetp = center;

            Transformation profile_matrix = new Identity();
            Plane init_pln = new Plane(originp, new Vector3D(1, 0, 0), new Vector3D(0, 1, 0));

            Vector3D x_axis = new Vector3D(0, 0, 1);
            Vector3D orientation2 = new Vector3D(0, 0, 1);

            if (Vector3D.AreParallel(orientation, orientation2))
            {
                x_axis = new Vector3D(0, 1, 0);
                orientation2 = new Vector3D(0, 1, 0);
            }

            Plane target_plane = new Plane(targetp, Vector3D.Cross(orientation, orientation2), x_axis);

            profile_matrix.ChangeBasis(target_plane, init_pln);

            profile_matrix *= new Translation(-_Tunnel.Profile.ReferencePt2D.X, -_Tunnel.Profile.ReferencePt2D.Y, 0);
            return profile_matrix;
        }

        /// <summary>
        /// Segment boundary lengths along the path for the region that the active model refers to.
        /// </summary>
        public List<double> GetDistances()
        {
            return GetDinstances(region_reference, .5);
        }

        /// <summary>
        /// Get preview point set in 3d based on 2d point returned by @GetPreview()
        /// </summary>
        /// <returns></returns>
        public Entity GetPreview3D(Point3D ref_point, Point3D center, Vector3D orientation, Region reg, Entity points = null)
        {
            // Without explicit points the 2D preview grid is used; given points are cloned so the
            // caller's entity is not transformed.
            if (points == null)
            {
                points = GetPreview();
            }
            else
            {
                points = points.Clone() as Entity;
            }

            Transformation profile_matrix = _Tunnel.Profile.GetProfileTransformation(); // From 2d-3d transform defined in the profile
            bool extrud_ = _Tunnel.Path.PathType == TunnelPathType.EXTRUDE;
            Transformation real_point = Aux.From2DTo3D(ref_point, center, reg.Plane.Equation, extrud_, null);

            points.TransformBy(profile_matrix);
            points.TransformBy(real_point);

            points.Regen(0);
            List<Point3D> hekyl = new List<Point3D>();
            // Each transformed point is projected onto the region's plane and kept only when the
            // projection falls inside the region.
            foreach (Point3D ps in points.Vertices)
            {
                double id, jd;
                reg.Plane.Project(ps, out id, out jd);
                Point3D out3 = reg.Plane.PointAt(id, jd);
                if (reg.IsPointInside(out3))
                {
                    hekyl.Add(out3);
                }
            }
            // A bolt application with no point inside gets one point at the centroid of the
            // region's first triangle, when the region has triangles: vertices (0, 0, 0), (3, 0,
            // 0) and (0, 3, 0) give (1, 1, 0).
            if (ent_type_ == BCSType.Bolt && hekyl.Count == 0)
            {
                reg.Regen(.1);
                if (reg != null && reg.Triangles?.Length > 0 && reg.Vertices?.Length > 0)
                {
                    IndexTriangle tri3 = reg.Triangles.First();
                    Point3D pt3 = (reg.Vertices[tri3.V1] + reg.Vertices[tri3.V2] + reg.Vertices[tri3.V3]) / 3.0;
                    hekyl.Add(pt3);
                }
            }

            points = new PointCloud(hekyl);
            points.Regen(0);
            return points;
        }

        /// <summary>
        /// Nearest point by squared distance, the first one winning a tie. A null query or a null
        /// or empty array gives false with the origin.
        /// </summary>
        private Tuple<bool, Point3D> GetClosestPoint(Point3D[] dist, Point3D query)
        {
            Point3D res = new Point3D();
            if (query == null)
            {
                return new Tuple<bool, Point3D>(false, res);
            }
            if (dist == null || dist.Length < 1)
            {
                return new Tuple<bool, Point3D>(false, res);
            }

            double mindist = double.MaxValue;

            foreach (Point3D p in dist)
            {
                double dist2 = Point3D.DistanceSquared(p, query);
                if (dist2 < mindist)
                {
                    mindist = dist2;
                    res = p;
                }
            }

            return new Tuple<bool, Point3D>(true, res);
        }

        /// <summary>
        /// Finds the sector's boundary on the outer curve. Rays of 10000 times v1, v_mid and v2
        /// from init_ at z = 0 are intersected with the curve, and each keeps the hit nearest the
        /// matching end_ponts entry, 0, 1 and 2. A graph built on the curve from the first hit is
        /// extended to the middle hit and then to the last, and the final path becomes median. On
        /// success the result is median followed by 50-long rays along normalized v1, v_mid and v2,
        /// four curves in all.
        /// </summary>
        private Tuple<bool, List<ICurve>> GetCurveFromGraphAndModel(ICurve outer, SectorBCModel sector_bc_model, Point3D init_)
        {

            List<ICurve> crv = new List<ICurve>();
            bool success = false;
            double len = 10000;

            ICurve median = null;
            Tuple<bool, List<ICurve>> default_res = new
                        Tuple<bool, List<ICurve>>(success, crv);

            try
            {
                AuxilaryAlgorithms.GraphDijkstra gd = new AuxilaryAlgorithms.GraphDijkstra();

                var v1 = sector_bc_model.v1;
                Line v1_line = new Line(new Point3D(init_.X, init_.Y, 0),
                new Point3D(init_.X, init_.Y, 0) + v1 * len);
                v1_line.Regen(0.01);
                Point3D[] g_hit = outer.IntersectWith(v1_line);

                var cp_ = GetClosestPoint(g_hit, sector_bc_model.end_ponts[0]);
                if (!cp_.Item1)
                {
                    return default_res;
                }
                Point3D hit = new Point3D(cp_.Item2.X, cp_.Item2.Y, cp_.Item2.Z);

                gd.BuildGraph(new List<Entity> { outer as Entity }, hit);

                v1.Normalize();
                crv.Add(new Line(new Point3D(init_.X, init_.Y, 0),
                    new Point3D(init_.X, init_.Y, 0) + v1 * 50));

                var v_mid = sector_bc_model.v_mid;
                Line vmid_line = new Line(new Point3D(init_.X, init_.Y, 0),
                new Point3D(init_.X, init_.Y, 0) + v_mid * len);
                vmid_line.Regen(0.01);
                Point3D[] vmid_hit = outer.IntersectWith(vmid_line);

                var vmid_cp_ = GetClosestPoint(vmid_hit, sector_bc_model.end_ponts[1]);
                if (!vmid_cp_.Item1)
                {
                    return default_res;
                }
                Point3D vmid_hit_pp = new Point3D(vmid_cp_.Item2.X, vmid_cp_.Item2.Y, vmid_cp_.Item2.Z);
                median = gd.AugmentPath(vmid_hit_pp);

                v_mid.Normalize();
                crv.Add(new Line(new Point3D(init_.X, init_.Y, 0),
                    new Point3D(init_.X, init_.Y, 0) + v_mid * 50));

                var v2 = sector_bc_model.v2;
                Line v2_line = new Line(new Point3D(init_.X, init_.Y, 0),
                new Point3D(init_.X, init_.Y, 0) + v2 * len);
                v2_line.Regen(0.01);
                Point3D[] g_hit2 = outer.IntersectWith(v2_line);

                var g_hit2_cp = GetClosestPoint(g_hit2, sector_bc_model.end_ponts[2]);
                if (!g_hit2_cp.Item1)
                {
                    return default_res;
                }
                Point3D hit2_pr = new Point3D(g_hit2_cp.Item2.X, g_hit2_cp.Item2.Y, g_hit2_cp.Item2.Z);
                median = gd.AugmentPath(hit2_pr);
                (median as Entity)?.Regen(0.0001);

                v2.Normalize();
                crv.Add(new Line(new Point3D(init_.X, init_.Y, 0),
                   new Point3D(init_.X, init_.Y, 0) + v2 * 50));

                // Success needs a median with at least one vertex; it goes first so callers can
                // take element 0 as the boundary.
                if ((median as Entity) != null && (median as Entity) !=null)
                {
                    if ((median as Entity)?.Vertices?.Length > 0)
                    {
                        success = true;
                        crv.Insert(0, median);
                    }
                }

            }
            catch
            {
                // Failures return false together with crv itself, which may already hold rays
                // added before the failure.
                return default_res;
            }
            return new Tuple<bool, List<ICurve>>(success, crv);
        }

        /// <summary>
        /// Returns the boundary curve followed by direction lines, or an empty list when the active
        /// model is not a SectorBCModel. Conventional models use the graph route, reversing the
        /// boundary to start at the first stored sub-curve's start, or fall back to the whole outer
        /// curve alone. Other models use GetUpdated: a failed update marks the model undefined and
        /// returns empty, otherwise the aligned curve is followed, for each model, by 50-long lines
        /// from the outer centre along v1, v2 and v_mid. Element 0 is always the boundary when the
        /// list is not empty.
        /// </summary>
        public List<ICurve> getBCBOUndary()
        {
            var pp2 = _Tunnel.Profile.Outer2DCenter;
            ICurve outer = (_Tunnel.Profile.OuterCurve2D as Entity).Clone() as ICurve;
            List<ICurve> crv = new List<ICurve>();
            if (!(_bc_model is SectorBCModel))
            {
                return crv;
            }
            if (outer == null)
            {
                return crv;
            }
            (outer as Entity).Regen(0.01);

            if (is_conventional)
            {
                SectorBCModel sector_bc_model = _bc_model as SectorBCModel;

                var grd_sols = GetCurveFromGraphAndModel(outer, sector_bc_model, pp2);


                // Four curves means the graph route succeeded: the median and three rays.
                if (grd_sols.Item1 && ((List<ICurve>)grd_sols.Item2).Count == 4)
                {
                    ICurve first = grd_sols.Item2[0];

                    // Adversarial attack on RFC - convenctional boundaries as chopped if direction is adversarial. Therefore do not let the object overwrite it
                    if (application_data.subcurves.Count > 0 && application_data.subcurves.First().StartPt.DistanceTo(first.StartPoint) > 0.01)
                    {
                        first.Reverse();
                    }
                    foreach (var j in grd_sols?.Item2)
                    {
                        crv.Add(j);
                    }
                } else
                {
                    crv.Insert(0, outer);
                }
            }
            else
            {
                var boundaries = base._Tunnel.Profile.OuterCurve2D;
                var inners = base._Tunnel.Profile.InnerCurves2D;

                var test_subcurves = application_data.GetUpdated(boundaries, inners);
                var update = test_subcurves.Item1;

                var push_out = test_subcurves.Item2;
                if (!update)
                {
                    ApplicationDefined = false;
                    return crv;
                }

                if (application_data.subcurves.First().StartPt.DistanceTo(push_out.StartPoint) > 0.01)
                {
                    push_out.Reverse();
                    (push_out as Entity).Regen(0.01);
                }

                crv.Add(push_out);


                foreach (LORRAVIA.IBCModel model in application_data.models)
                {
                    var v1 = (model as SectorBCModel).v1;
                    Line v1_line = new Line(new Point3D(pp2.X, pp2.Y, 0), new Point3D(pp2.X, pp2.Y, 0) + v1 * 50);
                    crv.Add(v1_line);

                    var v2 = (model as SectorBCModel).v2;
                    Line v2_line = new Line(new Point3D(pp2.X, pp2.Y, 0), new Point3D(pp2.X, pp2.Y, 0) + v2 * 50);
                    crv.Add(v2_line);

                    var vmid = (model as SectorBCModel).v_mid;
                    Line vmid_line = new Line(new Point3D(pp2.X, pp2.Y, 0), new Point3D(pp2.X, pp2.Y, 0) + vmid * 50);
                    crv.Add(vmid_line);
                }

            }
            return crv;
        }

        /// <summary>
        /// The next sampling call or GetInflated rebuilds the surface.
        /// </summary>
        public void InvalidateInflated()
        {
            this.inflated = null;
        }        
        /// <summary>
        /// Sweeps the first curve from getBCBOUndary along the tunnel path. The profile
        /// transformation is combined with a placement that Aux.From2DTo3D builds from the profile
        /// reference point and the full path's start point and tangent, using the draw plane
        /// orientation except for extruded paths. A partial path starting at a depth above 0 is
        /// swept along both pieces from GetCompositeSubdividedPath and only the second half of the
        /// faces is kept. Any exception, including an empty boundary list, sets ApplicationDefined
        /// to false; callers check inflated for null afterwards.
        /// </summary>
        private void BuildInflated()
        {
            try
            {
                BrepOperations bpo = new BrepOperations();
                ICurve clone_outer = (getBCBOUndary().First() as Entity).Clone() as ICurve;
                bool is_extrude = _Tunnel.Path.PathType == TunnelPathType.EXTRUDE;

                PlaneOrientation or = _Tunnel.Path.SweepDrawParameters.DrawPlaneOrientation;
                if (is_extrude)
                {
                    or = null;
                }

                Transformation pl_ = Aux.From2DTo3D(_Tunnel.Profile.ReferencePt,
                    _Tunnel.Path.FullPath.StartPoint, _Tunnel.Path.FullPath.StartTangent, is_extrude, or);

                Transformation profile_tr = _Tunnel.Profile.GetProfileTransformation();

                Transformation pl = pl_ * profile_tr;

                ICurve compositionCrv = _Tunnel.Path.Path;
                if (_Tunnel.Path.IsPartialPath && _Tunnel.Path.TunnelStartDepth > 0)
                {
                    compositionCrv = GetCompositeSubdividedPath(_Tunnel);
                }

                double tolerance = Aux.GetBrepTolerance(_Tunnel);
                inflated = bpo.BuildAuxSurface(clone_outer, compositionCrv, pl, _Tunnel.Path.PathType,
                    or, tolerance);

                Brep solid = inflated as Brep;
                if (_Tunnel.Path.IsPartialPath && _Tunnel.Path.TunnelStartDepth > 0)
                {
                    inflated = GetSecondHalfOfBrep(solid);
                }

                BrepOperations.Rebuild(ref solid, tolerance);
            }
            catch (Exception)
            {
                ApplicationDefined = false;
            }
        }

        /// <summary>
        /// Keeps the faces from index Length / 2 onward with the original vertex and edge arrays: 7
        /// faces keep indices 3 to 6. Null gives null.
        /// </summary>
        public Brep GetSecondHalfOfBrep(Brep bre)
        {
            if (bre == null)
            {
                return null;
            }

            List<Brep.Face> faces_second_half = new List<Brep.Face>();
            for (int i = bre.Faces.Length / 2; i < bre.Faces.Length; i++)
            {
                faces_second_half.Add(bre.Faces[i]);
            }

            Brep second_half = new Brep(bre.Vertices, bre.Edges, faces_second_half.ToArray(), null, false, 0.001);
            return second_half;

        }

        /// <summary>
        /// Splits the full path into the piece from length 0 to the tunnel start depth and the
        /// piece from there to the tunnel end depth, and joins them, so the sweep in BuildInflated
        /// covers both before it keeps the second half of the faces.
        /// </summary>
        public ICurve GetCompositeSubdividedPath(TunnelDesignModel _Tunnel)
        {
            ICurve t_half = _Tunnel.Path.FullPath;
            double low_limit;
            t_half.GetParamFromLength(0, out low_limit);

            double cmiddle;
            t_half.GetParamFromLength(_Tunnel.Path.TunnelStartDepth, out cmiddle);

            double high_limit;
            t_half.GetParamFromLength(_Tunnel.Path.TunnelEndDepth, out high_limit);

            ICurve first;
            t_half.SubCurve(low_limit, cmiddle, out first);

            ICurve second;
            t_half.SubCurve(cmiddle, high_limit, out second);

            return new CompositeCurve(new List<ICurve> { first, second });
        }

        /// <summary>
        /// Builds the surface on first use; the result is null when building failed.
        /// </summary>
        public Entity GetInflated()
        {
            if (inflated == null)
            {
                BuildInflated();
            }

            return inflated;
        }
        #endregion

        /// <summary>
        /// Disposes and clears the cached surface before the base cleanup runs.
        /// </summary>
        public override void CleanUp()
        {
            inflated?.Dispose();
            inflated = null;
            base.CleanUp();
        }

        /// <summary>
        /// Load settings that ignore preview-stage changes and write their type, attachment and
        /// three load variants to XML.
        /// </summary>
        public class DesignerLoadConditions : LORRAVIA.LoadConditions
        {
            public override void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
            {
                return;
            }

            public DesignerLoadConditions(LORRAVIA.IStagedProject proj, string name, LoadAttachmentType type) : base(proj, "", type)
            {
            }

            /// <summary>
            /// Writes the base data, then type and attachment, then the uniform, non-uniform and
            /// elevation loads as child elements that fromXML reads back by the same names.
            /// </summary>
            public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xLoadData, LORRAVIA.XDocumentWithMetadata xDoc)
            {
                base.toXML(xLoadData, xDoc);

                // Enums are stored as integers, so reordering LoadType or LoadAttachmentType
                // members would change the meaning of saved files.
                xLoadData.Item("LoadTypeIndex", (int)_loadTypeIndex);
                xLoadData.Item("LoadAttachmentType", (int)_loadAttachment);

                xLoadData.Add(UniformLoad.toXML(new LORRAVIA.XObjectElement("UniformLoad", UniformLoad.GetType()), xDoc));
                xLoadData.Add(NonUniformLoad.toXML(new LORRAVIA.XObjectElement("NonUniformLoad", NonUniformLoad.GetType()), xDoc));
                xLoadData.Add(ElevationLoad.toXML(new LORRAVIA.XObjectElement("ElevationLoad", ElevationLoad.GetType()), xDoc));
                return xLoadData;
            }

            public override void fromXML(LORRAVIA.XObjectElement xLoadData, LORRAVIA.XDocumentWithMetadata xDoc)
            {
                base.fromXML(xLoadData, xDoc);

                // Each value defaults to the current one, so a file without these keys keeps the
                // current type and attachment.
                _loadTypeIndex = (LoadType)xLoadData.Item("LoadTypeIndex", (int)_loadTypeIndex);
                _loadAttachment = (LoadAttachmentType)xLoadData.Item("LoadAttachmentType", (int)_loadAttachment);

                UniformLoad.fromXML(xLoadData.ObjectElement("UniformLoad"), xDoc);
                NonUniformLoad.fromXML(xLoadData.ObjectElement("NonUniformLoad"), xDoc);
                ElevationLoad.fromXML(xLoadData.ObjectElement("ElevationLoad"), xDoc);
            }

        }
    }
}
