/*
 * Makes a single discharge section geometry node from the one open surface that is this node's
 * parent, and gives it the water property for all stages. perform clears the old children before
 * any check, so a failed run leaves the node with no children. The second constructor adds no
 * parent, so perform returns false until a surface parent is attached.
 */
using LORRAVIA;
using System;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// DischargeSectionOperationNode creates a discharge section from an open surface node.
    /// It returns with the result of a successful operation.
    /// </summary>
    public class DischargeSectionOperationNode : OperationNode, IDischargeSectionOperation
    {
        private PropertyData _waterProperty;

        public string Log;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DischargeSectionOperationNode(string uid, string name, GeometryNode surface, PropertyData property,
            CAD3DGraph graph) : base(uid, name, graph)
        {
            FileLabel = "DischargeSectionOperationNode";
            addParent(surface);
            _waterProperty = property;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DischargeSectionOperationNode(string uid, string name, PropertyData property, CAD3DGraph graph) :
            base(uid, name, graph)
        {
            FileLabel = "DischargeSectionOperationNode";
            _waterProperty = property;
        }

        /// <summary>
        /// This function performs the operations.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            // SingleOrDefault gives null when there is no parent, and the cast gives null for a
            // non-geometry parent; more than one parent makes it throw.
            var p = Parents.SingleOrDefault() as GeometryNode;
            if (p == null)
                return false;

            var cad_entity = p.CleanEntity;
            
            // only open surfaces can be used for discharge section
            if (!Geometer.IsOpenSurface(cad_entity))
                return false;
            else
            {
                string child_uid = Guid.NewGuid().ToString();
                // The name is the surface's name with a suffix, made unique against the graph's
                // registry for this uid.
                string child_name = GeomGraph.NodeNames.AddOrMakeUniqueName
                    (child_uid, p.Name + " Discharge Section");
                var child = new DischargeSectionGeometryNode(
                    child_uid, child_name, null,
                    cad_entity,
                    this, GeomGraph, false);

                // The property is applied before the child is attached, so the child holds it
                // across all stages from the start.
                child.ApplyPropertyForAllStages(_waterProperty);
                addChild(child);
            }

            return true;
        }

        public PropertyData WaterProperty
        {
            get
            {
                return _waterProperty;
            }
            set
            {
                // The change event fires only on a real change and reports it under the name
                // "AppliedProperty".
                if (value != _waterProperty)
                {
                    _waterProperty = value;
                    RaisePropertyChanged("AppliedProperty");
                }
            }
        }
    }
}
