/*
 * Extends the graph action provider with what shotcrete actions need: the shotcrete property
 * library, adding shotcrete to the selected surfaces, edges and vertices, and adding bolts.
 */
using System.Collections;
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// What the shotcrete actions need: the shotcrete properties, and adding shotcrete (and the
    /// bolts through it).
    /// </summary>
    public interface IShotcreteActionProvider : IGraphActionProvider
    {
        IEnumerable ShotcretePropertiesLibrary { get; }
        /// <summary>
        /// Has the same signature as IBoltActionProvider.AddBoltToGraph, so one method on a class
        /// can satisfy both interfaces.
        /// </summary>
        JointBlockBoltOperationNode AddBoltToGraph(EntityPiece piece, BoltApplicationProperties boltAppProps, Point3D location, BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration);
        ShotcreteOperationNode AddShotcreteToGraph(IList<GeometryNode> parents, IList<EntityPiece> surface, IList<EntityPiece> edges, IList<EntityPiece> vertices,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null,
            BCApplicationWizardParameters params_ = null);
    }
}
