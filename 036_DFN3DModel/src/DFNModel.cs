/*
 * Base for every kind of DFN held in a set: it keeps the property assignment, the end condition
 * and opening flags, the geometry entities, the joint count and the bounding box of that geometry.
 * Each DFN points back to its parent DFNSetModel, takes that set's default property when created,
 * and removes itself through it. Copies are made in two steps: a base constructor sets defaults
 * and a new GUID, then CloneData copies the source's values. fromXML and toXML keep scalar values
 * in the element and store geometry entities in the document's ArbitraryData under keys built from
 * the DFN's ID, so both calls must see the same ID for geometry to be found again.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Tooler;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Media;

namespace DFN3DModel
{
    /// <summary>
    /// DFN parent class
    /// </summary>
    public abstract class DFNModel : ToolData
    {
        /// <summary>
        /// The joint sets a DFN's geometry is made of: one set, or the bedding and the two
        /// cross-joint sets of a cross-jointed DFN (each may carry its own property). A geometry
        /// node made from a DFN lists the parts it holds; the values are stored in project files.
        /// </summary>
        public enum DFNPartType
        {
            Joints = 0,
            Bedding = 1,
            CrossJoint1 = 2,
            CrossJoint2 = 3
        }

        #region public properties

        /// <summary>
        /// The ID of the parent set, not of this DFN; it is read from _ParentModel on each access,
        /// so it follows the parent's current ID.
        /// </summary>
        public string DFNSetID => _ParentModel.ID;
        public string DFNPropertyID { get; protected set; }
        public EndConditionType EndCondition { get; set; }
        public bool OpenAtSurfaceContact { get; set; }
        public bool OpenAtExternalContact { get; set; }
        public bool OpenAtExcavationContact { get; set; }
        public bool OpenAtMaterialContact { get; set; }
        /// <summary>
        /// Builds a new read-only list on each call, so callers can't change _Geometry through it,
        /// though the entities are the same objects.
        /// </summary>
        public IReadOnlyList<Entity> Geometry => _Geometry.ToList().AsReadOnly();
        public int NumberOfJoints => _NumberOfJoints;

        /// <summary>
        /// The coordinates of the left bottom bottom corner of the box that bounds all the geometry
        /// </summary>
        public Point3D BoxMin { get; protected set; }
        /// <summary>
        /// The coordinates of the right top back corner of the box that bounds all the geometry
        /// </summary>
        public Point3D BoxMax { get; protected set; }
        #endregion public properties
        #region public methods

        /// <summary>
        /// Every DFN gets a new GUID here, and its property ID and colour start as the parent's
        /// defaults.
        /// </summary>
        public DFNModel(DFNSetModel parent, string name, string filelabel) : base(name, filelabel, Colors.Magenta)
        {

            Name = name;
            ID = System.Guid.NewGuid().ToString();
            DFNPropertyID = parent.DefaultPropertyID;
            _PropertyColor = parent.DefaultPropertyColor;
            _ParentModel = parent;
        }
        /// <summary>
        /// Copy into parent: settings and geometry come from d through CloneData, while the ID
        /// stays the new GUID made by the chained constructor.
        /// </summary>
        public DFNModel(DFNSetModel parent, DFNModel d) : this(parent, d.Name, d.FileLabel)
        {
            CloneData(d); //call here, rather than in constructor, because virtual funcs operate on the derived class rather than base class
        }
        /// <summary>
        /// Same copy, but it then takes id in place of the new GUID, so the copy can stand for the
        /// same DFN.
        /// </summary>
        public DFNModel(DFNSetModel parent, DFNModel d, string id) : this(parent, d)
        {
            ID = id;
        }

        /// <summary>
        /// Populates the model data from an xml element
        /// </summary>
        /// <param name="xData"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);

            DFNPropertyID = xData.Item("DFNPropertyID", DFNPropertyID);
            EndCondition = xData.Item<EndConditionType>("EndCondition", EndCondition);
            OpenAtSurfaceContact = xData.Item("OpenAtSurfaceContact", OpenAtSurfaceContact);
            OpenAtExternalContact = xData.Item("OpenAtExternalContact", OpenAtExternalContact);
            OpenAtExcavationContact = xData.Item("OpenAtExcavationContact", OpenAtExcavationContact);
            OpenAtMaterialContact = xData.Item("OpenAtMaterialContact", OpenAtMaterialContact);

            // Entities are fetched from ArbitraryData under the same keys toXML writes, which
            // depend on ID. A missing key is skipped, so the list can be shorter than the stored
            // count, and a count of zero leaves the current list unchanged.
            int entities_count = xData.Item("Geometry", 0);
            if (entities_count > 0)
            {
                _Geometry = new List<Entity>(entities_count);
                for (int i = 0; i < entities_count; i++)
                {
                    // Example: for ID "X" and i = 2, the key is "<!DFN>XGeometry2".
                    string label = "<!DFN>" + ID + "Geometry" + i.ToString();
                    if (xDoc.ArbitraryData.ContainsKey(label))
                    {
                        // The as cast yields null if the stored object isn't an Entity, and that
                        // null is still added.
                        Entity e = xDoc.ArbitraryData[label] as Entity;
                        _Geometry.Add(e);
                    }
                }
            }

            _NumberOfJoints = xData.Item("NumberOfJoints", NumberOfJoints);
            // value_x, value_y and value_z are passed again for the BoxMax reads, so at that point
            // they hold the BoxMin values just read.
            double value_x = 0, value_y = 0, value_z = 0;
            value_x = xData.Item("BoxMin_X", value_x);
            value_y = xData.Item("BoxMin_Y", value_y);
            value_z = xData.Item("BoxMin_Z", value_z);
            BoxMin = new Point3D(value_x, value_y, value_z);
            value_x = xData.Item("BoxMax_X", value_x);
            value_y = xData.Item("BoxMax_Y", value_y);
            value_z = xData.Item("BoxMax_Z", value_z);
            BoxMax = new Point3D(value_x, value_y, value_z);


        }

        /// <summary>
        /// Returns an xml element with model data
        /// </summary>
        /// <param name="xData"></param>
        /// <param name="xDoc"></param>
        /// <returns></returns>
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("DFNPropertyID", DFNPropertyID);
            xData.Item("EndCondition", EndCondition);
            xData.Item("OpenAtSurfaceContact", OpenAtSurfaceContact);
            xData.Item("OpenAtExternalContact", OpenAtExternalContact);
            xData.Item("OpenAtExcavationContact", OpenAtExcavationContact);
            xData.Item("OpenAtMaterialContact", OpenAtMaterialContact);
            // Writes the count that fromXML reads to know how many keys to look up.
            xData.Item("Geometry", Geometry != null ? Geometry.Count : 0);
            if (Geometry != null)
            {
                for (int i = 0; i < Geometry.Count; i++)
                {
                    string label = "<!DFN>" + ID + "Geometry" + i.ToString();
                    xDoc.ArbitraryData[label] = Geometry[i];
                }
            }
            xData.Item("NumberOfJoints", _NumberOfJoints);
            xData.Item("BoxMin_X", ((Point2D)BoxMin).X);
            xData.Item("BoxMin_Y", ((Point2D)BoxMin).Y);
            xData.Item("BoxMin_Z", BoxMin.Z);
            xData.Item("BoxMax_X", ((Point2D)BoxMax).X);
            xData.Item("BoxMax_Y", ((Point2D)BoxMax).Y);
            xData.Item("BoxMax_Z", BoxMax.Z);
            return xData;
        }

        /// <summary>
        /// Overrides the set's default property and colour for this DFN only.
        /// </summary>
        public void SetDFNProperty(string propID, System.Drawing.Color color)
        {
            DFNPropertyID = propID;
            _PropertyColor = color;
        }

        /// <summary>
        /// Asks the parent set to drop this DFN, which also recomputes the set's box.
        /// </summary>
        public void Remove()
        {
            _ParentModel.DeleteDFN(this);
        }

        /// <summary>
        /// Base version returning at most one pair: the first geometry entity, if it is a Mesh,
        /// tagged with this DFN's property ID. It returns an empty list when there is no geometry
        /// or when the first entity isn't a Mesh.
        /// </summary>
        public virtual IList<Tuple<Mesh, string>> GetTessellatedEntities()
        {
            List<Tuple<Mesh, string>> result = new List<Tuple<Mesh, string>>();

            if (Geometry.Any())
            {
                Mesh g = Geometry.First() as Mesh;
                if (g != null)
                {
                    result.Add(Tuple.Create(g, DFNPropertyID));
                }
            }
            return result;
        }
        #endregion public methods
        #region protected methods
        /// <summary>
        /// Copies values from another DFNModel and ignores any other ToolData. Geometry entities
        /// are cloned one by one into the cleared list and the box corners are rebuilt as new
        /// points, so the copy shares no geometry with the source. The parent and the ID are not
        /// copied.
        /// </summary>
        protected override void CloneData(ToolData other)
        {
            if (!(other is DFNModel))
                return;

            Name = other.Name;
            Colour = other.Colour;
            FileLabel = other.FileLabel;

            DFNModel d = other as DFNModel;
            DFNPropertyID = d.DFNPropertyID;
            EndCondition = d.EndCondition;
            OpenAtSurfaceContact = d.OpenAtSurfaceContact;
            OpenAtExternalContact = d.OpenAtExternalContact;
            OpenAtExcavationContact = d.OpenAtExcavationContact;
            OpenAtMaterialContact = d.OpenAtMaterialContact;
            _Geometry.Clear();
            foreach (Entity e in d.Geometry)
            {
                _Geometry.Add(e.Clone() as Entity);
            }
            BoxMin = d.BoxMin == null ? null :
                new Point3D(((Point2D)d.BoxMin).X, ((Point2D)d.BoxMin).Y, d.BoxMin.Z);
            BoxMax = d.BoxMin == null ? null :
                new Point3D(((Point2D)d.BoxMax).X, ((Point2D)d.BoxMax).Y, d.BoxMax.Z);
            _PropertyColor = d._PropertyColor;
            _NumberOfJoints = d.NumberOfJoints;
        }

        /// <summary>
        /// Combines the boxes of all geometry entities through Aux.GetMinComponents and
        /// Aux.GetMaxComponents. An entity without a box is regenerated first so it has one. With
        /// no geometry, both corners become null, and the set's UpdateBoxCorners then skips this
        /// DFN.
        /// </summary>
        protected void UpdateBoxCorners()
        {
            Point3D bmin = null;
            Point3D bmax = null;

            foreach (Entity g in Geometry)
            {
                if (g.BoxMin == null || g.BoxMax == null)
                {
                    g.Regen(0.1);
                }

                bmin = bmin == null ? g.BoxMin : Aux.GetMinComponents(bmin, g.BoxMin);
                bmax = bmax == null ? g.BoxMax : Aux.GetMaxComponents(bmax, g.BoxMax);
            }

            BoxMin = bmin;
            BoxMax = bmax;
        }
        #endregion protected methods
        #region protected fields
        protected System.Drawing.Color _PropertyColor;
        protected DFNSetModel _ParentModel;
        /// <summary>
        /// Backs Geometry; derived classes fill it, and fromXML may replace the list.
        /// </summary>
        protected IList<Entity> _Geometry = new List<Entity>();
        protected int _NumberOfJoints;
        #endregion protected fields
        #region abstract methods

        /// <summary>
        /// Implemented by each DFN type; Clone takes the set the copy will belong to.
        /// </summary>
        public abstract void UpdateProperties();
        public abstract object Clone(DFNSetModel parent_model);
        #endregion abstract methods
    }
}
