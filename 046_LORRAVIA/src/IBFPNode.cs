using Deswik.Entities.Cad;
using Deswik.Serialization;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFCCollections;
using Dallatix.RTree;
using System.Linq;
using System.Collections.Generic;
using EyeshotExtensions;
using SocialExplorer.IO.FastDBF;
using static LORRAVIA.PFPData;

namespace LORRAVIA
{
    /// <summary>
    /// Common contract for project nodes that own a geometry graph and can carry attached operation
    /// nodes.
    /// </summary>
    public interface IBFPNode
    {
        string UID { get; }
        string Name { get; }
        /// <summary>
        /// The mesh graph. Can be a RFCMesh.
        /// </summary>
        CAD3DGraph GeomGraph { get; }
        /// <summary>
        /// Attach a fill operation node
        /// </summary>
        void AttachOperation(OperationNode node);
        /// <summary>
        /// Detach a fill operation node.
        /// </summary>
        void DetachOperation(OperationNode node);
    }

    /// <summary>
    /// Node holding a set of placed point lists, addressed by index, each with its own start, end,
    /// direction and length.
    /// </summary>
    public interface IPFPNode : IBFPNode
    {
        PFPData PFPProperty { get; }
        PFPApplicationProperties PFPAppProps { get; }
        BoundaryApplicationDuration Duration { get; }
        /// <summary>
        /// Number of lists of points this PFP node will consist of.
        /// </summary>
        int PFPCount { get; }
        /// <summary>
        /// Number of lists of points this PFP node should consist of. <see cref="IPFPNode.PFPCount"/> must be less than
        /// or equal to this property. Can be a number of invalid PFPs that currently transiently cannot be computed due to the project optimization settings.
        /// </summary>
        int PFPInvalidAndValidCount { get; }
        /// <summary>
        /// Look up valid PFPs' indices
        /// </summary>
        IEnumerable<int> GetValidPFPIdxs();
        /// <summary>
        /// Start point of a specific idx of PFP.
        /// </summary>
        /// <remarks>This start point can be from a real entity (an external/support)
        /// in the project or an offset location from a sublevel project which the entity is represented.</remarks>
        /// <param name="pfp_idx">PFP Idx</param>
        Point3D StartLocation(int pfp_idx);
        /// <summary>
        /// End point of a specific idx of PFP.
        /// </summary>
        /// <remarks>This end point can be from a real entity (an external/support)
        /// in the project or an offset location from a sublevel project which the entity is represented.</remarks>
        Point3D EndLocation(int pfp_idx);
        /// <summary>
        /// Direction of a specific idx of PFP. Can be zero vector.
        /// </summary>
        Vector3D GetDirection(int pfp_idx);
        /// <summary>
        /// Length of a specific idx of PFP.
        /// </summary>
        double GetLength(int pfp_idx);
        /// <summary>
        /// Get the associated external face that lies perpendicular to the pipe.
        /// </summary>
        /// <param name="pfp_idx"> PFP idx</param>
        /// <returns>Valid parent entity and associated face IDs.</returns>
        (string prntUID, int faceID) GetAssociatedFaceID(int pfp_idx);
        /// <summary>
        /// If a pfp is valid at PFPValidBegin.
        /// </summary>
        /// <remarks>Implicit that they are at idx 0.</remarks>
        bool IsPFPValid();
    }

    /// <summary>
    /// Hard-coded identifiers of support type in a project. Used for serializing/deserializing XSupports/importing old project.
    /// </summary>
    public enum LineSegmentStructuralElementForImport
    {
        /// <summary>
        /// Member names are used as support type identifiers when reading and writing projects, so
        /// renaming or reordering them can break loading of saved projects.
        /// </summary>
        Bolts,
        Piles
    }
}
