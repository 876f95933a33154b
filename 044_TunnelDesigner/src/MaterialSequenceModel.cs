/*
 * Builds a tunnel's material assignment sequence and saves it to XML. It splits the tunnel path
 * into sub-paths of SequenceLength, sweeps the section profile along each one into a Brep volume,
 * and wraps each volume with a per-stage material schedule as a MaterialModel child in _Sequences.
 * SetGeometry3D clears the children and fixes the aligned section and the length; SequenceGeometry
 * then rebuilds the children, and ReApply repeats that while IsUsed is set. Materials are held as
 * IDs and resolved through CADStagedProject on every property read.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;


namespace TunnelDesigner
{

    /// <summary>
    /// Children added by this class, in fromXML and SetMaterialSequences, are always MaterialModel
    /// instances, and the cast in MaterialSequence relies on that.
    /// </summary>
    public class MaterialSequenceModel : SequenceModel
    {

        #region "Construction"
        /// <summary>
        /// Both material IDs start from the section's default material, so a new model fills and
        /// backfills with the same material until BackfillDefaultMaterial is set. Initialize runs
        /// last because it reads Geometry3D and the tunnel path.
        /// </summary>
        public MaterialSequenceModel(MaterialCollectionModel c, string name, ProfileSection section2D, ProfileSection section, IList<Entity> geometry = null)
        : base(name, SequenceType.MATERIAL, c)
        {
            FileLabel = "MaterialSequenceModel";
            if (section != null && section.DefaultMaterial != null)
            {
                _DefaultMaterialID = section.DefaultMaterial.ID;
            }
            if (section != null && section.DefaultMaterial != null)
            {
                _BackfillDefaultMaterialID = section.DefaultMaterial.ID;
            }
            SegmentingPaths = new List<SubPathParameters>();
            Section2D = section2D;
            Section = section;
            if (section != null)
            {
                // Planar3D is set only when a section is given; otherwise it keeps whatever the
                // base constructor left.
                Planar3D = new List<Entity>() { section.Polygon };
            }

            // A null geometry argument becomes an empty list, so Initialize and the Brep check in
            // SequenceGeometry can iterate it directly.
            Geometry3D = geometry ?? new List<Entity>();

            
            Initialize();

        }





        /// <summary>
        /// Only the base copy runs here; this class's fields keep their initializer defaults until
        /// copyProperties copies them.
        /// </summary>
        public MaterialSequenceModel(MaterialSequenceModel m, MaterialCollectionModel c)
        : base(m, c)
        {
            FileLabel = "MaterialSequenceModel";
        }
        /// <summary>
        /// Sections and geometry are left unset, and SegmentingPaths stays null until fromXML or
        /// copyProperties assigns it.
        /// </summary>
        public MaterialSequenceModel(object parent) : base("", SequenceType.MATERIAL, parent)
        {
            FileLabel = "MaterialSequenceModel";
        }
        #endregion                            
        #region "XML_IO"
        /// <summary>
        /// Reads the base data first, then the MaterialModel children, the scalar settings and the
        /// segmenting paths, and last resolves the section IDs against the tunnel profile.
        /// </summary>
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            xData.Item("TunnelSequenceID", "");
            xData.Item("_SequencingCount", 0);
            // Clearing first keeps a second load from adding to the children of the first.
            _Sequences.Clear();
            XObjectElement subNodes = xData.ObjectElement("SequenceDataTypeList");
            if (subNodes != null)
            {
                foreach (XObjectElement sub in subNodes.ObjectElements())
                {
                    SequenceModel s = null;
                    // Child entries of any other value type are skipped without error.
                    if (sub.ValueType == "MaterialModel")
                    {
                        s = new MaterialModel(this);
                    }
                    if (s != null)
                    {
                        s.fromXML(sub, xDoc);
                        _Sequences.Add(s);
                    }
                }
            }

            // The current sequence type's label is passed as the fallback, so the value
            // round-trips through the same label form that toXML writes.
            string enumFileLable = xData.Item("_SequenceType", EnumViewConverter.GetEnumFileLabel(_SequenceType));
            _SequenceType = (MaterialAssignmentSequenceType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(MaterialAssignmentSequenceType), enumFileLable);
            _DefaultMaterialID = xData.Item("DefaultMaterialID", _DefaultMaterialID);
            //HACK!!!
            _DefaultMaterialID = Aux.ConverExcavationIDBack(CADStagedProject, _DefaultMaterialID);
            _DefaultSequenceName = xData.Item("_DefaultSequenceName", _DefaultSequenceName);
            _IsUsed = xData.Item("_IsUsed", _IsUsed);
            _SequenceLength = xData.Item("_SequenceLength", _SequenceLength);
            _TruncateStartDepth = xData.Item("_TruncateStartDepth", _TruncateStartDepth);
            _TruncateEndDepth = xData.Item("_TruncateEndDepth", _TruncateEndDepth);
            _StageInterval = xData.Item("_StageInterval", _StageInterval);
            _StageOffset = xData.Item("_StageOffset", _StageOffset);

            _BackfillStageInterval = xData.Item("_BackfillStageInterval", _BackfillStageInterval);
            _BackfillStageOffset = xData.Item("_BackfillStageOffset", _BackfillStageOffset);
            _BackfillDefaultMaterialID = xData.Item("_BackfillDefaultMaterialID", _BackfillDefaultMaterialID);
            //HACK!!!
            _BackfillDefaultMaterialID = Aux.ConverExcavationIDBack(CADStagedProject, _BackfillDefaultMaterialID);
            _DefaultSequenceName = xData.Item("_DefaultSequenceName", _DefaultSequenceName);
            // The count only sizes the list; the entries actually come from the SegmentingPaths
            // node.
            int polygonalCount = xData.Item("subpath_count", 0);
            SegmentingPaths = new List<SubPathParameters>(polygonalCount);
            XObjectElement nodeList = xData.ObjectElement("SegmentingPaths");
            if (nodeList != null)
            {
                foreach (XObjectElement node in nodeList.ObjectElements())
                {
                    SubPathParameters t = new SubPathParameters();
                    t.fromXML(node, xDoc);
                    SegmentingPaths.Add(t);
                }
            }

            string section_id = xData.Item("section_id", "");
            string section_id2d = xData.Item("section_id2d", "");
            // The first profile region whose ID matches wins; an empty or unmatched saved ID
            // leaves the section null.
            List<ProfileSection> section = _Tunnel.Profile.PolygonalRegions.Where(i => i.ID == section_id).ToList();
            Section = section.Any() ? section.First() : null;
            List<ProfileSection> section2d = _Tunnel.Profile.PolygonalRegions2D.Where(i => i.ID == section_id2d).ToList();
            Section2D = section2d.Any() ? section2d.First() : null;
            MaterialProperty p;
            // Assigning through the setters stores the resolved ID, and the DefaultMaterial setter
            // also recolours the geometry.
            Aux.GetMaterialFromID(CADStagedProject, _DefaultMaterialID, out p);
            DefaultMaterial = p;
            MaterialProperty p2;
            Aux.GetMaterialFromID(CADStagedProject, _BackfillDefaultMaterialID, out p2);
            BackfillDefaultMaterial = p2;
        }


        /// <summary>
        /// Writes the same keys that fromXML reads, passing each material ID through
        /// ConverExcavationID first.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("_SequenceType", EnumViewConverter.GetEnumFileLabel(_SequenceType));
            string excavationID = Aux.ConverExcavationID(CADStagedProject, _DefaultMaterialID);
            xData.Item("DefaultMaterialID", excavationID);
            xData.Item("_DefaultSequenceName", _DefaultSequenceName);
            xData.Item("_IsUsed", _IsUsed);
            xData.Item("_SequenceLength", _SequenceLength);
            xData.Item("_TruncateStartDepth", _TruncateStartDepth);
            xData.Item("_TruncateEndDepth", _TruncateEndDepth);
            xData.Item("_StageInterval", _StageInterval);
            xData.Item("_StageOffset", _StageOffset);

            xData.Item("_BackfillStageInterval", _BackfillStageInterval);
            xData.Item("_BackfillStageOffset", _BackfillStageOffset);
            string backfillMaterialID = Aux.ConverExcavationID(CADStagedProject, _BackfillDefaultMaterialID);
            xData.Item("_BackfillDefaultMaterialID", backfillMaterialID);
            xData.Item("_DefaultSequenceName", _DefaultSequenceName);
            xData.Item("polygonalRegions3DCount", SegmentingPaths.Count);
            XObjectElement nodeList = new XObjectElement("SegmentingPaths", typeof(SubPathParameters));
            foreach (SubPathParameters p in SegmentingPaths)
            {
                Type configurationType = p.GetType();
                // Each path is written under its runtime type, so a subclass instance records its
                // own type.
                XObjectElement node = new XObjectElement("one_polygonal", configurationType);
                nodeList.Add(p.toXML(node, xDoc));
            }
            xData.Add(nodeList);
            // A missing Section or Section2D is saved as an empty ID.
            xData.Item("section_id", Section != null ? Section.ID : "");
            xData.Item("section_id2d", Section2D != null ? Section2D.ID : "");
            return xData;
        }
        #endregion

        #region Properties
        public MaterialAssignmentSequenceType MaterialSequenceType
        {
            get
            {
                return _SequenceType;
            }
            set
            {
                _SequenceType = value;
            }
        }
        /// <summary>
        /// The getter resolves the ID on every call, so it follows changes to the project's
        /// materials. The setter keeps only the ID and then recolours the geometry using the
        /// material read back through that ID.
        /// </summary>
        public MaterialProperty DefaultMaterial
        {
            get
            {
                MaterialProperty m;
                Aux.GetMaterialFromID(CADStagedProject, _DefaultMaterialID, out m);
                return m;
            }
            set
            {
                _DefaultMaterialID = value.ID;
                UpdateGeometryColour(DefaultMaterial.Colour);
            }
        }
        public string DefaultStagedEntityName
        {
            get { return _DefaultSequenceName; }
            set { _DefaultSequenceName = value; }
        }
        public bool IsUsed
        {
            get { return _IsUsed; }
            set { _IsUsed = value; }
        }
        /// <summary>
        /// This is the length of each sub-path requested from the tunnel path in SequenceGeometry.
        /// </summary>
        public double SequenceLength
        {
            get
            {
                return _SequenceLength;
            }
            set
            {
                _SequenceLength = value;
            }
        }
        /// <summary>
        /// Both truncate depths are passed to GetSubPaths together with SequenceLength.
        /// </summary>
        public double TruncateStartDepth
        {
            get
            {
                return _TruncateStartDepth;
            }
            set
            {
                _TruncateStartDepth = value;
            }
        }
        public double TruncateEndDepth
        {
            get
            {
                return _TruncateEndDepth;
            }
            set
            {
                _TruncateEndDepth = value;
            }
        }
        /// <summary>
        /// Sub-path i is excavated at stage StageInterval * i + StageOffset; with interval 2 and
        /// offset 1 the stages are 1, 3, 5 and so on.
        /// </summary>
        public int StageInterval
        {
            get
            {
                return _StageInterval;
            }
            set
            {
                _StageInterval = value;
            }
        }
        public int StageOffset
        {
            get
            {
                return _StageOffset;
            }
            set
            {
                _StageOffset = value;
            }
        }
        public MaterialProperty BackfillDefaultMaterial
        {
            get
            {
                MaterialProperty m;
                Aux.GetMaterialFromID(CADStagedProject, _BackfillDefaultMaterialID, out m);
                return m;
            }
            set
            {
                _BackfillDefaultMaterialID = value.ID;
            }
        }
        /// <summary>
        /// Used only for SINGLE_BACKFILL, where the backfill stage of sub-path i is
        /// BackfillStageInterval * i + BackfillStageOffset + StageOffset.
        /// </summary>
        public int BackfillStageInterval
        {
            get
            {
                return _BackfillStageInterval;
            }
            set
            {
                _BackfillStageInterval = value;
            }
        }
        public int BackfillStageOffset
        {
            get
            {
                return _BackfillStageOffset;
            }
            set
            {
                _BackfillStageOffset = value;
            }
        }
        /// <summary>
        /// Builds a new list on each call, so callers cannot change _Sequences through it.
        /// </summary>
        public IReadOnlyList<MaterialModel> MaterialSequence
        {
            get
            {
                return Sequences.Cast<MaterialModel>().ToList();
            }
        }
        public ProfileSection Section2D
        {
            get; private set;
        }
        public ProfileSection Section
        {
            get; private set;
        }
        /// <summary>
        /// Set by SetGeometry3D, falling back to Section when no aligned section is given.
        /// </summary>
        public ProfileSection SectionAligned
        {
            get; private set;
        }
        public IList<SubPathParameters> SegmentingPaths
        {
            get;
            set;
        }
        #endregion
        #region Methods
        public void SetPlanar3D(IList<Entity> g)
        {
            Planar3D = g;
        }
        /// <summary>
        /// The children are cleared because their volumes belong to the old geometry. The length is
        /// reset to the rounded path length when the model is unused, when the length is unset
        /// (&lt;= 0), or when the path is shorter than it; for example, a 37.6 path with length 50
        /// gives 38.
        /// </summary>
        public void SetGeometry3D(IList<Entity> g, double pathlength, ProfileSection alignedSection = null)
        {
            _Sequences.Clear();
            Geometry3D = g;
            SectionAligned = alignedSection != null ? alignedSection : Section;
            if (!IsUsed || _SequenceLength <= 0 || pathlength < _SequenceLength) SetSequenceLength(pathlength);
        }

        /// <summary>
        /// Returns false with nothing changed if any Geometry3D entity is not a Brep or if Section
        /// is null; an empty Geometry3D passes this check.
        /// </summary>
        public bool SequenceGeometry()
        {
            if (Geometry3D.Any(g => !(g is Brep)) || Section == null) return false;

            //convert path into faces
            IList<SubPathParameters> subpaths;
            _Tunnel.Path.GetSubPaths(SequenceLength, TruncateStartDepth, TruncateEndDepth, out subpaths);
            // With no sub-paths, the segmenting paths are emptied but the existing children are
            // left as they are.
            if (!subpaths.Any())
            {
                SegmentingPaths.Clear();
                return false;
            }

            // The new sub-paths are stored before sweeping, so they remain even if a later step
            // returns false.
            SegmentingPaths = subpaths;


            List<Region> sections = new List<Region>();
            List<Brep> volumes = new List<Brep>();
            List<Tuple<double, double>> pathdimension = new List<Tuple<double, double>>();

            double btol = Aux.GetBrepTolerance(_Tunnel);
            // In the extrude case, each sub-path gets its own copy of the section, placed at the
            // sub-path's start point and tangent.
            if (_Tunnel.Path.PathType == TunnelPathType.EXTRUDE)
            {
                try
                {
                    double cumLength = 0;
                    foreach (var path in subpaths)
                    {
                        ICurve curve = path.SubPath;
                        Vector3D extrude = _Tunnel.Path.ExtrudeParameters.Direction.Clone() as Vector3D;
                        if (_Tunnel.Path.ExtrudeParameters.Depth < 0)
                        {
                            extrude.Negate();
                        }

                        Region r = Section.Polygon.Clone() as Region;
                        if (extrude.IsZero)
                        {
                            extrude = r.Plane.Equation;
                        }
                        bool locked = _Tunnel.Path.PathType == TunnelPathType.EXTRUDE;
                        r.TransformBy(Aux.From2DTo3D(_Tunnel.Profile.ReferencePt, curve.StartPoint, curve.StartTangent, locked, null));
                        sections.Add(r);
                        // An incompatible sub-path keeps its section but gets no volume. The
                        // volume count then falls below the schedule count, and the check after
                        // the sweep returns false.
                        if (TunnelGeometryModel.IsProfileAndPathIncompatible(r.Clone() as Region, curve))
                        {
                            continue;
                        }
                        Brep brep = r.SweepAsBrep(curve, btol, sweepMethodType.RotationMinimizingFrames);
                        brep.Color = Aux.DefaultTransparency(DefaultMaterial.Colour);
                        brep.ColorMethod = colorMethodType.byLayer;
                        volumes.Add(brep);
                        pathdimension.Add(Tuple.Create(path.StartLength, path.EndLength));
                        cumLength += curve.Length();
                    }

                }
                catch (Exception)
                {
                    return false;
                }
            }
            else if (_Tunnel.Path.PathType == TunnelPathType.DATA || _Tunnel.Path.PathType == TunnelPathType.PLANAR_DRAW)
            {
                // Data and planar-draw paths chain their sections, each sweep starting from the
                // back face of the one before.
                if (!SweepMaterialSequence(subpaths, out sections, out volumes, out pathdimension))
                {
                    return false;
                }


            }
            else if (_Tunnel.Path.PathType == TunnelPathType.SECTIONS)
            {
                throw new NotImplementedException();
            }
            // Builds one stage schedule per segmenting path. Each must pair with exactly one
            // volume and one length pair, so any skipped sub-path makes the counts differ and the
            // method returns false. Path types that no branch handles leave volumes empty, so they
            // fail here as well.
            var mats = GetMaterialSequence(SegmentingPaths.Count());
            if (volumes.Count != mats.Count || volumes.Count != pathdimension.Count())
            {
                return false;
            }
            SetMaterialSequences(sections, volumes, mats, pathdimension);


            return true;
        }
        /// <summary>
        /// Places the section at the first sub-path's start. For each sub-path it sweeps the
        /// current section, then offers the back face of that volume as the next start section.
        /// When that face is not usable, it uses a fresh section placed at the end of the sub-path
        /// instead.
        /// </summary>
        private bool SweepMaterialSequence(IList<SubPathParameters> subpaths, out List<Region> sections, out List<Brep> volumes, out List<Tuple<double, double>> pathdimension)
        {
            sections = new List<Region>();
            volumes = new List<Brep>();
            pathdimension = new List<Tuple<double, double>>();

            if (!subpaths.Any())
            {
                return false;
            }

            Region clonesection = Section.Polygon.Clone() as Region;
            if (clonesection == null)
            {
                return false;
            }
            // The regen tolerance is one hundredth of the first contour's length; for example, a
            // 12 m contour gives 0.12, and a region with no contours gives 0.1.
            double rtol = clonesection.ContourList.Any() ? clonesection.ContourList.First().Length() / 100 : 0.1;
            try
            {

                clonesection.Regen(rtol);
                bool locked = _Tunnel.Path.PathType == TunnelPathType.EXTRUDE;
                clonesection.TransformBy(Aux.From2DTo3D(_Tunnel.Profile.ReferencePt, subpaths.First().SubPath.StartPoint, subpaths.First().SubPath.StartTangent, locked, _Tunnel.Path.SweepDrawParameters.DrawPlaneOrientation));
                clonesection.Regen(rtol);
            }
            catch (Exception)
            {
                return false;
            }
            sweepMethodType sweepMethod = Aux.GetSweepMethod(_Tunnel.Path.Path.StartTangent, _Tunnel.Path.SweepDrawParameters.DrawPlaneOrientation);

            BrepOperations brepOperations = new BrepOperations();
            // The region returned here is the first candidate start section, tried before the
            // placed clone.
            var bfr = Aux.ResetRegions(_Tunnel.Path, _Tunnel.Profile, Section.Polygon, clonesection, rtol, sweepMethod);
            double btol = Aux.GetBrepTolerance(_Tunnel);
            foreach (SubPathParameters sp in subpaths)
            {
                try
                {
                    //Transform parameters
                    ICurve curve = sp.SubPath;

                    // The back face replaces the section only when the Z component of its plane
                    // equation differs from zero by more than 1e-9. Nulling it afterwards keeps a
                    // stale face from being reused if the next sweep fails.
                    if (bfr != null && Math.Abs(bfr.Plane.Equation.Z) > 1e-9)
                    {
                        clonesection = bfr;
                    }
                    // A section is recorded even when the sub-path is skipped below, so sections
                    // can outnumber volumes.
                    sections.Add(clonesection);
                    bfr = null;
                    if (TunnelGeometryModel.IsProfileAndPathIncompatible(clonesection.Clone() as Region, curve))
                    {
                        continue;
                    }

                    Brep brep = clonesection.SweepAsBrep(curve, btol, sweepMethod) as Brep;
                    brep.Regen(rtol);
                    brep.Color = Aux.DefaultTransparency(DefaultMaterial.Colour);
                    brep.ColorMethod = colorMethodType.byLayer;
                    // Taking the back face of this volume as the next start section makes
                    // consecutive volumes share a face.
                    bfr = brepOperations.GetBackFaceRegion(brep);

                    volumes.Add(brep);
                    pathdimension.Add(Tuple.Create(sp.StartLength, sp.EndLength));

                    // This fallback section sits at the end of the current curve and is used for
                    // the next sub-path when no usable back face exists.
                    Region r = Section.Polygon.Clone() as Region;
                    r.Regen(rtol);
                    bool locked = _Tunnel.Path.PathType == TunnelPathType.EXTRUDE;

                    Transformation t = Aux.From2DTo3D(_Tunnel.Profile.ReferencePt, curve.EndPoint, curve.EndTangent, locked, _Tunnel.Path.SweepDrawParameters.DrawPlaneOrientation);
                    r.TransformBy(t);
                    clonesection = r;
                    clonesection.Regen(rtol);
                }
                catch (Exception)
                {

                }
            }
            // Succeeds when at least one sub-path produced a volume.
            if (volumes.Any())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds a change of basis from the XY plane at the origin to a plane through center whose
        /// first axis is orientation × Z and whose second axis is Z.
        /// </summary>
        private Transformation From2DTo3D(Point3D center, Vector3D orientation)
        {
            Point3D o = new Point3D(0, 0, 0);
            Point3D t = center;
            Transformation xform = new Identity();
            Plane from2DPlane = new Plane(o, new Vector3D(1, 0, 0), new Vector3D(0, 1, 0));
            Vector3D xDir = new Vector3D(0, 0, 1);
            Vector3D yDir = new Vector3D(0, 0, 1);
            Plane to3DPlane = new Plane(t, Vector3D.Cross(1 * orientation, yDir), xDir);
            xform.ChangeBasis(to3DPlane, from2DPlane);
            return xform;
        }
        /// <summary>
        /// An argument of any other type is ignored completely, including the base copy. Segmenting
        /// paths are copied one by one, while the sections are shared by reference. A null source
        /// path list leaves this model's list as it is.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (!(other is MaterialSequenceModel))
            {
                return;
            }
            base.copyProperties(other);
            MaterialSequenceModel m = other as MaterialSequenceModel;
            _DefaultMaterialID = m._DefaultMaterialID;
            _DefaultSequenceName = m._DefaultSequenceName;
            _IsUsed = m._IsUsed;
            _SequenceLength = m._SequenceLength;
            _TruncateStartDepth = m._TruncateStartDepth;
            _TruncateEndDepth = m._TruncateEndDepth;
            _StageInterval = m._StageInterval;
            _StageOffset = m._StageOffset;

            _BackfillStageInterval = m._BackfillStageInterval;
            _BackfillStageOffset = m._BackfillStageOffset;
            _BackfillDefaultMaterialID = m._BackfillDefaultMaterialID;
            _SequenceType = m._SequenceType;
            _DefaultSequenceName = m._DefaultSequenceName;
            if (m.SegmentingPaths != null)
            {
                SegmentingPaths = new List<SubPathParameters>(m.SegmentingPaths.Count);
                foreach (SubPathParameters p in m.SegmentingPaths)
                {
                    SegmentingPaths.Add(new SubPathParameters(p));
                }
            }
            Section2D = m.Section2D;
            Section = m.Section;

        }

        /// <summary>
        /// Copies only the scalar settings, the material IDs and the sequence type; base data,
        /// sections, segmenting paths and children are left as they are.
        /// </summary>
        public void copyDefinition(MaterialSequenceModel m)
        {

            _DefaultMaterialID = m._DefaultMaterialID;
            _DefaultSequenceName = m._DefaultSequenceName;
            _IsUsed = m._IsUsed;
            _SequenceLength = m._SequenceLength;
            _StageInterval = m._StageInterval;

            _StageOffset = m._StageOffset;

            _BackfillStageInterval = m._BackfillStageInterval;
            _BackfillStageOffset = m._BackfillStageOffset;
            _BackfillDefaultMaterialID = m._BackfillDefaultMaterialID;
            _TruncateStartDepth = m._TruncateStartDepth;
            _TruncateEndDepth = m._TruncateEndDepth;
            _SequenceType = m._SequenceType;

        }
        /// <summary>
        /// Returns null for a parent of any other type. The clone starts with empty geometry and
        /// then takes this model's properties through copyProperties.
        /// </summary>
        public override object DeepClone(object parentModel)
        {
            if (!(parentModel is MaterialCollectionModel))
            {
                return null;
            }
            MaterialSequenceModel m = new MaterialSequenceModel(parentModel as MaterialCollectionModel, this.Name, Section2D, Section);
            m.copyProperties(this);
            return m;
        }

        /// <summary>
        /// Returns true whenever the model is in use, even if SequenceGeometry reports failure. It
        /// returns false when the model is unused or an exception is thrown, and msgs is always
        /// empty.
        /// </summary>
        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";
            try
            {
                if (IsUsed)
                {
                    _Sequences.Clear();
                    SequenceGeometry();
                    return true;

                }
            }
            catch (System.Exception)
            {

            }
            return false;
        }

        #endregion
        #region PrivateMethods

        /// <summary>
        /// Only SEQUENTIAL and SINGLE_BACKFILL add entries; any other type gives empty schedules.
        /// The SortedDictionary orders stages ascending, and if both stage numbers are equal, Add
        /// throws ArgumentException. With all defaults and offset 0, i = 2 gives excavation at
        /// stage 2 and backfill at stage 3.
        /// </summary>
        private IList<List<Tuple<int, string>>> GetMaterialSequence(int numSequences)
        {
            List<List<Tuple<int, string>>> ms = new List<List<Tuple<int, string>>>(numSequences);
            for (int i = 0; i < numSequences; i++)
            {
                var s = new SortedDictionary<int, string>();
                int sId = StageInterval * i + StageOffset;
                if (MaterialSequenceType == MaterialAssignmentSequenceType.SEQUENTIAL)
                {
                    s.Add(sId, CADStagedProject.ExcavatedMaterialOb().ID);
                }
                else if (MaterialSequenceType == MaterialAssignmentSequenceType.SINGLE_BACKFILL)
                {
                    s.Add(sId, CADStagedProject.ExcavatedMaterialOb().ID);
                    int bsId = BackfillStageInterval * i + BackfillStageOffset + StageOffset;
                    s.Add(bsId, BackfillDefaultMaterial.ID);
                }
                ms.Add(s.Select(g => Tuple.Create(g.Key, g.Value)).ToList());
            }
            return ms;
        }
        //The elements of the sequence list are sorted lists where the key is the stage # and the value is a material
        private void SetMaterialSequences(IList<Region> rs, IList<Brep> vs, IList<List<Tuple<int, string>>> ms, IList<Tuple<double, double>> ds)
        {
            _Sequences.Clear();
            // If the counts differ, the method returns with the children already cleared.
            if (vs.Count != ms.Count || vs.Count != ds.Count)
            {
                return;
            }
            for (int i = 0; i < vs.Count; i++)
            {
                var msi = ms[i];
                var vsi = vs[i];
                var dsi = ds[i];
                var r1 = rs.Any() ? rs[Math.Min(Math.Max(0, i), rs.Count() - 1)] : null;
                var r2 = rs.Any() ? rs[Math.Min(Math.Max(0, i + 1), rs.Count() - 1)] : null;
                var sname = _DefaultSequenceName + " [" + i.ToString() + "]";
                var sm = new MaterialModel(this, sname, msi, new List<Entity> { r1, r2 }, new List<Entity> { vsi }, dsi.Item1, dsi.Item2);
                _Sequences.Add(sm);
            }

        }
        /// <summary>
        /// Non-positive lengths are ignored. Math.Round rounds halves to even, so 12.5 gives 12 and
        /// 13.5 gives 14.
        /// </summary>
        private void SetSequenceLength(double pathlength)
        {
            if (pathlength <= 0)
            {
                return;
            }
            _SequenceLength = Math.Round(pathlength);
        }


        #endregion
        #region private variables


        /// <summary>
        /// Controls whether ReApply rebuilds and whether SetGeometry3D may reset the length.
        /// </summary>
        private bool _IsUsed;
        private string _DefaultMaterialID = "";
        private string _DefaultSequenceName = "Zone";
        /// <summary>
        /// Any value &lt;= 0 counts as unset, and Initialize and SetGeometry3D replace it with the
        /// rounded path length.
        /// </summary>
        private double _SequenceLength = -1; //(m)
        private double _TruncateStartDepth; //(m)
        private double _TruncateEndDepth; //(m)
        private int _StageInterval = 1;// Interval(integer) - every nth stage to set to this value
        private int _StageOffset;// 	Offset(integer) - skip n number of initial stages
        private string _BackfillDefaultMaterialID = "";
        private int _BackfillStageInterval = 1;
        /// <summary>
        /// With both intervals at 1, an offset of 1 puts the backfill one stage after the
        /// excavation of the same sub-path.
        /// </summary>
        private int _BackfillStageOffset = 1;
        private MaterialAssignmentSequenceType _SequenceType;
        #endregion
        /// <summary>
        /// Regenerates Breps that are only compiled, each with its own tolerance, and takes the
        /// sequence length from the full path length when it is unset.
        /// </summary>
        private void Initialize()
        {
            foreach (Entity g in Geometry3D)
            {
                if (g is Brep && g.RegenMode == regenType.CompileOnly)
                {
                    double brepTol = Geometer.getTolerance(g as Brep);
                    g.RegenNoChanges(brepTol);
                }
            }

            if (_Tunnel.Path != null && _Tunnel.Path.Path != null && _SequenceLength <= 0)
            {
                SetSequenceLength(_Tunnel.Path.Path.Length());
            }
        }
    }
}
