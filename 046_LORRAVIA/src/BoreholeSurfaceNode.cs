/*
 * Stratum surface whose parent is a BoreholeApplicationNode. Besides its geometry it carries two
 * materials. ExternalSplitterNode gives MaterialPositive to every stage of the pieces on the
 * positive side of this surface, and MaterialNegative to the pieces on the other side.
 */
using devDept.Eyeshot.Entities;
using EntityOperators;
using EntityOperators.Map;
using System.Collections.Specialized;


namespace LORRAVIA
{
    public class BoreholeSurfaceNode : DerivedGeometryNode, IStrataSurface, ICanNodeBeModified
    {
        public BoreholeSurfaceNode(string uid, string name, Entity origEnt, Entity cleanEnt, BoreholeApplicationNode parent,
            PropertyData materialPositive, PropertyData materialNegative, CAD3DGraph graph, bool initializeLater) :
            this(uid, name, origEnt, cleanEnt, null, parent, materialPositive, materialNegative, graph, initializeLater)
        {
            FileLabel = "BoreholeSurfaceNode";
        }        

        public BoreholeSurfaceNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, BoreholeApplicationNode parent,
            PropertyData materialPositive, PropertyData materialNegative, CAD3DGraph graph, bool initializeLater) :
            base(uid, name, origEnt, cleanEnt, label, parent, graph, true, initializeLater)
        {
            this.NodeType += "BoreholeSurface";
            this.Role = CAD3DGraph.BOREHOLE_SURFACE_ROLE;
            this.MaterialPositive = materialPositive;
            this.MaterialNegative = materialNegative;
            FileLabel = "BoreholeSurfaceNode";
        }

        public PropertyData MaterialPositive { get; private set; }
        public PropertyData MaterialNegative { get; private set; }

        /// <summary>
        /// Always reports that the node may not be modified; the surface is rebuilt by its parent's
        /// perform instead.
        /// </summary>
        public bool CanNodeBeModified()
        {
            return false;
        }

        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args) { }
    }
}
