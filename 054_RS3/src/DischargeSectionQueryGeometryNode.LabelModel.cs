using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// Results geometry node of a discharge section query operation node.
    /// </summary>
    public partial class DischargeSectionQueryGeometryNode : DerivedGeometryNode
    {

        #region constructors

        /// <summary>
        /// Create a DischargeSectionQueryGeometryNode
        /// </summary>
        /// <param name="uid">Unique id of geometry</param>
        /// <param name="name">Name of geometry</param>
        /// <param name="graph">Stage Project for this node</param>
        /// <param name="parentOperation">Parent operation</param>
        /// <param name="initializeLater">whether to initialize up front or not</param>
        public DischargeSectionQueryGeometryNode(string uid, string name, RS3ModelGraph graph,
            DischargeSectionQueryOperationNode parentOperation, bool initializeLater)
            : this(uid, name, new DischargeSectionLabelModel(Guid.NewGuid().ToString(), new Point3D(0, 0, 0), parentOperation),
                graph, parentOperation, initializeLater)
        {
        }

        /// <summary>
        /// To be used by visualization to clear up old values for hanging iso-bars
        /// and re-process / pick up new values.
        /// </summary>
        public virtual void InvalidateValues()
        {
            RaisePropertyChanged("InvalidateValues");
        }

        /// <summary>
        /// force query
        /// </summary>
        public void ForceRecompute()
        {
            // Nothing happens when no handler is attached.
            if (ForceCompute != null)
            {
                ForceCompute(this, new EventArgs());
            }
        }

        /// <summary>
        /// Get the query geometry node id from discharge section geometry node
        /// </summary>
        /// <param name="dsNode">The discharge section geometry node</param>
        public static string getDischargeSectionQueryGeometryNodeID(DischargeSectionGeometryNode dsNode)
        {
            // Derived from the section UID alone, so each section has at most one result geometry
            // node ID.
            return "geom-" + dsNode.UID;
        }
        #endregion
    }


    #region Label Model
    /// <summary>
    /// A single model for all DischargeSectionLabelModels's unique per Discharge Section operation node.
    /// </summary>
    public partial class DischargeSectionLabelModel : LabelModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DischargeSectionLabelModel(string id, Point3D target, DischargeSectionQueryOperationNode queryOpNode)
            : base (id, target)
        {
            this.QueryOpNode = queryOpNode;
        }
    }
	#endregion
}
