using devDept.Eyeshot.Entities;
using RFCCollections;
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Graph node about the annotation. This node is child node for the 3ditemnode which annotation will apply to.
    /// </summary>
    public class AnnotationOperationNode : OperationNode
    {
        protected AnnotationParameters _parameters;

        /// <summary>
        /// Every geometry node given here becomes a parent, so the annotation depends on all of
        /// them. An empty list leaves the node with no parents.
        /// </summary>
        public AnnotationOperationNode(string uid, String name, IList<GeometryNode> geometryNodes, CAD3DGraph graph, AnnotationParameters parameters)
            : base(uid, name, graph)
        {
            foreach (GeometryNode geoNode in geometryNodes)
            {
                this.addParent(geoNode);
            }

            _parameters = parameters;
        }

        /// <summary>
        /// Clear all children nodes linking to this node (clear annotations) and add a new annotation node with the current parameters.
        /// </summary>
        /// <returns></returns>
        public override bool perform()
        {
            // Existing children are removed before adding, so repeated performs keep exactly one
            // annotation child rather than piling them up.
            this.clearChildren();

            // The new node shares this operation's parameters object rather than a copy, so later
            // edits to the parameters show in the child.
            AnnotationNode annotationNode = new AnnotationNode(System.Guid.NewGuid().ToString(), 
                "Annotation", null, null, GeomGraph, _parameters);
            this.addChild(annotationNode);
            return true;
        }

        /// <summary>
        /// add an annotation tree node to the 3dcontrol
        /// </summary>
        /// <param name="origEnt">origEnt of the annotation</param>
        /// <param name="cleanEnt">cleanEnt of the annotation</param>
        /// <param name="name">name</param>
        /// <param name="label">label</param>
        /// <param name="initializeLater">not used</param>
        /// <returns></returns>
        public static AnnotationNode addAnnotation(Entity origEnt, Entity cleanEnt, String name, LabelModel label,
            bool initializeLater, AnnotationParameters parameters, CAD3DGraph graph)
        {
            // The node gets a fresh GUID and is added to the graph directly, with no parent
            // operation. The label and initializeLater arguments are not used.
            AnnotationNode node = new AnnotationNode(System.Guid.NewGuid().ToString(), name, origEnt, cleanEnt, graph, parameters);
            graph.addNode(node);
            return node;
        }
    }
}
