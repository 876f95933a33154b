/*
 * Rebuilds its child liner nodes from its applied geometry. Each perform call removes the existing
 * children and adds one LinerGeometryNode per applied-geometry tuple.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <remarks>
    /// Geometry-specific operations should be in corresponding FaceGeometryNodes.
    /// </remarks>
    public class LinerOperationNode : PropertyApplicatorNode
    {
        public LinerOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> faces, PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph) :
            base(uid, name, geometryNodes, faces, appliedProperty, duration, graph)
        {
            base.FileLabel = "LinerOperationNode";
        }

        public override bool perform()
        {
            clearChildren();

            // Each child gets a fresh GUID as its uid and a name made unique from the applied
            // property's name, so repeated calls produce new uids every time.
            foreach (Tuple<devDept.Eyeshot.Entities.Entity, EntityLevel, List<int>> geom in AppliedGeometry)
            {
                var geomnodeuid = System.Guid.NewGuid().ToString();
                var nameToUse = AppliedProperty.Name;
                var geomnodename = GeomGraph.NodeNames.AddOrMakeUniqueName(geomnodeuid, nameToUse);

                LinerGeometryNode lgn = new LinerGeometryNode(geomnodeuid, geomnodename, this, geom, false);
                addChild(lgn);
            }

            // Always reports success. Children are created with initializeLater false.
            return true;
        }
    }
}
