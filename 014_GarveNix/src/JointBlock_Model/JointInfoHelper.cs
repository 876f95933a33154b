using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using JointGenerator;

namespace JointBlock_Model
{
    /// <summary>
    /// Turns the model's joint meshes into the joints the block engines take, each with an engine
    /// ID of its own.
    /// </summary>
    public class JointInfoHelper
    {
        /// <summary>
        /// The number of segments joint outlines are discretised into.
        /// </summary>
        public int NumDiscretizations { get; private set; }

        /// <summary>
        /// The angle in degrees the discretised joint outlines are rotated by.
        /// </summary>
        public double RotationAngle { get; private set; }

        /// <summary>
        /// Sets how joint outlines are discretised, from the analysis settings.
        /// </summary>
        public void InitializeJointGeometryOperations(int numDisc, double rotAngle)
        {
            NumDiscretizations = numDisc;
            RotationAngle = rotAngle;
        }

        /// <summary>
        /// One joint per mesh that has a joint definition: the meshes are in the order of the
        /// definitions they were made from, so the two lists are paired by position.
        /// </summary>
        public IEnumerable<JointInfo> GetJointInfoFromMeshList(List<Mesh> meshes, List<JointDefinition> jointDefinitions, JointDefinition.eJointType jointType)
        {
            if (meshes == null || jointDefinitions == null)
                return Enumerable.Empty<JointInfo>();
            return meshes.Zip(jointDefinitions, (mesh, definition) => new JointInfo(Guid.NewGuid().ToString(), jointType, mesh));
        }

        /// <summary>
        /// The joints drawn as surfaces, keyed by the UID of their joint surface node. A missing
        /// mesh, or one whose area is below the tolerance, gives no joint.
        /// </summary>
        public static Dictionary<string, List<JointInfo>> GetAddedJointCollection(Dictionary<string, Mesh> jointSurfaceMeshes, double areaTolerance)
        {
            var joints = new Dictionary<string, List<JointInfo>>();
            foreach (KeyValuePair<string, Mesh> surface in jointSurfaceMeshes)
            {
                if (surface.Value == null || surface.Value.GetArea() < areaTolerance)
                    continue;
                joints.Add(surface.Key, new List<JointInfo>() { new JointInfo(Guid.NewGuid().ToString(), JointDefinition.eJointType.UserJoint, surface.Value) });
            }
            return joints;
        }
    }
}
