/*
 * Generates a stochastic cross-jointed fracture network inside the parent model's outer box: a
 * stack of planar bedding regions sampled along the height, with walls between each pair of
 * neighbouring beddings laid out on a grid of sampled lengths. Sampling runs in a fixed order:
 * ResampleSpacing, then CreateSupportRegions, then ResampleLength2, then ResampleLength1.
 * CreateCrossJointsCondense turns the regions and length lists, matched by region index, into
 * meshes. Each mesh is clipped against the outer box and split by SetCrossJointParts into bedding
 * and two cross-joint part lists. Display, tessellation export, cloning and XML persistence all
 * read those shared part lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LORRAVIA;
using Tooler;

using Region = devDept.Eyeshot.Entities.Region;
using Utility = devDept.Geometry.Utility;

namespace DFN3DModel
{
    /// <summary>
    /// Three joint sets share one model: bedding planes use the base DFNPropertyID and
    /// _PropertyColor, while each cross-joint set keeps its own property ID and color here; sets
    /// that share an ID are merged into one mesh when tessellated.
    /// </summary>
    public class CrossJointedDFNModel : StochasticDFNModel
    {
        /// <summary>
        /// Bedding_Orientation drives the geometry built here: it tilts the bottom support plane in
        /// CreateSupportRegions and rotates the three set normals in CreateCrossJointsCondense.
        /// </summary>
        public DipDipDirectionPlaneModel Bedding_Orientation = new DipDipDirectionPlaneModel();
        public DipDipDirectionPlaneModel CrossJoint1_Orientation = new DipDipDirectionPlaneModel();
        public DipDipDirectionPlaneModel CrossJoint2_Orientation = new DipDipDirectionPlaneModel();

        private Color _CrossJ1Color;
        private Color _CrossJ2Color;

        /// <summary>
        /// Holds cumulative positions, not gaps: the first entry is the bottom of the sampled range
        /// and each later entry adds one sampled bedding spacing.
        /// </summary>
        private IList<double> _Spacing_Samples = new List<double>();
        /// <summary>
        /// Entry i lists the row heights, along the plane's Y, sampled for support region i.
        /// </summary>
        private IList<IList<double>> _Length2_Samples = new List<IList<double>>();
        /// <summary>
        /// Entry [i][j] lists the X gaps between walls in row j of region i, so it stays
        /// index-aligned with _Length2_Samples[i][j].
        /// </summary>
        private IList<IList<IList<double>>> _Length1_Samples = new List<IList<IList<double>>>();

        /// <summary>
        /// Planar bedding regions ordered and hull-widened by CreateSupportRegions; index i here
        /// matches index i in both length sample lists.
        /// </summary>
        private IList<Region> _Support_Regions = new List<Region>();
        /// <summary>
        /// Every clipped, colored mesh produced for the model; TruncateGeometry re-clips this list
        /// rather than regenerating it.
        /// </summary>
        private IList<Mesh> _CrossJoints = new List<Mesh>();

        /// <summary>
        /// Each input mesh adds, through SetCrossJointParts, at most one mesh per set holding only
        /// that set's triangles; callers clear these lists before a rebuild because
        /// SetCrossJointParts only appends.
        /// </summary>
        private IList<Mesh> _BeddingPart = new List<Mesh>();
        private IList<Mesh> _CJ1Part = new List<Mesh>();
        private IList<Mesh> _CJ2Part = new List<Mesh>();

        /// <summary>
        /// Unrotated set normals (bedding along Z, cross joint 1 along Y, cross joint 2 along X);
        /// CreateCrossJointsCondense resets and rotates them before triangles are sorted against
        /// them.
        /// </summary>
        private Vector3D _BeddingNormal = new Vector3D(0, 0, 1);
        private Vector3D _CrossJ1Normal = new Vector3D(0, 1, 0);
        private Vector3D _CrossJ2Normal = new Vector3D(1, 0, 0);

        public CrossJointedDFNModel(DFNSetModel parent, string name) :
            base(parent, name, "CrossJointedModel")
        {
            // When the precondition fails, no property IDs, distributions or geometry are set
            // here, so the three distribution properties stay null.
            if (!IsPreConditionOK()) { return; }

            // PRE: an overlapping CrossJointed DFN instance that existed
            // (and may have been removed) must have the same property-id.
            this.CrossJoint1PropertyID = parent.DefaultPropertyID;
            this._CrossJ1Color = parent.DefaultPropertyColor;
            this.CrossJoint2PropertyID = parent.DefaultPropertyID;
            this._CrossJ2Color = parent.DefaultPropertyColor;

            // Initialize copies DFNPropertyID into both cross-joint IDs and draws all samples;
            // GenerateGeometry then builds meshes from those samples.
            Initialize();
            GenerateGeometry();
        }

        /// <summary>
        /// Copy constructor: the base copies shared state and CloneData copies the samples,
        /// regions, meshes, normals and colors, so nothing is resampled.
        /// </summary>
        public CrossJointedDFNModel(DFNSetModel parent, CrossJointedDFNModel d) :
            base(parent, d)
        {
            CloneData(d);
        }

        /// <summary>
        /// Same copy as above, then the ID is replaced with the given one.
        /// </summary>
        public CrossJointedDFNModel(DFNSetModel parent, CrossJointedDFNModel d, string id) : this(parent, d)
        {
            this.ID = id;
        }

        public override StochasticDFNType StochasticType => StochasticDFNType.CROSS_JOINTED;

        public String BeddingPropertyID
        {
            get { return this.DFNPropertyID; }
            private set { this.DFNPropertyID = value; }
        }

        public String CrossJoint1PropertyID { get; private set; }
        public String CrossJoint2PropertyID { get; private set; }

        public DistributionModels Bedding_DM { get; private set; }
        public DistributionModels CrossJoint1_DM { get; private set; }
        public DistributionModels CrossJoint2_DM { get; private set; }

        /// <summary>
        /// Changing an ID or color here does not rebuild meshes; UpdateProperties applies new
        /// colors to the aggregate geometry and GetTessellatedEntities regroups parts by the
        /// current IDs.
        /// </summary>
        public void SetBeddingProperty(String propID, Color color)
        {
            this.BeddingPropertyID = propID;
            this._PropertyColor = color;
        }

        public void SetCrossJ1Property(String propID, Color color)
        {
            this.CrossJoint1PropertyID = propID;
            this._CrossJ1Color = color;
        }

        public void SetCrossJ2Property(String propID, Color color)
        {
            this.CrossJoint2PropertyID = propID;
            this._CrossJ2Color = color;
        }

        /// <summary>
        /// Which of the three joint sets share a property, since sets that share one are drawn as
        /// one mesh: 1 all different, 2 bedding and cross joint 1 alike, 3 bedding and cross joint
        /// 2 alike, 4 the two cross joints alike, 5 all alike; 0 while a set has no property.
        /// </summary>
        public int GetAppliedPropertyCombination()
        {
            // Example: IDs A, A, B give 2; A, B, B give 4; A, A, A give 5, because the all-equal
            // case is tested before the pairwise ones.
            if (String.IsNullOrEmpty(BeddingPropertyID) || String.IsNullOrEmpty(CrossJoint1PropertyID) || String.IsNullOrEmpty(CrossJoint2PropertyID))
                return 0;

            bool b_cj1 = BeddingPropertyID == CrossJoint1PropertyID;
            bool b_cj2 = BeddingPropertyID == CrossJoint2PropertyID;
            bool cj1_cj2 = CrossJoint1PropertyID == CrossJoint2PropertyID;

            if (b_cj1 && b_cj2) return 5;
            if (b_cj1) return 2;
            if (b_cj2) return 3;
            if (cj1_cj2) return 4;
            return 1;
        }

        #region Public Methods
        /// <summary>
        /// Colors go by index modulo three, matching the Bedding, CJ1, CJ2 order in which
        /// ConstructAggregateGeometry adds one mesh per set; for example index 4 gets the cross
        /// joint 1 color.
        /// </summary>
        public override void UpdateProperties()
        {
            var colors = new List<Color>() { this._BeddingColor, this._CrossJ1Color, this._CrossJ2Color };
            // single fracture set is associated with multiple geometries
            for (int i = 0; i < _Geometry.Count; i++)
            {
                int index = i % (colors.Count);
                _Geometry[i].Color = colors[index];
            }
        }

        /// <summary>
        /// Rebuilds meshes from the current spacing positions, support regions and length samples
        /// without drawing new ones; RefreshGeometry differs only by resampling first.
        /// </summary>
        public override void UpdateGeometry()
        {
            _Geometry.Clear();

            // Box corners are reset here; GenerateGeometry sets them again through
            // UpdateBoxCorners only when at least one mesh results, otherwise they stay null.
            BoxMin = null;
            BoxMax = null;
            SetExtents();
            GenerateGeometry();
        }

        public override void RefreshGeometry()
        {
            _Geometry.Clear();

            BoxMin = null;
            BoxMax = null;
            SetExtents();
            // New samples must exist before GenerateGeometry, which indexes support regions and
            // both length lists by region.
            ResampleSpacing();
            GenerateGeometry();
        }

        public override void TruncateGeometry()
        {
            // Extents are refreshed first so the clip below uses the current outer box.
            SetExtents();  // update BoxMin, BoxMax bounding box

            // skip if empty
            if (_CrossJoints == null || !_CrossJoints.Any())
            {
                return;
            }

            var tmp_meshes = new List<Mesh>();
            // Cleared first because SetCrossJointParts appends each surviving mesh's split parts
            // to these lists.
            _BeddingPart.Clear();
            _CJ1Part.Clear();
            _CJ2Part.Clear();
            foreach (var m in _CrossJoints)
            {
                var pts = m?.Vertices?.ToList();
                var (isInside, isOutside) = ArePointsInsideOutside(this._OuterBoxMin, this._OuterBoxMax, pts);
                // Meshes classed as wholly outside are dropped; those wholly inside, or any mesh
                // when clipping is off, are only re-split; the rest are intersected with the outer
                // box solid and dropped when that yields no valid mesh.
                if (!isOutside)
                {
                    if (isInside || !_ParentModel.ClipDFNsToBoundingBox)
                    {
                        Mesh fmsh = SetCrossJointParts(m, this._BeddingNormal, this._CrossJ1Normal, this._CrossJ2Normal);
                        tmp_meshes.Add(fmsh);
                    }
                    else
                    {
                        Mesh m_temp;
                        if (VolumeClipsMesh(this._OuterBox, m, out m_temp))
                        {
                            Mesh m_new = SetCrossJointParts(m_temp, this._BeddingNormal, this._CrossJ1Normal, this._CrossJ2Normal);
                            tmp_meshes.Add(m_new);
                        }
                    }
                }
            }
            this._CrossJoints = tmp_meshes;

            // When no mesh survives, _CrossJoints and the part lists end up empty while _Geometry
            // and the joint count keep their earlier values.
            if (_CrossJoints.Any())
            {
                this._Geometry.Clear();

                ConstructAggregateGeometry();
                this.UpdateBoxCorners();

                if (_ParentModel.BoxMin is null || _ParentModel.BoxMax is null)
                {
                    _ParentModel.UpdateBoxCorners();
                }

                this._NumberOfJoints = 4 * _CrossJoints.Count();
            }
        }

        #region Spacing and Length Resampling
        public void ResampleSpacing()
        {
            // discretize bounding box in length given spacing distribution
            Size3D owb_size = this._OuterBoxSize;
            // The range runs from one box diagonal below the box bottom to one above it, so tilted
            // bedding planes still span the box; e.g. min Z 0 and diagonal 10 give -10 to 10, a
            // length of 20.
            double owb_min = this._OuterBoxMin.Z - owb_size.Diagonal;
            double owb_max = owb_min + 2 * owb_size.Diagonal;
            // make brief sure overlapping occurs
            IList<double> spacing_samples = GetDiscretizationAlongLength(this.Bedding_DM, (owb_max - owb_min));
            double s_sum = 0.0;
            // Positions start at the range bottom and add each sample; e.g. samples 3, 4, 5 give
            // -10, -7, -3, 2. The loop stops right after the running sum first exceeds the range
            // length, so the last position lies past the top; if the sum never exceeds it, every
            // sample is used.
            var spacing = new List<double>(spacing_samples.Count + 2) { owb_min };
            foreach (var sv in spacing_samples)
            {
                var v = spacing.Last() + sv;
                s_sum += sv;
                spacing.Add(v);
                if (s_sum > owb_max - owb_min) { break; }
            }
            // The list is replaced before regions are cut, because CreateSupportRegions reads
            // these positions and ResampleLength2 and ResampleLength1 then sample per resulting
            // region.
            _Spacing_Samples.Clear();
            this._Spacing_Samples = spacing;

            // create newly sampled surface regions
            CreateSupportRegions();

            // discretize length 2 range (Y-direction) given distribution
            ResampleLength2();
        }

        public void ResampleLength2()
        {
            // One row-height list per support region, kept in region order so
            // CreateCrossJointsCondense can index it by region.
            var samples = new List<IList<double>>(this._Support_Regions.Count);
            foreach (var sr in _Support_Regions)
            {
                // get out-of-plane bounding dimensions
                var plane = sr.Plane.Clone() as Plane;
                Utility.GetSizeOnPlane(sr.BoxMin, sr.BoxMax, plane, out Point2D sizeMin, out Point2D sizeMax);
                double len_mean = CrossJoint2_DM.Distribution.Mean;
                // The region's Y span on its own plane is widened by one CrossJoint2 mean on each
                // side so rows reach past the region edges; e.g. Y from 0 to 50 with mean 10 gives
                // a span of 70.
                double owb_min = sizeMin.Y - len_mean;
                double owb_max = sizeMax.Y + len_mean;

                // make brief sure overlapping occurs
                IList<double> spacing_len = GetDiscretizationAlongLength(CrossJoint2_DM, (owb_max - owb_min));
                samples.Add(spacing_len);
            }
            _Length2_Samples.Clear();
            this._Length2_Samples = samples;

            // discretize length 1 range given distribution
            ResampleLength1();
        }

        public void ResampleLength1()
        {
            var samples = new List<IList<IList<double>>>(this._Support_Regions.Count);
            // For each region, one X gap list is drawn per row in _Length2_Samples, so every row
            // gets its own wall positions rather than sharing one column layout.
            for (int i = 0; i < _Support_Regions.Count; i++)
            {
                var sr = _Support_Regions[i];

                // get out-of-plane bounding dimensions
                var plane = sr.Plane.Clone() as Plane;
                Utility.GetSizeOnPlane(sr.BoxMin, sr.BoxMax, plane, out Point2D sizeMin, out Point2D sizeMax);
                double len_mean = CrossJoint1_DM.Distribution.Mean;
                // The X span is widened by one CrossJoint1 mean on each side, as ResampleLength2
                // does for Y; e.g. X from 0 to 40 with mean 20 gives a span of 80.
                double owb_min = sizeMin.X - len_mean;
                double owb_max = sizeMax.X + len_mean;

                // make briefly sure overlapping occurs
                var sampled_len = new List<IList<double>>(this._Length2_Samples[i].Count());
                foreach (var _ in _Length2_Samples[i])
                {
                    IList<double> spacing_len = GetDiscretizationAlongLength(CrossJoint1_DM, (owb_max - owb_min));
                    sampled_len.Add(spacing_len);
                }
                samples.Add(sampled_len);
            }
            _Length1_Samples.Clear();
            this._Length1_Samples = samples;
        }
        #endregion Spacing and Length Resampling

        public override Object Clone(DFNSetModel parent_model)
        {
            // The naming constructor samples and meshes a fresh model first; CloneData then
            // overwrites all of it with this instance's data.
            var clone = new CrossJointedDFNModel(parent_model, this.Name);
            clone.CloneData(this);
            return clone;
        }

        protected override void CloneData(ToolData other)
        {
            // A source of any other type is ignored entirely, base data included.
            if (!(other is CrossJointedDFNModel)) { return; }
            base.CloneData(other);

            var d = other as CrossJointedDFNModel;
            this.BeddingPropertyID = d.BeddingPropertyID;
            this.CrossJoint1PropertyID = d.CrossJoint1PropertyID;
            this.CrossJoint2PropertyID = d.CrossJoint2PropertyID;

            // Distributions are copied before GetRegenTol runs below, since that tolerance reads
            // Bedding_DM's mean.
            Bedding_DM = new DistributionModels(d.Bedding_DM);
            CrossJoint1_DM = new DistributionModels(d.CrossJoint1_DM);
            CrossJoint2_DM = new DistributionModels(d.CrossJoint2_DM);

            Bedding_Orientation = new DipDipDirectionPlaneModel(d.Bedding_Orientation);
            CrossJoint1_Orientation = new DipDipDirectionPlaneModel(d.CrossJoint1_Orientation);
            CrossJoint2_Orientation = new DipDipDirectionPlaneModel(d.CrossJoint2_Orientation);

            // Sample lists are copied level by level into new lists, so the clone and the source
            // hold no inner list in common.
            _Spacing_Samples.Clear();
            foreach (var d_v in d._Spacing_Samples) { this._Spacing_Samples.Add(d_v); }

            _Length2_Samples.Clear();
            foreach (var v_lst in d._Length2_Samples)
            {
                var cpy_v_lst = new List<double>(v_lst);
                this._Length2_Samples.Add(cpy_v_lst);
            }

            _Length1_Samples.Clear();
            foreach (var w_lst in d._Length1_Samples)
            {
                var cpy_w_lst = new List<IList<double>>(w_lst.Count);
                foreach (var v_lst in w_lst)
                {
                    var cpy_v_lst = new List<double>(v_lst);
                    cpy_w_lst.Add(cpy_v_lst);
                }
                this._Length1_Samples.Add(cpy_w_lst);
            }

            _CrossJoints = new List<Mesh>();
            foreach (var m in d._CrossJoints)
            {
                this._CrossJoints.Add(m.Clone() as Mesh);
            }

            // Cloned regions are regenerated with this instance's tolerance, which comes from its
            // outer box size and bedding mean.
            var regen_tol = GetRegenTol();

            this._Support_Regions = new List<Region>();
            foreach (var r in d._Support_Regions)
            {
                var r_cpy = r.Clone() as Region;
                r_cpy.Regen(regen_tol);
                this._Support_Regions.Add(r_cpy);
            }

            // Normals are rebuilt from their components rather than shared with the source.
            this._BeddingNormal = new Vector3D(d._BeddingNormal.ToArray());
            this._CrossJ1Normal = new Vector3D(d._CrossJ1Normal.ToArray());
            this._CrossJ2Normal = new Vector3D(d._CrossJ2Normal.ToArray());

            this._CrossJ1Color = d._CrossJ1Color;
            this._CrossJ2Color = d._CrossJ2Color;

            // Part meshes are cloned, so later appends or merges on one model's lists leave the
            // other's meshes alone.
            this._BeddingPart.Clear();
            foreach (var m in d._BeddingPart)
            {
                this._BeddingPart.Add(m.Clone() as Mesh);
            }

            this._CJ1Part.Clear();
            foreach (var m in d._CJ1Part)
            {
                this._CJ1Part.Add(m.Clone() as Mesh);
            }

            this._CJ2Part.Clear();
            foreach (var m in d._CJ2Part)
            {
                this._CJ2Part.Add(m.Clone() as Mesh);
            }
        }
        #endregion Public Methods

        #region Persistence
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // BeddingPropertyID is stored in DFNPropertyID, so this method reads only the two
            // cross-joint IDs itself.
            base.fromXML(xData, xDoc);

            // Each read passes the current value as the default for a missing key.
            this.CrossJoint1PropertyID = xData.Item("CrossJoint1PropertyID", this.CrossJoint1PropertyID);
            this.CrossJoint2PropertyID = xData.Item("CrossJoint2PropertyID", this.CrossJoint2PropertyID);

            Bedding_DM = fromXML_DistributionModel(xData, xDoc, "Bedding_DM");
            CrossJoint1_DM = fromXML_DistributionModel(xData, xDoc, "CrossJoint1_DM");
            CrossJoint2_DM = fromXML_DistributionModel(xData, xDoc, "CrossJoint2_DM");

            Bedding_Orientation = fromXML_DDR(xData, xDoc, "Bedding_Orientation");
            CrossJoint1_Orientation = fromXML_DDR(xData, xDoc, "CrossJoint1_Orientation");
            CrossJoint2_Orientation = fromXML_DDR(xData, xDoc, "CrossJoint2_Orientation");

            _Spacing_Samples = fromXML_ListDouble(xData, "_Spacing_Samples");
            _Length2_Samples = fromXML_ListListDouble(xData, "_Length2_Samples");
            _Length1_Samples = fromXML_ListListListDouble(xData, "_Length1_Samples");

            _Support_Regions = fromXML_ListEntity<Region>(xData, xDoc, "_Support_Regions");
            _CrossJoints = fromXML_ListEntity<Mesh>(xData, xDoc, "_CrossJoints");

            _BeddingPart = fromXML_ListEntity<Mesh>(xData, xDoc, "_BeddingPart");
            _CJ1Part = fromXML_ListEntity<Mesh>(xData, xDoc, "_CJ1Part");
            _CJ2Part = fromXML_ListEntity<Mesh>(xData, xDoc, "_CJ2Part");

            this._BeddingNormal = xData.Item("_BeddingNormal", this._BeddingNormal);
            this._CrossJ1Normal = xData.Item("_CrossJ1Normal", this._CrossJ1Normal);
            this._CrossJ2Normal = xData.Item("_CrossJ2Normal", this._CrossJ2Normal);

            // Color channels are read in R, B, G order and passed to FromArgb as R, G, B, so the
            // channels land correctly; a missing key defaults to 0, and the rebuilt color is
            // opaque.
            byte R = 0;
            byte B = 0;
            byte G = 0;
            R = xData.Item("_CrossJ1Color_R", R);
            B = xData.Item("_CrossJ1Color_B", B);
            G = xData.Item("_CrossJ1Color_G", G);
            this._CrossJ1Color = Color.FromArgb(R, G, B);

            // R, B and G are reused from the cross joint 1 read, so a missing cross joint 2
            // channel takes the cross joint 1 value instead of 0.
            R = xData.Item("_CrossJ2Color_R", R);
            B = xData.Item("_CrossJ2Color_B", B);
            G = xData.Item("_CrossJ2Color_G", G);
            this._CrossJ2Color = Color.FromArgb(R, G, B);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);

            // Key names must match the ones fromXML reads; set colors are written as separate R,
            // B, G bytes, with no alpha.
            xData.Item("CrossJoint1PropertyID", CrossJoint1PropertyID);
            xData.Item("CrossJoint2PropertyID", CrossJoint2PropertyID);

            toXML_DistributionModel(xData, xDoc, Bedding_DM, "Bedding_DM");
            toXML_DistributionModel(xData, xDoc, CrossJoint1_DM, "CrossJoint1_DM");
            toXML_DistributionModel(xData, xDoc, CrossJoint2_DM, "CrossJoint2_DM");

            toXML_DDR(xData, xDoc, Bedding_Orientation, "Bedding_Orientation");
            toXML_DDR(xData, xDoc, CrossJoint1_Orientation, "CrossJoint1_Orientation");
            toXML_DDR(xData, xDoc, CrossJoint2_Orientation, "CrossJoint2_Orientation");

            toXML_ListDouble(xData, _Spacing_Samples, "_Spacing_Samples");
            toXML_ListListDouble(xData, _Length2_Samples, "_Length2_Samples");
            toXML_ListListListDouble(xData, _Length1_Samples, "_Length1_Samples");

            toXML_ListEntity(xData, xDoc, _Support_Regions, "_Support_Regions");
            toXML_ListEntity(xData, xDoc, _CrossJoints, "_CrossJoints");

            toXML_ListEntity(xData, xDoc, _BeddingPart, "_BeddingPart");
            toXML_ListEntity(xData, xDoc, _CJ1Part, "_CJ1Part");
            toXML_ListEntity(xData, xDoc, _CJ2Part, "_CJ2Part");
            
            xData.Item("_BeddingNormal", this._BeddingNormal);
            xData.Item("_CrossJ1Normal", this._CrossJ1Normal);
            xData.Item("_CrossJ2Normal", this._CrossJ2Normal);

            xData.Item("_CrossJ1Color_R", this._CrossJ1Color.R);
            xData.Item("_CrossJ1Color_B", this._CrossJ1Color.B);
            xData.Item("_CrossJ1Color_G", this._CrossJ1Color.G);

            xData.Item("_CrossJ2Color_R", this._CrossJ2Color.R);
            xData.Item("_CrossJ2Color_B", this._CrossJ2Color.B);
            xData.Item("_CrossJ2Color_G", this._CrossJ2Color.G);

            return xData;
        }
        #endregion Persistence

        #region Internal 3D Geometry
        public override IList<Tuple<Mesh, String>> GetTessellatedEntities()
        {
            // With no aggregate geometry an empty list is returned, even if the part lists still
            // hold meshes.
            if (!Geometry.Any())
            {
                return new List<Tuple<Mesh, String>>();
            }

            // mesh style and vertex color information
            //    node vertex values retained across viewport https://www.devdept.com/forum/viewtopic.php?f=4&t=15157
            // consider a mesh with and without texture mapping and vertex color information.
            //    3D Mesh VertexColors vs TextureCoords https://www.devdept.com/forum/viewtopic.php?f=4&t=6548
            var tess_info = new List<Tuple<Mesh, String>>();

            // Parts that share a property ID are merged so each ID yields one mesh; e.g. IDs A, A,
            // B give bedding plus cross joint 1 under A and cross joint 2 under B.
            if (_BeddingPart != null && _BeddingPart.Any())
            {
                var bp_parts = _BeddingPart.ToList();
                if (this.BeddingPropertyID == this.CrossJoint1PropertyID)
                {
                    if (_CJ1Part != null)
                    {
                        bp_parts.AddRange(_CJ1Part);
                        // Clearing keeps the cross joint 1 block below from emitting these
                        // triangles a second time.
                        _CJ1Part.Clear();
                    }
                }
                if (this.BeddingPropertyID == this.CrossJoint2PropertyID)
                {
                    if (_CJ2Part != null)
                    {
                        bp_parts.AddRange(_CJ2Part);
                        // Cleared for the same reason, so the cross joint 2 block below skips
                        // these triangles.
                        _CJ2Part.Clear();
                    }
                }
                var bp_agg = Aux.ConcatMeshes(bp_parts);
                tess_info.Add(Tuple.Create(bp_agg, this.BeddingPropertyID));
            }

            // Cross joint 1 parts reach here when the bedding ID differs or bedding parts are
            // empty; cross joint 2 parts join them when both cross-joint IDs match.
            if (_CJ1Part != null && _CJ1Part.Any())
            {
                var cj1_parts = _CJ1Part.ToList();
                if (this.CrossJoint2PropertyID == this.CrossJoint1PropertyID)
                {
                    if (_CJ2Part != null)
                    {
                        cj1_parts.AddRange(_CJ2Part);
                        _CJ2Part.Clear();
                    }
                }
                var cj1_agg = Aux.ConcatMeshes(cj1_parts);
                tess_info.Add(Tuple.Create(cj1_agg, this.CrossJoint1PropertyID));
            }

            if (_CJ2Part != null && _CJ2Part.Any())
            {
                // Only cross joint 2 parts not merged above are left here, so they get their own
                // ID.
                var cj2_agg = Aux.ConcatMeshes(_CJ2Part);
                tess_info.Add(Tuple.Create(cj2_agg, this.CrossJoint2PropertyID));
            }
            return tess_info;
        }
        #endregion Internal 3D Geometry

        #region Internal Methods
        private void Initialize()
        {
            // Both cross-joint IDs start equal to the bedding ID, so GetAppliedPropertyCombination
            // reports 5 for a non-empty ID until the setters change them.
            this.CrossJoint1PropertyID = this.DFNPropertyID;
            this.CrossJoint2PropertyID = this.DFNPropertyID;

            // Defaults scale with the parent box; e.g. 100 by 50 by 70 gives length means 20 and
            // 10 and a spacing mean of round(10) = 10, floored at 1.
            var owb_pts = _ParentModel;
            var (min, max) = (owb_pts.BoxMin, owb_pts.BoxMax);
            Size3D owb_size = new Size3D(min, max);

            // set user-input values
            var len_mean = owb_size.X / 5.0;
            var len2_mean = owb_size.Y / 5.0;
            var spacing_mean = Math.Max(Math.Round(owb_size.Z / 7.0), 1.0);
            // Bedding starts horizontal, which leaves the set normals on the coordinate axes when
            // CreateCrossJointsCondense rotates them.
            this.Bedding_Orientation.Dip = 0;
            this.Bedding_Orientation.DipDirection = 0;
            this.CrossJoint1_Orientation.Dip = -55;
            this.CrossJoint1_Orientation.DipDirection = 135;
            this.CrossJoint2_Orientation.Dip = 55;
            this.CrossJoint2_Orientation.DipDirection = 135;
            SetExtents();

            // Normal distribution with standard deviation half the mean, bounded at mean plus or
            // minus three deviations with the lower bound at least 0.1; e.g. mean 20 gives
            // deviation 10 and bounds 0.1 and 50.
            var std_mean = 0.5 * len_mean;
            var min_v = Math.Max(0.1, len_mean - 3 * std_mean);
            var max_v = len_mean + 3 * std_mean;
            this.CrossJoint1_DM = new DistributionModels(UnivariateDistributionType.NORMAL,
                                                         new UnivariateParameters()
                                                         {
                                                             Mean = len_mean,
                                                             StdDev = std_mean,
                                                             Min = min_v,
                                                             Max = max_v
                                                         });

            std_mean = 0.5 * len2_mean;
            min_v = Math.Max(0.1, len2_mean - 3 * std_mean);
            max_v = len2_mean + 3 * std_mean;
            this.CrossJoint2_DM = new DistributionModels(UnivariateDistributionType.NORMAL,
                                                         new UnivariateParameters()
                                                         {
                                                             Mean = len2_mean,
                                                             StdDev = std_mean,
                                                             Min = min_v,
                                                             Max = max_v
                                                         });

            // Bedding spacing uses a deviation of half the mean and a lower bound of mean minus
            // two deviations, floored at 0.1; e.g. mean 10 gives deviation 5 and lower bound 0.1.
            var spacing_std_mean = 0.5 * spacing_mean;
            var spacing_min = Math.Max(0.1, spacing_mean - 2.0 * spacing_std_mean);
            var spacing_max = len2_mean + 2.0 * spacing_std_mean;
            this.Bedding_DM = new DistributionModels(UnivariateDistributionType.NORMAL,
                                                     new UnivariateParameters()
                                                     {
                                                         Mean = spacing_mean,
                                                         StdDev = spacing_std_mean,
                                                         Min = spacing_min,
                                                         Max = spacing_max
                                                     });
            // Runs last because it reads Bedding_DM, both length distributions and the outer box
            // fields.
            ResampleSpacing();
        }

        private void GenerateGeometry()
        {
            // With no support regions the list is empty, and geometry, box corners and joint count
            // are left as they were.
            _CrossJoints = CreateCrossJointsCondense();

            if (_CrossJoints.Any())
            {
                this.ConstructAggregateGeometry();
                this.UpdateBoxCorners();

                if (_ParentModel.BoxMin is null || _ParentModel.BoxMax is null)
                {
                    _ParentModel.UpdateBoxCorners();
                }
                // The joint count is the number of valid per-set part meshes, not the number of
                // entries in _CrossJoints.
                _NumberOfJoints = _BeddingPart.Count() + _CJ1Part.Count() + _CJ2Part.Count();
            }
        }

        /// <summary>
        /// Adds one merged mesh per set in Bedding, CJ1, CJ2 order on the model's layer;
        /// UpdateProperties relies on this order for coloring.
        /// </summary>
        private void ConstructAggregateGeometry()
        {
            if (!_CrossJoints.Any())
            {
                return;
            }

            // aggregate parts into a single mesh
            var parts_tuple_list = new List<Tuple<String, IList<Mesh>, Color>>();
            parts_tuple_list.Add(Tuple.Create("Bedding", _BeddingPart, _BeddingColor));
            parts_tuple_list.Add(Tuple.Create("CJ1", _CJ1Part, _CrossJ1Color));
            parts_tuple_list.Add(Tuple.Create("CJ2", _CJ2Part, _CrossJ2Color));
            foreach (var tup in parts_tuple_list)
            {
                var parts = tup.Item2;
                if (parts is null) { continue; }

                var set_agg = Aux.ConcatMeshes(parts);
                set_agg.LayerName = this.Name;
                set_agg.ColorMethod = colorMethodType.byLayer;
                set_agg.Color = tup.Item3;
                _Geometry.Add(set_agg);
            }
        }

        private void CreateSupportRegions()
        {
            // The bottom plane starts at the outer box's minimum corner and is tilted by the
            // bedding orientation about that corner.
            Plane bot_pln = Plane.XY;
            bot_pln.Translate(this._OuterBoxMin.X, this._OuterBoxMin.Y, this._OuterBoxMin.Z);

            // transformation from DipDipDirectionPlaneModel to regen tangent plane
            var xfm = GetOrientationTransformation(Bedding_Orientation, bot_pln.Origin);
            bot_pln.TransformBy(xfm);

            // The outer box is taken as a B-rep so each offset plane can be sectioned against it.
            var outer_box = GetOuterBoxAsBrep();

            var regen_tol = GetRegenTol();

            // buffer of 1 more support pln spacing to prevent discontinuity
            var support_regs = new List<Region>(this._Spacing_Samples.Count);
            for (int ii = 0; ii < this._Spacing_Samples.Count(); ii++)
            {
                var len = this._Spacing_Samples[ii];
                // The offset is position minus box min Z, so the first sample, one diagonal below
                // the bottom, moves the plane by minus one diagonal along its normal direction.
                var pln = Aux.TranslatePlane(bot_pln, len - this._OuterBoxMin.Z);
                // Any failure while sectioning or building a region drops only this sample.
                try
                {
                    var crvs = outer_box.Section(pln, regen_tol);
                    // No section curves means the plane misses the box. Before any region exists,
                    // the sample is skipped; after that, the last region is copied, moved by its
                    // distance to this plane along the normal, added, and sampling stops.
                    if (crvs == null || !crvs.Any())
                    {
                        // duplicate last sampled spacing to pad surface region to ending face
                        if (support_regs.Any())
                        {
                            Plane lst_pln = support_regs.Last().Plane;
                            double pln_dst = lst_pln.DistanceTo(pln.Origin);
                            var v_dsp = new Vector3D(pln.Equation.X, pln.Equation.Y, pln.Equation.Z);
                            v_dsp.Normalize();
                            v_dsp *= pln_dst;

                            var spacing_pln = support_regs.Last().Clone() as Region;
                            spacing_pln.Translate(v_dsp);
                            spacing_pln.Regen(regen_tol);
                            support_regs.Add(spacing_pln);

                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    var reg = new Region(crvs, pln);
                    // A region that is invalid from the raw section curves is retried with one
                    // closed contour formed from them; if none forms, the sample is dropped.
                    if (reg is null || !reg.IsValid())
                    {
                        if (Aux.TryGetClosedContour(crvs, out ICurve closed_contour))
                        {
                            reg = new Region(closed_contour, pln);
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // buffer from outerbox face to prevent discontinuity
                    if (!support_regs.Any() && 0 < ii && ii < _Spacing_Samples.Count)
                    {
                        var sub_pln = Aux.TranslatePlane(bot_pln, _Spacing_Samples[ii - 1]);
                        var sub_reg = new Region(crvs, sub_pln);
                        sub_reg.Regen(regen_tol);
                        support_regs.Add(sub_reg);
                    }
                    reg.Regen(regen_tol);
                    support_regs.Add(reg);
                }
                catch (Exception)
                {
                }
            }
            // create region on inner bounding box containing all vertices
            var srs_ordered = Aux.GetOrientedPolygons(support_regs, regen_tol);
            var op_end_index = 0;
            // op_end_index always equals ii - 1. For six regions num_v is 4, so box bottom and top
            // corners join the hull for ii 1, 2, 4 and 5, and the last region is never replaced.
            for (int ii = 1; ii < srs_ordered.Count(); ii++)
            {
                try
                {
                    var first_r = srs_ordered[op_end_index];
                    var second_r = srs_ordered[ii];

                    Func<IList<Point3D>, Plane, IList<Point2D>> Pts3D_2Dpts = (vertices, pln) =>
                    {
                        var pts = new List<Point2D>();
                        foreach (var p in vertices)
                        {
                            var pt = pln.Project(p);
                            pts.Add(pt);
                        }
                        return pts;
                    };

                    var planar_subregions = first_r.Plane.Clone() as Plane;

                    var all_vertices = new List<Point2D>();
                    all_vertices.AddRange(Pts3D_2Dpts(first_r.Vertices, planar_subregions));
                    all_vertices.AddRange(Pts3D_2Dpts(second_r.Vertices, planar_subregions));

                    var num_v = Math.Max(1, srs_ordered.Count() - 2);
                    if (op_end_index < 2 || ii >= num_v)
                    {
                        IList<Point3D> c_pts;
                        c_pts = GetOuterBoxBottom();
                        all_vertices.AddRange(Pts3D_2Dpts(c_pts, planar_subregions));

                        c_pts = GetOuterBoxTop();
                        all_vertices.AddRange(Pts3D_2Dpts(c_pts, planar_subregions));
                    }

                    var bnd_pts = UtilityEx.ConvexHull2D(all_vertices, true);
                    var bnd_crv = new LinearPath(planar_subregions, bnd_pts.ToArray());
                    var bnd = new Region(bnd_crv, planar_subregions);
                    bnd.Regen(regen_tol);
                    // Any failure leaves the original region at that index.
                    srs_ordered[op_end_index] = bnd;
                }
                catch (Exception)
                {
                }
                op_end_index += 1;
            }
            this._Support_Regions = srs_ordered;
        }

        private IList<Mesh> CreateCrossJointsCondense()
        {
            // With no regions nothing is built and the part lists are left as they were.
            if (!_Support_Regions.Any())
            {
                return new List<Mesh>();
            }

            // transformation from DipDipDirectionPlaneModel to regen tangent plane
            var xfm = GetOrientationTransformation(Bedding_Orientation, new Point3D());
            // Normals are reset to the axes before each transform, so repeated calls do not rotate
            // them again.
            this._BeddingNormal = new Vector3D(0, 0, 1);
            this._CrossJ1Normal = new Vector3D(0, 1, 0);
            this._CrossJ2Normal = new Vector3D(1, 0, 0);
            this._BeddingNormal.TransformBy(xfm);
            this._CrossJ1Normal.TransformBy(xfm);
            this._CrossJ2Normal.TransformBy(xfm);

            // sampled to sliced region displacement, d_{0 : 1} = 0
            var reg_closure_dsp = new List<double>(this._Support_Regions.Count);
            // The gap from each region's plane to the next region's origin becomes the wall depth
            // for that region; the last gap is repeated so the top region has one too.
            for (int ii = 1; ii < _Support_Regions.Count; ii++)
            {
                var plane_prev = (_Support_Regions[ii - 1] as PlanarEntity).Plane;
                var plane_next = (_Support_Regions[ii] as PlanarEntity).Plane;
                var dsp = plane_prev.DistanceTo(plane_next.Origin);
                reg_closure_dsp.Add(dsp);
            }
            reg_closure_dsp.Add(reg_closure_dsp.Last());

            // record all created mesh
            var condensed_mesh = new List<Mesh>();

            var regen_tol = GetRegenTol();
            this._BeddingPart.Clear();
            this._CJ1Part.Clear();
            this._CJ2Part.Clear();

            // support regions are OOB and IB surfaces
            for (int ii = 0; ii < _Support_Regions.Count; ii++)
            {
                var sup_reg = _Support_Regions[ii];
                var sup_reg_ext = sup_reg.ConvertToMesh(regen_tol, Mesh.natureType.Plain);

                // first face of the initial domain condition
                if (this.ClipCrossJoint(sup_reg_ext, out Mesh sup_ext_clipped))
                {
                    condensed_mesh.Add(sup_ext_clipped);
                }
                else
                {
                    // A region whose face misses the box is skipped together with its walls,
                    // except the first, which still gets walls.
                    if (ii > 0) { continue; }
                }

                var surface = _Support_Regions[ii].Plane.Clone() as Plane;

                // exclude
                var cj_closing_dsp = reg_closure_dsp[ii];
                // Gaps at or below 1e-12, such as coincident planes, produce no walls.
                if (cj_closing_dsp <= 1e-12)
                {
                    continue;
                }
                // convert scalar, cj_disp, into vector with plane tangent to original surface
                var v_cj_dsp = new Vector3D(surface.Equation.X,
                                            surface.Equation.Y,
                                            surface.Equation.Z);
                v_cj_dsp.Normalize();
                v_cj_dsp *= cj_closing_dsp;

                // get out-of-plane bounding dimensions
                Utility.GetSizeOnPlane(sup_reg.BoxMin, sup_reg.BoxMax, surface, out Point2D sizeMin, out Point2D sizeMax);
                double cj1_len_mean = CrossJoint1_DM.Distribution.Mean;
                double cj2_len_mean = CrossJoint2_DM.Distribution.Mean;

                // Rows start one CrossJoint2 mean below the region's Y minimum and walls run one
                // CrossJoint1 mean past each X end, matching the spans sampled in ResampleLength2
                // and ResampleLength1.
                var cj1_min_y = sizeMin.X - cj1_len_mean;
                var cj1_max_y = sizeMax.X + cj1_len_mean;
                var cj2_min_y = sizeMin.Y - cj2_len_mean;

                var temp_spacing = 0.0;
                var cj2_lens = _Length2_Samples[ii];
                // Rows stack along Y; e.g. start -10 with heights 8 and 12 gives rows -10 to -2
                // and -2 to 10.
                for (int jj = 0; jj < cj2_lens.Count(); jj++)
                {
                    var block_y = cj2_min_y + temp_spacing;
                    var len_at_block = cj2_lens[jj];

                    // create plane over BBox in xy-space
                    var pts11 = new List<Point2D>() { new Point2D(cj1_min_y, block_y), new Point2D(cj1_max_y, block_y) };
                    var crv_in_xy = new LinearPath(surface, pts11.ToArray());
                    var cj1 = crv_in_xy.ExtrudeAsMesh(v_cj_dsp, regen_tol, Mesh.natureType.Plain);

                    var block_upper_y = block_y + len_at_block;
                    var pts12 = new List<Point2D>() { new Point2D(cj1_min_y, block_upper_y), new Point2D(cj1_max_y, block_upper_y) };
                    var crv_in_xy2 = new LinearPath(surface, pts12.ToArray());
                    var cj2 = crv_in_xy2.ExtrudeAsMesh(v_cj_dsp, regen_tol, Mesh.natureType.Plain);

                    // The upper edge is only probed, without ClipCrossJoint, which adds parts: the
                    // next block adds its parts when it clips the same edge as its lower edge.
                    var (cj2_in, cj2_out) = this.ArePointsInsideOutside(this._OuterBoxMin, this._OuterBoxMax, cj2?.Vertices?.ToList());
                    // A row is passed over, with no walls across it, only when its lower wall
                    // clips to nothing and its upper edge is wholly outside, or is neither wholly
                    // inside nor cut by the box.
                    if (this.ClipCrossJoint(cj1, out Mesh cj1_ext_clipped))
                    {
                        condensed_mesh.Add(cj1_ext_clipped);
                    }
                    else if (cj2_out || (!cj2_in && !this.VolumeClipsMesh(this._OuterBox, cj2, out Mesh _)))
                    {
                        temp_spacing += len_at_block;
                        continue;
                    }

                    var temp_len = 0.0;
                    // Walls across the row sit at offsets 0, g1, g1+g2 and so on from the X start,
                    // one per gap sample, each spanning the row height; the final gap only
                    // advances the offset.
                    foreach (var len_dsp in this._Length1_Samples[ii][jj])
                    {
                        var mesh_pos_y = cj1_min_y + temp_len;
                        var pts21 = new List<Point2D>() { new Point2D(mesh_pos_y, block_y), new Point2D(mesh_pos_y, block_y + len_at_block) };
                        var y_crv = new LinearPath(surface, pts21.ToArray());
                        var y_ext = y_crv.ExtrudeAsMesh(v_cj_dsp, regen_tol, Mesh.natureType.Plain);
                        if (this.ClipCrossJoint(y_ext, out Mesh yext_clipped))
                        {
                            condensed_mesh.Add(yext_clipped);
                        }

                        temp_len += len_dsp;
                    }
                    temp_spacing += len_at_block;
                }
            }

            return condensed_mesh;
        }

        /// <summary>
        /// Returns true with a mesh when some part lies in the box; with clipping off every mesh
        /// passes whole. Each accepted mesh is also split into the part lists as a side effect.
        /// </summary>
        private bool ClipCrossJoint(Mesh f, out Mesh f_clipped)
        {
            f_clipped = null;
            if (!this._ParentModel.ClipDFNsToBoundingBox)
            {
                Mesh fc = SetCrossJointParts(f, this._BeddingNormal, this._CrossJ1Normal, this._CrossJ2Normal);
                f_clipped = fc;
                return true;
            }

            var pts = f?.Vertices?.ToList();
            var (containedIn, notIn) = this.ArePointsInsideOutside(this._OuterBoxMin, this._OuterBoxMax, pts);

            // Meshes classed as wholly outside are rejected before any splitting, so they add
            // nothing to the part lists.
            if (notIn) { return false; }
            if (containedIn)
            {
                Mesh fc = SetCrossJointParts(f, this._BeddingNormal, this._CrossJ1Normal, this._CrossJ2Normal);
                f_clipped = fc;
            }
            else
            {
                Mesh f_solid;
                if (this.VolumeClipsMesh(this._OuterBox, f, out f_solid))
                {
                    Mesh fc = SetCrossJointParts(f_solid, this._BeddingNormal, this._CrossJ1Normal, this._CrossJ2Normal);
                    f_clipped = fc;
                }
            }
            return f_clipped is object;
        }

        /// <summary>
        /// Converts the mesh to a solid and intersects it with the box, keeping only the first
        /// solid of the result as a plain mesh.
        /// </summary>
        private bool VolumeClipsMesh(Solid refbox, Mesh m, out Mesh m_clipped)
        {
            var m_sld = m.ConvertToSolid();
            var ref_sld = Solid.Intersection(refbox, m_sld);
            var clips = ref_sld != null && ref_sld.Any();
            m_clipped = null;
            if (clips)
            {
                Solid sld = ref_sld.First();
                var ext = sld.ConvertToMesh(false);
                m_clipped = Aux.ToPlainMesh(ext);
            }
            // True only when the intersection was non-empty and yielded a valid plain mesh.
            return clips && m_clipped is object && m_clipped.IsValid();
        }

        /// <summary>
        /// Each triangle's normal is compared with each set normal; within 0.01 rad, about 0.57
        /// degrees, of parallel or antiparallel assigns it, testing bedding, then cross joint 1,
        /// then cross joint 2. Triangles that match no set are left out of every output.
        /// </summary>
        private Mesh SetCrossJointParts(Mesh m, Vector3D n_bedding, Vector3D n_crossJ1, Vector3D n_crossJ2)
        {
            // get tessellation triangles faces corresponding to each join fracture set
            var bidx_t = new List<IndexTriangle>();
            var c1idx_t = new List<IndexTriangle>();
            var c2idx_t = new List<IndexTriangle>();

            var cjt = new List<ColorTriangle>();
            var mpts = m.Vertices.ToList();
            var i = 0;
            foreach (var t in m.Triangles)
            {
                var v1 = ((Point3D)m.Vertices[t.V1]).Clone() as Point3D;
                var v2 = ((Point3D)m.Vertices[t.V2]).Clone() as Point3D;
                var v3 = ((Point3D)m.Vertices[t.V3]).Clone() as Point3D;

                var pln = new Plane(v1, v2, v3);
                var n = new Vector3D(pln.Equation.X, pln.Equation.Y, pln.Equation.Z);
                n.Normalize();

                // sort by roughly parallel to respective vector or its mirror, (pi - x) == x_pi, x <= pi/2
                var bdg_cs = Vector3D.AngleBetween(n, n_bedding);
                var cj1_cs = Vector3D.AngleBetween(n, n_crossJ1);
                var cj2_cs = Vector3D.AngleBetween(n, n_crossJ2);
                var tol = 0.01;
                if (bdg_cs < tol || (Math.Abs(bdg_cs - Math.PI) < tol))
                {
                    cjt.Add(new ColorTriangle(t.V1, t.V2, t.V3, this._BeddingColor));
                    bidx_t.Add(new IndexTriangle(t.V1, t.V2, t.V3));
                }
                else if (cj1_cs < tol || (Math.Abs(cj1_cs - Math.PI) < tol))
                {
                    cjt.Add(new ColorTriangle(t.V1, t.V2, t.V3, this._CrossJ1Color));
                    c1idx_t.Add(new IndexTriangle(t.V1, t.V2, t.V3));
                }
                else if (cj2_cs < tol || (Math.Abs(cj2_cs - Math.PI) < tol))
                {
                    cjt.Add(new ColorTriangle(t.V1, t.V2, t.V3, this._CrossJ2Color));
                    c2idx_t.Add(new IndexTriangle(t.V1, t.V2, t.V3));
                }
                i += 1;
            }
            // The returned mesh keeps every original vertex but only the assigned triangles, each
            // colored by its set.
            var mesh_cj = new Mesh()
            {
                Vertices = mpts.ToArray(),
                Triangles = cjt.ToArray()
            };

            // with shared vertices
            var mb_pts = new List<Point3D>(mpts.Count);
            var mc1_pts = new List<Point3D>(mpts.Count);
            var mc2_pts = new List<Point3D>(mpts.Count);
            foreach (var p in m.Vertices)
            {
                mb_pts.Add(new Point3D(p.X, p.Y, p.Z));
                mc1_pts.Add(new Point3D(p.X, p.Y, p.Z));
                mc2_pts.Add(new Point3D(p.X, p.Y, p.Z));
            }

            var mb = new Mesh(mb_pts, bidx_t);
            // A part is appended only when IsValid passes, so part list counts can differ from the
            // number of meshes split.
            if (mb.IsValid()) { this._BeddingPart.Add(mb); }

            var mc1 = new Mesh(mc1_pts, c1idx_t);
            if (mc1.IsValid()) { this._CJ1Part.Add(mc1); }

            var mc2 = new Mesh(mc2_pts, c2idx_t);
            if (mc2.IsValid()) { this._CJ2Part.Add(mc2); }
            return mesh_cj;
        }

        private double GetRegenTol()
        {
            var bdesp_size = this._OuterBoxSize;
            // The tolerance is the larger of one hundredth of the bedding mean and one thousandth
            // of the box diagonal; e.g. mean 10 and diagonal 173 give max(0.1, 0.173) = 0.173.
            double regen_tol = Bedding_DM.Distribution.Mean / 100.0;
            regen_tol = Math.Max(bdesp_size.Diagonal / 1000.0, regen_tol);
            return regen_tol;
        }

        /// <summary>
        /// The bedding color is the base _PropertyColor, which SetBeddingProperty sets.
        /// </summary>
        private Color _BeddingColor => this._PropertyColor;
        #endregion Internal Methods
    }
}
