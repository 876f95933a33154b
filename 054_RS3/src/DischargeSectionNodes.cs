using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// This is the query (operationNode) that needs to be added to the CAD3D graph...
    /// </summary>
    public class DischargeSectionQueryOperationNode : OperationNode
    {
        /// <summary>
        /// /constructor...
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="name"></param>
        /// <param name="dsGeometryNode"></param>
        /// <param name="solidsResultsMetaData"></param>
        /// <param name="graph"></param>
        public DischargeSectionQueryOperationNode(
            string uid,
            string name, 
            IDischargeSectionGeometry dsGeometryNode,
            ResultsSolidsMetaData solidsResultsMetaData,
            RS3ModelGraph graph) : base(uid, name, graph)
        {
            this.Role = CAD3DGraph.QUERY_ROLE;
            this.FileLabel = typeof(DischargeSectionQueryOperationNode).Name;
            this.SolidsResultsMetaData = solidsResultsMetaData;
            // The only parent is the discharge section's own node, and perform relies on this
            // being the sole parent.
            this.addParent(dsGeometryNode.DischargeSectionNode);
        }

        /// <summary>
        /// Derived nodes will outline what they need in order to do their compute here
        /// move all the data into the geometry node of the child output
        /// </summary>
        public override bool perform()
        {
            var success = false;
            // Results are rebuilt from scratch on every perform, so an earlier result child never
            // lingers beside the new one.
            this.clearChildren();
            // Works only when there is exactly one parent and it is a geometry node; with none,
            // several or another kind, no child is made and false is returned.
            if (this.Parents.SingleOrDefault() is GeometryNode DS)
            {
                // 1. The parent of this operation node needs to be a DischargeSectionGeometryNode. If it's not, it's not going to work this way. 
                // create the child here...:

                var childGeometryNode = new DischargeSectionQueryGeometryNode(
                    DischargeSectionQueryGeometryNode.getDischargeSectionQueryGeometryNodeID(this.DSNode),
                    DS.Name + " Results", this.RS3Graph, this, false);

                PropertyData waterProperty = null;
                // The water property is taken from the nearest discharge-section operation found
                // among the ancestors; if none is found, the child keeps its default properties.
                if (DS.breadthFirstSearchAncestors(n => n is IDischargeSectionOperation) is IDischargeSectionOperation dsOpNode)
                {
                    waterProperty = dsOpNode.WaterProperty;
                }

                if (waterProperty != null)
                {
                    childGeometryNode.ApplyPropertyForAllStages(waterProperty);
                }

                this.addChild(childGeometryNode);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Assumes the first parent is a discharge-section geometry, as set up in the constructor;
        /// the cast throws if another node was added first.
        /// </summary>
        public IDischargeSectionGeometry DSNode => (IDischargeSectionGeometry)this.Parents[0];
        public ResultsSolidsMetaData SolidsResultsMetaData { get; private set; }

        public RS3ModelGraph RS3Graph => (RS3ModelGraph)this.GeomGraph;

        public static string getDischargeSectionQueryOperationNodeID(IDischargeSectionGeometry dsNode)
        {
            // The "op-" prefix keeps this ID distinct from the "geom-" ID made from the same
            // discharge-section UID.
            return "op-" + dsNode.DischargeSectionNode.UID;
        }
    }

    public partial class DischargeSectionQueryGeometryNode : DerivedGeometryNode
    {
        public EventHandler ForceCompute;
        public DischargeSectionQueryGeometryNode(
            string uid,
            string name,
            RS3ModelGraph graph,
            DischargeSectionQueryOperationNode parentOperation,
            bool initializeLater)
            : this(uid, name, new DischargeSectionLabelModel(Guid.NewGuid().ToString(), new Point3D(), parentOperation), graph, parentOperation, initializeLater)
        {
        }

        /// <summary>
        /// The results node has no geometry of its own: it carries the label and the sections
        /// whose discharge is queried.
        /// </summary>
        private DischargeSectionQueryGeometryNode(
            string uid,
            string name,
            DischargeSectionLabelModel label,
            RS3ModelGraph graph,
            DischargeSectionQueryOperationNode parentOperation,
            bool initializeLater)
            : base(uid, name, null, null, label, parentOperation, graph, false, initializeLater)
        {
            this.FileLabel = typeof(DischargeSectionQueryGeometryNode).Name;
            this.Role = CAD3DGraph.QUERY_ROLE;
            this.SectionIDs = new HashSet<DischargeSectionInElement>();
        }
        
        public HashSet<DischargeSectionInElement> SectionIDs { get; private set; }
        public virtual void InvalidateValues()
        {
            this.RaisePropertyChanged("InvalidateValues");
        }

        public void ForceRecompute()
        {
            this.ForceCompute?.Invoke(this, new EventArgs());
        }

        public static string getDischargeSectionQueryGeometryNodeID(IDischargeSectionGeometry dsNode)
        {
            // Derived from the discharge-section UID, so rebuilding the results for the same
            // section gives the same ID.
            return "geom-" + dsNode.DischargeSectionNode.UID;
        }
    }
    
    public class DischargeSectionLabelModel : LabelModel
    {
        public DischargeSectionLabelModel(string id, Point3D target,
            DischargeSectionQueryOperationNode queryOpNode
            ) : base(id, target)
        {
            this.QueryOpNode = queryOpNode;
        }
        public DischargeSectionQueryOperationNode QueryOpNode { get; private set; }
    }
}
