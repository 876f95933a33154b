/*
 * Extends the graph action provider with what bolt actions need: the bolt property library, and
 * the user-defined support functions to read and replace. It also gives a signal to refresh the
 * bolt overlay table and two ways to add bolts, one at a single point and one as a pattern, each
 * returning the bolt operation node it made.
 */
using System.Collections;
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// What the bolt actions need: the bolt properties and support functions, and adding bolts.
    /// </summary>
    public interface IBoltActionProvider : IGraphActionProvider
    {
        IEnumerable<LORRAVIA.UserDefSupport.UserDefinedSupport> UserDefinedSupportFunctions { get; }
        IEnumerable BoltPropertiesLibrary { get; }
        void UpdateUserDefinedSupportFunctions(IList<LORRAVIA.UserDefSupport.UserDefinedSupport> userDefinedSupportFunctions);
        void SignalBoltOverlayTableUpdate();
        JointBlockBoltOperationNode AddBoltToGraph(EntityPiece piece, BoltApplicationProperties boltAppProps, Point3D location, BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration);
        /// <summary>
        /// The imprint operand, imprint nodes and wizard parameters default to null, so callers may
        /// leave them out.
        /// </summary>
        JointBlockBoltOperationNode AddBoltPatternToGraph(List<GeometryNode> parents, List<EntityPiece> pieces, List<Point3D> locations, Dictionary<int, int> point_to_entity_piece,
            BoltApplicationProperties boltAppProps, BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration,
            GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null);
    }
}
