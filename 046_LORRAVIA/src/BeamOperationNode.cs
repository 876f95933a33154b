using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Serialization;

namespace LORRAVIA
{
    /// <summary>
    /// This class defines the Beam Operation. 
    /// It has exclusive BeamGeometryNodes. 
    /// </summary>
    public class BeamOperationNode: PropertyApplicatorNode
    {
        /// <summary>
        /// FileLabel and BeamAppProps are set after the base constructor runs.
        /// </summary>
        public BeamOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> edges, PropertyData appliedProperty, BeamApplicationProperties beamAppProps, BoundaryApplicationDuration duration, CAD3DGraph graph):
            base(uid, name, geometryNodes, edges, appliedProperty, duration, graph)
        {
            FileLabel = "BeamOperationNode";
            BeamAppProps = beamAppProps;
        } 

        /// <summary>
        /// Creates the set of BeamGeometryNodes (children) with the appOperation.
        /// </summary>
        /// <returns>true if operation succeeds; false otherwise</returns>
        public override bool perform()
        {
            // Clear all existing child nodes
            clearChildren();

            // Create set of new BeamGeometryNodes
            foreach (var geometry in AppliedGeometry)
            {
                // Each child gets a fresh GUID, so calling perform again produces nodes with new
                // ids.
                var beamOriginGeometryNodeId = Guid.NewGuid().ToString();
                var beamOriginGeometryNodeName = AppliedProperty.Name;
                // Every child takes the applied property's name, made unique in the graph's name
                // registry under the new id.
                var beamOriginGeometryNodeUniqueName = GeomGraph.NodeNames.AddOrMakeUniqueName(beamOriginGeometryNodeId, beamOriginGeometryNodeName);

                // All children share this node's BeamAppProps instance, so a change to it reaches
                // every child.
                BeamGeometryNode subBeamOp = new BeamGeometryNode(
                    beamOriginGeometryNodeId,
                    beamOriginGeometryNodeUniqueName,
                    this,
                    geometry,
                    BeamAppProps,
                    false);

                // clearChildren runs first, so repeated calls replace the children instead of
                // adding more.
                addChild(subBeamOp);
            }
            // Always reports success, even when there is no applied geometry and no child is
            // created.
            return true;
        }

        public BeamApplicationProperties BeamAppProps { get; set; }

    }
}
