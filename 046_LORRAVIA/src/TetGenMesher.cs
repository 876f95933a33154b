/*
 * Turns a project's closed input volumes into a tetrahedral mesh through a native TetGen-based
 * VolumeMesh wrapper, then copies nodes, elements, volume ownership, tagged boundary faces and
 * per-element quality measures into the base mesher's collections. The constructor gathers clean
 * entities and closed volumes. Mesh runs DoMesh, then checkElementAssignments to give elements to
 * volumes that received none, then PostMesh. DoMesh merges the volumes, rebuilds their surface
 * through a preliminary uniform tet mesh in setupGeometry, and meshes the result uniformly or
 * graded. Graded runs use the nested TetMeshRefiner, held in a static field so the static
 * RefineMeshCriteria callback can test candidate tetrahedra against refinement volumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Geometry = devDept.Geometry;
using Eyeshot = devDept.Eyeshot.Entities;
using CM2Util;
using Dallatix.RTree;

namespace LORRAVIA
{
    /// <summary>
    /// Derives from TetrahedralMesher and fills its inherited fields (geometry, volumes, _nodes,
    /// _elements and the ID maps). The Obsolete attribute makes any code that references the class
    /// get a compiler warning.
    /// </summary>
    [Obsolete("TetGenMesher is deprecated, please use CM2IGLMesher instead.")]
    public class TetGenMesher : TetrahedralMesher
    {
        // Meshing Algorithm Parameters
        protected MeshPreProcessingOptions preprocessing_options;

        /// <summary>
        /// This field is static, so every instance and the static RefineMeshCriteria share it. Each
        /// call of the full constructor replaces it. The short constructor leaves whatever refiner
        /// was last assigned, or null if none was.
        /// </summary>
        private static TetMeshRefiner mesh_refiner = null;

        /// <summary>
        /// Constructor for converting a Project's input geometry into tetrahedra elements, equipped with mesh smoothing and mesh quality measurers.
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="staged_proj"></param>
        /// <param name="cad_geometry_graph"></param>
        /// <param name="geometry_nodes"></param>
        /// <param name="mesh_settings"></param>
        /// <param name="preprocessing"></param>
        /// <param name="mesh_refinement"></param>
        [Obsolete("TetGenMesher is deprecated, please use CM2IGLMesher instead.")]
        public TetGenMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes, MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing, List<MeshRefinementNode> mesh_refinement = null)
            : base(proj, staged_proj, cad_geometry_graph, geometry_nodes, mesh_settings, preprocessing)
        {
            // assumes geometry_nodes is not null and that it has at least 1 node.
            preprocessing_options = new MeshPreProcessingOptions(preprocessing);

            // Built before any meshing so that DoMesh and the RefineMeshCriteria callback see
            // refinement volumes for this run's settings. Construction already sorts the nodes and
            // precomputes their refinement solids.
            mesh_refiner = new TetMeshRefiner(mesh_settings, mesh_refinement);

            // get geometry as entities for merging (CAD3DGraph looks to protect user inputs)
            geometry_nodes.ForEach(v =>
            {
                // Every clean entity goes into geometry, whether or not it is closed. Only closed
                // surfaces also become entries in volumes, which the ownership tests use.
                geometry.Add(v.CleanEntity);
                if (Geometer.IsClosedSurface(v.CleanEntity))
                {
                    // A Solid is tessellated into a new Mesh, so its EntityData has to be copied
                    // across. Later steps cast each volume's EntityData to GeometryNode to read
                    // its UID.
                    Eyeshot.Solid v1 = v.CleanEntity as Eyeshot.Solid;
                    if (v1 != null)
                    {
                        Eyeshot.Mesh vm_clean = v1.ConvertToMesh(true);
                        vm_clean.EntityData = v.CleanEntity.EntityData;
                        volumes.Add(vm_clean);
                    }
                    else
                    {
                        // A closed Mesh is added as it is, keeping its own EntityData. A closed
                        // entity that is neither a Solid nor a Mesh is not added to volumes.
                        Eyeshot.Mesh m1 = v.CleanEntity as Eyeshot.Mesh;
                        if (m1 != null) volumes.Add(m1);
                    }
                }
            });
        }

        /// <summary>
        /// Leaves geometry, volumes and preprocessing_options untouched and creates no refiner, so
        /// the static mesh_refiner stays as the last full constructor left it.
        /// </summary>
        [Obsolete("TetGenMesher is deprecated, please use CM2IGLMesher instead.")]
        public TetGenMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings)
            : base(proj, staged_proj, cad_geometry_graph, mesh_settings)
        {
        }

        [Obsolete("TetGenMesher is deprecated, please use CM2IGLMesher instead.")]
        public override void addMeshFileVersion(SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Records MESHER3D2017_FILE_VERSION under the shared mesher version label, with "F3"
            // passed as the format argument.
            shDoc.addVersionMetadata(MESHER3D_FILE_VERSION_LABEL, MESHER3D2017_FILE_VERSION, "F3");
        }

        /// <summary>
        /// Runs the whole geometry-to-tetrahedra pipeline and fills the base mesher's collections.
        /// Stages run in a fixed order: merge volumes, rebuild the surface, hand it to a native
        /// VolumeMesh, add refinement data, mesh, then read back nodes, elements, domains, boundary
        /// faces and quality measures. When a stage fails it returns false with errmsg set. When
        /// Misc.Abort reports true at the 0, 10, 15 or 80 checkpoints it returns false with errmsg
        /// empty.
        /// </summary>
        [Obsolete("TetGenMesher is deprecated, please use CM2IGLMesher instead.")]
        protected override bool DoMesh(out string errmsg, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            // Prefixed to each failure message below, so the same guidance accompanies every error
            // this method reports.
            string notes = "Notes: Deprecated." + Environment.NewLine
                            + "If necessary (e.g. for legacy reasons), it needs to be updated to consider current geometry assumptions ..." + Environment.NewLine
                            + "... It seems the mesh pre-processing option needs to be enabled more commonly now (Dec 2018)..." + Environment.NewLine
                            + "... Deferred fixes to the existing GeometryMerger may need to be completed ..." + Environment.NewLine;
                
            errmsg = "";
            // Preconditions: at least one geometry node, a non-null volumes list, and at least one
            // instanced volume that can own elements.
            if (!_geometry_nodes.Any() || volumes == null || !getInstancedVolumes().Any())
            {
                errmsg = notes + Environment.NewLine + "Mesh operation not correctly used.";
                return false;
            }

            // At each checkpoint Misc.Abort receives this callback, a percentage and a status
            // text. A true result ends the run with false.
            Misc.UpdateProgressCallBack update_progress = GeomProcArgs.ProgressUpdateCallBack(bw);
            if (Misc.Abort(update_progress, 0, "Preparing Geometry ...")) return false;

            // Near-vertex collapsing and its tolerance come from the copied preprocessing options.
            // connect_volumes joins all geometry nodes into one mesh, whose EntityData may carry
            // per-triangle face tags that setupGeometry reads.
            GeometryMerger gm = new GeometryMerger(preprocessing_options.CollapseNearVertices, preprocessing_options.CollapseNearVerticesTol);
            Eyeshot.Mesh connected_geometry;
            string errmsg_gm;
            if (!gm.connect_volumes(_geometry_nodes, out connected_geometry, out errmsg_gm))
            {
                errmsg = notes + Environment.NewLine + "Problem connecting geometry for meshing.";
                return false;
            }
            if (Misc.Abort(update_progress, 10, "Preparing Geometry ...")) return false;

            // setupGeometry replaces the merged surface with the boundary of a preliminary tet
            // mesh. pts, facets and tID describe that new surface, and tID_fID maps each face
            // marker back to its set of (string, int) tags.
            List<Geometry.Point3D> pts;
            List<List<int>> facets;
            int[] tID;
            Dictionary<int, SortedSet<(string, int)>> tID_fID;
            string errmsg_geom;
            if (!setupGeometry(connected_geometry, out pts, out facets, out tID, out tID_fID, out errmsg_geom))
            {
                errmsg = notes + Environment.NewLine + "Need to improve connected geometry. " + Environment.NewLine + errmsg_geom;
                return false;
            }

            // The native call takes flat arrays: three doubles per point (x, y, z) and three
            // vertex indices per facet, plus one marker per facet in tID. For 2 points and 1
            // triangle, pts_array has 6 entries and tris_array has 3.
            var pts_array = pts.SelectMany(p => p.ToArray()).ToArray();
            var tris_array = facets.SelectMany(p => p).ToArray();

            Mesh3DInterop.VolumeMesh mesh = new Mesh3DInterop.VolumeMesh(0);
            // set_geometry reports failure through its return value and an out message, which is
            // appended after the notes.
            if (!mesh.set_geometry(pts_array, pts.Count, tris_array, facets.Count, tID, tID.Length, out string tetgen_call_errmsg))
            {
                errmsg = notes + Environment.NewLine + "Unexpected problem passing geometry to mesher: " + tetgen_call_errmsg;
                return false;
            }

            // Refinement data is passed only when the refiner is in use, that is, when gradation
            // is not UNIFORM and refinement nodes were supplied.
            if (mesh_refiner.IsUsed)
            {
                List<double> auxiliary_pts;
                // Auxiliary points are flat x, y, z triples seeded around the merged geometry. The
                // boolean result is not checked. When GetAuxiliaryPts returns false its list is
                // empty, so an empty array is passed.
                mesh_refiner.GetAuxiliaryPts(connected_geometry, out auxiliary_pts);
                List<double> refine_pts;
                // Each box takes six doubles: min x, y, z, then max x, y, z. The box order fixed
                // here defines the index that Do later looks up when RefineMeshCriteria passes
                // field 12 as rID.
                int numRefinements = mesh_refiner.GetRefinementBoundingBoxes(out refine_pts);

                if (!mesh.set_refine_geometry(refine_pts.ToArray(), refine_pts.Count, numRefinements, auxiliary_pts.ToArray(), auxiliary_pts.Count, ref tetgen_call_errmsg))
                {
                    errmsg =notes + Environment.NewLine + "Problem with refinements passed to mesher: " + tetgen_call_errmsg;
                    return false;
                }
            }

            if (Misc.Abort(update_progress, 15, "Preparing Geometry > Meshing ...")) return false;

            // IsGraded selects the graded call, which uses the refinement data above when the
            // refiner is in use. Otherwise the uniform call runs with the fixed element size from
            // the mesh settings.
            if (IsGraded)
            {
                if (!mesh.MeshGraded(HasMidSideNodes, mesh_refiner.IsUsed, ref tetgen_call_errmsg))
                {
                    errmsg = notes + Environment.NewLine + "Problem with geometry constructed for mesher.\n\n";
                    return false;
                }
            }
            else // uniform
            {
                if (!mesh.MeshUniform(HasMidSideNodes, _mesh_settings.UniformMeshElementSize, ref tetgen_call_errmsg))
                {
                    errmsg = notes + Environment.NewLine + "Problem with geometry constructed for mesher.\n\n";
                    return false;
                }
            }

            if (Misc.Abort(update_progress, 80, "Preparing Geometry > Meshing Done > Post-processing (Step 1 of 3)")) return false;

            // then return things to the mesh object here, and clear the geometry, in case we do this again.
            // Mesh data.
            _nodes.Clear();
            // Together with _nodes, every collection filled below is cleared first so that a
            // repeated Mesh call starts from empty. Most are then replaced by new instances sized
            // from the native counts.
            _elements.Clear();
            _uID_to_eID.Clear();
            _eID_to_uID.Clear();
            _face_to_eID.Clear();
            _fID_to_faces.Clear();
            _quality_name.Clear();
            _quality_range.Clear();
            _quality_measure.Clear();
            _default_quality_range.Clear();

            int num_nodes = mesh.number_nodes;
            int num_elements = mesh.number_elements;
            // Linear tets have 4 nodes and quadratic (mid-side) tets have 10. This number is the
            // stride used to split the flat element array.
            int num_nodes_per_element = !HasMidSideNodes ? 4 : 10;

            // Buffers are sized from the counts the mesher reports, and get_nodes and get_elements
            // fill them in place.
            double[] tetgen_nodes = new double[num_nodes * 3];
            int[] tetgen_elements = new int[num_elements * num_nodes_per_element];
            mesh.get_nodes(tetgen_nodes);
            mesh.get_elements(tetgen_elements);

            _nodes = new List<Geometry.Point3D>(num_nodes);
            // Nodes come back as x, y, z triples, so node k sits at entries 3k, 3k+1 and 3k+2. For
            // 2 nodes the loop reads entries 0 to 5.
            for (int i = 0; i < num_nodes * 3; i += 3)
            {
                _nodes.Add(new Geometry.Point3D(tetgen_nodes[i], tetgen_nodes[i + 1], tetgen_nodes[i + 2]));
            }

            _elements = new List<List<int>>(num_elements);
            // Each element occupies num_nodes_per_element consecutive entries, so with 10-node
            // tets element 2 starts at entry 20. The first four entries are always the corner
            // nodes.
            for (int i = 0; i < num_elements*num_nodes_per_element; i += num_nodes_per_element)
            {
                List<int> el = new List<int>(HasMidSideNodes ? 4 : 10);
                el.Add(tetgen_elements[i]);
                el.Add(tetgen_elements[i + 1]);
                el.Add(tetgen_elements[i + 2]);
                el.Add(tetgen_elements[i + 3]);
                if (HasMidSideNodes)
                {
                    // The six extra nodes are not taken in the mesher's order. Each one is matched
                    // to the edge it lies on by testing whether the corner-to-node and
                    // node-to-corner segments are collinear.
                    Geometry.Point3D pt0 = _nodes[el[0]];
                    Geometry.Point3D pt1 = _nodes[el[1]];
                    Geometry.Point3D pt2 = _nodes[el[2]];
                    Geometry.Point3D pt3 = _nodes[el[3]];
                    // Each slot starts at -1 and stays -1 if no extra node lies on that edge. A
                    // node that passes several tests fills each matching slot, and a later node
                    // overwrites an earlier one.
                    int _01 = -1, _12 = -1, _20 = -1, _03 = -1, _13 = -1, _23 = -1;
                    for (int j = 4; j < 10; j++)
                    {
                        Geometry.Point3D ptj = _nodes[tetgen_elements[i + j]];
                        if (Geometry.Segment3D.AreCollinear(new Geometry.Segment3D(pt0, ptj), new Geometry.Segment3D(ptj, pt1)))
                        {
                            _01 = tetgen_elements[i + j];
                        }
                        if (Geometry.Segment3D.AreCollinear(new Geometry.Segment3D(pt1, ptj), new Geometry.Segment3D(ptj, pt2)))
                        {
                            _12 = tetgen_elements[i + j];
                        }
                        if (Geometry.Segment3D.AreCollinear(new Geometry.Segment3D(pt2, ptj), new Geometry.Segment3D(ptj, pt0)))
                        {
                            _20 = tetgen_elements[i + j];
                        }
                        if (Geometry.Segment3D.AreCollinear(new Geometry.Segment3D(pt0, ptj), new Geometry.Segment3D(ptj, pt3)))
                        {
                            _03 = tetgen_elements[i + j];
                        }
                        if (Geometry.Segment3D.AreCollinear(new Geometry.Segment3D(pt1, ptj), new Geometry.Segment3D(ptj, pt3)))
                        {
                            _13 = tetgen_elements[i + j];
                        }
                        if (Geometry.Segment3D.AreCollinear(new Geometry.Segment3D(pt2, ptj), new Geometry.Segment3D(ptj, pt3)))
                        {
                            _23 = tetgen_elements[i + j];
                        }
                    }
                    // Appended in the fixed order 01, 12, 20, 03, 13, 23. Entries 4 to 9 of each
                    // element list therefore hold the edge mid-nodes in that order, whatever order
                    // the mesher used.
                    el.AddRange(new List<int>() { _01, _12, _20, _03, _13, _23 });
                }
                _elements.Add(el);
            }

            // Ownership is rebuilt per mesh domain. Each domain the mesher reports goes to the
            // first instanced volume that contains it.
            _eID_to_uID = new Dictionary<int, string>(_elements.Count);
            _uID_to_eID = new Dictionary<string, HashSet<int>>(volumes.Count);

            int num_domains = mesh.number_domains;
            for (int d = 0; d < num_domains; d++)
            {
                int num_es = mesh.get_number_elements_in_domain(d);
                // Empty domains are skipped, so domain.First() below always has an element.
                if (num_es <= 0) continue;

                int[] domain = new int[num_es];
                mesh.get_elements_in_domain(d, domain);

                // any point + displacement?
                var es = _elements[domain.First()];
                var ps = Nodes;
                // Only the centroid of the domain's first element is tested, averaged from its
                // four corner nodes, and the whole domain follows that one point. For example,
                // corners (0,0,0), (4,0,0), (0,4,0) and (0,0,4) give the centroid (1,1,1).
                Geometry.Point3D pt = (ps[es[0]] + ps[es[1]] + ps[es[2]] + ps[es[3]]) / 4;
                bool foundit = false;

                // Volumes are tried in getInstancedVolumes order and the first one containing the
                // centroid wins. If none contains it, the domain's elements stay unowned here.
                // checkElementAssignments picks them up later only if they lie in a volume that
                // received no elements at all.
                foreach (var v in getInstancedVolumes())
                {
                    if (v.IsPointInside(pt))
                    {
                        // this domain is in this volume.
                        GeometryNode vGN = v.EntityData as GeometryNode;
                        // Several domains can fall in the same volume, so an existing set is
                        // extended rather than replaced.
                        if (_uID_to_eID.ContainsKey(vGN.UID)) foreach (int i in domain) _uID_to_eID[vGN.UID].Add(i);
                        else _uID_to_eID.Add(vGN.UID, new HashSet<int>(domain.ToList()));

                        // Dictionary.Add throws if an element already has an owner, so this step
                        // relies on domains not sharing elements.
                        foreach (int i in domain) _eID_to_uID.Add(i, vGN.UID);

                        foundit = true;
                        break;
                    }
                }
            }

            // Each boundary face record holds nf ints: the corner node ids (plus mid-side ids for
            // quadratic meshes), then a face marker, then two adjacent element ids. For a linear
            // mesh that is 3 + 3 = 6 ints, so face b's marker is at 6b+3 and its elements are at
            // 6b+4 and 6b+5. A quadratic mesh uses 9 ints per face.
            int num_bdy_faces = mesh.number_bdy_faces;
            int num_corners_per_face = !HasMidSideNodes ? 3 : 6;
            int nf = num_corners_per_face + 3;
            int[] btri = new int[num_bdy_faces * nf];
            mesh.get_bdy_faces(btri);

            _fID_to_faces = new Dictionary<(string, int), List<List<int>>>(num_bdy_faces);
            // The keys are node-id lists, so the dictionary compares them with
            // Mesher3D.IntOrderEqualityComparer rather than List reference equality.
            _face_to_eID = new Dictionary<List<int>, List<int>>(num_bdy_faces, new Mesher3D.IntOrderEqualityComparer());
            for (int b = 0; b < num_bdy_faces; b++)
            {
                // get corners for later remapping
                List<int> vl = new List<int>(num_corners_per_face);
                for (int c = 0; c < num_corners_per_face; c++)
                {
                    vl.Add(btri[b * nf + c]);
                }

                // Entries 3 to 5 are rewritten to match the edges corner0-corner1, corner1-corner2
                // and corner2-corner0, using the same collinearity test as for elements. An edge
                // with no matching node is written as -1.
                if (HasMidSideNodes == true)
                {
                    // hack to remap m-s coords to tetgen point ids...
                    Geometry.Point3D pt1 = _nodes[vl[0]];
                    Geometry.Point3D pt2 = _nodes[vl[1]];
                    Geometry.Point3D pt3 = _nodes[vl[2]];

                    int m1 = -1;
                    int m2 = -1;
                    int m3 = -1;

                    for (int c = 3; c < vl.Count; c++)
                    {
                        Geometry.Point3D ptc = _nodes[vl[c]];
                        if (Geometry.Segment3D.AreCollinear(new Geometry.Segment3D(pt1, ptc), new Geometry.Segment3D(ptc, pt2)))
                        {
                            m1 = vl[c];
                        }
                        if (Geometry.Segment3D.AreCollinear(new Geometry.Segment3D(pt2, ptc), new Geometry.Segment3D(ptc, pt3)))
                        {
                            m2 = vl[c];
                        }
                        if (Geometry.Segment3D.AreCollinear(new Geometry.Segment3D(pt3, ptc), new Geometry.Segment3D(ptc, pt1)))
                        {
                            m3 = vl[c];
                        }
                    }

                    vl[3] = m1;
                    vl[4] = m2;
                    vl[5] = m3;
                }

                // elements get two ids here.
                int eid_one = btri[b * nf + num_corners_per_face + 1];
                int eid_two = btri[b * nf + num_corners_per_face + 2];

                List<int> eids = new List<int>() { eid_one };
                if (eid_two >= 0)
                {
                    eids.Add(eid_two);
                }
                // Add throws if the same node list appears twice under the comparer.
                _face_to_eID.Add(vl, eids);

                // Tags are recorded only when the merged geometry carried them. The face marker
                // indexes tID_fID, and each of its (string, int) tags collects this face. For
                // example, marker 2 with tags {("A",1), ("B",3)} adds vl under both keys. The same
                // vl object is also the key in _face_to_eID.
                if (tID_fID.Any())
                {
                    int id = btri[b * nf + num_corners_per_face];
                    if (tID_fID.ContainsKey(id))
                    {
                        foreach ((string,int) t in tID_fID[id])
                        {
                            if (_fID_to_faces.ContainsKey(t)) _fID_to_faces[t].Add(vl);
                            else _fID_to_faces.Add(t, new List<List<int>>() {vl});
                        }
                    }
                }     
            }

            // Measures arrive as names, a per-measure minimum and maximum, and a rectangular array
            // indexed [element, measure]. For example, 1000 elements and 5 measures give 5000
            // values.
            int num_quality_measures = mesh.number_quality_measures;
            string[] quality_names = new string[num_quality_measures];
            double[] quality_mins = new double[num_quality_measures];
            double[] quality_maxs = new double[num_quality_measures];
            double[,] quality_vals = new double[num_elements, num_quality_measures];
            mesh.get_quality_measures(quality_names, quality_mins, quality_maxs, quality_vals);

            _quality_name = new List<string>(num_quality_measures);
            _quality_range = new List<Tuple<double, double>>(num_quality_measures);
            _quality_measure = new List<List<double>>(num_elements);
            _default_quality_range = new List<Tuple<double, double>>();

            // _quality_range keeps the mesher's min and max for each measure, in the same order as
            // _quality_name.
            for (int q = 0; q < num_quality_measures; q++) 
            { 
                _quality_name.Add(quality_names[q]);
                _quality_range.Add(new Tuple<double, double>(quality_mins[q], quality_maxs[q]));
            }
            for (int i = 0; i < num_elements; i++)
            {
                List<double> quals_i = new List<double>(num_quality_measures);
                for (int q = 0; q < num_quality_measures; q++) quals_i.Add(quality_vals[i, q]);
                _quality_measure.Add(quals_i);
            }

            // SetQualityDefaults reads entries 0 and 3 of _quality_range, so it must run after the
            // ranges are filled.
            SetQualityDefaults();

            errmsg = "";

            return true;
        }

        /// <summary>
        /// Public entry point. DoMesh fills the mesh, checkElementAssignments corrects volume
        /// ownership, and PostMesh completes it. Progress is reported at -1, 90 and 100 after
        /// DoMesh's own checkpoints, and a false from any step or from Misc.Abort stops the
        /// sequence.
        /// </summary>
        [Obsolete("TetGenMesher is deprecated, please use CM2IGLMesher instead.")]
        public override bool Mesh(out string errmsg, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            Misc.UpdateProgressCallBack update_progress = GeomProcArgs.ProgressUpdateCallBack(bw);

            if (!DoMesh(out errmsg, gpa, bw))
            {
                return false;
            }

            if (Misc.Abort(update_progress, -1, "Preparing Geometry > Meshing Done > Post-processing (Step 2 of 3)")) return false;

            // Try to check and correct as needed (scales poorly w # elements)
            checkElementAssignments();
            
            if (Misc.Abort(update_progress, 90, "Preparing Geometry > Meshing Done > Post-processing (Step 3 of 3)")) return false;

            if (!PostMesh(out errmsg, bw))
            {
                return false;
            }

            if (Misc.Abort(update_progress, 100, "Preparing Geometry > Meshing Done > Post-processing Complete.")) return false;

            errmsg = "";
            return true;
        }

        /// <summary>
        /// Gives elements to instanced volumes that own none after DoMesh, by testing element
        /// centroids against each such volume. Elements found inside a volume are moved there from
        /// any previous owner. When volumes handled here overlap, the one later in the list keeps
        /// the shared elements.
        /// </summary>
        protected void checkElementAssignments()
        {
            var vols = new List<Eyeshot.Mesh>();
            foreach (var v in getInstancedVolumes())
            {
                GeometryNode vGN = v.EntityData as GeometryNode;
                if (!_uID_to_eID.ContainsKey(vGN.UID))
                {
                    vols.Add(v);
                    // A missing bounding box would leave nothing to build the Rectangle query
                    // below. UpdateBoundingBox is tried, and any exception is swallowed, leaving
                    // the box as it was.
                    if (v.BoxMin == null || v.BoxMax == null)
                    {
                        try
                        {
                            v.UpdateBoundingBox(null);
                        } 
                        catch (Exception e)
                        {
                            string ee = $"Trying to update bounding box? Call regen instead? {e.Message}";
                        }
                    }
                }
            }

            if (vols.Any())
            {
                // construct_element_lookup prepares ElementsQ, the spatial index queried by box
                // below. It is built only when some volume needs it.
                construct_element_lookup();

                IReadOnlyList<Geometry.Point3D> pts = Nodes;
                foreach (var vol in vols)
                {
                    GeometryNode vGN = vol.EntityData as GeometryNode;

                    // There was reason to doubt suc a Rectangle could be made.
                    Geometry.Point3D volMin = vol.BoxMin;
                    Geometry.Point3D volMax = vol.BoxMax;
                    // The arguments go in as min X, min Y, max X, max Y, then min Z, max Z,
                    // following this Rectangle constructor's order.
                    Rectangle rect = new Rectangle(volMin.X, volMin.Y, volMax.X, volMax.Y, volMin.Z, volMax.Z);

                    // The box query only narrows the candidates. The inside test on each centroid
                    // decides membership.
                    List<int> possibleElemsInVol = ElementsQ.Intersects(rect);
                    ConcurrentBag<int> e_in_vol = new ConcurrentBag<int>();
                    // Centroid tests run in parallel and only read shared data. Results go into a
                    // ConcurrentBag, whose order is undefined, and the dictionaries are updated
                    // afterwards on this thread.
                    Parallel.ForEach(possibleElemsInVol, eID =>
                    {
                        IReadOnlyList<int> es = _elements[eID];
                        // Only the four corner nodes are averaged, so linear and quadratic
                        // elements get the same centroid.
                        Geometry.Point3D cen = (pts[es[0]] + pts[es[1]] + pts[es[2]] + pts[es[3]]) / 4;
                        if (vol.IsPointInside(cen))
                            e_in_vol.Add(eID);
                    });

                    // Elements are first removed from their previous owner's set, so that
                    // afterwards each element belongs to one UID in both maps.
                    foreach (var eI in e_in_vol)
                    {
                        if (_eID_to_uID.ContainsKey(eI))
                        {
                            string oldUID = _eID_to_uID[eI];
                            if (_uID_to_eID.ContainsKey(oldUID)) _uID_to_eID[oldUID].Remove(eI);
                        }
                    }
                    if (_uID_to_eID.ContainsKey(vGN.UID))
                    {
                        foreach (var i in e_in_vol) _uID_to_eID[vGN.UID].Add(i);
                    }
                    else _uID_to_eID.Add(vGN.UID, new HashSet<int>(e_in_vol));
                    
                    foreach (var i in e_in_vol)
                    {
                        if (_eID_to_uID.ContainsKey(i)) _eID_to_uID[i] = vGN.UID;
                        else _eID_to_uID.Add(i, vGN.UID);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the merged surface, numbers its distinct face-tag sets, and meshes it once with
        /// uniform linear tets. It then returns that tet mesh's boundary as the new surface, with
        /// one marker per facet. The surface DoMesh receives is therefore made of the preliminary
        /// mesh's boundary triangles, not the merged triangles.
        /// </summary>
        private bool setupGeometry(Eyeshot.Mesh connected_geometry,
           out List<Geometry.Point3D> pts,
           out List<List<int>> facets,
           out int[] tID,
           out Dictionary<int, SortedSet<(string, int)>> tID_fID,
           out string errmsg)
        {
            errmsg = "";

            pts = new List<Geometry.Point3D>(connected_geometry.Vertices.Count());
            facets = new List<List<int>>(connected_geometry.Triangles.Count());
            // Each vertex is stored through Clone(), and each triangle as a three-index list in
            // V1, V2, V3 order.
            foreach (var p in connected_geometry.Vertices) pts.Add(p.Clone() as Geometry.Point3D);
            foreach (var t in connected_geometry.Triangles) facets.Add(new List<int>() { t.V1, t.V2, t.V3 });

            tID = new int[0];
            tID_fID = new Dictionary<int, SortedSet<(string, int)>>();
            // Face tags are used only when EntityData holds one sorted (string, int) set per
            // triangle. Otherwise tID and tID_fID both stay empty.
            if (connected_geometry.EntityData is List<SortedSet<(string, int)>> tID_fID_orig)
            {
                tID_fID = new Dictionary<int, SortedSet<(string, int)>>(tID_fID_orig.Count);
                // IDEqualityComparer lets equal sets share one key, so triangles with the same
                // tags get the same marker. Markers start at 1 in order of first appearance: sets
                // A, B, A give A as 1, B as 2, and tID = [1, 2, 1].
                Dictionary<SortedSet<(string, int)>, int> fIDs = new Dictionary<SortedSet<(string, int)>, int>(tID_fID_orig.Count, new IDEqualityComparer());
                for (int i = 0; i < tID_fID_orig.Count; i++)
                {
                    if (!fIDs.ContainsKey(tID_fID_orig[i]))
                    {
                        int id = fIDs.Count + 1;
                        fIDs.Add(tID_fID_orig[i], id);
                        tID_fID.Add(id, tID_fID_orig[i]);
                    }
                }

                int j = 0;
                // tID gets one marker per triangle and relies on EntityData listing the sets in
                // triangle order.
                tID = new int[connected_geometry.Triangles.Count()];
                foreach (SortedSet<(string, int)> tels in tID_fID_orig)
                {
                    tID[j] = fIDs[tels];
                    j++;
                }
            }

            double[] pts_array = pts.SelectMany(p => p.ToArray()).ToArray();
            int[] tris_array = facets.SelectMany(p => p).ToArray();

            // A separate VolumeMesh instance, used here only to regenerate the surface.
            Mesh3DInterop.VolumeMesh mesh = new Mesh3DInterop.VolumeMesh(0);
            if (!mesh.set_geometry(pts_array, pts.Count, tris_array, facets.Count, tID, tID.Length, out string tetgen_call_errmsg))
            {
                errmsg = "Problem passing geometry to mesher: " + tetgen_call_errmsg;
                return false;
            }

            // The target edge length scales the estimated optimal element size by the fixed factor
            // 2.64575, so an opt_element_size of 2.0 gives 5.2915. This mesh is always linear
            // (false is passed), whatever HasMidSideNodes says.
            Mesher3D.EstimateElementSize(_geometry_nodes, out double meanEdgeLength, out double deviation, out double opt_element_size);
            double net_edgelength = 2.64575 * opt_element_size;
            if (!mesh.MeshUniform(false, net_edgelength, ref tetgen_call_errmsg))
            {
                // On failure the mesher's message is appended to errmsg on a new line.
                errmsg = (errmsg = errmsg + "\n" + tetgen_call_errmsg);
                return false;
            }

            pts = new List<Geometry.Point3D>();
            facets = new List<List<int>>();
            List<int> tIDs = new List<int>();
            int pt_cnt = mesh.number_nodes;
            double[] tetgen_nodes = new double[pt_cnt * 3];
            mesh.get_nodes(tetgen_nodes);
            pts = new List<Geometry.Point3D>(pt_cnt);
            for (int i = 0; i < pt_cnt * 3; i += 3)
            {
                pts.Add(new Geometry.Point3D(tetgen_nodes[i], tetgen_nodes[i + 1], tetgen_nodes[i + 2]));
            }

            // Boundary records follow the layout used in DoMesh: corners, marker, then two element
            // ids. Only the corners and the marker are kept here.
            int bdy_cnt = mesh.number_bdy_faces;
            int corners_per_face = NumCornersPerFace;
            int nf = corners_per_face + 3;
            int[] btri = new int[bdy_cnt * nf];
            mesh.get_bdy_faces(btri);

            facets = new List<List<int>>(bdy_cnt);
            tIDs = new List<int>(bdy_cnt);
            for (int f = 0; f < bdy_cnt; f++)
            {
                // get corners for later remapping
                List<int> vl = new List<int>(corners_per_face);
                for (int c = 0; c < corners_per_face; c++)
                {
                    vl.Add(btri[f * nf + c]);
                }

                // no elements line up with boundary...
                int id = btri[f * nf + corners_per_face];
                if (!tID_fID.ContainsKey(id))
                {
                    errmsg = "Unexpected error: face IDs are not consistent!";
                }

                // Each boundary face's marker goes into tIDs unchanged, in face order.
                facets.Add(vl);
                tIDs.Add(id);
            }

            // compactMesh turns the boundary faces and the tet nodes into the vertices and
            // triangles that become the returned pts and facets.
            compactMesh(facets, pts, out IList<Geometry.Point3D> vertices, out IList<Geometry.IndexTriangle> triangles);

            pts = new List<Geometry.Point3D>(vertices.Count());
            facets = new List<List<int>>(triangles.Count());
            tID = new int[triangles.Count];
            foreach (var p in vertices) pts.Add(p.Clone() as Geometry.Point3D);
            foreach (var t in triangles) facets.Add(new List<int>() { t.V1, t.V2, t.V3 });
            // tID takes the markers gathered from the boundary faces, in face order, so it lines
            // up with facets as long as compactMesh keeps face order.
            tID = tIDs.ToArray();

            return true;
        }

        /// <summary>
        /// Adds five default display ranges, in the order of the measures. It needs at least four
        /// entries in _quality_range. The first and fourth upper bounds are one above the measured
        /// maximum: a measured maximum of 12.5 in entry 0 gives the default range 30 to 13.5.
        /// </summary>
        protected override void SetQualityDefaults()
        {
            _default_quality_range.Add(new Tuple<double, double>(30, _quality_range[0].Item2 + 1)); // Radius Edge Ratio
            _default_quality_range.Add(new Tuple<double, double>(0, 2)); // Face to Face Dihedral angle
            _default_quality_range.Add(new Tuple<double, double>(175, 180)); // Max dihedral angle
            _default_quality_range.Add(new Tuple<double, double>(30, _quality_range[3].Item2 + 1)); // Min dihedral angle
            _default_quality_range.Add(new Tuple<double, double>(0, 0)); // Min sine of dihedral angle
        }

        /// <summary>
        /// Static callback that decides whether one candidate tetrahedron meets the refinement
        /// size. It returns 0 when the element is acceptable or the refiner is unused, and 1 when
        /// the element should be refined or could not be evaluated. The input has 13
        /// comma-separated fields, and any other field count returns 0.
        /// </summary>
        public static int RefineMeshCriteria(string s)
        {
            if (mesh_refiner == null || !mesh_refiner.IsUsed) return 0;

            char[] seps = { ',' };
            string[] ss = s.Split(seps);
            if (ss.Count() != 13) return 0; // this item is not filled out in a regular refinement section.

            // Fields 0-2, 3-5, 6-8 and 9-11 are the four corners. Field 12 is the box index that
            // GetRefinementBoundingBoxes assigned.
            Geometry.Point3D p0 = new Geometry.Point3D(Convert.ToDouble(ss[0]), Convert.ToDouble(ss[1]), Convert.ToDouble(ss[2]));
            Geometry.Point3D p1 = new Geometry.Point3D(Convert.ToDouble(ss[3]), Convert.ToDouble(ss[4]), Convert.ToDouble(ss[5]));
            Geometry.Point3D p2 = new Geometry.Point3D(Convert.ToDouble(ss[6]), Convert.ToDouble(ss[7]), Convert.ToDouble(ss[8]));
            Geometry.Point3D p3 = new Geometry.Point3D(Convert.ToDouble(ss[9]), Convert.ToDouble(ss[10]), Convert.ToDouble(ss[11]));
            int rID = Convert.ToInt32(ss[12]);

            // The tetrahedron is turned into a mesh and regenerated so that its bounding box
            // exists. The tolerance is one millionth of the box diagonal, for example 0.00001 for
            // a diagonal of 10.
            tetrahedron t = new tetrahedron(p0, p1, p2, p3);
            var vol = t.getMesh();
            vol.Regen(0);
            double tol = 0.000001 * vol.BoxSize.Diagonal;

            if (Geometer.IsCoplanar(new List<Geometry.Point3D>() { p0, p1, p2, p3 }, tol))
            {
                // Can't create a planar tet, some facets simply don't contain that 4th corner.
                return 1; // try again.
            }

            Geometry.Size3D boxsize = new Geometry.Size3D(vol.BoxMin, vol.BoxMax);
            Geometry.Point3D cen = (p0 + p1 + p2 + p3) / 4;

            // The list follows the layout Do reads: the element size as its box diagonal, the
            // element mesh, its centroid, then the box index.
            List<object> p = new List<object>();
            p.Add(boxsize.Diagonal);
            p.Add(vol);
            p.Add(cen);
            p.Add(rID);

            bool? done = false;
            try
            {
                done = mesh_refiner.Do(p);
            }
            catch (Exception e)
            {
                string er = e.Message;
                return 1; // if there is an exception, try again.
            }            
                        
            // Do returns false when the element is too large for the refinement solid, which maps
            // to 1. An exception inside Do also counts as needing refinement.
            return (done == false) ? 1 : 0;
        }

        /// <summary>
        /// Holds the refinement volumes built from refinement nodes and answers size queries
        /// against them. The constructor sorts the nodes and builds their solids in initialize.
        /// GetRefinementBoundingBoxes numbers the solids and sends their boxes to the mesher. Do
        /// maps a box index back to its node and solid and compares an element's size with that
        /// node's target.
        /// </summary>
        private class TetMeshRefiner
        {
            /// <summary>
            /// Maps a node UID to its container index in _geometry. A UID appears only for nodes
            /// whose volumes were built.
            /// </summary>
            private Dictionary<string, int> _nodeToGeometry = new Dictionary<string, int>();
            /// <summary>
            /// One list of solids per stored node. Containers are appended in node order, so the
            /// indices match the values in _nodeToGeometry.
            /// </summary>
            private List<List<Eyeshot.Solid>> _geometry = new List<List<Eyeshot.Solid>>();
            /// <summary>
            /// One overall box per container, kept in the same order as _geometry.
            /// </summary>
            private List<Tuple<Geometry.Point3D, Geometry.Point3D>> _geometryBoundingBox = new List<Tuple<Geometry.Point3D, Geometry.Point3D>>();

            /// <summary>
            /// Maps the box index sent to the mesher back to node, container index and
            /// sub-volume index; it is rebuilt on each call to GetRefinementBoundingBoxes.
            /// </summary>
            private Dictionary<int, Tuple<MeshRefinementNode, int, int>> _geometryIdxToGeometry = new Dictionary<int, Tuple<MeshRefinementNode, int, int>>();

            /// <summary>
            /// True only with non-uniform gradation and at least one refinement node. When it is
            /// false, Do accepts every element and initialize builds nothing.
            /// </summary>
            public bool IsUsed { get; protected set; }

            public MeshSettings settings { get; protected set; }
            private List<MeshRefinementNode> _nodes;

            /// <summary>
            /// Copies the node list before sorting it by ascending absolute element size, so the
            /// caller's list order is untouched. With this order the smallest target sizes get the
            /// lowest box indices. A null list stays null.
            /// </summary>
            public TetMeshRefiner(MeshSettings s, List<MeshRefinementNode> g)
            {
                // it is possible to have a mesh settings with no refinement nodes.
                settings = s;
                _nodes = g != null ? g.ToList() : null;
                _nodes?.Sort((x, y) => x.RefinementSettings.AbsoluteElementSize.CompareTo(y.RefinementSettings.AbsoluteElementSize));

                IsUsed = settings.MeshGradation != MeshSettings.Gradation.UNIFORM && g != null && g.Any() ? true : false;
                initialize();
            }

            // called back from tetgen... to refine the mesh.
            // List<object> param = { defaultElementSize, MeshOfCurrentElement, CenterOfElement, GeometryIndex };
            public bool? Do(List<object> parameters)
            {
                // Missing or unknown box indices, out-of-range container or solid indices,
                // non-positive target sizes and null solids all return true. When the element's
                // box overlaps the solid, and either its centroid lies inside or the solid
                // intersects the element, the result is false if the element size is at least
                // twice the node's target.
                if(!IsUsed || _nodes == null)
                {
                    return true;
                }

                // Casting with as double? and as int? gives null instead of throwing when an entry
                // holds another boxed type. A null index then returns true just below.
                double? defaultElementSize = parameters[0] as double?;
                var mOfElem = parameters[1] as Eyeshot.Mesh;
                var cOfElem = parameters[2] as Geometry.Point3D;
                int? gIdx = parameters[3] as int?;

                bool? outcome = true;

                if (!gIdx.HasValue) return outcome;
                if (!_geometryIdxToGeometry.ContainsKey(gIdx.Value)) return outcome;

                MeshRefinementNode entityNode = _geometryIdxToGeometry[gIdx.Value].Item1;
                string entityUID = entityNode.UID;
                int containerIdx = _geometryIdxToGeometry[gIdx.Value].Item2;
                int subgeometryIdx = _geometryIdxToGeometry[gIdx.Value].Item3;

                // Container indices come from the node's position in the geometry list, so the
                // target size is read from the node stored with the box rather than by index.
                if (!_nodeToGeometry.ContainsKey(entityUID) || containerIdx < 0 || _geometry.Count <= containerIdx || subgeometryIdx < 0 || _geometry[containerIdx].Count <= subgeometryIdx) return outcome;

                double elementSizeInRefinementBox = entityNode.RefinementSettings.AbsoluteElementSize;
                if (elementSizeInRefinementBox <= 0) return outcome;

                elementSizeInRefinementBox *= 2; //it seems passing 1 is too harsh.

                var vol = _geometry[containerIdx][subgeometryIdx];
                if (vol == null) return outcome;

                var volMin = vol.BoxMin;
                var volMax = vol.BoxMax;

                // The box overlap is a cheap filter, and the more costly tests run only when it
                // passes.
                bool overlap = Geometry.Utility.DoOverlap(volMin, volMax, mOfElem.BoxMin, mOfElem.BoxMax);
                if (overlap && vol.IsPointInside(cOfElem))
                {
                    // For example, a target of 0.5 becomes 1.0, so an element with a diagonal of
                    // 0.9 passes and one with 1.2 fails.
                    outcome &= defaultElementSize < elementSizeInRefinementBox;
                }
                else if (overlap)
                {
                    // When the centroid is outside, the element is converted to a solid and
                    // intersected with the refinement solid. If the intersection throws,
                    // rintersect stays null and the element passes.
                    double tol = Geometer.getTolerance(mOfElem);
                    var mOfElem_vol = EntityOperators.MeshUtility.ConvertFromMesh(mOfElem);
                    mOfElem_vol.Regen(tol);
                    Eyeshot.Solid[] rintersect = null;
                    try
                    {
                        rintersect = Eyeshot.Solid.Intersection(vol, mOfElem_vol, 0.0);
                    }
                    catch (Exception e)
                    {
                        string errmsg = e.Message;                        
                    }
                    if (rintersect != null && rintersect.Any()) outcome &= defaultElementSize < elementSizeInRefinementBox;
                }
                return outcome;
            }

            /// <summary>
            /// Numbers every non-null stored solid in node order, appends its box as six doubles,
            /// and returns the count. For example, a node with two solids followed by a node with
            /// one yields indices 0, 1, 2 and 18 doubles. The map is cleared first so indices from
            /// an earlier call cannot remain.
            /// </summary>
            public int GetRefinementBoundingBoxes(out List<double> pts)
            {
                int num_boxes = 0;

                pts = new List<double>();

                _geometryIdxToGeometry.Clear();

                if (_nodes == null) return num_boxes;

                foreach (var n in _nodes)
                {
                    if(_nodeToGeometry.ContainsKey(n.UID))
                    {
                        int gIdx = _nodeToGeometry[n.UID];
                        for (int i = 0; i < _geometry[gIdx].Count; i++)
                        {
                            Eyeshot.Solid s = _geometry[gIdx][i];

                            if (s == null) continue;

                            _geometryIdxToGeometry[num_boxes] = new Tuple<MeshRefinementNode, int, int>(n, gIdx, i);

                            pts.AddRange(s.BoxMin.ToArray());
                            pts.AddRange(s.BoxMax.ToArray());
                            num_boxes++;
                        }
                    }
                }
                return num_boxes;
            }

            /// <summary>
            /// Collects extra seed points around entity e as flat x, y, z triples. These are the
            /// vertices of its convex hull scaled by 1.5, plus points from a planar Delaunay
            /// triangulation of each flat hull face that lie inside a thin slab around that face.
            /// It returns false for types other than Solid, Mesh and Brep, or when the hull step
            /// throws; faces that fail on their own are skipped.
            /// </summary>
            public bool GetAuxiliaryPts(Eyeshot.Entity e, out List<double> pts)
            {
                pts = new List<double>();

                if (!(e is Eyeshot.Solid) && !(e is Eyeshot.Mesh) && !(e is Eyeshot.Brep)) return false;

                // One tolerance of 0.001 drives the tessellation and regeneration in this method.
                double tol = 0.001;

                Eyeshot.Mesh eM = e is Eyeshot.Solid ? (e as Eyeshot.Solid).ConvertToMesh(true) :
                                  e is Eyeshot.Brep ? (e as Eyeshot.Brep).ConvertToMesh(tol, tol, Eyeshot.Mesh.natureType.Smooth, true) :
                                  e as Eyeshot.Mesh;
                eM.Regen(tol);

                Eyeshot.Mesh convexHull = null;
                try
                {
                    convexHull = Geometry.UtilityEx.ConvexHull(eM.Vertices, 0, true, true);
                    convexHull.Weld();
                    convexHull.Regen(tol);

                    Geometry.AreaProperties apr = new Geometry.AreaProperties(convexHull.Vertices, convexHull.Triangles);
                    // Scaling by 1.5 about the hull's area centroid pushes the hull outward: a
                    // vertex 2 units from the centroid ends up 3 units away.
                    convexHull.Scale(apr.Centroid, 1.5);
                }
                catch (Exception)
                {
                    return false;
                }

                if (convexHull == null) return false;

                foreach (Geometry.Point3D p in convexHull.Vertices) pts.AddRange(p.ToArray());

                // Hull triangles are grouped into faces with tolerance 0.1. Each group becomes a
                // temporary mesh whose boundary curves are checked.
                List<List<Geometry.IndexTriangle>> itrisL = Mesher3D.GetFacesAsIndices(convexHull, 0.1);

                // pad is one tenth of the hull's box diagonal. It is passed only to the
                // triangulator and does not affect the slab.
                double pad = convexHull.BoxSize.Diagonal/10.0;
                foreach (var itris in itrisL)
                {
                    var icurves = Geometer.getBoundingCurves(new Eyeshot.Mesh(convexHull.Vertices, itris));
                    // Only faces bounded by exactly one linear path are used. Faces with several
                    // boundaries or curved bounds are skipped.
                    if (icurves.Count == 1 && icurves.First() is Eyeshot.LinearPath)
                    {
                        Eyeshot.LinearPath e_lp = icurves.First() as Eyeshot.LinearPath;

                        Geometry.Point3D[] points_2generate = null;
                        Geometry.IndexTriangle[] triangles_2generate = null;

                        try
                        {
                            Geometry.AreaProperties apr = new Geometry.AreaProperties(e_lp.Vertices);
                            if (apr.Area < 0.000001) continue; // can't make a region out of it, it is too small.

                            DelaunayPlanar d_triangulator = new DelaunayPlanar(e_lp.Vertices, null);
                            d_triangulator.Triangulate(pad, out points_2generate, out triangles_2generate);
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        try
                        {
                            // Boundary vertices are projected onto a best-fit plane, so the region
                            // is planar even when the hull face is slightly warped.
                            Geometry.Plane pln_2fit = Geometry.Utility.FitPlane(e_lp.Vertices.ToList());
                            Geometry.Point3D[] coplanar = new Geometry.Point3D[e_lp.Vertices.Length];
                            for(int i=0; i < e_lp.Vertices.Length; i++)
                            {
                                coplanar[i] = pln_2fit.PointAt(pln_2fit.Project(e_lp.Vertices[i]));
                            }
                            e_lp = new Eyeshot.LinearPath(coplanar);

                            Eyeshot.Region r = new Eyeshot.Region(e_lp);
                            r.Regen(tol);

                            // d is 1% of the region's box diagonal. The region is offset by -d,
                            // extruded 2d along its normal and moved back by d, giving a slab of
                            // thickness 2d centred on the face. For a diagonal of 50, d is 0.5.
                            double d = 0.01 * r.BoxSize.Diagonal;
                            Eyeshot.Region r_padded = new Eyeshot.Region(r.Offset(-d, tol));
                            r_padded.Regen(tol);

                            Geometry.Vector3D v =
                            new Geometry.Vector3D(r_padded.Plane.Equation.X, r_padded.Plane.Equation.Y, r_padded.Plane.Equation.Z);
                            v.Normalize();

                            Eyeshot.Solid s = r_padded.ExtrudeAsSolid(d * 2 * v, tol);
                            s.Translate(-d * v);
                            s.Regen(tol);

                            // Only triangulation points inside the slab are kept, so generated
                            // points outside the face outline are dropped.
                            foreach (Geometry.Point3D p in points_2generate)
                            {
                                if(s.IsPointInside(p)) pts.AddRange(p.ToArray());
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Builds refinement solids for each node according to its distribution type and
            /// records them in the three lists with matching indices. Nodes whose solids cannot be
            /// built never enter _nodeToGeometry and so never receive box indices. It always
            /// returns true.
            /// </summary>
            private bool initialize()
            {
                if (!IsUsed || _nodes == null || !_nodes.Any()) return true;

                foreach (var n in _nodes)
                {
                    switch (n.RefinementSettings.Distribution)
                    {
                        // The UNIFORM distribution handles only Solid entities. The stored
                        // container is a single clone of the entity itself.
                        case MeshRefinementSettings.DistributionType.UNIFORM:
                        {
                            // get the (convex?) volume/hull from the geometry...
                            // (just the bounding box for starters)
                            if (n.CleanEntity is Eyeshot.Solid)
                            {
                                Eyeshot.Solid s1 = (n.CleanEntity as Eyeshot.Solid).Clone() as Eyeshot.Solid;

                                // Watch for problems here related to attempting a 3D conhull.
                                Eyeshot.Mesh s1m = null;
                                // A convex hull of the tessellated solid is attempted and scaled
                                // by 1.1. If any step throws, break leaves the switch and the node
                                // is not stored.
                                try
                                {
                                    double tol = Geometer.getTolerance(s1);
                                    Eyeshot.Mesh vm_clean = (n.CleanEntity as Eyeshot.Solid).ConvertToMesh(true);
                                    vm_clean.UpdateBoundingBox(null);

                                    s1m = Geometry.UtilityEx.ConvexHull(vm_clean.Vertices, 0, true, true);
                                    s1m.Weld();
                                    s1m.Regen(tol);

                                    Geometry.AreaProperties apr = new Geometry.AreaProperties(s1m.Vertices, s1m.Triangles);
                                    s1m.Scale(apr.Centroid, 1.1);
                                }
                                catch (Exception)
                                {                                    
                                    break;
                                }

                                _nodeToGeometry.Add(n.UID, _geometry.Count());
                                _geometry.Add(new List<Eyeshot.Solid>(1) { s1 });
                                _geometryBoundingBox.Add(new Tuple<Geometry.Point3D, Geometry.Point3D>(n.CleanEntity.BoxMin, n.CleanEntity.BoxMax));
                            }
                        } break;
                        case MeshRefinementSettings.DistributionType.OFFSET:
                        {
                            // OFFSET needs a positive offset distance, and the entity is expanded
                            // by that distance into solids.
                            if (n.RefinementSettings.Offset <= 0) break;
                            Geometry.Point3D boxMin;
                            Geometry.Point3D boxMax;
                            var s = construct_volumes(n.CleanEntity, n.RefinementSettings.Offset, out boxMin, out boxMax);
                            if(boxMin != null && boxMax != null) // otherwise we got nothing, no need to save it.
                            {
                                _nodeToGeometry.Add(n.UID, _geometry.Count());
                                _geometry.Add(s);
                                _geometryBoundingBox.Add(new Tuple<Geometry.Point3D, Geometry.Point3D>(boxMin, boxMax));
                            }
                        }
                        break;
                    }
                }

                return true;
            }

            // this should return a list of these ASN pile like things... for each point as a box.
            private List<Eyeshot.Solid> construct_volumes(Eyeshot.Entity e, double d, out Geometry.Point3D boxMin, out Geometry.Point3D boxMax)
            {
                // nasty dispatching, must be a better way to write this..
                if (e is Eyeshot.ICurve)
                {
                    // Chooses a construction by entity kind: curves become swept square tubes,
                    // point entities become cubes, and everything else is treated as a face-based
                    // shell. Each path returns its solids together with their union box, or null
                    // boxes when nothing was built.
                    return construct_volumes_icurves(e, d, out boxMin, out boxMax);
                }
                else if (e is Eyeshot.FastPointCloud || e is Eyeshot.PointCloud || e is Eyeshot.Point)
                {
                    return construct_volumes_pts(e, d, out boxMin, out boxMax);
                }
                else
                {
                    return construct_volumes_body_shells(e, d, out boxMin, out boxMax);
                }
            }

            /// <summary>
            /// Places an axis-aligned cube of side 2d centred on every point and grows the union
            /// box with each cube. For example, d = 0.5 and point (1, 2, 3) give a cube from (0.5,
            /// 1.5, 2.5) to (1.5, 2.5, 3.5). With no points the boxes stay null, and initialize
            /// drops the node.
            /// </summary>
            private List<Eyeshot.Solid> construct_volumes_pts(Eyeshot.Entity e, double d, out Geometry.Point3D boxMin, out Geometry.Point3D boxMax)
            {
                boxMin = null;
                boxMax = null;

                List<Geometry.Point3D> ps = new List<Geometry.Point3D>();

                if (e is Eyeshot.FastPointCloud) 
                {
                    // PointArray is a flat float array with three values per point.
                    float[] c_ps = (e as Eyeshot.FastPointCloud).PointArray;
                    for (int i=0; i < c_ps.Length; i+=3)
                    {
                        ps.Add(new Geometry.Point3D(c_ps[i], c_ps[i+1], c_ps[i+2]));
                    }
                }
                else if (e is Eyeshot.PointCloud) 
                {
                    ps.AddRange((e as Eyeshot.PointCloud).Vertices);
                }
                else if (e is Eyeshot.Point)
                {
                    ps.Add((e as Eyeshot.Point).StartPoint);
                }
                else return new List<Eyeshot.Solid>(); // empty

                List<Eyeshot.Solid> vs = new List<Eyeshot.Solid>(ps.Count());
                foreach(var p in ps)
                {
                    var bx = Eyeshot.Solid.CreateBox(2 * d, 2 * d, 2 * d);
                    bx.Translate(p.X - d, p.Y - d, p.Z - d);
                    bx.Regen(0.1);
                    boxMin = boxMin == null ? bx.BoxMin : new Geometry.Point3D(Math.Min(boxMin.X, bx.BoxMin.X), Math.Min(boxMin.Y, bx.BoxMin.Y), Math.Min(boxMin.Z, bx.BoxMin.Z));
                    boxMax = boxMax == null ? bx.BoxMax : new Geometry.Point3D(Math.Max(boxMax.X, bx.BoxMax.X), Math.Max(boxMax.Y, bx.BoxMax.Y), Math.Max(boxMax.Z, bx.BoxMax.Z));

                    vs.Add(bx);
                }
                return vs;
            }

            /// <summary>
            /// Sweeps a square of half-width d along each curve segment to form a tube, then unions
            /// the tubes. The square lies in a plane through the segment's start point, normal to
            /// its start-to-end chord. The union box is taken from the tubes before the union. A
            /// failed union returns an empty list with null boxes, which makes initialize drop the
            /// node.
            /// </summary>
            private List<Eyeshot.Solid> construct_volumes_icurves(Eyeshot.Entity e, double d, out Geometry.Point3D boxMin, out Geometry.Point3D boxMax)
            {
                boxMin = null;
                boxMax = null;

                if (!(e is Eyeshot.ICurve)) return new List<Eyeshot.Solid>(); // empty

                // can't pass multi-line segments to the general routine.
                Eyeshot.ICurve[] e_parts = null;
                // A MultiLinearPath is split into its line segments, each cloned and regenerated,
                // instead of going through GetIndividualCurves.
                if (e is MultiLinearPath)
                {
                    List<Eyeshot.ICurve> s_parts = new List<Eyeshot.ICurve>((e as MultiLinearPath).Line_segments.Count);
                    foreach (var ee in (e as MultiLinearPath).Line_segments)
                    {
                        Eyeshot.LinearPath lp = ee.Clone() as Eyeshot.LinearPath;
                        lp.Regen(0);
                        s_parts.Add(lp);
                    }
                    e_parts = s_parts.ToArray();
                }
                else
                {
                    e_parts = (e as Eyeshot.ICurve).GetIndividualCurves();
                }

                if (e_parts == null || !e_parts.Any())
                {
                    boxMin = null;
                    boxMax = null;

                    return new List<Eyeshot.Solid>(); // empty
                }

                List<Eyeshot.Solid> vs = new List<Eyeshot.Solid>(e_parts.Count());
                foreach (var p in e_parts)
                {
                    // # Simple parts that are easy to translate.
                    Geometry.Vector3D line_v = new Geometry.Vector3D(p.StartPoint, p.EndPoint);
                    // For example, with d = 1 the square's corners are at plane coordinates (-1,
                    // -1), (1, -1), (1, 1) and (-1, 1), and the first corner is repeated to close
                    // the path.
                    Geometry.Plane parent_p = new Geometry.Plane(p.StartPoint, line_v);
                    // Square piles.
                    var pts = new Geometry.Point3D[] {
                    parent_p.PointAt(new Geometry.Point2D(-d, -d)),
                    parent_p.PointAt(new Geometry.Point2D(d, -d)),
                    parent_p.PointAt(new Geometry.Point2D(d, d)),
                    parent_p.PointAt(new Geometry.Point2D(-d, d)),
                    parent_p.PointAt(new Geometry.Point2D(-d, -d))
                    };
                    Eyeshot.LinearPath lp = new Eyeshot.LinearPath(pts);
                    double tol = Geometer.getTolerance(lp);

                    Eyeshot.Region r = new Eyeshot.Region(lp);
                    r.Regen(tol);

                    // The rotation-minimizing frame keeps the square from twisting as it follows
                    // the curve.
                    var s = r.SweepAsSolid(p, tol, Eyeshot.sweepMethodType.RotationMinimizingFrame);
                    s.Regen(tol);
                    vs.Add(s);

                    if (boxMin == null || boxMax == null)
                    {
                        boxMin = s.BoxMin;
                        boxMax = s.BoxMax;
                    }
                    else
                    {
                        boxMin = new Geometry.Point3D(Math.Min(boxMin.X, s.BoxMin.X), Math.Min(boxMin.Y, s.BoxMin.Y), Math.Min(boxMin.Z, s.BoxMin.Z));
                        boxMax = new Geometry.Point3D(Math.Max(boxMax.X, s.BoxMax.X), Math.Max(boxMax.Y, s.BoxMax.Y), Math.Max(boxMax.Z, s.BoxMax.Z));
                    }
                }
                // The returned list holds whatever solids Solid.Union produces, which can be fewer
                // than the tubes.
                Eyeshot.Solid[] vs_r = null;
                try
                {
                    vs_r = Eyeshot.Solid.Union(vs);
                }
                catch (Exception err)
                {
                    string errmsg = err.Message;
                    boxMin = null;
                    boxMax = null;
                    return new List<Eyeshot.Solid>();
                }
                
                return new List<Eyeshot.Solid>(vs_r);
            }

            /// <summary>
            /// Breaks the entity into planar polygon faces and thickens each into a slab of
            /// thickness 2d centred on the face. Solids and Meshes report whether they are closed,
            /// while Regions never count as closed. For open input the box is the union of the
            /// slabs; for closed input it is the entity's own box. Unsupported types give an empty
            /// list and null boxes.
            /// </summary>
            private List<Eyeshot.Solid> construct_volumes_body_shells(Eyeshot.Entity e, double d, out Geometry.Point3D boxMin, out Geometry.Point3D boxMax)
            {
                boxMin = null;
                boxMax = null;

                bool isClosed = false;
                Eyeshot.Mesh vm;
                if (e is Eyeshot.Solid)
                {
                    isClosed = (e as Eyeshot.Solid).IsClosed;
                    vm = (e as Eyeshot.Solid).ConvertToMesh(true);
                }
                else if (e is Eyeshot.Mesh)
                {
                    isClosed = (e as Eyeshot.Mesh).IsClosed;
                    vm = e as Eyeshot.Mesh;
                }
                else if (e is Eyeshot.Region)
                {
                    double tol = Geometer.getTolerance(e as Eyeshot.Region);
                    vm = (e as Eyeshot.Region).ConvertToMesh(tol, Eyeshot.Mesh.natureType.Smooth);
                }
                else return new List<Eyeshot.Solid>(); // empty

                vm.Regen(0);
                double g_tol = Geometer.getTolerance(vm);

                // Faces are found with a tolerance of 1e-06, and regions with no triangles are
                // skipped below.
                var vmp = Mesher3D.GetFacesAsPolygons(vm, 1e-06);
                List<Eyeshot.Solid> ve = new List<Eyeshot.Solid>(vmp.Count());
                foreach (var r in vmp)
                {
                    if (isDegenerate(r)) continue;

                    // make the distribution zone slightly bigger.
                    var r_clone = r.Clone() as Eyeshot.Region;
                    r_clone.Regen(g_tol);

                    Geometry.Vector3D v2 =
                            new Geometry.Vector3D(r_clone.Plane.Equation.X, r_clone.Plane.Equation.Y, r_clone.Plane.Equation.Z);
                    v2.Normalize();

                    Eyeshot.Solid s1 = r_clone.ExtrudeAsSolid(d * 2 * v2, g_tol);
                    // For example, with d = 0.2 a face on the plane z = 0 with normal +z becomes a
                    // slab from z = -0.2 to z = 0.2.
                    s1.Translate(-d * v2);
                    s1.Regen(g_tol);

                    if (!isClosed)
                    {
                        boxMin = boxMin == null ? s1.BoxMin : new Geometry.Point3D(Math.Min(boxMin.X, s1.BoxMin.X), Math.Min(boxMin.Y, s1.BoxMin.Y), Math.Min(boxMin.Z, s1.BoxMin.Z));
                        boxMax = boxMax == null ? s1.BoxMax : new Geometry.Point3D(Math.Max(boxMax.X, s1.BoxMax.X), Math.Max(boxMax.Y, s1.BoxMax.Y), Math.Max(boxMax.Z, s1.BoxMax.Z));
                    }

                    ve.Add(s1);
                }
                if (isClosed)
                {
                    boxMin = e.BoxMin;
                    boxMax = e.BoxMax;
                }
                return ve;
            }

            // Could check curve length, area, or number of segments.
            private bool isDegenerate(Eyeshot.Entity e)
            {
                // A Region counts as degenerate when it has no triangles, and a LinearPath when
                // its length is zero. Any other entity is never degenerate.
                if (e is Eyeshot.Region) 
                {
                    Eyeshot.Region r = e as Eyeshot.Region;
                    return (r.Triangles == null || !r.Triangles.Any());
                }
                else if (e is Eyeshot.LinearPath) return (e as Eyeshot.LinearPath).Length() == 0;
                else return false;
            }
        }
    }
}
