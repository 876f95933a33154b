using System;
using System.Collections.Generic;
using EntityOperators.Map;

namespace LORRAVIA
{
    /// <summary>
    /// Interface for whether a PersistentSurfaceNode is Jointable or not.
    /// </summary>
    public interface IJointable
    {
        /// <summary>
        /// HasJoint says whether the surface has a joint.
        /// </summary>
        bool HasJoint { get; }
        /// <summary>
        /// The uid2excavated argument maps UIDs to a pair of stages. The method returns false on
        /// failure, and parts holds the results.
        /// </summary>
        bool GetJointedParts(IMesher3D m3d, IStagedProject proj, KeyedHashset<string, Tuple<Stage, Stage>> uid2excavated, out List<JointablePart> parts);
        IEnumerable<InterfaceData> GetInterfaceData();
    }
}
