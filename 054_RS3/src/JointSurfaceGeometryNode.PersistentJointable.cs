/*
 * Implements a joint surface node that can rebuild itself from a new mesh and report where the
 * tetrahedral mesh carries joints. CreateUpdate makes a replacement node that keeps the name,
 * role, interface property and joint stages. GetJointedParts takes each face of the surface, with
 * its mesh faces shared by exactly two elements. It finds the stage at which each joint is
 * removed, given the excavations of the adjacent geometries, and groups the faces into one
 * JointablePart per removal stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Serialization;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators;
using EntityOperators.Map;
using LORRAVIA;

namespace RS3
{
    public partial class JointSurfaceGeometryNode : PersistentJointSurfaceGeometryNode, IStrictlyJointable, IJointable
    {
        public JointSurfaceGeometryNode(string uid, string name, string role, Entity orig, Entity surface,
            InterfaceData interfaceProperty, Stage instage, Stage rmvstage, CAD3DGraph graph,
            bool initializeLater = true, UserDefinedEdges udes = null) : base(uid, name, role, orig, surface,
                interfaceProperty, instage, rmvstage, graph, initializeLater, udes)
        {
            FileLabel = "JointSurfaceGeometryNode";
        }

        public JointSurfaceGeometryNode(string uid, string name, string role, Entity orig, Entity surface, CAD3DGraph graph,
            bool initializeLater = true) : base(uid, name, role, orig, surface, graph, initializeLater)
        {
            FileLabel = "JointSurfaceGeometryNode";
        }
        public JointSurfaceGeometryNode(string uid, string name, Entity orig, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater = true) : base(uid, name, orig, surface, parent, graph, initializeLater)
        {
            FileLabel = "JointSurfaceGeometryNode";
        }

        public override IPersistentSurface CreateUpdate(MeshWithUserDefinedEdges m, IPersistentSurface prev)
        {
            // Returns null unless the previous surface is a persistent joint surface and the mesh
            // has triangles and vertices.
            if (!(prev is PersistentJointSurfaceGeometryNode) || m?.Triangles == null || !m.Triangles.Any() || m.Vertices == null || !m.Vertices.Any())
                return null;
            // Triangles are reoriented in place before the new Mesh is built from them; the mesh
            // edges become the user-defined patch edges.
            MeshUtility.OrientTriangles(m.Triangles, 0);
            UserDefinedEdges udes = new UserDefinedEdges() { PatchEdges = m.Edges};
            // A new GUID gives the replacement its own UID; it has no original entity and is
            // initialized at once.
            return new JointSurfaceGeometryNode(Guid.NewGuid().ToString(), Name, prev.Role, null,
                new Mesh(m.Vertices, m.Triangles), InterfaceProperty, JointInstallStage,
                JointRemovalStage, GeomGraph, false, udes);
        }

        public bool GetJointedParts(IMesher3D m3d, IStagedProject proj, 
            KeyedHashset<string, Tuple<Stage, Stage>> uid2excavated, 
            out List<JointablePart> parts)
        {
            parts = null;
            // Only a TetrahedralMesher with excavation data is handled; otherwise parts stays null
            // and false is returned.
            if (!(m3d is TetrahedralMesher) || uid2excavated == null)
                return false;
            if (m3d?.FaceID_To_FaceNodeIDs == null || m3d.FaceNodeIDs_To_AdjElementIDs == null || m3d.ElementID_To_GeometryUID == null ||
                proj == null || !HasJoint || Sub?.MTtoFace?.ReverseKeys == null)
                return false;

            var fnids2elids = m3d.FaceNodeIDs_To_AdjElementIDs;
            // removal2face2nids groups, per removal stage, face IDs with their mesh node lists;
            // one face can appear under several stages when its mesh faces differ.
            Dictionary<int, Vector3D> fid2norm = new Dictionary<int, Vector3D>();

            Dictionary<Stage, KeyedList<int, List<int>>> removal2face2nids = new Dictionary<Stage, KeyedList<int, List<int>>>();

            //gather faces (all faces)
            foreach (var fid in Sub?.MTtoFace?.ReverseKeys)
            {             
                // The mesher keys faces by the pair of this node's UID and the face ID; faces
                // without a normal or node lists are skipped.
                var faceID = (UID, fid);
                var norm = Sub.GetFaceNormal(fid);
                if (norm == null)
                    continue;
                if (!m3d.FaceID_To_FaceNodeIDs.TryGetValue(faceID, out var facenids))
                    continue;
                fid2norm.Add(fid, norm);

                foreach (var nids in facenids)
                {
                    // Only mesh faces between exactly two elements can hold a joint; faces with
                    // any other element count are skipped.
                    if (!fnids2elids.TryGetValue(nids, out var elids) || elids.Count != 2)
                        continue;
                    if (!getRemovalStage(nids, JointInstallStage, JointRemovalStage, out var removal, ref uid2excavated, ref m3d, ref proj))
                        continue;

                    //if removal <= install, no joint on this fid
                    if (proj.lessThanOrEqual(removal, JointInstallStage))
                        continue;

                    if (!removal2face2nids.TryGetValue(removal, out var face2nids))
                    {
                        face2nids = new KeyedList<int, List<int>>();
                        removal2face2nids.Add(removal, face2nids);
                    }
                    face2nids.Add(fid, nids);
                }
            }

            //make the joint parts
            parts = new List<JointablePart>();
            foreach (var kvp in removal2face2nids)
            {
                List<Tuple<string, int, List<List<int>>, Vector3D> > face_geometry = 
                    new List<Tuple<string, int, List<List<int>>, Vector3D>> ();
                foreach (var tri1 in kvp.Value)
                {
                    // The key is always present: a face's node lists are grouped only after its
                    // normal was added.
                    var faceNorm = fid2norm[tri1.Key];
                    var tri = new Tuple<string, int, List<List<int>>, Vector3D>(UID, tri1.Key,
                        tri1.Value, faceNorm);
                    face_geometry.Add(tri);
                }
                var interfaceTemp = new JointablePart
                {
                    UID = this.UID,
                    InstallStage = JointInstallStage,
                    RemovalStage = kvp.Key,
                    FaceGeometry = face_geometry
                };
                parts.Add(interfaceTemp);
            }

            // No surviving face gives false, with parts an empty list rather than null.
            return parts.Any();
        }

        bool IJointable.HasJoint => HasJoint;

        IEnumerable<InterfaceData> IJointable.GetInterfaceData() => GetInterfaceData();

        //need to determine the new removal stage given a new install => LT previous removal
        private static bool getRemovalStage(List<int> nids, Stage install, Stage uninstall, out Stage removal, 
                ref KeyedHashset<string, Tuple<Stage, Stage>> uid2excavated, 
                ref IMesher3D m3d, ref IStagedProject proj)
        {
            // AFTER_LAST is what removal holds when false is returned for missing input or unknown
            // face nodes.
            removal = Stage.AFTER_LAST; 
            if (nids == null || install == null || uninstall == null)
                return false;
            //find the elements that the triangle nodes belong to
            if (!m3d.FaceNodeIDs_To_AdjElementIDs.TryGetValue(nids, out var elids))
                return false;
            // The joint's own removal stage stands unless an excavation on an adjacent element
            // changes it.
            removal = uninstall;
            //traverse each adjacent element
            foreach (var elid in elids)
            {
                //each adjacent element has:
                //1) a geometry UID
                var geomUID = m3d.GetGeometryNodeUID(elid);
                if (string.IsNullOrEmpty(geomUID))
                    continue;
                //2) all its excavations/installations that it (IT) geometry participated in
                if (!uid2excavated.TryGetValue(geomUID, out var excavs))
                {
                    continue;
                }
                // Example, stages in order: install 2 and an adjacent excavation from 1 to 4 gives
                // 1 ≤ 2 < 4, so removal becomes 2. Install 2, uninstall 5 and an excavation
                // starting at 3 gives 2 ≤ 3 ≤ 5 with 3 < 5, so removal becomes 3. Each break ends
                // only this element's excavations; later elements can still change removal.
                foreach (var exc in excavs)
                {
                    //the interface is still present if the new install is LT this excavation
                    if (proj.lessThanOrEqual(exc.Item1, install) && proj.lessThan(install, exc.Item2))
                    {
                        // removal equal to install makes the caller's lessThanOrEqual(removal,
                        // JointInstallStage) test drop this face.
                        removal = install;
                        break;
                    }
                    //the removal must be stabilized from max ending stage to this excavation install
                    if (proj.lessThanOrEqual(install, exc.Item1) && proj.lessThanOrEqual(exc.Item1, uninstall) &&
                        proj.lessThan(exc.Item1, removal))
                    {
                        removal = exc.Item1;
                        break;
                    }
                }
            }
            return removal != null;
        }
    }
}
