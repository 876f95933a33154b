/*
 * Rebuilds the geometry children of a load operation in the CAD graph from its applied Slide load
 * conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace Slide3
{
    public class SlideLoadOperationNode : LORRAVIA.LoadOperationNode
    {
        public SlideLoadOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities, LORRAVIA.PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph,
                                        GeometryNode imprint_operand_ = null, List<GeometryNode> imprint_nodes_ = null, BCApplicationWizardParameters params_ = null)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph, imprint_operand_, imprint_nodes_, params_)
        {
        }

        /// <summary>
        /// Clears the previous children and records the load's greatest magnitude under this node's
        /// UID. It then adds one LoadGeometryNode per applied entity tuple and recomputes the
        /// graph's scale factors so they include the new magnitude.
        /// </summary>
        public override bool perform()
        {
            // remove old geometry for this defn from geometry tree and redo... 
            this.clearChildren();

            // AppliedProperty must be a SlideLoadConditions; any other type leaves slideLC null,
            // and the next line throws.
            SlideLoadConditions slideLC = this.AppliedProperty as SlideLoadConditions;
            this.GeomGraph.Magnitudes[this.UID] = slideLC.greatestMagnitude(true);

            foreach (Tuple<Entity, EntityLevel, List<int>> tuple in this.AppliedGeometry)
            {
                LoadGeometryNode geomNode = new LoadGeometryNode(Guid.NewGuid().ToString(), this.AppliedProperty.Name, this, tuple, slideLC, true);
                this.addChild(geomNode);
            }
            this.GeomGraph.computeScaleFactors(true);

            return true;
        }
    }
}
