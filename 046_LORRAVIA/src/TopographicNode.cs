/*
 * Geometry node for topographic annotations with a fixed name, annotation role, file label and
 * entity type, plus its own view options.
 */
using LORRAVIA;
using System;
using LORRAVIA.DataModel;

namespace LORRAVIA
{
    public class TopographicNode : GeometryNode
    {
        public TopographicNode(System.Guid uid, devDept.Eyeshot.Entities.Entity cleanEnt, CAD3DGraph graph)
            : base(uid.ToString(), "Topographic Annotation", null, null, graph, false, false)
        {
            Role = CAD3DGraph.ANNOTATION_ROLE;
            FileLabel = "TopographicNode";
            EntityType = "Topographic Lines";
        }

        /// <summary>
        /// Created once per node; the property exposes this same instance and has no setter.
        /// </summary>
        private TopoGraphicAnnotationViewOptions _viewOptions = new TopoGraphicAnnotationViewOptions();
        public TopoGraphicAnnotationViewOptions ViewOptions { get { return _viewOptions; } }
    }
}
