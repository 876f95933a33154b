/*
 * Prepares the project's geometry for a compute run and saves the result. Volume surface meshes
 * become zones whose shared triangles are merged or coupled, and their vertices are renumbered
 * into one global node and element list. Field points, joint meshes, the ground surface, per-stage
 * element loads and the initial field stress are gathered alongside. PrepMesh runs the collection
 * steps in a fixed order, each writing fields that later steps read, and PrepInitialStress then
 * feeds those fields into InitialFieldStressBuilder. Zones, nodes and elements are linked only by
 * integer indices into shared lists, and the steps poll a cancellation token and return early,
 * leaving partly built state. ReadFromFile and WriteToFile mirror each other section by section,
 * with version metadata deciding which sections an older file carries.
 */
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using LORRAVIA;
using EyeshotExtensions;
using Point3D = devDept.Geometry.Point3D;
using System.Linq;
using System.Collections.Generic;
using System;


namespace Examine3
{
    public class PrepComputeFile
    {
        #region Class Members

        /// <summary>
        /// Filled by InitializeUsedProperties from the project's used properties. When the project
        /// has no host rock material, the first entry here supplies the host rock ID.
        /// </summary>
        private List<MaterialData> usedSolidMaterials = new List<MaterialData>();
        /// <summary>
        /// Joint materials in use. CollectJointInformation stores a joint element's material as an
        /// index into this list, or -1 when the joint's first applied property is not found in it.
        /// </summary>
        private List<JointData> usedJointMaterials = new List<JointData>();
        private string uid_of_host_rock = ""; // either HostRock or if there's initial stress a node with that UID will be used
        /// <summary>
        /// Zones in order of creation: one per meshed external volume from CollectVolumes, then the
        /// outer zone appended by create_zone_for_outside_of_external. Element zi and zo values,
        /// merged_zones entries and joint OriginalZoneIndex values all index this list.
        /// </summary>
        private List<Ex3Zone> _originalZones = new List<Ex3Zone>();
        /// <summary>
        /// Global surface elements after merging and remapping. Their v1 to v3 index all_nodes, and
        /// their positions in this list are the element indices used by _elementsForVolume and
        /// _perStageElementLoading.
        /// </summary>
        private List<Ex3Element> all_els = new List<Ex3Element>();
        /// <summary>
        /// Global node coordinates. A point can appear more than once when zones that were not
        /// merged both reference it, and such repeats are recorded in dup_nodes.
        /// </summary>
        private List<Point3D> all_nodes = new List<Point3D>();
        /// <summary>
        /// Key is the index at which a repeated point was first added. The value list starts with
        /// that key and then holds each later index of the same point.
        /// </summary>
        private Dictionary<int, List<int>> dup_nodes = new Dictionary<int, List<int>>();
        /// <summary>
        /// Groups of zone indices. After finalize_merged_zone_list every zone index appears in some
        /// group, and when any zone is marked is_outer, those zones together form the last group.
        /// </summary>
        private List<List<int>> merged_zones = new List<List<int>>();
        /// <summary>
        /// Surface mesh coordinates indexed by the vertex numbers that zone triangles carry;
        /// initialize_node_element_lists copies points from here into all_nodes.
        /// </summary>
        private List<Point3D> _surfaceMeshPoints = new List<Point3D>();

        /// <summary>
        /// One entry per field point geometry node, giving the inclusive range of its points in
        /// fp_nodes.
        /// </summary>
        private List<FPCollection> fp_objects = new List<FPCollection>();
        /// <summary>
        /// One entry per meshed joint node, giving its node and element ranges in _jointNodes and
        /// _jointElements.
        /// </summary>
        private List<JointCollection> _jointObjects = new List<JointCollection>();
        /// <summary>
        /// All field point coordinates, concatenated in the order of the geometry node list passed
        /// to PrepMesh.
        /// </summary>
        private List<Point3D> fp_nodes = new List<Point3D>();
        /// <summary>
        /// Maps a global field point index to the zone it lies in and any other zones it touches,
        /// as built by vol_inds_from_uids. build_initial_stresses copies these values onto the
        /// field point NodeData.
        /// </summary>
        private Dictionary<int, Tuple<int, HashSet<int>>> fp_ind2vols = new Dictionary<int, Tuple<int, HashSet<int>>>();

        /// <summary>
        /// Joint node coordinates from every joint mesh, followed by the copies
        /// CollectJointInformation appends when it splits a node.
        /// </summary>
        private List<Point3D> _jointNodes = new List<Point3D>();
        /// <summary>
        /// Joint triangles whose vertices are global indices into _jointNodes.
        /// </summary>
        private List<Ex3JointElement> _jointElements = new List<Ex3JointElement>();

        /// <summary>
        /// Ground surface nodes in their own compact numbering, which _gsurfElements refers to and
        /// which is separate from all_nodes.
        /// </summary>
        private List<Point3D> _gsurfNodes = new List<Point3D>();
        private List<Ex3Element> _gsurfElements = new List<Ex3Element>();
        /// <summary>
        /// UID of the single ground surface node, checked by GetPostProcessedMeshForVolume before
        /// the zone lookup.
        /// </summary>
        private string _groundSurfaceUID = "";

        /// <summary>
        /// Original joint node index to the indices of the copies made when the node was split.
        /// </summary>
        private Dictionary<int, List<int>> _originalJointNodeToDuplicatedNodes = new Dictionary<int, List<int>>();
        /// <summary>
        /// Reverse of the map above: each copy's index to the joint node it was copied from.
        /// </summary>
        private Dictionary<int, int> _duplicateJointNodeToOriginalNode = new Dictionary<int, int>();
        /// <summary>
        /// One entry per meshed joint: its edge condition and the global joint node indices lying
        /// on edges used by only one of its triangles.
        /// </summary>
        private List<Tuple<eJointEdgeConditions, List<int>>> _allJointEdgeNodes = new List<Tuple<eJointEdgeConditions, List<int>>>();

        /// <summary>
        /// Joint node count taken after splitting, so it includes the copies.
        /// </summary>
        private int _numAllJointNodes;
        private int _numAllGSurfNodes;

        /// <summary>
        /// Zone uid to the indices in all_els of the elements that have that zone on either side.
        /// </summary>
        private Dictionary<string, List<int>> _elementsForVolume = new Dictionary<string, List<int>>();

        /// <summary>
        /// Surface mesh vertex index to all_nodes index. It is rewritten zone by zone, so a vertex
        /// shared by several zones ends up mapped to the index set by the last zone that referenced
        /// it, which is the state ProcessingModelLoads reads.
        /// </summary>
        private Dictionary<int, int> v_remap;

        /// <summary>
        /// Replaced by build_initial_stresses and by ReadFromFile, so references to the builder
        /// taken earlier point to the replaced instance.
        /// </summary>
        private InitialFieldStressBuilder fsb;

        /// <summary>
        /// Raised with (step + 1) / (total + 1) by NotifyOfStepChange and with 0 at each status
        /// change.
        /// </summary>
        public NotifyProgressStepChanged ProgressChanged;
        public NotifyProgressStatusChanged StatusChanged;

        private Examine3Project proj;
        /// <summary>
        /// Set by PrepMesh from InitializeUsedProperties; PrepInitialStress returns at once while
        /// it is false.
        /// </summary>
        private bool _anythingToPrep;

        /// <summary>
        /// PrepMesh replaces this token at its start, while fsb keeps the token it was built with
        /// until build_initial_stresses builds a new builder.
        /// </summary>
        private RFCCancellationToken _cancellationToken;
        #endregion

        #region Numbers accessors

        /// <summary>
        /// Counts merged zone groups, not entries in _originalZones.
        /// </summary>
        public int get_num_zones() { return merged_zones.Count; }

        public int get_num_nodes() { return all_nodes.Count; }

        public int get_num_elements() { return all_els.Count; }

        /// <summary>
        /// Reads the count from the stress builder's field points, which build_initial_stresses
        /// sets from fp_nodes, rather than from fp_nodes directly.
        /// </summary>
        public int get_num_all_field_points() { return AllFieldPointNodesCount; }

        /// <summary>
        /// Includes the nodes copied when joint nodes are split.
        /// </summary>
        public int get_num_all_joint_nodes() { return _numAllJointNodes; }

        public int get_num_all_joint_elements() { return _jointElements.Count; }

        public int get_num_all_gsurf_nodes() { return _numAllGSurfNodes; }

        public int get_num_all_gsurf_elements() { return _gsurfElements.Count; }

        #endregion

        #region Constructor and Cancellation

        /// <summary>
        /// Creates a token and a stress builder bound to it. PrepMesh later swaps in a new token,
        /// and build_initial_stresses creates a new builder bound to that token.
        /// </summary>
        public PrepComputeFile(Examine3Project project)
        {
            _cancellationToken = new RFCCancellationToken();
            proj = project;
            fsb = new InitialFieldStressBuilder(proj, _cancellationToken);
        }

        /// <summary>
        /// Cancels the current token, and the prep loops see it at their next poll and return. A
        /// request made before PrepMesh starts has no effect on that run, because PrepMesh replaces
        /// the token.
        /// </summary>
        public void CancelPrep()
        {
            if (_cancellationToken != null)
                _cancellationToken.RequestCancellation();
        }

        private bool NullSafeCancellationRequested()
        {
            return _cancellationToken.NullSafeCancellationRequested();
        }

        #endregion

        #region Accessors

        public List<MaterialData> UsedSolidMaterials => usedSolidMaterials;

        public List<JointData> UsedJointMaterials => usedJointMaterials;

        public string UIDOfHostRock => uid_of_host_rock;

        public List<Ex3Zone> OriginalZones => _originalZones;

        public List<Ex3Element> AllEls => all_els;

        public List<Point3D> AllNodes => all_nodes;

        public Dictionary<int, List<int>> DuplicateNodes => dup_nodes;

        public List<List<int>> MergedZones => merged_zones;

        public List<FPCollection> FieldPointObjects => fp_objects;

        public List<JointCollection> JointObjects => _jointObjects;

        public List<Point3D> FieldPointNodes => fp_nodes;

        public List<Point3D> JointNodes => _jointNodes;

        public List<Ex3JointElement> JointElements => _jointElements;

        public List<Point3D> GSurfNodes => _gsurfNodes;

        public List<Ex3Element> GSurfElements => _gsurfElements;

        public Dictionary<int, List<int>> OriginalJointNodeToDuplicatedNodes => _originalJointNodeToDuplicatedNodes;

        public Dictionary<int, int> DuplicateJointNodeToOriginalNode => _duplicateJointNodeToOriginalNode;

        /// <summary>
        /// Delegates to the stress builder, so the list belongs to whichever builder fsb holds at
        /// the time of the call.
        /// </summary>
        public List<Tuple<int, HashSet<int>>> DuplicateFieldPointList
        {
            get => FieldStressBuilder.DuplicateFieldPointList;
            set => FieldStressBuilder.DuplicateFieldPointList = value;
        }

        public int AllFieldPointNodesCount => FieldStressBuilder.FieldPoints.Count;

        public int AllJointNodesCount => _numAllJointNodes;

        public List<Tuple<eJointEdgeConditions, List<int>>> AllJointEdgeNodes => _allJointEdgeNodes;

        public int AllGSurfNodesCount => _numAllGSurfNodes;

        public InitialFieldStressBuilder FieldStressBuilder => fsb;

        public RFCCancellationToken CancellationToken => _cancellationToken;

        /// <summary>
        /// Stage UID to all_els element index to summed load vector. It is null until
        /// ProcessingModelLoads runs or a file read includes this section.
        /// </summary>
        public Dictionary<string, Dictionary<int, Point3D>> PerStageElementLoading => _perStageElementLoading;
        private Dictionary<string, Dictionary<int, Point3D>> _perStageElementLoading = null;

        #endregion

        #region Notifications

        /// <summary>
        /// Sends the new status and resets progress to zero, so each named phase starts its bar
        /// from empty.
        /// </summary>
        void NotifyOfStatusChange(string newStatus)
        {
            StatusChanged?.Invoke(newStatus);
            ProgressChanged?.Invoke(0);
        }

        /// <summary>
        /// Step of the last progress report; it is shared by every phase and reset when a lower
        /// step arrives.
        /// </summary>
        private int _lastStep;

        /// <summary>
        /// Reports only when step has moved at least one percent of total past the last report. For
        /// total 500 the frequency is 5: steps 1 to 4 are silent and step 5 reports 6 / 501. For
        /// any total under 100 the frequency is 0, so every call reports. A step below the last
        /// one, as when a new phase restarts at 0, resets the baseline first.
        /// </summary>
        void NotifyOfStepChange(int step, int total)
        {
            var report_frequency = total / 100; // update UI every 1% of total
            if (step < _lastStep)
                _lastStep = 0;
            if (step - _lastStep >= report_frequency)
            {
                _lastStep = step;
                ProgressChanged?.Invoke((step + 1) / (total + 1.0));
            }
        }

        #endregion

        #region Prep

        private static List<MaterialData> GetUsedSolidMaterials(Examine3Project project)
        {
            return project.UsedProperties.OfType<MaterialData>().ToList();

        }

        private static List<JointData> GetUsedJointMaterials(Examine3Project project)
        {
            return project.UsedProperties.OfType<JointData>().ToList();
        }

        /// <summary>
        /// Refreshes the project's used-property list and splits it into solid and joint materials.
        /// It returns false when no solid material is used, leaving uid_of_host_rock unchanged, and
        /// PrepMesh then stops. Otherwise the host rock ID is the project's host rock material ID,
        /// or the first used solid's ID when there is none. CollectVolumes needs this ID to set
        /// always_host_rock.
        /// </summary>
        public bool InitializeUsedProperties()
        {
            proj.UsedProperties.Refresh();
            usedSolidMaterials = GetUsedSolidMaterials(proj);
            NotifyOfStepChange(1, 3);
            usedJointMaterials = GetUsedJointMaterials(proj);
            NotifyOfStepChange(2, 3);
            if (usedSolidMaterials.Count > 0)
            {
                // is there a host rock material that we can
                // use as the ID for the host rock?  If not, just use the first used material
                var hrm = proj.HostRockMaterialObject();
                if (hrm is null)
                {
                    uid_of_host_rock = usedSolidMaterials[0].ID;
                }
                else
                {
                    uid_of_host_rock = hrm.ID;
                }

                return true;
            }

            return false;

        }

        // initialize the node and element lists
        private void initialize_node_element_lists()
        {
            // Builds the global mesh in stages. It pairs up triangles that zones share, merging
            // those between same-material zones and coupling the rest. It then drops unpartnered
            // triangles in selected zones, adds the outer zone and settles the merged groups. Next
            // it numbers nodes zone by zone, rewriting element vertices to those numbers, and
            // finally sets bimat. Each stage reads what the one before left.
            int n_zones = _originalZones.Count;

            // Progress total: one step per original zone plus five for the stages that follow.
            int total = n_zones + 5;

            // bulid an initial dictionary to convert
            // between indices from triangles in zones to
            // indices in global data
            Dictionary <Tuple<int, int, int>, Ex3Element> el_vert_map = new Dictionary<Tuple<int, int, int>, Ex3Element>();

            // go through all the different zones, marking
            //  * internal nodes
            //  * merged elements
            for (int zi = 0; zi < n_zones; zi ++)
            {
                if (NullSafeCancellationRequested())
                    return;
                NotifyOfStepChange(zi, total);
                Ex3Zone z1 = _originalZones[zi];

                foreach(IndexTriangle it in z1.Triangles)
                {
                    if (NullSafeCancellationRequested())
                        return;
                    // zo starts at -1, meaning no zone is known on the other side yet; vertices
                    // are still surface mesh indices here.
                    Ex3Element el = new Ex3Element(it, zi, -1);

                    // construct sorted tuple
                    Tuple<int, int, int> vert_key = el.GetSortedVertexTuple();

                    // Keyed by the sorted vertex triple, so the same triangle matches whatever its
                    // winding: (5,9,2) in one zone and (9,2,5) in another both give (2,5,9). Only
                    // the first zone to meet a triangle is stored, so any later zone is compared
                    // against that first element.
                    bool merging = false;
                    Ex3Element el2;
                    if (el_vert_map.TryGetValue(vert_key, out el2))
                    {
                        // Zones with the same material in every stage merge. The shared triangle
                        // is then interior to the merged body, so the copy kept by the earlier
                        // zone is dropped below and this zone does not add its own. Different
                        // materials make a coupled pair instead, and both elements are kept.
                        merging = check_and_add_to_merged_zones_list(zi, el2.zi);

                        Ex3Zone z2 = _originalZones[el2.zi];

                        // now update the references
                        if (merging)
                        {
                            // decrement the reference counts for this triangle,
                            // since it's now part of a merged zone

                            z2.refs[z2.LocalIndex(el2.v1)]--;
                            z2.refs[z2.LocalIndex(el2.v2)]--;
                            z2.refs[z2.LocalIndex(el2.v3)]--;

                            // mark the nodes as part of a merged element and remove it from the list of elements
                            z2.v_of_merged_el[z2.LocalIndex(el2.v1)] = true;
                            z2.v_of_merged_el[z2.LocalIndex(el2.v2)] = true;
                            z2.v_of_merged_el[z2.LocalIndex(el2.v3)] = true;
                            // Removal is by reference, so exactly the element held in the map
                            // leaves z2's list, while the map entry itself stays.
                            z2.els.Remove(el2);

                            // and set the "us only" flags for the nodes in the merged element
                            z1.v_of_merged_el[z1.LocalIndex(el.v1)] = true;
                            z1.v_of_merged_el[z1.LocalIndex(el.v2)] = true;
                            z1.v_of_merged_el[z1.LocalIndex(el.v3)] = true;
                        }
                        else
                        {
                            // this is a coupled element
                            el2.zo = el.zi;
                            // Each side stores the other zone's index in zo, which later decides
                            // bimat and lets PostProcessMeshZones list the element under both
                            // zones.
                            el.zo = el2.zi;
                        }

                    }
                    else
                    {
                        el_vert_map.Add(vert_key, el);
                    }

                    // Every triangle not dropped by merging adds one reference to each of its
                    // vertices. A vertex whose count ends at zero is left out of all_nodes later.
                    if (!merging)
                    {
                        // if two zones 'share' this triangle, then we'll be accumulating a reference count
                        z1.refs[z1.LocalIndex(el.v1)]++;
                        z1.refs[z1.LocalIndex(el.v2)]++;
                        z1.refs[z1.LocalIndex(el.v3)]++;

                        z1.els.Add(el);
                    }
                }
            }

            NotifyOfStepChange(n_zones, total);

            // if a triangle in an excavated zone doesn't have a zone on it's outside
            // then that's just exterior of the model and shouldn't be there...
            for (int zi = 0; zi < n_zones; zi++)
            {
                if (NullSafeCancellationRequested())
                    return;
                Ex3Zone z = _originalZones[zi];
                // When the model is not externaless, every zone is visited. When it is
                // externaless, only zones that are host rock in every stage are visited. Visited
                // zones lose each element still lacking a partner zone, so those elements are gone
                // before create_zone_for_outside_of_external looks for zo == -1.
                if (z.always_host_rock || !proj.Examine3ModelGraph.GetIsModelExternaless())
                {
                    // Walks backwards so RemoveAt does not shift elements that are still to be
                    // visited.
                    for (int ei = z.els.Count - 1; ei >= 0; --ei)
                    {
                        Ex3Element el = z.els[ei];
                        if (el.zo == -1)
                        {
                            // this is an excavated triangle

                            z.refs[z.LocalIndex(el.v1)]--;
                            z.refs[z.LocalIndex(el.v2)]--;
                            z.refs[z.LocalIndex(el.v3)]--;

                            z.els.RemoveAt(ei);

                            // also make a note that this zone has a raw external surface
                            // (possibly used for determining the initial field stress)
                            z.is_outer = true;
                        }
                    }
                }
            }

            // create a zone for the outside of the external
            // (which should probably be the same material as the host rock)

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStepChange(n_zones + 1, total);
            // Runs after the removal pass, so it wraps only elements still at zo == -1, which lie
            // in zones that pass skipped.
            create_zone_for_outside_of_external();
            if (NullSafeCancellationRequested())
                return;
            NotifyOfStepChange(_originalZones.Count + 2, total);
            // Needs the outer zone to exist already, since every zone, the new one included, must
            // receive a merged group.
            finalize_merged_zone_list();

            // create a dictionary to remap node indices in elements
            v_remap = new Dictionary<int, int>();

            // create a dictionary to hold in-variable vertex data
            if (NullSafeCancellationRequested())
                return;
            NotifyOfStepChange(_originalZones.Count + 3, total);
            // Per zone index, the start and count of the nodes that zone added to all_nodes. Zones
            // that add none still get an entry, so looking up a lower zone index by position stays
            // aligned.
            var surface_range_materials = new List<Tuple<int, int>>();
            for (int zi = 0; zi < _originalZones.Count; zi ++)
            {
                if (NullSafeCancellationRequested())
                    return;
                Ex3Zone z1 = _originalZones[zi];
                var zone_start_index = all_nodes.Count;

                // Always-excavated zones add no nodes and no elements; their els never reach
                // all_els.
                if (!z1.always_excavated)
                {
                    // The outer zone's refs stay zero because create_zone_for_outside_of_external
                    // assigns its els directly without counting, so its vertices are admitted by
                    // the uid test below instead.
                    for (int vi = 0; vi < z1.Vertices.Count; vi++)
                    {
                        if (NullSafeCancellationRequested())
                            return;
                        // add to node list if there's a reference to it (or if it's the external, which is special)
                        if (z1.refs[vi] > 0 || z1.uid_of_solid == "external")
                        {
                            bool dup_node = false; // only really for the logic on the next block of code

                            // store the node index locally so that we know about it when computing indices in elements
                            int this_node_index = all_nodes.Count;
                            // A vertex of a merged triangle may already have a node from an
                            // earlier zone in the same group, and that node's index is reused so
                            // the merged zones share it. The search compares coordinates and
                            // covers only the node range each earlier group member added.
                            if (z1.v_of_merged_el[vi])
                            {
                                // merged nodes are only shared between direct neighbors
                                int mi = IndexOfMergedZoneFromOriginal(zi);
                                if (mi >= 0)
                                {
                                    List<int> merged_indices = merged_zones[mi];

                                    // check if this node already exist in a neighbor zone
                                    // note: only check if there is another node we can share it with
                                    foreach (int other_mzone in merged_indices)
                                    {
                                        // Only zones with a lower index have already been numbered
                                        // and so have node ranges to search.
                                        if (other_mzone >= zi)
                                            continue;

                                        // List.IndexOf with a start and count returns -1 when the
                                        // point is not in that zone's range, and the loop then
                                        // tries the next group member.
                                        this_node_index = all_nodes.IndexOf(_surfaceMeshPoints[z1.Vertices[vi]], surface_range_materials[other_mzone].Item1, surface_range_materials[other_mzone].Item2);
                                        if (this_node_index >= 0)
                                        {
                                            dup_node = true;
                                            break;
                                        }
                                    }
                                    // No earlier group member held the point, so a new node at the
                                    // end of all_nodes is used.
                                    if (this_node_index == -1)
                                        this_node_index = all_nodes.Count;
                                }
                            }
                            // Set before this zone's elements are rewritten below; the next zone
                            // may overwrite this entry.
                            v_remap[z1.Vertices[vi]] = this_node_index;

                            // if we're somewhere past the first zone
                            if (zone_start_index > 0 && !dup_node)
                            {
                                // if a node is already in our list of all nodes, but declared a second time,
                                // add both to the duplicate node list, so that we can later assert
                                // all the faces are continuous
                                int prev_node_index = all_nodes.IndexOf(_surfaceMeshPoints[z1.Vertices[vi]], 0, zone_start_index);
                                // A point already present before this zone's range, but not shared
                                // through merging, gets a second node here. Example: zone 0 added
                                // point P as node 4 and unmerged zone 2 adds P as node 17, giving
                                // dup_nodes[4] = [4, 17]; a third copy at 30 makes it [4, 17, 30].
                                if (prev_node_index >= 0)
                                {
                                    if (dup_nodes.ContainsKey(prev_node_index))
                                    {
                                        dup_nodes[prev_node_index].Add(this_node_index);
                                    }
                                    else
                                    {
                                        var new_nd_entry = new List<int>();
                                        new_nd_entry.Add(prev_node_index);
                                        new_nd_entry.Add(this_node_index);
                                        dup_nodes[prev_node_index] = new_nd_entry;
                                    }
                                }
                            }

                            // A reused node is not added again. Otherwise this_node_index equals
                            // the current count, so the point lands exactly at that index.
                            if (!dup_node)
                            {
                                all_nodes.Add(_surfaceMeshPoints[z1.Vertices[vi]]);
                            }
                        }
                    }

                    // now, go through the triangle list and rewrite the indices for this zone,
                    // converting the local indices to global indices
                    foreach (Ex3Element el in z1.els)
                    {
                        if (NullSafeCancellationRequested())
                            return;
                        // Converts vertices from surface mesh indices to all_nodes indices using
                        // this zone's entries in v_remap. This must happen before the next zone
                        // overwrites shared entries.
                        if (v_remap.TryGetValue(el.v1, out int v1))
                        {
                            el.v1 = v1;
                        }
                        if (v_remap.TryGetValue(el.v2, out int v2))
                        {
                            el.v2 = v2;
                        }
                        if (v_remap.TryGetValue(el.v3, out int v3))
                        {
                            el.v3 = v3;
                        }
                        all_els.Add(el);
                    }
                }

                // Recorded even for zones skipped above, so surface_range_materials[zone index]
                // exists for every lower index searched in later zones.
                var zone_material_uids = new Tuple<int, int>(zone_start_index, all_nodes.Count - zone_start_index);
                surface_range_materials.Add(zone_material_uids);
            }

            NotifyOfStepChange(_originalZones.Count + 4, total);
            // finally update the bimat flags on elements
            foreach (Ex3Element el in all_els)
            {
                if (NullSafeCancellationRequested())
                    return;
                // bimat is false only when the zone on the element's zo side is always excavated.
                if (el.zo != -1)
                {
                    bool is_either_zone_excavated_at_all = _originalZones[el.zo].always_excavated;
                    el.bimat = !is_either_zone_excavated_at_all;
                }
                else
                {
                    el.bimat = true;
                }
            }
        }

        /// <summary>
        /// Wraps every element still lacking a partner zone in one new zone, whose index is the
        /// current zone count. Each wrapped element takes that index as zo. The new zone gets a
        /// reversed copy (v3, v2, v1) of each element, pointing back through zo to the original's
        /// zi, so each pair behaves like a coupled pair. The zone has no geometry node, so its uid
        /// is external. It carries the host rock material in every stage and is flagged outer. It
        /// is added even when no element qualifies, with no triangles.
        /// </summary>
        void create_zone_for_outside_of_external()
        {
            // create a zone from all elements with zo = -1 to serve
            // to model the outside of the host rock (so that coupling can be calculated in all cases)
            List<IndexTriangle> tris = new List<IndexTriangle>();
            List<Ex3Element> els = new List<Ex3Element>();
            int zo = _originalZones.Count;
            foreach(Ex3Zone z1 in _originalZones)
            {
                foreach(Ex3Element el in z1.els)
                {
                    if (el.zo == -1)
                    {
                        // this is a new external element
                        el.zo = zo;

                        // we'll flip the normals since we're building the internal surface of the zone
                        IndexTriangle newt = new IndexTriangle(el.v3, el.v2, el.v1);
                        tris.Add(newt);

                        els.Add(new Ex3Element(newt, zo, el.zi)); 
                    }
                }
            }
            Ex3Zone ez = new Ex3Zone(tris, null);
            ez.els = els;
            ez.always_excavated = false;
            ez.always_host_rock = true;
            ez.is_outer = true;
            foreach (Stage s in this.proj.Stages)
            {
                ez.staged_mat_id[s] = this.UIDOfHostRock; // same as the host rock
            }
            _originalZones.Add(ez);
        }

        /// <summary>
        /// Decides whether zones z1 and z2 belong to one merged group and records it. A material ID
        /// that differs in any stage means no merge and returns false. Otherwise z2 joins the first
        /// group holding z1, or z1 joins the first group holding z2, or a new group [z1, z2]
        /// starts. A zone can sit in two groups after this, and finalize_merged_zone_list joins
        /// such groups.
        /// </summary>
        private bool check_and_add_to_merged_zones_list(int z1, int z2)
        {
            foreach (Stage s in this.proj.Stages)
            {
                if (_originalZones[z1].staged_mat_id[s] != _originalZones[z2].staged_mat_id[s])
                {
                    // the zones use different materials,
                    // they can't be merged
                    return false;
                }
            }

            for (int mzi = 0; mzi < merged_zones.Count; mzi++)
            {
                if (merged_zones[mzi].Contains(z1))
                {
                    if (!merged_zones[mzi].Contains(z2))
                        merged_zones[mzi].Add(z2);
                    return true; // z2 will be merged into here later...
                }
                if (merged_zones[mzi].Contains(z2))
                {
                    if (!merged_zones[mzi].Contains(z1))
                        merged_zones[mzi].Add(z1);
                    return true;
                }
            }

            // so, neither zone is in an existing merged list, so start a new one
            List<int> nl = new List<int>();
            nl.Add(z1);
            nl.Add(z2);
            merged_zones.Add(nl);
            return true;
        }

        /// <summary>
        /// Completes merged_zones in three passes. First, each zone without a group gets a
        /// singleton. Second, groups sharing a zone with an earlier group are appended to it.
        /// Third, all groups holding an outer zone have every member marked outer and are gathered
        /// into one group placed last. Example: [0,2], [1], [3], with zones 2 and 3 outer, become
        /// [1], [0,2,3], and zone 0 is marked outer too.
        /// </summary>
        private void finalize_merged_zone_list()
        {
            // add un-merged zones to the merged zone list
            for (int zi = 0; zi < _originalZones.Count; zi++)
            {
                if (-1 == IndexOfMergedZoneFromOriginal(zi))
                {
                    List<int> z = new List<int>();
                    z.Add(zi);
                    merged_zones.Add(z);
                }
            }

            // join any merged zone lists that have a collision
            for (int mzi = merged_zones.Count - 1; mzi >= 1; mzi --)
            {
                // we want to see if it collides
                int join_ind = -1;
                // Each group is tested against all earlier groups. The first earlier group found
                // sharing any zone absorbs the whole group, which is then removed. Walking from
                // the end keeps RemoveAt from shifting groups still to be visited.
                List<int> mzo = merged_zones[mzi];
                foreach (int z1 in mzo)
                {
                    for (int mzj = mzi - 1; mzj >= 0; mzj --)
                    {
                        if (merged_zones[mzj].Contains(z1))
                        {
                            join_ind = mzj;
                            break;
                        }
                    }
                    if (join_ind != -1)
                        break;
                }


                if (join_ind != -1)
                {
                    // join the lists
                    merged_zones[join_ind].AddRange(mzo);
                    merged_zones.RemoveAt(mzi);
                }
            }

            // make sure all nested zones are treated as outer surfaces (happens when
            // zones that should be considered inner (as they get coupled elements) are
            // merged with ones that don't)

            List <int> nested_zone_indices = new List<int>();
            foreach (List<int> mzo in merged_zones)
            {
                bool contains_outer_zone = false;
                foreach (int z in mzo)
                {
                    if (_originalZones[z].is_outer)
                    {
                        contains_outer_zone = true;
                        break;
                    }
                }
                if (contains_outer_zone)
                {
                    foreach (int z in mzo)
                        _originalZones[z].is_outer = true;
                    nested_zone_indices.AddRange(mzo);
                }
            }
            if (nested_zone_indices.Count > 0)
            {
                for (int mzi = merged_zones.Count - 1; mzi >= 0; mzi--)
                {
                    // After the marking above, a group whose first zone is outer is one of the
                    // groups just gathered, so testing the first member removes exactly those
                    // groups.
                    if (merged_zones[mzi].Count > 0 && _originalZones[merged_zones[mzi][0]].is_outer)
                    {
                        merged_zones.RemoveAt(mzi);
                    }
                }
                // The combined group goes last. The outer zone created earlier is flagged
                // is_outer, so when this is called from initialize_node_element_lists the branch
                // runs.
                merged_zones.Add(nested_zone_indices);
            }
        }

        /// <summary>
        /// Works for original zone indices that we expect to have... Zones added later (anything part of internal model, etc.) will return -1.
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public int IndexOfMergedZoneFromOriginal(int z)
        {
            // Linear search returning the first group that lists z. The node pass calls it once
            // per merged vertex.
            for (int mzi = 0; mzi < merged_zones.Count; ++mzi)
            {
                if (merged_zones[mzi].Contains(z))
                    return mzi;
            }
            return -1;
        }

        // go through all the geometry nodes, relating each zone to a geometry node
        private void CollectVolumes()
        {
            // Builds one zone per external volume leaf that is a face with the geology or
            // excavation role. The leaf order sets the zone indices. The zone records the leaf's
            // material ID in each stage and whether the leaf is excavated, or host rock, in every
            // stage. It needs uid_of_host_rock from InitializeUsedProperties.
            var external_vols = proj.Examine3ModelGraph.getExternalVolumeLeaves().Where(n =>
                n.CleanEntity is IFace && (n.Role == "Geology" || n.Role == CAD3DGraph.EXCAVATION_ROLE)).ToList();

            var v = proj.Examine3ModelGraph.SurfaceMesh;
            if (NullSafeCancellationRequested())
                return;
            _surfaceMeshPoints = v.SurfaceMeshPoints;
            for (int i = 0; i < external_vols.Count; i++)
            {
                NotifyOfStepChange(i, external_vols.Count);
                GeometryNode gn = external_vols[i];
                if (NullSafeCancellationRequested())
                    return;
                // Leaves with no mesh return null and produce no zone, so zone indices count only
                // meshed volumes.
                List<IndexTriangle> tris = v.GetMeshForGeometryNode(gn.UID);
            

                if (tris != null)
                {
                    Ex3Zone ez = new Ex3Zone(tris, gn);
                    foreach (Stage s in this.proj.Stages)
                    {
                        // Only MaterialData properties contribute their ID to the stage materials
                        // compared for merging.
                        if (!(gn.AppliedProperties[s] is MaterialData))
                        {
                            ez.staged_mat_id[s] = "";
                        }
                        else
                        {
                            ez.staged_mat_id[s] = gn.AppliedProperties[s].ID;
                        }
                    }

                    // Starts true and is cleared by the first stage whose property is not the
                    // excavated material, so a project with no stages leaves it true.
                    // always_host_rock below works the same way against uid_of_host_rock.
                    ez.always_excavated = true;
                    foreach (Stage s in this.proj.Stages)
                    {
                        if (gn.AppliedProperties[s].ID != this.proj.ExcavatedMaterialOb().ID)
                        {
                            ez.always_excavated = false;
                            break;
                        }
                    }

                    ez.always_host_rock = true;
                    foreach (Stage s in this.proj.Stages)
                    {
                        if (gn.AppliedProperties[s].ID != this.uid_of_host_rock)
                        {
                            ez.always_host_rock = false;
                            break;
                        }
                    }

                    _originalZones.Add(ez);
                }

            }
        }

        /// <summary>
        /// Gathers every meshed joint into the shared joint lists, then splits joint nodes where
        /// triangles from zones with different materials meet. Phase one appends each joint's nodes
        /// and triangles, its material index and each triangle's zone, and records its boundary
        /// nodes. Phase two groups the zones at each node shared by several zones and gives each
        /// extra group its own node copy. It runs before the outer zone exists, so triangles
        /// outside every collected volume get zone -1.
        /// </summary>
        private void CollectJointInformation()
        {
            var joint_nodes = proj.Examine3ModelGraph.Nodes.OfType<JointNode>().ToList();
            for (int i = 0; i < joint_nodes.Count; i++)
            {
                NotifyOfStepChange(i, joint_nodes.Count);
                JointNode jointNode = joint_nodes[i];
                if (NullSafeCancellationRequested())
                    return;
                if (jointNode.JointMeshNodes != null && jointNode.JointMeshTriangles != null)
                {
                    int materialIndex = -1;
                    for (int j = 0; j < UsedJointMaterials.Count; j++)
                    {
                        if (NullSafeCancellationRequested())
                            return;
                        // Compares the ID of the first entry in the joint's AppliedProperties, so
                        // the material index is the same for every stage.
                        if (UsedJointMaterials[j].ID == jointNode.AppliedProperties.First().Value.ID)
                        {
                            materialIndex = j;
                            break;
                        }
                    }
                    int startingJointNodeIndex = _jointNodes.Count;
                    // Appending here and shifting triangle indices by startingJointNodeIndex keeps
                    // each joint's triangles on its own nodes. For example, with 120 nodes already
                    // stored, a joint's local vertex 0 becomes global node 120.
                    _jointNodes.AddRange(jointNode.CleanJointMeshNodes);
                    int lastJointNodeIndex = _jointNodes.Count - 1;

                    int startingElementIndex = _jointElements.Count;
                    Dictionary<System.Tuple<int, int>, int> edges = new Dictionary<Tuple<int, int>, int>();
                    for (int j = 0; j < jointNode.JointMeshTriangles.Count; j++)
                    {
                        if (NullSafeCancellationRequested())
                            return;
                        var zoneIndex = -1;
                        for (int k = 0; k < _originalZones.Count; k++)
                        {
                            if (NullSafeCancellationRequested())
                                return;
                            // TriangleIndexToUID names the solid each triangle belongs to. No
                            // match leaves zoneIndex -1, which the material comparison below
                            // treats as host rock.
                            if (_originalZones[k].uid_of_solid == jointNode.TriangleIndexToUID[j])
                            {
                                zoneIndex = k;
                                break;
                            }
                        }
                        var triangle = jointNode.JointMeshTriangles[j];
                        _jointElements.Add(new Ex3JointElement(triangle, materialIndex, startingJointNodeIndex, zoneIndex));
                        // Edges are counted as ordered pairs of local indices, so (3,1) and (1,3)
                        // are the same edge.
                        edges.IncrementDictionaryEntryCount(NumericExtensions.GetOrderedTupleForPair(triangle.V1, triangle.V2));
                        edges.IncrementDictionaryEntryCount(NumericExtensions.GetOrderedTupleForPair(triangle.V2, triangle.V3));
                        edges.IncrementDictionaryEntryCount(NumericExtensions.GetOrderedTupleForPair(triangle.V3, triangle.V1));
                    }
                    var lastElementIndex = _jointElements.Count;
                    // The node range is inclusive of its last index, while the element range ends
                    // one past the last element.
                    JointCollection jc = new JointCollection(jointNode.UID, startingJointNodeIndex, lastJointNodeIndex, startingElementIndex, lastElementIndex);
                    _jointObjects.Add(jc);

                    HashSet<int> exclusiveEdgeNodeIndices = new HashSet<int>();
                    foreach (var pair in edges)
                    {
                        if (NullSafeCancellationRequested())
                            return;
                        // An edge used by only one triangle lies on the joint's boundary. For
                        // triangles (0,1,2) and (0,2,3), edge (0,2) counts 2 and the other four
                        // edges count 1. Nodes 0 to 3 are therefore all boundary nodes, stored
                        // shifted to global indices.
                        if (pair.Value == 1)
                        {
                            exclusiveEdgeNodeIndices.Add(pair.Key.Item1 + startingJointNodeIndex);
                            exclusiveEdgeNodeIndices.Add(pair.Key.Item2 + startingJointNodeIndex);
                        }
                    }
                    _allJointEdgeNodes.Add(new Tuple<eJointEdgeConditions, List<int>>(jointNode.JointEdgeConditions, exclusiveEdgeNodeIndices.ToList()));
                }
            }

            //now figure out which joints, if any, overlap with the edges of any zones
            Dictionary<System.Tuple<int, int>, HashSet<int>> edgeZoneMapping = new Dictionary<Tuple<int, int>, HashSet<int>>();
            // Edges are keyed by global joint node indices, and each joint's nodes occupy their
            // own range, so only triangles of the same joint can share a key.
            Dictionary<System.Tuple<int, int>, List<int>> edgeElementMapping = new Dictionary<Tuple<int, int>, List<int>>();
            for (int i = 0; i < _jointElements.Count; i++)
            {
                if (NullSafeCancellationRequested())
                    return;
                var triangle = _jointElements[i];
                var originalZoneIndex = triangle.OriginalZoneIndex;
                AddEdgeMapping(edgeZoneMapping, edgeElementMapping, NumericExtensions.GetOrderedTupleForPair(triangle.V1, triangle.V2), originalZoneIndex, i);
                AddEdgeMapping(edgeZoneMapping, edgeElementMapping, NumericExtensions.GetOrderedTupleForPair(triangle.V2, triangle.V3), originalZoneIndex, i);
                AddEdgeMapping(edgeZoneMapping, edgeElementMapping, NumericExtensions.GetOrderedTupleForPair(triangle.V3, triangle.V1), originalZoneIndex, i);
            }

            Dictionary<int, List<HashSet<int>>> nodeMergedZoneInformation = new Dictionary<int, List<HashSet<int>>>();
            
            // Keeps, per joint node, a list of disjoint zone groups. Zones that meet at the node
            // with the same material in every stage are joined into one group. A material
            // difference gives each zone its own group if it has none yet. Example: node 7 seeing
            // zones 0 and 2 with equal materials, then zones 0 and 1 with different ones, ends
            // with groups {0,2} and {1}.
            Action<int, int, int, bool> UpdateNodeMergedZoneInformation = (nodeID, originalZone1, originalZone2, anyDifferenceInMaterialAssignment) =>
            {
                if (nodeMergedZoneInformation.ContainsKey(nodeID))
                {
                    List<HashSet<int>> sets = nodeMergedZoneInformation[nodeID];
                    var zone1SetIndex = -1;
                    var zone2SetIndex = -1;
                    for (int i = 0; i < sets.Count; i++)
                    {
                        HashSet<int> set = sets[i];
                        if (set.Contains(originalZone1))
                            zone1SetIndex = i;
                        if (set.Contains(originalZone2))
                            zone2SetIndex = i;
                    }
                    if (anyDifferenceInMaterialAssignment)
                    {
                        if (zone1SetIndex == -1)
                        {
                            var newSet = new HashSet<int>{ originalZone1 };
                            sets.Add(newSet);
                        }
                        if (zone2SetIndex == -1)
                        {
                            var newSet = new HashSet<int> { originalZone2 };
                            sets.Add(newSet);
                        }
                    }
                    else
                    {
                        if (zone1SetIndex != zone2SetIndex)
                        {
                            if (zone1SetIndex == -1)
                                sets[zone2SetIndex].Add(originalZone1);
                            else if (zone2SetIndex == -1)
                                sets[zone1SetIndex].Add(originalZone2);
                            else
                            {
                                // Both zones already sit in different groups, so the second
                                // group's zones are added to the first and the second group is
                                // dropped.
                                sets[zone1SetIndex].AddRange(sets[zone2SetIndex]);
                                sets.RemoveAt(zone2SetIndex);
                            }
                        }
                        else if (zone1SetIndex == -1 && zone2SetIndex == -1)
                        {
                            var newSet = new HashSet<int> { originalZone1, originalZone2 };
                            sets.Add(newSet);
                        }
                    }
                }
                else
                {
                    nodeMergedZoneInformation[nodeID] = new List<HashSet<int>>();
                    if (anyDifferenceInMaterialAssignment)
                    {
                        nodeMergedZoneInformation[nodeID].Add(new HashSet<int>{ originalZone1 });
                        nodeMergedZoneInformation[nodeID].Add(new HashSet<int>{ originalZone2 });
                    }
                    else
                        nodeMergedZoneInformation[nodeID].Add(new HashSet<int> { originalZone1, originalZone2 });
                }
            };
            
            foreach (var pair in edgeZoneMapping)
            {
                if (NullSafeCancellationRequested())
                    return;
                // Only edges whose triangles come from more than one zone can split nodes. The
                // first and last zones enumerated from the set are the pair compared.
                if (pair.Value.Count > 1)
                {
                    var node1 = pair.Key.Item1;
                    var node2 = pair.Key.Item2;
                    var zone1 = pair.Value.First();
                    var zone2 = pair.Value.Last();
                    var hasDifferenceInMaterialAssignment = false;
                    foreach(Stage s in this.proj.Stages)
                    {
                        if (NullSafeCancellationRequested())
                            return;
                        // Zone -1 stands for host rock, so a joint triangle outside every
                        // collected volume compares with the host rock material.
                        var zone1Material = zone1 == -1 ? UIDOfHostRock : _originalZones[zone1].staged_mat_id[s];
                        var zone2Material = zone2 == -1 ? UIDOfHostRock : _originalZones[zone2].staged_mat_id[s];
                        if (zone1Material != zone2Material)
                        {
                            hasDifferenceInMaterialAssignment = true;
                            break;
                        }
                    }
                    UpdateNodeMergedZoneInformation(node1, zone1, zone2, hasDifferenceInMaterialAssignment);
                    UpdateNodeMergedZoneInformation(node2, zone1, zone2, hasDifferenceInMaterialAssignment);
                }
            }

            foreach (var pair in nodeMergedZoneInformation)
            {
                if (NullSafeCancellationRequested())
                    return;
                // A node with a single group is left as it is. With more groups, the first group
                // keeps the original index and each further group gets a new copy of the point
                // appended to _jointNodes.
                if (pair.Value.Count != 1)
                {
                    //split and duplicate node
                    int nodeIndex = pair.Key;
                    
                    _originalJointNodeToDuplicatedNodes[nodeIndex] = new List<int>();
                    Dictionary<int, HashSet<int>> nodeMergedZoneMapping = new Dictionary<int, HashSet<int>>();
                    nodeMergedZoneMapping[nodeIndex] = pair.Value[0];
                    for (int i = 1; i < pair.Value.Count; i++)
                    {
                        int newNodeIndex = _jointNodes.Count;
                        _jointNodes.Add(_jointNodes[nodeIndex]);
                        nodeMergedZoneMapping[newNodeIndex] = pair.Value[i];
                        _duplicateJointNodeToOriginalNode[newNodeIndex] = nodeIndex;
                        _originalJointNodeToDuplicatedNodes[nodeIndex].Add(newNodeIndex);
                    }
                    // Each joint element using the node is pointed at the copy whose group holds
                    // its zone, and elements of the first group keep the original. Continuing the
                    // example: node 7 with groups {0,2} and {1} gains copy N, elements of zone 1
                    // switch from 7 to N, and the maps record 7 → [N] and N → 7.
                    foreach (var element in _jointElements)
                    {
                        if (NullSafeCancellationRequested())
                            return;
                        if (element.V1 == nodeIndex || element.V2 == nodeIndex || element.V3 == nodeIndex)
                        {
                            var newNodeIndex = -1;
                            foreach(var pair2 in nodeMergedZoneMapping)
                            {
                                if (pair2.Value.Contains(element.OriginalZoneIndex))
                                    newNodeIndex = pair2.Key;
                            }
                            if (newNodeIndex != -1 && newNodeIndex != nodeIndex)
                            {
                                if (element.V1 == nodeIndex)
                                    element.V1 = newNodeIndex;
                                else if (element.V2 == nodeIndex)
                                    element.V2 = newNodeIndex;
                                else if (element.V3 == nodeIndex)
                                    element.V3 = newNodeIndex;
                            }
                        }
                    }
                }
                
            }

            _numAllJointNodes = _jointNodes.Count;
        }

        /// <summary>
        /// Runs only when the graph has exactly one ground surface node, and the surface mesh has
        /// triangles for it. Those triangles become elements with no zones. The distinct surface
        /// vertices they use are renumbered from zero into _gsurfNodes.
        /// </summary>
        private void CollectGroundSurfaceInformation()
        {
            var groundSurfaceNodes = proj.Examine3ModelGraph.Nodes.OfType<GroundSurfaceNode>().ToList();
            if (groundSurfaceNodes.Count == 1)
            {
                var gsurfNode = groundSurfaceNodes[0];
                _groundSurfaceUID = gsurfNode.UID;
                var surfaceMesh = proj.Examine3ModelGraph.SurfaceMesh;
                var surfMeshTriangles = surfaceMesh.GetMeshForGeometryNode(gsurfNode.UID);
                if (surfMeshTriangles != null)
                {
                    HashSet<int> nodeIndices = new HashSet<int>();
                    _gsurfElements = new List<Ex3Element>(surfMeshTriangles.Count);
                    foreach (var triangle in surfMeshTriangles)
                    {
                        _gsurfElements.Add(new Ex3Element(triangle, -1, -1));
                        nodeIndices.Add(triangle.V1);
                        nodeIndices.Add(triangle.V2);
                        nodeIndices.Add(triangle.V3);
                    }

                    var startNodeIndex = 0;
                    Dictionary<int, int> globalToLocalIndexing = new Dictionary<int, int>();
                    _gsurfNodes = new List<Point3D>(nodeIndices.Count);
                    // Local numbers follow the set's enumeration order, which is also the order
                    // the points are added, so _gsurfNodes[k] is the point for local number k.
                    // Example: triangles using surface vertices 10, 42, 7 and 99 give four nodes
                    // numbered 0 to 3.
                    foreach (var nodeIndex in nodeIndices)
                    {
                        _gsurfNodes.Add(surfaceMesh.SurfaceMeshPoints[nodeIndex]);
                        globalToLocalIndexing.Add(nodeIndex, startNodeIndex);
                        startNodeIndex++;
                    }
                    
                    //update the global indexing to a local indexing
                    foreach (var element in _gsurfElements)
                    {
                        // Every vertex is in the map because the set was filled from these same
                        // triangles, so the indexer finds each one.
                        element.v1 = globalToLocalIndexing[element.v1];
                        element.v2 = globalToLocalIndexing[element.v2];
                        element.v3 = globalToLocalIndexing[element.v3];
                    }

                    _numAllGSurfNodes = nodeIndices.Count;

                }
                
            }
        }

        /// <summary>
        /// Records, for one edge, the zone of a joint triangle using it and that triangle's index.
        /// The zone goes in a set, so a repeated zone counts once, while the index goes in a list,
        /// so every user is kept.
        /// </summary>
        private void AddEdgeMapping(Dictionary<System.Tuple<int, int>, HashSet<int>> edgeZoneMapping, Dictionary<System.Tuple<int, int>, List<int>> edgeElementMapping, System.Tuple<int, int> key, int originalZoneIndex, int elementIndex)
        {
            if (edgeZoneMapping.ContainsKey(key))
            {
                edgeZoneMapping[key].Add(originalZoneIndex);
                edgeElementMapping[key].Add(elementIndex);
            }
            else
            {
                edgeZoneMapping.Add(key, new HashSet<int>{ originalZoneIndex });
                edgeElementMapping.Add(key, new List<int>{ elementIndex });
            }
        }

        /// <summary>
        /// Appends each field point node's points to fp_nodes and records their range. Example:
        /// with 3 points already stored, a node with 5 points gets first 3 and last 7, and a node
        /// with none gets a last index one below its first. For surface field points with a
        /// per-point volume map, each mapped point gets zone data from vol_inds_from_uids.
        /// </summary>
        private void CollectFieldPoints(List<FieldPointNode> fp_geomnodes)
        {
            for (int i = 0; i < fp_geomnodes.Count; i++)
            {
                NotifyOfStepChange(i, fp_geomnodes.Count);
                FieldPointNode geomNode = fp_geomnodes[i];
                if (NullSafeCancellationRequested())
                    return;
                int start_node_pos = fp_nodes.Count;
                fp_nodes.AddRange(geomNode.CleanFieldPoints);
                int end_node_pos = fp_nodes.Count - 1;

                FPCollection fpc = new FPCollection(geomNode.UID, start_node_pos, end_node_pos);
                fp_objects.Add(fpc);

                // load the points associated with a volume...
                if (geomNode is IFieldPointSurface selection
                    && selection.FieldPointIndexToUIDs != null
                    && selection.FieldPointIndexToUIDs.Count > 0)
                {
                    for (int j = 0; j < selection.CleanFieldPoints.Count; j++)
                    {
                        // Local point j becomes global field point index j + start_node_pos.
                        if (selection.FieldPointIndexToUIDs.TryGetValue(j, out var vol_uids))
                        {
                            fp_ind2vols.Add(j + start_node_pos, vol_inds_from_uids(vol_uids, geomNode.UID));
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Turns a set of volume UIDs into a key zone index plus other zone indices. The field
        /// point node's own UID maps to _originalZones.Count, which is the index the outer zone
        /// takes when create_zone_for_outside_of_external appends it later in PrepMesh. UIDs
        /// matching no zone are skipped. The first match in enumeration order is the key, and later
        /// matches go into the set, which stays null when only one matches. With no match the
        /// result is (-1, null). Example: {A, B}, with A as zone 3 and B as zone 5, gives (3, {5}).
        /// </summary>
        private Tuple<int, HashSet<int>> vol_inds_from_uids(HashSet<string> uids, string fp_node_UID)
        {
            // map the uids of geometry volumes to zone indices
            if (uids == null)
                return null;
            if (_originalZones == null)
                return null;

            if (uids.Count == 1 && uids.First() == fp_node_UID)
                return new Tuple<int, HashSet<int>>(_originalZones.Count, null);
            // there's more than one volume!
            int key_volume = -1;
            HashSet<int> otherVolumes = null;
            foreach (string volumeUID in uids)
            {
                int volume_ind = -1;
                if (volumeUID != fp_node_UID)
                {
                    for (int i = 0; i < _originalZones.Count; i++)
                    {
                        if (_originalZones[i].uid_of_solid == volumeUID)
                        {
                            volume_ind = i;
                            break;
                        }
                    }
                }
                else
                {
                    volume_ind = _originalZones.Count;
                }
                if (volume_ind != -1)
                {
                    if (key_volume == -1)
                        key_volume = volume_ind;
                    else
                    {
                        if (otherVolumes is null)
                            otherVolumes = new HashSet<int>();
                        otherVolumes.Add(volume_ind);
                    }
                }
            }

            return new Tuple<int, HashSet<int>>(key_volume, otherVolumes);
        }

        // build the initial field stress
        private void build_initial_stresses()
        {
            // Feeds a fresh stress builder and runs it. The inputs are the zone volumes with
            // geometry, the global mesh nodes, the field points and the joint nodes, each node
            // tagged with the zone it lies in. The old builder is disposed, and the new one uses
            // the current cancellation token. It reads all_nodes, all_els, fp_nodes and the joint
            // lists, so PrepMesh must have finished first.
            fsb?.Dispose();
            fsb = new InitialFieldStressBuilder(proj, _cancellationToken);
            NotifyOfStatusChange("Pre-Processing Initial Stress");

            if (NullSafeCancellationRequested())
                return;
            int total = 6;
            NotifyOfStepChange(0, total);
            // Only the outer zone lacks a geometry node, and it is last, so zvList positions match
            // zone indices for the other zones.
            List<StressBuilder.ZoneVol> zvList = new List<StressBuilder.ZoneVol>(_originalZones.Count);
            foreach (Ex3Zone z_ in _originalZones)
            {
                if (z_.gn != null)
                    zvList.Add(new StressBuilder.ZoneVol(z_.gn, z_.staged_mat_id));
            }
            if (NullSafeCancellationRequested())
                return;
            NotifyOfStepChange(1, total);
            var nodes = new List<StressBuilder.NodeData>(all_nodes.Count);
            foreach (Point3D p in all_nodes)
            {
               nodes.Add(new StressBuilder.NodeData(p));
            }

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStepChange(2, total);
            var fieldNodes = new List<StressBuilder.NodeData>(fp_nodes.Count);
            for (int i = 0; i < fp_nodes.Count; i++)
            {
                StressBuilder.NodeData nd = new StressBuilder.NodeData(fp_nodes[i]);
                // Field points without volume information keep the NodeData defaults.
                if (fp_ind2vols.TryGetValue(i, out var volinfo))
                {
                    nd.volume_ind = volinfo.Item1;
                    nd.multi_vol = volinfo.Item2;
                }
                fieldNodes.Add(nd);
            }

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStepChange(3, total);
            var jointNodes = new List<StressBuilder.NodeData>(_jointNodes.Count);
            foreach (var jn in _jointNodes)
            {
                jointNodes.Add(new StressBuilder.NodeData(jn));
            }

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStepChange(4, total);
            // A node shared by elements of several zones keeps the zi of the last of those
            // elements in all_els.
            foreach(Ex3Element el in all_els)
            {
                nodes[el.v1].volume_ind = el.zi;
                nodes[el.v2].volume_ind = el.zi;
                nodes[el.v3].volume_ind = el.zi;
            }

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStepChange(5, total);
            // Joint elements without a zone are given to the zone whose uid is external. If no
            // zone has that uid, the index stays -1.
            int ext_zone = -1;
            for (int i = 0; i < OriginalZones.Count; i ++)
            {
                if (OriginalZones[i].uid_of_solid == "external")
                    ext_zone = i;
            }
            foreach(var el in _jointElements)
            {
                int volume_index = el.OriginalZoneIndex != -1 ? el.OriginalZoneIndex : ext_zone;
                jointNodes[el.V1].volume_ind = volume_index;
                jointNodes[el.V2].volume_ind = volume_index;
                jointNodes[el.V3].volume_ind = volume_index;
            }

            fsb.Nodes = nodes;
            fsb.Volumes = zvList;
            fsb.UsedSolidMaterials = usedSolidMaterials;
            fsb.FieldPoints = fieldNodes;
            fsb.JointPoints = jointNodes;
            fsb.HostRockMaterialID = uid_of_host_rock;
            fsb.is_external_less = proj.Examine3ModelGraph.GetIsModelExternaless();
            var ground_surf = proj.Examine3ModelGraph.Nodes.OfType<GroundSurfaceNode>().ToList();
            if (ground_surf.Count == 1)
            {
                fsb.GroundSurf = ground_surf.First();
            }
            // Includes index OriginalZones.Count, one past the last zone;
            // IndexOfMergedZoneFromOriginal returns -1 for it unless a group lists that number.
            for (int oz = 0; oz <= OriginalZones.Count; ++oz)
            {
                fsb.Vol2Mzone[oz] = IndexOfMergedZoneFromOriginal(oz);
            }

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStatusChange("Initializing Stress Builder");
            // Forwards builder progress to this class's listeners. The builder is new on each
            // call, so handlers do not pile up across calls.
            fsb.ProgressChanged += (value) => { ProgressChanged?.Invoke(value); };
            fsb.Initialize();
            if (NullSafeCancellationRequested())
                return;
            NotifyOfStatusChange("Calculating Stress");
            fsb.CalculateInitialFieldStress();
            NullSafeCancellationRequested();
        }

        /// <summary>
        /// Lists, for each zone uid, the indices of the all_els elements that have the zone on
        /// either side, so a coupled element appears under both of its zones. It scans all elements
        /// once per zone. GetPostProcessedMeshForVolume and WriteToFile read the result.
        /// </summary>
        private void PostProcessMeshZones()
        {
            _elementsForVolume = new Dictionary<string, List<int>>(_originalZones.Count);
            for (int i = 0; i < _originalZones.Count; i++)
            {
                NotifyOfStepChange(i, _originalZones.Count);
                if (NullSafeCancellationRequested())
                    return;
                var characterizingUID = _originalZones[i].uid_of_solid;
                _elementsForVolume[characterizingUID] = new List<int>();
                for (int j = 0; j < all_els.Count; j++)
                {
                    var element = all_els[j];
                    if (NullSafeCancellationRequested())
                        return;
                    if (element.zi == i || element.zo == i)
                    {
                        _elementsForVolume[characterizingUID].Add(j);
                    }
                }
            }
        }
        
        /// <summary>
        /// Sums, per stage, the load vectors applied to each global element. Load faces are meshed
        /// in surface mesh vertex numbers, so each face triangle is converted through v_remap and
        /// matched to an element by its sorted vertex triple. Face triangles that match no element
        /// are passed over. It needs v_remap and all_els from initialize_node_element_lists.
        /// </summary>
        private void ProcessingModelLoads()
        {
            // Same winding-independent key as Ex3Element.GetSortedVertexTuple.
            Tuple<int, int, int> GetSortedVertexTuple(int v1, int v2, int v3)
            {
                int[] vertices = { v1, v2, v3 };
                Array.Sort(vertices);
                return new Tuple<int, int, int>(vertices[0], vertices[1], vertices[2]);
            }

            // Example: loads of magnitude 10 and 5 along (0,0,-1) on element 12 in one stage leave
            // (0,0,-15) for element 12 in that stage.
            void AddElementToCollection(Stage currentStage, int elementID, string loadUID, Point3D componentLoad)
            {
                // the component loads of all loads on an element are summed per stage
                if (_perStageElementLoading[currentStage.UID].ContainsKey(elementID))
                {
                    _perStageElementLoading[currentStage.UID][elementID] += componentLoad;
                }
                else
                {
                    _perStageElementLoading[currentStage.UID][elementID] = componentLoad;
                }
            }

            //map vertices to element indices

            Dictionary<Tuple<int, int, int>, int> globalVertexToElementMap = new Dictionary<Tuple<int, int, int>, int>();
            for (int i = 0; i < all_els.Count; i++)
            {
                var currentElement = all_els[i];
                var gvote = GetSortedVertexTuple(currentElement.v1, currentElement.v2, currentElement.v3);
                // If two elements share a vertex triple, the later one in all_els is the one kept.
                globalVertexToElementMap[gvote] = i;
            }


            _perStageElementLoading = new Dictionary<string, Dictionary<int, Point3D>>();
            foreach (var stage in proj.Stages)
            {
                _perStageElementLoading[stage.UID] = new Dictionary<int, Point3D>();
            }
            var loads = proj.Examine3ModelGraph.getLeaves().Where(n => n is LoadGeometryNode).Cast<LoadGeometryNode>().ToList();
            var m = proj.Examine3ModelGraph.SurfaceMesh;
            var sourceMeshPoints = m.SurfaceMeshPoints;
            if (loads.Any())
            {
                var currentIndex = 0;
                // Progress counts sub-entity pieces across all load nodes.
                var total = loads.Sum(loadNode => loadNode.SubEntityPieceIdx.Count);
                foreach (var loadNode in loads)
                {
                    // Loads whose parent operation is not a PropertyApplicatorNode are skipped,
                    // since the sub-entity pieces are looked up on that parent.
                    var h = loadNode.ParentOperation as PropertyApplicatorNode;
                    if (!(h is null))
                    {
                        foreach (var subEntityPieceID in loadNode.SubEntityPieceIdx)
                        {
                            EntityPiece entityPiece = h.SubEntityPieces[subEntityPieceID];
                            NotifyOfStepChange(++currentIndex, total);
                            foreach (var currentStage in this.proj.Stages)
                            {
                                // Only stages whose applied property is a load condition
                                // contribute a load.
                                if (loadNode.AppliedProperties[currentStage] is Examine3LoadConditions loadConditions)
                                {
                                    Vector3D loadDirection =
                                        LoadGeometryNode.getLoadDirection(loadConditions, entityPiece, true);
                                    var triangles = proj.Examine3ModelGraph.SurfaceMesh.GetElementsForFace(entityPiece.Node.UID, entityPiece.RefID);
                                    if (triangles != null && triangles.Any())
                                    {
                                        foreach (var t in triangles)
                                        {
                                            var v1 = t.V1;
                                            v_remap.TryGetValue(t.V1, out v1);
                                            var v2 = t.V2;
                                            v_remap.TryGetValue(t.V2, out v2);
                                            var v3 = t.V3;
                                            v_remap.TryGetValue(t.V3, out v3);
                                            var gvote = GetSortedVertexTuple(v1, v2, v3);
                                            if (globalVertexToElementMap.TryGetValue(gvote, out int ei))
                                            {
                                                // The stage's magnitude is scaled along the load
                                                // direction, taken as a point so that the
                                                // per-element totals can be summed with +=.
                                                Point3D componentLoad = loadConditions.Magnitude(currentStage) * loadDirection.AsPoint;
                                                AddElementToCollection(currentStage, ei, loadNode.UID, componentLoad);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the mesh prep steps in a fixed order, announcing each with a status message and
        /// stopping at the first cancellation. Used properties give the host rock ID that volumes
        /// need. Field points and joints look zones up by uid and run before the outer zone is
        /// added. The node and element lists are built before zone post-processing and loads, which
        /// read them. The zone, node, element, field point and joint lists are only appended to, so
        /// a second call adds to what the first left.
        /// </summary>
        public void PrepMesh(List<FieldPointNode> fp_geomnodes)
        {
            // A fresh token clears any earlier cancellation for this run.
            _cancellationToken = new RFCCancellationToken();
            NotifyOfStatusChange("Initializing Used Properties");
            _anythingToPrep = InitializeUsedProperties();
            if (!_anythingToPrep)
            {
                return;
            }

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStatusChange("Collecting Volumes");
            CollectVolumes();

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStatusChange("Collecting Field Points");
            CollectFieldPoints(fp_geomnodes);

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStatusChange("Collecting Joint Nodes");
            CollectJointInformation();

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStatusChange("Collecting Ground Surface");
            CollectGroundSurfaceInformation();

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStatusChange("Initializing Node Element List");
            initialize_node_element_lists();

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStatusChange("Processing Zones");
            PostProcessMeshZones();

            if (NullSafeCancellationRequested())
                return;
            NotifyOfStatusChange("Processing Loads");
            ProcessingModelLoads();
        }

        /// <summary>
        /// Builds the initial field stress from PrepMesh's results. It returns at once when
        /// PrepMesh has not run or found no solid material, since _anythingToPrep is then false.
        /// </summary>
        public void PrepInitialStress()
        {
            if (!_anythingToPrep)
            {
                return;
            }

            if (NullSafeCancellationRequested())
                return;
            build_initial_stresses();

        }

        #endregion

        /**********************************************************************************/
        /* IO Functions                                                                   */
        /**********************************************************************************/
        #region IO

        public bool WriteToTemp()
        {
            // Returns the persister's success flag and discards its out value.
            return Persister.SaveTempCompute(proj, out _);
        }

        /// <summary>
        /// Returns the nodes and triangles to show for a volume in a stage. The ground surface UID
        /// yields its local nodes and all its triangles. A zone UID yields all_nodes, so indices
        /// stay global, plus only the triangles whose two sides carry different materials in that
        /// stage, leaving out faces between same-material zones. Any other UID gives null.
        /// </summary>
        public Tuple<List<Point3D>, List<IndexTriangle>> GetPostProcessedMeshForVolume(string volumeGUID, Stage currentStage)
        {
            if (_groundSurfaceUID == volumeGUID)
                return new Tuple<List<Point3D>, List<IndexTriangle>>(GSurfNodes, GSurfElements.Select(el => el.ToIndexTriangle()).ToList());
            if (_elementsForVolume != null && _elementsForVolume.ContainsKey(volumeGUID))
            {
                var elementIndices = _elementsForVolume[volumeGUID];
                List<IndexTriangle> triangles_with_interface = new List<IndexTriangle>();
                foreach (var elementIndex in elementIndices)
                {
                    var el = all_els[elementIndex];
                    var zi = _originalZones[el.zi].staged_mat_id[currentStage];
                    var zo = _originalZones[el.zo].staged_mat_id[currentStage];
                    if (!zi.Equals(zo, StringComparison.InvariantCulture))
                    {
                        triangles_with_interface.Add(el.ToIndexTriangle());
                    }
                }
                return new Tuple<List<Point3D>, List<IndexTriangle>>(all_nodes, triangles_with_interface);
            }

            return null;
        }

        /// <summary>
        /// Reads the prep state back in exactly the order WriteToFile writes it, since a mismatch
        /// would shift every later value. Each later section is read only when the file's version
        /// metadata reaches the point that section needs. Older files therefore leave those fields
        /// at whatever they held before the call.
        /// </summary>
        public void ReadFromFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
        {
            
            double doc_version = shDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");

            int zone_count = shRootObject.ReadInt32();
            _originalZones = new List<Ex3Zone>(zone_count);
            for (int i = 0; i < zone_count; ++i)
            {
                var zone = new Ex3Zone();
                // The project's current stages are passed so that stored material IDs can be
                // matched back to Stage objects.
                zone.ReadFromFile(shDoc, shRootObject, proj.Stages);
                _originalZones.Add(zone);
            }

            int ele_count = shRootObject.ReadInt32();
            all_els = new List<Ex3Element>(ele_count);
            for (int i = 0; i < ele_count; ++i)
            {
                Ex3Element el = new Ex3Element();
                el.ReadFromFile(shDoc, shRootObject);
                all_els.Add(el);
            }

            int node_count = shRootObject.ReadInt32();
            all_nodes = new List<Point3D>(node_count);
            for (int i = 0; i < node_count; ++i)
            {
                double x = shRootObject.ReadDouble();
                double y = shRootObject.ReadDouble();
                double z = shRootObject.ReadDouble();
                all_nodes.Add(new Point3D(x, y, z));
            }

            int dup_count = shRootObject.ReadInt32();
            dup_nodes = new Dictionary<int, List<int>>();
            for (int i = 0; i < dup_count; ++i)
            {
                int key = shRootObject.ReadInt32();
                int list_size = shRootObject.ReadInt32();
                dup_nodes[key] = new List<int>(list_size);
                for (int j = 0; j < list_size; ++j)
                {
                    dup_nodes[key].Add(shRootObject.ReadInt32());
                }
            }

            int merge_count = shRootObject.ReadInt32();
            merged_zones = new List<List<int>>(merge_count);
            for (int i = 0; i < merge_count; ++i)
            {
                int list_size = shRootObject.ReadInt32();
                merged_zones.Add(new List<int>(list_size));
                for (int j = 0; j < list_size; ++j)
                {
                    merged_zones[i].Add(shRootObject.ReadInt32());
                }
            }

            int fp_count = shRootObject.ReadInt32();
            fp_objects = new List<FPCollection>(fp_count);
            for (int i = 0; i < fp_count; ++i)
            {
                FPCollection fpc = new FPCollection();
                fpc.ReadFromFile(shDoc, shRootObject);
                fp_objects.Add(fpc);
            }

            int dup_nodes_count = shRootObject.ReadInt32();
            DuplicateFieldPointList = new List<Tuple<int, HashSet<int>>>(dup_nodes_count);
            for (int i = 0; i < dup_nodes_count; i++)
            {
                int key = shRootObject.ReadInt32();
                int vCount = shRootObject.ReadInt32();
                var hashSet = new HashSet<int>(vCount);
                DuplicateFieldPointList.Add(new Tuple<int, HashSet<int>>(key, hashSet));
                for (int j = 0; j < vCount; j++)
                {
                    hashSet.Add(shRootObject.ReadInt32());
                }
            }

            //used for writing each element's information to the Vx file per volume...
            if (doc_version < 1.023)
            {
                shRootObject.ReadInt32(); // padding in older files
            }
            int elementCollectionCount = shRootObject.ReadInt32();
            _elementsForVolume = new Dictionary<string, List<int>>();
            for (int i = 0; i < elementCollectionCount; i++)
            {
                var characterizingUID = shRootObject.ReadString();
                var elementCountForVolume = shRootObject.ReadInt32();
                _elementsForVolume[characterizingUID] = new List<int>(elementCountForVolume);
                for (int j = 0; j < elementCountForVolume; j++)
                {
                    _elementsForVolume[characterizingUID].Add(shRootObject.ReadInt32());
                }
            }

            if (doc_version >= 1.006)
            {
                int numJointCollections = shRootObject.ReadInt32();
                _jointObjects = new List<JointCollection>(numJointCollections);
                for (int i = 0; i < numJointCollections; i++)
                {
                    JointCollection jc = new JointCollection();
                    jc.ReadFromFile(shDoc, shRootObject);
                    _jointObjects.Add(jc);
                }

                _numAllJointNodes = shRootObject.ReadInt32();

                var fpNodeCount = shRootObject.ReadInt32();
                fp_nodes = new List<Point3D>(fpNodeCount);
                for (int i = 0; i < fpNodeCount; ++i)
                {
                    double x = shRootObject.ReadDouble();
                    double y = shRootObject.ReadDouble();
                    double z = shRootObject.ReadDouble();
                    fp_nodes.Add(new Point3D(x, y, z));
                }

                var jointNodeCount = shRootObject.ReadInt32();
                _jointNodes = new List<Point3D>(jointNodeCount);
                for (int i = 0; i < jointNodeCount; ++i)
                {
                    double x = shRootObject.ReadDouble();
                    double y = shRootObject.ReadDouble();
                    double z = shRootObject.ReadDouble();
                    _jointNodes.Add(new Point3D(x, y, z));
                }

                var duplicateJointNodeCount = shRootObject.ReadInt32();
                _duplicateJointNodeToOriginalNode = new Dictionary<int, int>(duplicateJointNodeCount);
                for (int i = 0; i < duplicateJointNodeCount; ++i)
                {
                    int duplicateNodeIndex = shRootObject.ReadInt32();
                    int originalNodeIndex = shRootObject.ReadInt32();
                    _duplicateJointNodeToOriginalNode[duplicateNodeIndex] = originalNodeIndex;
                }

                int jointElementCount = shRootObject.ReadInt32();
                _jointElements = new List<Ex3JointElement>(jointElementCount);
                for (int i = 0; i < jointElementCount; ++i)
                {
                    var el = new Ex3JointElement();
                    el.ReadFromFile(shDoc, shRootObject);
                    _jointElements.Add(el);
                }

                int numJointEdgeNodesCollections = shRootObject.ReadInt32();
                _allJointEdgeNodes = new List<Tuple<eJointEdgeConditions, List<int>>>(numJointEdgeNodesCollections);
                for (int i = 0; i < numJointEdgeNodesCollections; i++)
                {
                    var jointEdgeCondition = shRootObject.ReadEnum<eJointEdgeConditions>();
                    int nodeIndexCount = shRootObject.ReadInt32();
                    var nodeIndices = new List<int>(nodeIndexCount);
                    for (int j = 0; j < nodeIndexCount; j++)
                    {
                        nodeIndices.Add(shRootObject.ReadInt32());
                    }
                    
                    _allJointEdgeNodes.Add(new Tuple<eJointEdgeConditions, List<int>>(jointEdgeCondition, nodeIndices));
                }

                // The builder is replaced and reads its own state from the stream at this point,
                // matching where WriteToFile calls fsb.WriteToFile.
                fsb = new InitialFieldStressBuilder(proj, _cancellationToken);
                fsb.ReadFromFile(shRootObject, shDoc);
                
            }

            if (doc_version >= 1.01)
            {
                //Stores original and duplicated joint nodes
                int originalJointNodeDuplicationCount = shRootObject.ReadInt32();
                _originalJointNodeToDuplicatedNodes = new Dictionary<int, List<int>>(originalJointNodeDuplicationCount);
                for (int i = 0; i < originalJointNodeDuplicationCount; i++)
                {
                    var originalNodeInt = shRootObject.ReadInt32();
                    var duplicateNodeCount = shRootObject.ReadInt32();
                    _originalJointNodeToDuplicatedNodes[originalNodeInt] = new List<int>(duplicateNodeCount);
                    for (int j = 0; j < duplicateNodeCount; j++)
                    {
                        _originalJointNodeToDuplicatedNodes[originalNodeInt].Add(shRootObject.ReadInt32());
                    }
                }
            }

            if (doc_version >= 1.014)
            {
                var perStageElementLoadingCollectionCount = shRootObject.ReadInt32();
                _perStageElementLoading = new Dictionary<string, Dictionary<int, Point3D>>(perStageElementLoadingCollectionCount);
                for (int i = 0; i < perStageElementLoadingCollectionCount; i++)
                {
                    var stageID = shRootObject.ReadString();
                    var elementCountWithLoads = shRootObject.ReadInt32();
                    _perStageElementLoading[stageID] = new Dictionary<int, Point3D>(elementCountWithLoads);

                    for (int j = 0; j < elementCountWithLoads; j++)
                    {
                        int elementIndex = shRootObject.ReadInt32();
                        double x = shRootObject.ReadDouble();
                        double y = shRootObject.ReadDouble();
                        double z = shRootObject.ReadDouble();
                        var loadPoint = new Point3D(x, y, z);
                        _perStageElementLoading[stageID][elementIndex] = loadPoint;
                    }
                }
            }

            if (doc_version >= 1.02)
            {
                _numAllGSurfNodes = shRootObject.ReadInt32();
                _gsurfNodes = new List<Point3D>(_numAllGSurfNodes);
                for (int i = 0; i < _numAllGSurfNodes; i++)
                {
                    double x = shRootObject.ReadDouble();
                    double y = shRootObject.ReadDouble();
                    double z = shRootObject.ReadDouble();
                    _gsurfNodes.Add(new Point3D(x, y, z));
                }

                var gsurfElementCount = shRootObject.ReadInt32();
                _gsurfElements = new List<Ex3Element>(gsurfElementCount);
                for (int i = 0; i < gsurfElementCount; ++i)
                {
                    var el = new Ex3Element();
                    el.ReadFromFile(shDoc, shRootObject);
                    _gsurfElements.Add(el);
                }
            }

            if (doc_version >= 1.021)
            {
                _groundSurfaceUID = shRootObject.ReadString();
            }
        }

        /// <summary>
        /// Writes every section unconditionally, in the order ReadFromFile reads the newest layout.
        /// Zones, elements, collections and joint elements write their own records inline where
        /// they appear.
        /// </summary>
        public void WriteToFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
        {
            shRootObject.Write(_originalZones.Count);
            foreach (Ex3Zone z in _originalZones)
                z.WriteToFile(shDoc, shRootObject);

            shRootObject.Write(all_els.Count);
            foreach (Ex3Element el in all_els)
                el.WriteToFile(shDoc, shRootObject);

            shRootObject.Write(all_nodes.Count);
            foreach (Point3D nd in all_nodes)
            {
                shRootObject.Write(nd.X);
                shRootObject.Write(nd.Y);
                shRootObject.Write(nd.Z);
            }

            shRootObject.Write(dup_nodes.Count);
            foreach (KeyValuePair<int, List<int>> kvp in dup_nodes)
            {
                shRootObject.Write(kvp.Key);
                shRootObject.Write(kvp.Value.Count);
                foreach (int i in kvp.Value)
                {
                    shRootObject.Write(i);
                }
            }

            shRootObject.Write(merged_zones.Count);
            foreach (List<int> l in merged_zones)
            {
                shRootObject.Write(l.Count);
                foreach (int i in l)
                {
                    shRootObject.Write(i);
                }
            }

            shRootObject.Write(fp_objects.Count);
            foreach (FPCollection fpc in fp_objects)
                fpc.WriteToFile(shDoc, shRootObject);


            shRootObject.Write(DuplicateFieldPointList.Count);
            foreach (var tuple  in DuplicateFieldPointList)
            {
                shRootObject.Write(tuple.Item1);
                shRootObject.Write(tuple.Item2.Count);
                foreach (var index in tuple.Item2)
                {
                    shRootObject.Write(index);
                }
            }

            shRootObject.Write(_elementsForVolume.Count);
            foreach (var pair in _elementsForVolume)
            {
                shRootObject.Write(pair.Key);
                shRootObject.Write(pair.Value.Count);
                foreach (var element in pair.Value)
                {
                    shRootObject.Write(element);
                }
            }

            shRootObject.Write(_jointObjects.Count);
            foreach (JointCollection jc in _jointObjects)
                jc.WriteToFile(shDoc, shRootObject);

            shRootObject.Write(_numAllJointNodes);

            shRootObject.Write(fp_nodes.Count);
            foreach (Point3D nd in fp_nodes)
            {
                shRootObject.Write(nd.X);
                shRootObject.Write(nd.Y);
                shRootObject.Write(nd.Z);
            }

            shRootObject.Write(_jointNodes.Count);
            foreach (Point3D nd in _jointNodes)
            {
                shRootObject.Write(nd.X);
                shRootObject.Write(nd.Y);
                shRootObject.Write(nd.Z);
            }

            shRootObject.Write(DuplicateJointNodeToOriginalNode.Count);
            //the dictionary keys and values below are just indices
            foreach (var pair in DuplicateJointNodeToOriginalNode)
            {
                shRootObject.Write(pair.Key);
                shRootObject.Write(pair.Value);
            }

            shRootObject.Write(JointElements.Count);
            foreach (var element in JointElements)
            {
                element.WriteToFile(shDoc, shRootObject);
            }

            shRootObject.Write(AllJointEdgeNodes.Count);
            foreach (var pair in AllJointEdgeNodes)
            {
                shRootObject.WriteEnum<eJointEdgeConditions>(pair.Item1);
                shRootObject.Write(pair.Item2.Count);
                foreach (var nodeIndex in pair.Item2)
                {
                    shRootObject.Write(nodeIndex);
                }
            }

            // The builder's state sits between the joint edge nodes and the joint node duplication
            // map, the same place ReadFromFile reads it.
            fsb.WriteToFile(shRootObject, shDoc);

            shRootObject.Write(OriginalJointNodeToDuplicatedNodes.Count);
            foreach (var pair in OriginalJointNodeToDuplicatedNodes)
            {
                shRootObject.Write(pair.Key);
                shRootObject.Write(pair.Value.Count);
                foreach (var newNodeIndex in pair.Value)
                {
                    shRootObject.Write(newNodeIndex);
                }
            }

            shRootObject.Write(_perStageElementLoading.Count);
            foreach (var stage_pair in _perStageElementLoading)
            {
                shRootObject.Write(stage_pair.Key);
                shRootObject.Write(stage_pair.Value.Count);
                foreach (var element_pair in stage_pair.Value)
                {
                    shRootObject.Write(element_pair.Key);
                    shRootObject.Write(element_pair.Value.X);
                    shRootObject.Write(element_pair.Value.Y);
                    shRootObject.Write(element_pair.Value.Z);
                }
            }

            //gsurfNodes
            shRootObject.Write(_gsurfNodes.Count);
            foreach (Point3D nd in _gsurfNodes)
            {
                shRootObject.Write(nd.X);
                shRootObject.Write(nd.Y);
                shRootObject.Write(nd.Z);
            }

            shRootObject.Write(GSurfElements.Count);
            foreach (var element in GSurfElements)
            {
                element.WriteToFile(shDoc, shRootObject);
            }
            shRootObject.Write(_groundSurfaceUID);
        }

        #endregion

        #region Intermediate File Classes

        /// <summary>
        /// One volume's triangles in surface mesh vertex numbers, with per-vertex bookkeeping
        /// indexed by local vertex number. LocalIndex converts a surface mesh vertex to that local
        /// number, which is the index used in refs and v_of_merged_el.
        /// </summary>
        public class Ex3Zone
        {
            /// <summary>
            /// Used by file reading; leaves every field except staged_mat_id unset.
            /// </summary>
            internal Ex3Zone() { }

            /// <summary>
            /// Collects the distinct vertices used by the triangles. Each vertex gets a local
            /// number from its position in the set's enumeration, stored both in Vertices and in
            /// the reverse map. A null geometry node makes the uid external. refs start at zero and
            /// v_of_merged_el at false for each vertex, and els starts empty.
            /// </summary>
            public Ex3Zone(IList<IndexTriangle> Triangles_, GeometryNode gn_)
            {
                Triangles = Triangles_.ToList();

                HashSet<int> usedInd = new HashSet<int>(Triangles.Count * 3);
                foreach (IndexTriangle it in Triangles)
                {
                    usedInd.Add(it.V1);
                    usedInd.Add(it.V2);
                    usedInd.Add(it.V3);
                }

                Vertices = new List<int>(usedInd.Count);
                _masterToLocalMap = new Dictionary<int, int>(usedInd.Count);
                int localIndex = 0;
                foreach (int i in usedInd)
                {
                    Vertices.Add(i);
                    _masterToLocalMap[i] = localIndex++;
                }

                gn = gn_;
                uid_of_solid = ((gn_ is null) ? "external" : gn_.UID);
                refs = Enumerable.Repeat(0, Vertices.Count).ToList();
                v_of_merged_el = Enumerable.Repeat(false, Vertices.Count).ToList();
                els = new List<Ex3Element>();
            }

            /// <summary>
            /// Restores the uid, vertices, vertex map, triangles and stage materials. refs,
            /// v_of_merged_el, els, gn and the flags are not stored and stay at their defaults.
            /// Stored stage UIDs with no matching stage in the given list are dropped.
            /// </summary>
            public void ReadFromFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject, IEnumerable<Stage> stages)
            {
                uid_of_solid = shRootObject.ReadString();

                int verts_count = shRootObject.ReadInt32();
                Vertices = new List<int>(verts_count);
                for (int i = 0; i < verts_count; ++i)
                {
                    Vertices.Add(shRootObject.ReadInt32());
                }

                _masterToLocalMap = new Dictionary<int, int>(verts_count);
                for (int i = 0; i < verts_count; ++i)
                {
                    // The map holds one entry per vertex, so no separate count is stored and the
                    // vertex count bounds this loop.
                    int key = shRootObject.ReadInt32();
                    int value = shRootObject.ReadInt32();
                    _masterToLocalMap.Add(key, value);
                }

                int tri_count = shRootObject.ReadInt32();
                Triangles = new List<IndexTriangle>(tri_count);
                for (int i = 0; i < tri_count; ++i)
                {
                    int v1 = shRootObject.ReadInt32();
                    int v2 = shRootObject.ReadInt32();
                    int v3 = shRootObject.ReadInt32();
                    Triangles.Add(new IndexTriangle(v1, v2, v3));
                }

                int s_material_count = shRootObject.ReadInt32();
                staged_mat_id = new Dictionary<Stage, string>();
                for (int i = 0; i < s_material_count; ++i)
                {
                    string s_uid = shRootObject.ReadString();
                    string mat_id = shRootObject.ReadString();
                    foreach (Stage s in stages)
                    {
                        if (s.UID == s_uid)
                        {
                            staged_mat_id[s] = mat_id;
                            break;
                        }
                    }
                }

            }

            public void WriteToFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
            {
                shRootObject.Write(uid_of_solid);

                shRootObject.Write(Vertices.Count);
                foreach (int v in Vertices)
                {
                    shRootObject.Write(v);
                }
                
                foreach (KeyValuePair<int, int> pair in _masterToLocalMap)
                {
                    shRootObject.Write(pair.Key);
                    shRootObject.Write(pair.Value);
                }

                shRootObject.Write(Triangles.Count);
                foreach (IndexTriangle it in Triangles)
                {
                    shRootObject.Write(it.V1);
                    shRootObject.Write(it.V2);
                    shRootObject.Write(it.V3);
                }

                shRootObject.Write(staged_mat_id.Count);
                foreach (KeyValuePair<Stage, string> kvp in staged_mat_id)
                {
                    shRootObject.Write(kvp.Key.UID);
                    shRootObject.Write(kvp.Value);
                }
            }

            /// <summary>
            /// Throws KeyNotFoundException, as a Dictionary indexer does, for a vertex that no
            /// triangle of this zone uses.
            /// </summary>
            public int LocalIndex(int globalIndex)
            {
                return _masterToLocalMap[globalIndex];
            }

            // members
            public GeometryNode gn;
            public string uid_of_solid { get; set; }
            /// <summary>
            /// Material ID per stage; merging, the host rock tests and post-processing compare
            /// these stage by stage.
            /// </summary>
            public Dictionary<Stage, string> staged_mat_id = new Dictionary<Stage, string>();
            public List<int> Vertices;
            private Dictionary<int, int> _masterToLocalMap;
            public List<IndexTriangle> Triangles;
            public List<int> refs; // this is a reference count of triangles that use this vertex
            public List<bool> v_of_merged_el; // mark that it's part of a merged element
            public List<Ex3Element> els; // this is a list of all the elements in this volume 

            // things to note:
            // 'external' might be a part of a collision merged zone
            //    * this makes this is a 'non-physical' zone...
            //    * this gets an index in the merged zone, but not represented in the vdm output...
            public bool always_excavated;
            public bool always_host_rock;
            public bool is_outer; // the zone has a raw external surface
        }
        
        /// <summary>
        /// An intermediate file element
        /// </summary>
        public class Ex3Element
        {
            /// <summary>
            /// Defaults mark no zones and no vertices (-1), with bimat false, before ReadFromFile
            /// overwrites them.
            /// </summary>
            public Ex3Element()
            {
                this.zi = -1;
                this.zo = -1;
                this.v1 = this.v2 = this.v3 = -1;
                this.bimat = false;
            }

            /// <summary>
            /// Vertices are copied as given, so they keep the numbering t uses until they are
            /// remapped.
            /// </summary>
            public Ex3Element(IndexTriangle t, int zi_, int zo_)
            {
                v1 = t.V1;
                v2 = t.V2;
                v3 = t.V3;
                zi = zi_;
                zo = zo_;
                bimat = false;
            }

            public IndexTriangle ToIndexTriangle()
            {
                return new IndexTriangle(v1, v2, v3);
            }

            public void ReadFromFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
            {
                v1 = shRootObject.ReadInt32();
                v2 = shRootObject.ReadInt32();
                v3 = shRootObject.ReadInt32();
                zi = shRootObject.ReadInt32();
                zo = shRootObject.ReadInt32();
                bimat = shRootObject.ReadBoolean();
            }

            public void WriteToFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
            {
                shRootObject.Write(v1);
                shRootObject.Write(v2);
                shRootObject.Write(v3);
                shRootObject.Write(zi);
                shRootObject.Write(zo);
                shRootObject.Write(bimat);
            }

            /// <summary>
            /// Sorting makes the key independent of winding and starting vertex: (9,2,5) and
            /// (5,9,2) both give (2,5,9).
            /// </summary>
            public Tuple<int, int, int> GetSortedVertexTuple()
            {
                int[] vertices = {v1, v2, v3};
                Array.Sort(vertices);
                return new Tuple<int, int, int>(vertices[0], vertices[1], vertices[2]);
            }
            
            /// <summary>
            /// v1 to v3 index the surface mesh before remapping and all_nodes after it, or local
            /// ground nodes for ground elements. zi is the zone owning the element, zo the zone on
            /// its other side, and -1 means none.
            /// </summary>
            public int v1, v2, v3, zi, zo;
            public bool bimat; // p.s. careful when filling this in.  Initialize to false.  Setting it only to 'true' leads to problems....
        }

        /// <summary>
        /// A joint triangle in global joint node numbering, plus the zone it lies in and its joint
        /// material index, both -1 when unknown.
        /// </summary>
        public class Ex3JointElement : IndexTriangle
        {
            public int OriginalZoneIndex;
            public int JointMaterialIndex;

            public Ex3JointElement() : base(-1, -1, -1)
            {
                OriginalZoneIndex = -1;
                JointMaterialIndex = -1;
            } 
            
            /// <summary>
            /// Shifts the joint-local vertex numbers of t by startingIndex.
            /// </summary>
            public Ex3JointElement(IndexTriangle t, int jointMaterialIndex, int startingIndex, int originalZoneIndex) : base(t.V1 + startingIndex, t.V2 + startingIndex, t.V3 + startingIndex)
            {
                this.OriginalZoneIndex = originalZoneIndex;
                JointMaterialIndex = jointMaterialIndex;
            }

            public void ReadFromFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
            {
                V1 = shRootObject.ReadInt32();
                V2 = shRootObject.ReadInt32();
                V3 = shRootObject.ReadInt32();
                OriginalZoneIndex = shRootObject.ReadInt32();
                JointMaterialIndex = shRootObject.ReadInt32();
            }

            public void WriteToFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
            {
                shRootObject.Write(V1);
                shRootObject.Write(V2);
                shRootObject.Write(V3);
                shRootObject.Write(OriginalZoneIndex);
                shRootObject.Write(JointMaterialIndex);
            }
            
            public Tuple<int, int, int> GetSortedVertexTuple()
            {
                int[] vertices = {V1, V2, V3};
                Array.Sort(vertices);
                return new Tuple<int, int, int>(vertices[0], vertices[1], vertices[2]);
            }
        
        }

        /// <summary>
        /// Locates one joint's block in the shared joint lists by its node and element index
        /// ranges.
        /// </summary>
        public class JointCollection
        {
            private string _uidOfJoint;
            private int _firstNodeIndex;
            private int _lastNodeIndex;
            private int _firstElementIndex;
            private int _lastElementIndex;

            public string UIDOfJoint => _uidOfJoint;
            public int FirstNodeIndex => _firstNodeIndex;
            public int LastNodeIndex => _lastNodeIndex;
            public int FirstElementIndex => _firstElementIndex;
            public int LastElementIndex => _lastElementIndex;
            
            
            public JointCollection() { }

            public JointCollection(string UIDOfJoint, int firstNodeIndex, int lastNodeIndex, int firstElementIndex, int lastElementIndex)
            {
                this._uidOfJoint = UIDOfJoint;
                this._firstNodeIndex = firstNodeIndex;
                this._lastNodeIndex = lastNodeIndex;
                this._firstElementIndex = firstElementIndex;
                this._lastElementIndex = lastElementIndex;
            }
        
            /// <summary>
            /// Files below the element-range version store only the node range, leaving the element
            /// indices at zero.
            /// </summary>
            public void ReadFromFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
            {
                double doc_version = shDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");

                _uidOfJoint = shRootObject.ReadString();
                _firstNodeIndex = shRootObject.ReadInt32();
                _lastNodeIndex = shRootObject.ReadInt32();
                if (doc_version >= 1.007)
                {
                    _firstElementIndex = shRootObject.ReadInt32();
                    _lastElementIndex = shRootObject.ReadInt32();
                }
            }
            
            public void WriteToFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
            {
                shRootObject.Write(_uidOfJoint);
                shRootObject.Write(_firstNodeIndex);
                shRootObject.Write(_lastNodeIndex);
                shRootObject.Write(_firstElementIndex);
                shRootObject.Write(_lastElementIndex);
            }
        }

        /// <summary>
        /// One field point node's inclusive range of indices in fp_nodes, identified by that node's
        /// UID.
        /// </summary>
        public class FPCollection
        {
            public FPCollection() { }
            public FPCollection(string uid_of_gn_, int first_, int last_)
            {
                uid_of_gn = uid_of_gn_;
                first = first_;
                last = last_;
            }

            public void ReadFromFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
            {
                uid_of_gn = shRootObject.ReadString();
                first = shRootObject.ReadInt32();
                last = shRootObject.ReadInt32();
            }

            public void WriteToFile(SerialHierarchicalDocumentWithMetadata shDoc, SerialHierarchicalObjectElement shRootObject)
            {
                shRootObject.Write(uid_of_gn);
                shRootObject.Write(first);
                shRootObject.Write(last);

            }

            // members
            public string uid_of_gn;
            public int first;
            public int last;

        }
        #endregion


    }

}
