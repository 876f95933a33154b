/*
 * A DFN set: an ordered list of DFN models that share a default property and one bounding box
 * governing their extent. In some calls the box follows the models: AddDFN for imported models,
 * DeleteDFN and ReplaceDFN recompute it from the models' own boxes. In others the box drives the
 * models: SetBoundingBox compares the new box with the old one and asks every stochastic model to
 * regenerate when the box grows, or to truncate otherwise. Copying rebuilds every model with the
 * new set as parent. Serialisation writes each model under a type label that fromXML maps back to
 * a concrete class.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Tooler;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DFN3DModel
{
    public class DFNSetModel : ToolData
    {
        #region PUBLIC PROPERTIES
        /// <summary>
        /// The default DFN mesh colour based on its property ID (can be modified on a per-DFN basis in the child classes)
        /// </summary>
        public string DefaultPropertyID { get; private set; }
        public System.Drawing.Color DefaultPropertyColor { get; private set; }
        //-----------------------------------------
        public IReadOnlyList<DFNModel> DFNItems => _DFNItems.AsReadOnly();
        /// <summary>
        /// Identifies whether or not we should clip the models to the stated bounding box. 
        /// </summary>
        public bool ClipDFNsToBoundingBox { get; private set; } = true;

        /// <summary>
        /// Lower left corner of bounding box
        /// </summary>
        public Point3D BoxMin { get; private set; }

        /// <summary>
        /// Upper right corner of bounding box
        /// </summary>
        public Point3D BoxMax { get; private set; }
        /// <summary>
        /// Flag indicating whether the DFN was read from file (false) or whether it is a block in an opendocument (true)
        /// </summary>
        public bool IsInUse { get; set; } = false;

        #endregion PUBLIC PROPERTIES
        #region PUBLIC METHODS

        /// <summary>
        /// Box corners are cloned so the caller's points aren't shared; a null corner falls back to
        /// the origin or to (10,10,10). The set starts with no DFNs.
        /// </summary>
        public DFNSetModel(string name, string defaultPropertyID, System.Drawing.Color defaultColor,
                 Point3D bmin, Point3D bmax)
                : base(name, "DFNSetModel", Colors.DeepPink)
        {
            DefaultPropertyID = defaultPropertyID;
            DefaultPropertyColor = defaultColor;

            BoxMin = bmin == null ? new Point3D(0, 0, 0) : ((Point3D)bmin).Clone() as Point3D;
            BoxMax = bmax == null ? new Point3D(10, 10, 10) : ((Point3D)bmax).Clone() as Point3D;

            //a 10m cube is the default value
        }
        /// <summary>
        /// The chained constructor sets the defaults and the box, then CloneData copies the DFN
        /// models, each rebuilt with this set as parent.
        /// </summary>
        public DFNSetModel(DFNSetModel d) : this(d.Name, d.DefaultPropertyID, d.DefaultPropertyColor, d.BoxMin, d.BoxMax)
        {
            CloneData(d);
        }
        /// <summary>
        /// A copy; with cloneIDs it keeps the IDs of the set and of its DFNs, so it stands for the
        /// same set (a working copy), otherwise every ID is new.
        /// </summary>
        public DFNSetModel(DFNSetModel d, bool cloneIDs) : this(d)
        {
            if (!cloneIDs)
                return;

            CloneID(d);
            // Pairs models by index, relying on CloneData keeping the source order; the bound on
            // both counts stops at the shorter list if CloneData left a model out.
            for (int i = 0; i < _DFNItems.Count && i < d._DFNItems.Count; i++)
            {
                _DFNItems[i].CloneID(d._DFNItems[i]);
            }
        }

        public void SetDFNProperty(string propID, System.Drawing.Color color)
        {
            DefaultPropertyID = propID;
            DefaultPropertyColor = color;
        }

        /// <summary>
        /// The box is recomputed only for imported models; other models are added without changing
        /// it.
        /// </summary>
        public void AddDFN(DFNModel dfn)
        {
            _DFNItems.Add(dfn);
            if (dfn is ImportDFNModel)
            {
                UpdateBoxCorners();
            }
        }
        /// <summary>
        /// Removing a DFN that isn't in the list leaves the list as it is but still recomputes the
        /// box; if no remaining DFN has a box, the old box is kept.
        /// </summary>
        public void DeleteDFN(DFNModel dfn)
        {
            _DFNItems.Remove(dfn);
            UpdateBoxCorners();
        }
        /// <summary>
        /// Inserts new_dfn at old_dfn's position so the order of models, and so of their serialised
        /// entries, is kept; if old_dfn is absent, new_dfn is appended instead.
        /// </summary>
        public void ReplaceDFN(DFNModel old_dfn, DFNModel new_dfn)
        {
            int index = _DFNItems.IndexOf(old_dfn);
            if (index < 0)
            {
                _DFNItems.Add(new_dfn);
            }
            else
            {
                _DFNItems.RemoveAt(index);
                _DFNItems.Insert(index, new_dfn);
            }
            UpdateBoxCorners();
        }

        /// <summary>
        /// Resets the box to the default cube but leaves the default property, the clip flag and
        /// IsInUse as they are.
        /// </summary>
        public void Clear()
        {
            _DFNItems.Clear();
            BoxMin = new Point3D(0, 0, 0);
            BoxMax = new Point3D(10, 10, 10);
            //a 10m cube is the default value
        }


        /// <summary>
        /// The truncation lengths will depend on the extent of the rectangular domain.
        /// </summary>
        public void UpdateBoxCorners()
        {
            // Combines only the DFNs that have both corners; a DFN with a null corner is skipped.
            Point3D bmin = null;
            Point3D bmax = null;

            foreach (DFNModel dfn in DFNItems)
            {
                if (dfn.BoxMin != null && dfn.BoxMax != null)
                {
                    bmin = bmin == null ? dfn.BoxMin : Aux.GetMinComponents(bmin, dfn.BoxMin);
                    bmax = bmax == null ? dfn.BoxMax : Aux.GetMaxComponents(bmax, dfn.BoxMax);
                }
            }

            if (bmin == null || bmax == null)
                return; //not changing the bounding box since no dfn defined

            BoxMin = bmin;
            BoxMax = bmax;
        }


        /// <summary>
        /// Updates the models. If true then the bounding box has increased in one or more direction.
        /// This may impact on the performance of the DFN.
        /// </summary>
        /// <param name="is_extrapolate"></param>
        public void UpdateExtentDependentGeometry(bool is_extrapolate)
        {
            // Models that aren't stochastic, such as imported ones, are left untouched.
            foreach (DFNModel dfn in DFNItems)
            {
                if (dfn is IStochasticDFNModel stoch_dfn)
                {
                    if (is_extrapolate)
                        stoch_dfn.RefreshGeometry();
                    else
                        stoch_dfn.TruncateGeometry();
                }
            }
        }

        /// <summary>
        /// is_extrapolate is true when any side of the new box lies outside the old one. Example:
        /// with an old box (0,0,0)-(10,10,10), a new box (0,0,-5)-(10,10,10) has bmin.Z &lt; 0, so
        /// geometry is refreshed, while (2,2,2)-(8,8,8) only truncates. The corners are stored as
        /// passed, without cloning.
        /// </summary>
        public void SetBoundingBox(Point3D bmin, Point3D bmax, bool clip_to_box)
        {
            //compare to previous box to see if we are extrapolating outside prior or the same;
            bool is_extrapolate = ((Point2D)bmin).X < ((Point2D)BoxMin).X
                || ((Point2D)bmin).Y < ((Point2D)BoxMin).Y
                || bmin.Z < BoxMin.Z
                || ((Point2D)bmax).X > ((Point2D)BoxMax).X
                || ((Point2D)bmax).Y > ((Point2D)BoxMax).Y
                || bmax.Z > BoxMax.Z;

            BoxMin = bmin;
            BoxMax = bmax;
            ClipDFNsToBoundingBox = clip_to_box;
            UpdateExtentDependentGeometry(is_extrapolate);
        }

        /// <summary>
        /// Turns clipping on and truncates the models to the set's current bounding box.
        /// </summary>
        public void DoClipToBoundingBox()
        {
            // Because the box is compared with itself, is_extrapolate is false and every
            // stochastic model is truncated.
            SetBoundingBox(BoxMin, BoxMax, true);
        }

        /// <summary>
        /// Returns the 12 box edges as six paths: the bottom and top rectangles as closed
        /// five-point loops, plus four vertical edges joining matching corners.
        /// </summary>
        public IList<LinearPath> GetBoundingBoxEdges()
        {
            List<LinearPath> result = new List<LinearPath>();

            Point3D ldl = new Point3D(((Point2D)BoxMin).X, ((Point2D)BoxMin).Y, BoxMin.Z);
            Point3D ldr = new Point3D(((Point2D)BoxMax).X, ((Point2D)BoxMin).Y, BoxMin.Z);
            Point3D rdr = new Point3D(((Point2D)BoxMax).X, ((Point2D)BoxMax).Y, BoxMin.Z);
            Point3D rdl = new Point3D(((Point2D)BoxMin).X, ((Point2D)BoxMax).Y, BoxMin.Z);
            Point3D ldu = new Point3D(((Point2D)BoxMin).X, ((Point2D)BoxMin).Y, BoxMax.Z);
            Point3D lur = new Point3D(((Point2D)BoxMax).X, ((Point2D)BoxMin).Y, BoxMax.Z);
            Point3D rur = new Point3D(((Point2D)BoxMax).X, ((Point2D)BoxMax).Y, BoxMax.Z);
            Point3D ruf = new Point3D(((Point2D)BoxMin).X, ((Point2D)BoxMax).Y, BoxMax.Z);

            LinearPath lpdl = new LinearPath(new Point3D[] { ldl, ldr, rdr, rdl, ldl });
            LinearPath lpu = new LinearPath(new Point3D[] { ldu, lur, rur, ruf, ldu });
            LinearPath lp1 = new LinearPath(new Point3D[] { ldl, ldu });
            LinearPath lp2 = new LinearPath(new Point3D[] { ldr, lur });
            LinearPath lp3 = new LinearPath(new Point3D[] { rdr, rur });
            LinearPath lp4 = new LinearPath(new Point3D[] { rdl, ruf });


            result.AddRange(new List<LinearPath>() { lpdl, lpu, lp1, lp2, lp3, lp4 });
            return result;
        }

        public IList<Tuple<Mesh, string>> 
            GetTessellatedEntities(Point3D bmin, Point3D bmax)
        {
            // If the requested box reaches outside the current one on any side, the set's box is
            // replaced by the requested box with clipping off, which regenerates stochastic
            // geometry first. Example: current (0,0,0)-(10,10,10) and requested (-5,2,2)-(8,8,8)
            // give a new box of (-5,2,2)-(8,8,8), smaller on the other sides. A request inside the
            // current box changes nothing.
            if (((Point2D)bmin).X < ((Point2D)BoxMin).X
                || ((Point2D)bmin).Y < ((Point2D)BoxMin).Y
                || bmin.Z < BoxMin.Z
                || ((Point2D)bmax).X > ((Point2D)BoxMax).X
                || ((Point2D)bmax).Y > ((Point2D)BoxMax).Y
                || bmax.Z > BoxMax.Z)
            {
                SetBoundingBox(bmin, bmax, false);
            }

            List<Tuple<Mesh, string>> result = new List<Tuple<Mesh, string>>(DFNItems.Count);
            foreach (DFNModel dfn in DFNItems)
            {
                // Collects each DFN's meshes in list order and skips a null result.
                var entities = dfn.GetTessellatedEntities();
                if (entities != null)
                    result.AddRange(entities);
            }
            return result;


        }
        #endregion PUBLIC METHODS
        #region PUBLIC METHODS - SERIALISATION

        /// <summary>
        /// Populates the model data from an xml element
        /// </summary>
        /// <param name="xData"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(
            XObjectElement xData,
            XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);

            int count = xData.Item("_DFNItemsCount", 0);
            // Existing models are discarded; the list is rebuilt from the DFNModelTypeList
            // elements.
            _DFNItems.Clear();
            XObjectElement xJointTypeList = xData.ObjectElement("DFNModelTypeList");
            if (xJointTypeList != null)
            {
                foreach (XObjectElement xJointType in xJointTypeList.ObjectElements())
                {
                    DFNModel dfn = null;
                    // The element's ValueType selects the class; an element whose label matches
                    // none of these cases is skipped.
                    switch (xJointType.ValueType)
                    {
                        case "BaecherModel":
                            dfn = new BaecherDFNModel(this, "");
                            break;
                        case "CrossJointedModel":
                            dfn = new CrossJointedDFNModel(this, "");
                            break;
                        case "ParallelModel":
                            dfn = new ParallelDFNModel(this, "");
                            break;
                        case "VenezianoModel":
                            dfn = new VenezianoDFNModel(this, "");
                            break;
                        case "VoronoiModel":
                            dfn = new VoronoiDFNModel(this, "");
                            break;
                        case "ImportedModel":
                            dfn = new ImportDFNModel(this, "");
                            break;
                    }

                    // Each model is created with this set as parent and an empty name, then fills
                    // its own fields from its element.
                    if (dfn != null)
                    {
                        dfn.fromXML(xJointType, xDoc);
                        _DFNItems.Add(dfn);
                    }
                }
            }

            DefaultPropertyID = xData.Item("DefaultPropertyID", DefaultPropertyID);
            // Channels are stored separately and rebuilt with the three-argument FromArgb, so the
            // colour always comes back fully opaque.
            byte value_r = 0, value_b = 0, value_g = 0;
            value_r = xData.Item("DefaultPropertyColor_R", value_r);
            value_b = xData.Item("DefaultPropertyColor_B", value_b);
            value_g = xData.Item("DefaultPropertyColor_G", value_g);
            DefaultPropertyColor = System.Drawing.Color.FromArgb(value_r, value_g, value_b);
            double value_x = 0, value_y = 0, value_z = 0;
            value_x = xData.Item("BoxMin_X", value_x);
            value_y = xData.Item("BoxMin_Y", value_y);
            value_z = xData.Item("BoxMin_Z", value_z);
            BoxMin = new Point3D(value_x, value_y, value_z);
            value_x = xData.Item("BoxMax_X", value_x);
            value_y = xData.Item("BoxMax_Y", value_y);
            value_z = xData.Item("BoxMax_Z", value_z);
            BoxMax = new Point3D(value_x, value_y, value_z);
            IsInUse = xData.Item("isInUse", IsInUse); //default to false
        }


        /// <summary>
        /// Returns an xml element with model data
        /// </summary>
        /// <param name="xData"></param>
        /// <param name="xDoc"></param>
        /// <returns></returns>
        public override XObjectElement toXML(
            XObjectElement xData,
            XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);

            xData.Item("_DFNItemsCount", _DFNItems.Count);
            // Changing these keys or labels affects how fromXML reads existing project files.
            XObjectElement xJointTypeList = new XObjectElement("DFNModelTypeList", typeof(List<DFNModel>));
            //Be careful when changing keys in the xml. It may break a previously read project file.
            //Make sure it is backward compatible
            foreach (DFNModel dfn in _DFNItems)
            {
                Type type = dfn.GetType();
                XObjectElement xDfnModel = new XObjectElement("DFNItem", type);
                // The label written here is what fromXML switches on; an empty FileLabel falls
                // back to the full type name.
                if (dfn.FileLabel == "")
                    xDfnModel.ValueType = dfn.GetType().ToString();
                else
                    xDfnModel.ValueType = dfn.FileLabel;

                xDfnModel = dfn.toXML(xDfnModel, xDoc);
                xJointTypeList.Add(xDfnModel);
            }
            xData.Add(xJointTypeList);

            xData.Item("DefaultPropertyID", DefaultPropertyID);
            xData.Item("DefaultPropertyColor_R", DefaultPropertyColor.R);
            xData.Item("DefaultPropertyColor_B", DefaultPropertyColor.B);
            xData.Item("DefaultPropertyColor_G", DefaultPropertyColor.G);
            xData.Item("BoxMin_X", ((Point2D)BoxMin).X);
            xData.Item("BoxMin_Y", ((Point2D)BoxMin).Y);
            xData.Item("BoxMin_Z", BoxMin.Z);
            xData.Item("BoxMax_X", ((Point2D)BoxMax).X);
            xData.Item("BoxMax_Y", ((Point2D)BoxMax).Y);
            xData.Item("BoxMax_Z", BoxMax.Z);
            xData.Item("isInUse", IsInUse);
            return xData;
        }
        #endregion PUBLIC METHODS - SERIALISATION
        #region PRIVATE FIELDS

        /// <summary>
        /// Kept in insertion order; toXML writes that order, and the cloneIDs constructor relies on
        /// it.
        /// </summary>
        private List<DFNModel> _DFNItems = new List<DFNModel>();
        public static string BoundingBoxBlockName => "DFNSetBoundingBox";

        #endregion PRIVATE FIELDS
        #region PRIVATE METHODS

        /// <summary>
        /// Rebuilds each model as a copy owned by this set: imported models through
        /// ImportDFNModel's copy constructor, stochastic ones through the constructor matching
        /// their StochasticType. A model that is neither imported nor stochastic, or whose type has
        /// no case here, is not copied. The box corners are cloned.
        /// </summary>
        protected override void CloneData(ToolData other)
        {
            if (!(other is DFNSetModel))
                return;

            Name = other.Name;
            Colour = other.Colour;
            FileLabel = other.FileLabel;

            DFNSetModel d = other as DFNSetModel;
            DefaultPropertyID = d.DefaultPropertyID;
            DefaultPropertyColor = d.DefaultPropertyColor;

            _DFNItems = new List<DFNModel>(d.DFNItems.Count);
            foreach (var dfn in d.DFNItems)
            {
                if (dfn is ImportDFNModel import_dfn)
                {
                    _DFNItems.Add(new ImportDFNModel(this, import_dfn));
                    continue;
                }

                if (dfn is IStochasticDFNModel stoch_dfn)
                {
                    switch (stoch_dfn.StochasticType)
                    {
                        case StochasticDFNType.PARALLEL:
                            _DFNItems.Add(new ParallelDFNModel(this, stoch_dfn as ParallelDFNModel));
                            break;
                        case StochasticDFNType.CROSS_JOINTED:
                            _DFNItems.Add(new CrossJointedDFNModel(this, stoch_dfn as CrossJointedDFNModel));
                            break;
                        case StochasticDFNType.BAECHER:
                            _DFNItems.Add(new BaecherDFNModel(this, stoch_dfn as BaecherDFNModel));
                            break;
                        case StochasticDFNType.VENEZIANO:
                            _DFNItems.Add(new VenezianoDFNModel(this, stoch_dfn as VenezianoDFNModel));
                            break;
                        case StochasticDFNType.VORONOI:
                            _DFNItems.Add(new VoronoiDFNModel(this, stoch_dfn as VoronoiDFNModel));
                            break;
                    }
                }
            }

            BoxMin = ((Point3D)d.BoxMin).Clone() as Point3D;
            BoxMax = ((Point3D)d.BoxMax).Clone() as Point3D;
        }




        #endregion PRIVATE METHODS
    }
}
