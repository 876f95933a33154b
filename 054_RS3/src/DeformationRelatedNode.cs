/*
 * Base for query nodes that show a result over the surface of the finite element mesh of chosen
 * geometry. IntersectWithMesh collects the geometry leaves under the query and finds the mesh
 * triangles on each of their faces. For each triangle it decides which adjacent volume elements to
 * keep, and the project's cached results then append vertices, triangles and element pairs. The
 * lists replace the clean entity's mesh and GeometryUpdated is raised. The parent operation's
 * geometry parents set the scope: one geometry node, or all external volume leaves when there are
 * several.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RFCCollections;
using CroppingMesh = LORRAVIA.EdgyMesh;

using System.Diagnostics;

using LORRAVIA;

using devDept.Geometry;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

using LORRAVIA.DataModel;

using RS3;



namespace RS3
{
    /// <summary>
    /// The parent is a DeformationRelatedOperationNode whose own parents are the geometry nodes
    /// being queried.
    /// </summary>
    public abstract class DeformationRelatedNode : QueryNode, IHaveParentsRequiredImmediately
    {
        /// <summary>
        /// inheaited constructor
        /// </summary>        
        public DeformationRelatedNode(string uid, string name, CAD3DGraph graph, DeformationRelatedOperationNode parent, int resultMaterial, bool initializeLater) :
            this(uid, name, null, graph, parent, resultMaterial, initializeLater)
        {
        }

        /// <summary>
        /// Elements corresponding to each cached triangle
        /// </summary>
        protected List<Tuple<Tuple<int, int, int, int>, Tuple<int, int, int, int>>> _triangleElementIDs = new List<Tuple<Tuple<int, int, int, int>, Tuple<int, int, int, int>>>(); // Elements corresponding tp each cached triangle

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeformationRelatedNode(string uid, string name, LabelModel label, CAD3DGraph graph, DeformationRelatedOperationNode parent, int resultMaterial, bool initializeLater) :
            base(uid, name, new EdgyMesh(), null/* no edges */, label, graph, resultMaterial, false, initializeLater)
        {
            // With a parent, one parent slot is reserved before the operation is assigned.
            if (parent != null)
            {
                growParents(1);
                ParentOperation = parent;
            }
        }

        /// <summary>
        /// Every subclass requests this data type unless it overrides the method, as
        /// DischargeVelocityNode does.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            requiredSolidDataTypes.Add(47ul);
        }

        /// <summary>
        /// Reference to the polygonal loop associated with this query
        /// </summary>
        public GeometryNode GeometryNode
        {
            // Walks two levels up: this node, then its operation, then the geometry node. Single
            // throws if the operation has more than one parent, so IntersectWithMesh reads this
            // only in the single-geometry branch.
            get
            {
                GeometryNode node = null;
                if (Parents.Any())
                {
                    node = (GeometryNode)Parents.Single().Parents.Single();
                }
                return node;
            }
        }

        /// <summary>
        /// Reference to the entity node
        /// </summary>
        public EdgyMesh MeshEntity
        {
            // Cast of CleanEntity; the constructor starts it as an empty EdgyMesh.
            get
            {
                // Return reference to the clean entity                 
                return (EdgyMesh)CleanEntity;
            }
        }

        /// <summary>
        /// Element ID's corresponding to each of the cached triangles
        /// </summary>
        public IReadOnlyList<Tuple<Tuple<int, int, int, int>, Tuple<int, int, int, int>>> TriangleElementIDs
        {
            // Filled during IntersectWithMesh and cleared at its start, so it always matches the
            // last generated mesh.
            get
            {
                return _triangleElementIDs;
            }
        }

        /// <summary>
        /// Needs the sub-mesh and its face-to-edges map for face lookups; joint surface geometry is
        /// excluded.
        /// </summary>
        public static bool canDeformGeometryNode(GeometryNode gn)
        {
            return gn.Sub != null && gn.Sub.FaceToEdgesMap != null && !(gn is JointSurfaceGeometryNode);
        }

        /// <summary>
        /// Generates the mesh entity for this deformation display
        /// </summary>
        public override void IntersectWithMesh()
        {
            // Without an FE mesh there is nothing to query, and the previous mesh is kept.
            if (FEMesh == null) return;
            RS3ModelGraph graph = (RS3ModelGraph)GeomGraph;
            var proj = graph.StagedProject as Project;
            RFCBackgroundWorker bw = null;
            Stopwatch watch = null;
            if (bw != null) { watch = new Stopwatch(); watch.Restart(); }

            List<Point3D> verts = new List<Point3D>();
            List<IndexTriangle> tris = new List<IndexTriangle>();

            // Cleared here because addElementsFace appends to it.
            _triangleElementIDs.Clear();

            // The graph's volume mesh supplies the face-to-triangle and triangle-to-element
            // lookups.
            IMesh3D volumeMesh = graph.FEMeshNode.Msh;


            // Collect geometry to deform
            bool shouldClipBasedOnExternalShell = ParentOperation.Parents.Count > 1;

            // Several geometry parents mean the query covers all external volume leaves; otherwise
            // it covers only leaves under the single geometry node.
            List<GeometryNode> gns;
            if (shouldClipBasedOnExternalShell)
            {
                gns = graph.getExternalVolumeLeaves().ToList();
            }
            else
            {
                gns = new List<GeometryNode>();
                CAD3DGraph.collectGeometryLeaves(GeometryNode, gns);
            }
            // Each leaf is swapped for its mapped node in the graph before use.
            gns = gns.Select(gn => graph.GetMapped(gn)).ToList();


            // The clipping shell is the graph's external shell or the single geometry entity
            // converted to a mesh; getTriangleElementToAdd tests elements against it.
            devDept.Eyeshot.Entities.Mesh shell = null;
            if (shouldClipBasedOnExternalShell)
            {
                shell = graph.ExternalShell;
            }
            else
            {
                shell = Geometer.ConvertToMesh(GeometryNode.Entity);
            }


            int counter = 0;

            int totalFaceCount = 0;
            if (bw != null)
            {
                foreach (GeometryNode gn in gns)
                {
                    if (canDeformGeometryNode(gn))
                    {
                        totalFaceCount += gn.Sub.FaceToEdgesMap.Count;
                    }
                }
            }


            foreach (GeometryNode gn in gns)
            {
                if (!canDeformGeometryNode(gn))
                    continue;

                devDept.Eyeshot.Entities.Mesh gmeshNodeComputeMesh = gn.Sub.Mesh.Input;

                // A leaf whose compute mesh box neither overlaps nor touches the shell box is
                // skipped without any face lookups.
                if (!Utility.DoOverlapOrTouch(shell.BoxMin, shell.BoxMax, gmeshNodeComputeMesh.BoxMin, gmeshNodeComputeMesh.BoxMax))
                {
                    continue;
                }

                // Face keys are the pair (leaf UID, face index); a face with no entry in the
                // volume mesh adds nothing.
                int faceCount = gn.Sub.FaceToEdgesMap.Count;
                for (int iSub = 0; iSub < faceCount; iSub++)
                {
                    // Get the mesh faces corresponding to THIS submesh
                    // mark it and all of the elements that belong to it
                    var faceID = (gn.UID, iSub);
                    if (volumeMesh.FaceID_To_FaceNodeIDs.TryGetValue(faceID, out var allTriangleNodeIDs))
                    {
                        var surfaceTriangleCount = allTriangleNodeIDs.Count;

                        foreach (var triangleNodeIDs in allTriangleNodeIDs)
                        {
                            // Each surface triangle is keyed by its three node IDs and maps to its
                            // adjacent elements, at most two of which are used.
                            if (volumeMesh.FaceNodeIDs_To_AdjElementIDs.TryGetValue(triangleNodeIDs, out var link)) // get element ids given 3 node ids
                            {
                                int element_0 = -1;
                                int element_1 = -1;
                                

                                // An index is used only when it exists in link and is below the
                                // element count; otherwise that side stays -1.
                                if ((0 < link.Count) && (link[0] < volumeMesh.Elements.Count))
                                {
                                    element_0 = getTriangleElementToAdd(shell, link[0], triangleNodeIDs);
                                }
                                if ((1 < link.Count) && (link[1] < volumeMesh.Elements.Count))
                                {
                                    element_1 = getTriangleElementToAdd(shell, link[1], triangleNodeIDs);                                    
                                }
                                ((RS3Project)proj).CachedResults.addElementsFace(element_0, element_1, triangleNodeIDs, triangleNodeIDs, verts, tris, FEMesh, _triangleElementIDs);                                
                            }

                        }
                    }

                    if (bw != null)
                    {
                        ++counter;
                        if (watch.ElapsedMilliseconds > 100)
                        {
                            int percent = Math.Max(1, (int)(100 * ((double)counter / totalFaceCount)));
                            bw.ReportProgress(percent);
                            watch.Restart();
                        }
                    }
                }
            }


            // Assign verts and tris to the clean entity
            MeshEntity.Vertices = verts.ToArray();
            // Vertices and triangles are replaced together so the triangle indices match the new
            // vertex array.
            MeshEntity.Triangles = tris.ToArray();

            // Regen rebuilds the entity's graphics data with tolerance 0.0.
            MeshEntity.Regen(0.0);

            // Raised after the mesh is fully replaced so listeners see the new geometry.
            GeometryUpdated?.Invoke(this, null);
            if (bw != null) { bw.ReportProgress(100); }
        }

        /// <summary>
        /// Returns the element index plus one when the element is kept, or -1 when it is not. For
        /// example, element 7 gives 8 when kept.
        /// </summary>
        private int getTriangleElementToAdd(devDept.Eyeshot.Entities.Mesh queryMesh, int triElementIndex, List<int> triangleNodeIDs)
        {
            int elementToAdd = -1;
            // Tolerance scales with the query mesh size; a box diagonal of 100 gives 0.003.
            double tol = 0.000030 * queryMesh.BoxSize.Diagonal;

            bool breaker = false;

            // A closed query mesh accepts every element. For an open one, the element is kept only
            // if the average position of the triangle's three nodes is INTERIOR to the mesh within
            // tol.
            if (queryMesh == null)
            {
                breaker = true;
            }
            else if (queryMesh.IsClosed)
            {
                var eleAverage = Geometer.pointSetAverage(FEMesh.GetMeshEntityForFElement(triElementIndex).Vertices);
                breaker = true;
            }
            else if (Geometer.InsideMesh(Geometer.pointSetAverage(triangleNodeIDs.Select(nid => FEMesh.Nodes[nid]).ToList()), queryMesh, tol) == GeometricContainment.INTERIOR)
            {
                breaker = true;
            }
            if (breaker)
            {
                // The stored value is one-based, so -1 can keep meaning "no element".
                elementToAdd = triElementIndex + 1; // adding 1 since -1 is the default value and is of impotance for the graph
            }

            return elementToAdd;
        }
        /// <summary>
        /// Looks up the position of an FE node by its ID.
        /// </summary>
        private Point3D vi(int nid)
        {
            return FEMesh.Nodes[nid];
        }
    }
}
