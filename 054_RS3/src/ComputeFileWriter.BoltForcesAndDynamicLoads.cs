/*
 * Writes the bolt force and dynamic load sections of a compute text file through the shared writer
 * fw, one stage at a time. The two bolt methods walk bolt nodes, look up their mesh elements in
 * bolt_elements, and emit pretension or pull-out force lines whose sign depends on whether the
 * stage installs or removes the bolt. For dynamics, initialize_dynamic_load_library copies the
 * project's load library and resets the ID maps. On the first stage, write_dynamic_functions then
 * writes every time function and records its function ID in dynamic_ids. The *_to_string
 * formatters later read those IDs to build boundary, mass and transmitting element lines. Node
 * indices are held 0-based and written 1-based.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Collects one "pretension forces:" line per bolt element group for stage s. The section
        /// is written only if at least one line was produced. Each force is the unit vector from
        /// the group's first node to its last, scaled by the bolt's pretension force and by +1 or
        /// -1 from the stage.
        /// </summary>
        private void write_bolt_staged_pretension_forces(Stage s, IList<LORRAVIA.IBoltNode> bgns)
        {
            
            var forcesStr = new List<string>();

            foreach (var bgn in bgns)
            {
                // Bolt nodes whose property is not RS3BoltData carry no pretension data and are
                // skipped.
                if (!(bgn.BoltProperty is RS3BoltData boltProperty))
                    continue;

                // A bolt node with no entry in bolt_elements has no meshed elements, so nothing is
                // written for it.
                if (bolt_elements.TryGetValue(bgn.UID, out var elements))
                {
                    var pretensionForce = 0.0;
                    // Only Swellex and tieback bolts have a pretension force. The three listed
                    // types leave the switch with continue, which moves on to the next bolt node.
                    // Any other type keeps 0.0 and is dropped by the tolerance check below.
                    switch (boltProperty.BoltType)
                    {
                        case BoltType.FULLY_BONDED:
                        case BoltType.END_ANCHORED:
                        case BoltType.PLAIN_STRAND_CABLE:
                            continue;
                        case BoltType.SWELLEX_BOLT:
                            pretensionForce = (boltProperty.BoltTypeProps as SwellexBolt).PreTensioningForce;
                            break;
                        case BoltType.TIEBACK_BOLT:
                            pretensionForce = (boltProperty.BoltTypeProps as TieBackBolt).PreTensioningForce;
                            break;
                    }


                    // A force this close to zero would only write zero lines, so the bolt is
                    // skipped.
                    if (Math.Abs(pretensionForce) < 1.490116119385e-08)
                        continue;
                  

                    // Keys are copied to a list first, and each group is then fetched by key.
                    List<int> bolt_ids = elements.Select(t => t.Key).ToList();

                    foreach (var bolt_id in bolt_ids)
                    {
                        var elements_with_id = elements[bolt_id];
                        // Interface elements are excluded. The first remaining element stands for
                        // the whole group when choosing nodes and direction.
                        var list_of_bolt_elements = elements_with_id?.Where(b => !(b is BoltInterfaceElement))?.ToList();
                        if (list_of_bolt_elements is null || list_of_bolt_elements.Count == 0)
                            continue;
                        IBoltElement b_element = list_of_bolt_elements.First();
                        ///print the id and node position
                        if (b_element?.nIDs != null && b_element.nIDs.Count != 0 && b_element.nodes != null && b_element.nodes.Count != 0)
                        {

                            string str = "";
                            // nIDs are 0-based mesh indices; one is added because the file numbers
                            // nodes from 1.
                            var nodeIDStart = b_element.nIDs.First() + 1;
                            var nodeIDEnd = b_element.nIDs.Last() + 1;

                            Point3D startNode = b_element.nodes.First();
                            Point3D endNode = b_element.nodes.Last();
                            if (startNode != null && endNode != null)
                            {


                                double sign = 1.0;
                                // In the install stage the pretension is applied (+1). In the
                                // remove stage it is applied reversed (-1), which cancels the
                                // earlier load.
                                if (s == b_element.install_stage)
                                {
                                    sign = 1.0;
                                }
                                else if (s == b_element.remove_stage)
                                {
                                    sign = -1.0;
                                }
                                else
                                {
                                    // Any other stage falls here. Both life signs are 1.0, so sign
                                    // becomes 0 and the check below skips the group for this
                                    // stage.
                                    project.previous(s);
                                    var PreviousLifeSign = 1.0;
                                    var CurrentLifeSign = 1.0;
                                    sign = PreviousLifeSign - CurrentLifeSign;
                                    // A zero sign skips this element group, so no line is
                                    // written for it in this stage.
                                    if (Math.Abs(sign) < 1.490116119385e-08)
                                        continue;
                                }


                                // Pretension acts from the first node toward the last. The
                                // pull-out method uses the opposite direction.
                                var forceDirection = new Vector3D(startNode, endNode);

                                forceDirection.Normalize();
                                

                                // Example: start (0,0,0), end (0,0,2), force 100 in the remove
                                // stage gives the unit vector (0,0,1) scaled by -100, i.e.
                                // (0,0,-100).
                                forceDirection *= pretensionForce * sign;

                                // A crossing element with the same e_cxn as the chosen element is
                                // preferred when looking up the connected element. If none exists,
                                // the chosen element itself is used.
                                var bce = list_of_bolt_elements.OfType<BoltCrossingElement>().FirstOrDefault(t => t.e_cxn == b_element.e_cxn);
                                var element_connection_counter = get_connected_element(bce ?? b_element);

                                // Example: nIDs starting at 5 and a connected element counter of
                                // 11 give "n: 6 element: 12 fx: ... fy: ... fz: ...". The element
                                // number is written 1-based too.
                                string addForces = string.Format("n: {0} element: {1} fx: {2} fy: {3} fz: {4}", nodeIDStart, element_connection_counter +1, forceDirection.X, forceDirection.Y, forceDirection.Z);
                                forcesStr.Add(addForces);
                            }
                        }
                    }
                }
            }

            // An empty list writes nothing at all, so the file gets no empty "pretension forces:"
            // header.
            if (forcesStr.Any())
            {
                fw.WriteLine("pretension forces:");
                foreach (var s2 in forcesStr)
                {
                    fw.WriteLine(s2);
                }
                fw.WriteLine();
            }
        }


        /// <summary>
        /// Collects one "forces:" line per bolt element group for stage s. The line holds a
        /// pull-out force applied at the group's first node, signed +1 in the install stage and -1
        /// in the remove stage. Unlike the pretension lines, these lines carry no element number.
        /// </summary>
        private void write_bolt_staged_pullout_forces(Stage s, IList<LORRAVIA.IBoltNode> bgns)
        {

            var forcesStr = new List<string>();

            foreach (var bgn in bgns)
            {
                if (!(bgn.BoltProperty is RS3BoltData boltProperty))
                    continue;

                if (bolt_elements.TryGetValue(bgn.UID, out var elements))
                {

                    //check pullout force
                    var force = 0.0;

                    // Fully bonded and end anchored bolts have no pull-out force, and continue
                    // moves to the next bolt node. The other three types contribute only when
                    // their IsPullOutForce flag is set, and they then use their own Force value.
                    switch (boltProperty.BoltType)
                    {
                        case BoltType.FULLY_BONDED:
                        case BoltType.END_ANCHORED:
                            continue;
                        case BoltType.PLAIN_STRAND_CABLE:
                            var plainStrand = boltProperty.BoltTypeProps as PlainStrandCableBolt;
                            if (!plainStrand.IsPullOutForce)
                            {
                                continue;
                            }
                            force = plainStrand.Force;
                            break;
                        case BoltType.SWELLEX_BOLT:
                            var swellex = boltProperty.BoltTypeProps as SwellexBolt;
                            if (!swellex.IsPullOutForce)
                            {
                                continue;
                            }
                            force = swellex.Force;
                            break;
                        case BoltType.TIEBACK_BOLT:
                            var tieBack = boltProperty.BoltTypeProps as TieBackBolt;
                            if (!tieBack.IsPullOutForce)
                            {
                                continue;
                            }
                            force = tieBack.Force;
                            break;
                    }
                  

                    // The element dictionary is walked by a copied key list, as in the pretension
                    // method.
                    var bolt_ids = elements.Select(t => t.Key).ToList();

                    foreach (var b_key in bolt_ids)
                    {
                        var elements_with_id = elements[b_key];
                        var list_of_bolt_elements = elements_with_id?.Where(b => !(b is BoltInterfaceElement))?.ToList();
                        if (list_of_bolt_elements is null || list_of_bolt_elements.Count == 0)
                            continue;
                        IBoltElement b_element = list_of_bolt_elements.First();
                        ///print the id and node position
                        if (b_element.nIDs != null && b_element.nIDs.Count != 0 && b_element.nodes != null && b_element.nodes.Count != 0)
                        {

                            string str = "";
                            // These IDs stay 0-based here; the one is added when the line is built
                            // below.
                            var nodeIDStart = b_element.nIDs.First();
                            var nodeIDEnd = b_element.nIDs.Last();

                            var startNode = b_element.nodes.First();
                            var endNode = b_element.nodes.Last();

                            // Same stage rule as for pretension: +1 at install and -1 at removal.
                            // In any other stage the two 1.0 life signs give 0, and the group is
                            // skipped.
                            double sign = 1.0;
                            if (s == b_element.install_stage)
                            {
                                sign = 1.0;
                            }
                            else if (s == b_element.remove_stage)
                            {
                                sign = -1.0;
                            }
                            else
                            {
                                project.previous(s);
                                var PreviousLifeSign = 1.0;
                                var CurrentLifeSign = 1.0;
                                sign = PreviousLifeSign - CurrentLifeSign;
                                if (Math.Abs(sign) < 1.490116119385e-08)
                                    continue;
                            }

                            // The pull-out direction points from the last node back to the first,
                            // opposite to the pretension direction.
                            var forceDirection = new Vector3D(endNode, startNode);
                            forceDirection.Normalize();


                            forceDirection *= force * sign;
                            // Example: first node index 9 and force vector (0,-50,0) give "n: 10
                            // fx: 0 fy: -50 fz: 0". The numbers use the current culture's default
                            // ToString format.
                            str += "n: " + (nodeIDStart + 1).ToString() + " fx: " + forceDirection.X.ToString() + " fy: " + forceDirection.Y.ToString() + " fz: " + forceDirection.Z.ToString();
                            forcesStr.Add(str);
                        }
                    }
                }
            }
            // The "forces:" section and its trailing blank line are written only when at least one
            // force line exists.
            if (forcesStr.Any())
            {
                fw.WriteLine("forces:");
                foreach (var s2 in forcesStr)
                {
                    fw.WriteLine(s2);
                }
                fw.WriteLine();
            }
        }

        /// <summary>
        /// Clears the auxiliary compute data on every dynamic boundary geometry leaf. When the
        /// parent operation applies DynamicBCData, it also clears that data, including what
        /// dynamic_bc_precompute accumulated. The leaves are copied to a list before the loop.
        /// </summary>
        private void remove_precomputed_dynamic()
        {
            var nodes = project.RS3ModelGraph.getLeaves();
            foreach (var node in nodes.OfType<DynamicBCGeometryNode>().ToList())
            {
                node.initAux();
                if (node.ParentOperation is DynamicBCOperationNode dNode && dNode.AppliedProperty != null && dNode.AppliedProperty is DynamicBCData data)
                {
                    data.RemoveAuxilaryComputeData();
                }
            }
        }

        //dynamic boundary conditions
        private void initialize_dynamic_load_library()
        {
            // Resets the transmitting function and element counters, copies the project's dynamic
            // load library into dynamic_load_props, and creates empty ID maps and taken_nodes. It
            // must run before init_element_index_helper or write_dynamic_functions use these
            // fields. The foreach casts each library entry to DynamicLoadData, so an entry of
            // another type throws InvalidCastException.
            transmit_function_id = 0;
            transmit_element_id = 0;
            dynamic_load_props = new List<DynamicLoadData>();
            foreach (DynamicLoadData node in project.DynamicLoadLibrary)
            {
                dynamic_load_props.Add(node);
            }
            dynamic_bc_ids = new Dictionary<int, int>();
            dynamic_freefield_bc_ids = new Dictionary<int, int>();
            taken_nodes = new HashSet<int>();

        }

        void init_element_index_helper()
        {
            // Empties both boundary ID maps while keeping their instances. They must already
            // exist, which initialize_dynamic_load_library ensures.
            dynamic_bc_ids.Clear();
            dynamic_freefield_bc_ids.Clear();
        }

        void print_out_dynamic_load_vector(IList<DynamicLoadPoint> points)
        {
            // Writes one "time value" pair per line, in list order, using the default ToString of
            // each number.
            foreach (var kvp in points)
            {
                fw.WriteLine(kvp.time.ToString() + " " + kvp.value.ToString());
            }
        }

        void update_dynamic_id_dictionary(string prop_uid, int function_id, int orientation_type)
        {
            // Each load property UID gets a four-slot array. Slot 0 is the normal function, and
            // slots 1, 2 and 3 are the x, y and z functions. Slots that are never assigned stay 0.
            // Example: a load with only x and z functions registered as 4 and 5 ends as [0,4,0,5].
            if (!dynamic_ids.ContainsKey(prop_uid))
            {
                dynamic_ids[prop_uid] = new int[4];
            }
            dynamic_ids[prop_uid][orientation_type] = function_id;

        }

        private IList<DynamicLoadPoint> GetPoints(DynamicLoadPreference one)
        {
            List<DynamicLoadPoint> points = new List<DynamicLoadPoint>();
            // Filtered points are used only when the power spectrum option is on and more than two
            // filtered points exist. Otherwise the raw points are used. Either way the caller gets
            // a new list.
            if (one.is_used_power_spectrum && one.points_filtered.Count > 2)
            {
                points = one.points_filtered.ToList();
            }
            else
            { 
                points = one.points.ToList();
            }
            return points;
        }

        //dynamic file section write functions
        void write_dynamic_functions(Stage s)
        {

            var project = this.project;
            // Nothing is written unless dynamic analysis is on. Functions are written once, in the
            // first stage only, and dynamic_ids then keeps their IDs for the later stages.
            if (!project.DynamicSetting.is_dynamic_on)
                return;

            if (s != project.Stages.First())
                return;

            fw.WriteLine("dynamic function:");
            // The ID map is rebuilt from scratch, and every formatter below depends on it being
            // filled here first.
            dynamic_ids = new Dictionary<string, int[]>();
            int function_id_counter = 0;
            foreach (var dynamic_load_prop in dynamic_load_props)
            {
                // Drift code: 0 means no correction, 1 means velocity with drift correction, and 2
                // means acceleration with drift correction. Any other load type writes 0 even when
                // drift_correction is set.
                int drift_type = 0;
                if(dynamic_load_prop.type == DynamicLoadType.Velocity && dynamic_load_prop.drift_correction)
                {
                    drift_type = 1;
                }else if (dynamic_load_prop.type == DynamicLoadType.Acceleration && dynamic_load_prop.drift_correction)
                {
                    drift_type = 2;
                }

                // A normal load writes one function into slot 0. Otherwise, each enabled x, y or z
                // component writes its own function into slot 1, 2 or 3. Function IDs run from 1
                // across the whole library in this order. Example: a normal load followed by an
                // x+z load gives IDs 1, 2 and 3.
                if (dynamic_load_prop.is_normal)
                {
                   

                    var points = GetPoints(dynamic_load_prop.normal_points);
                    function_id_counter++;
                    // Header example: third function, 200 points, acceleration with drift
                    // correction gives "ID: 3 Npairs: 200 drift: 2". The point pairs follow
                    // directly after it.
                    var header = "ID: " + function_id_counter.ToString() + " Npairs: " + points.Count.ToString() + " drift: " + drift_type.ToString();
                    fw.WriteLine(header);
                    update_dynamic_id_dictionary(dynamic_load_prop.ID, function_id_counter, 0);
                    print_out_dynamic_load_vector(points);

                }
                else
                {
                    if (dynamic_load_prop.is_x)
                    {
                        var points = GetPoints(dynamic_load_prop.x_points);
                        function_id_counter++;
                        var header = "ID: " + function_id_counter.ToString() + " Npairs: " + points.Count.ToString() + " drift: " + drift_type.ToString();
                        fw.WriteLine(header);
                        update_dynamic_id_dictionary(dynamic_load_prop.ID, function_id_counter, 1);
                        print_out_dynamic_load_vector(points);
                    }
                    if (dynamic_load_prop.is_y)
                    {
                        var points =GetPoints(dynamic_load_prop.y_points);
                        function_id_counter++;
                        var header = "ID: " + function_id_counter.ToString() + " Npairs: " + points.Count.ToString() + " drift: " + drift_type.ToString();
                        fw.WriteLine(header);
                        update_dynamic_id_dictionary(dynamic_load_prop.ID, function_id_counter, 2);
                        print_out_dynamic_load_vector(points);
                    }
                    if (dynamic_load_prop.is_z)
                    {
                        var points = GetPoints(dynamic_load_prop.z_points);
                        function_id_counter++;
                        var header = "ID: " + function_id_counter.ToString() + " Npairs: " + points.Count.ToString() + " drift: " + drift_type.ToString();
                        fw.WriteLine(header);
                        update_dynamic_id_dictionary(dynamic_load_prop.ID, function_id_counter, 3);
                        print_out_dynamic_load_vector(points);
                    }
                }

            }
            // The blank line ends the section; the "dynamic function:" header is written even when
            // the library is empty.
            fw.WriteLine("");
        }

        /// <summary>
        /// Builds the lines for a dynamic line load over the given nodes. The first part is "line
        /// numnodes: N n:" followed by the 1-based node list. A normal load adds its function ID
        /// and the given orientation as tx/ty/tz. A component load adds one line per enabled axis
        /// with a unit traction on that axis. When to_be_removed is set, the list comes back empty.
        /// </summary>
        List<string> line_force_to_string(Stage s, DynamicLoadData dbc, List<int> node_ids, Vector3D orientation, bool to_be_removed)
        {

            // dbc.ID must have been registered by write_dynamic_functions; indexing an absent key
            // throws KeyNotFoundException.
            var normal_id = dynamic_ids[dbc.ID][0];
            var x_id = dynamic_ids[dbc.ID][1];
            var y_id = dynamic_ids[dbc.ID][2];
            var z_id = dynamic_ids[dbc.ID][3];

            var result = new List<string>();

            string tempStr = "line numnodes: " + (node_ids.Count).ToString() + " n:";
            foreach (var node_id in node_ids)
            {
                tempStr += " " + (node_id + 1).ToString();
            }
            if (dbc.is_normal)
            {

                var tempStrNormal = tempStr;

                if (!to_be_removed)
                {
                    tempStrNormal += " id: " + normal_id.ToString()
                               + " tx: " + orientation.X.ToString() + " ty: " + orientation.Y.ToString() + " tz: " + orientation.Z.ToString();

                }
                else
                {
                    return result;
                }
                result.Add(tempStrNormal);
            }
            else
            {

                var tempStrX = tempStr;
                var tempStrY = tempStr;
                var tempStrZ = tempStr;
                
                if (!to_be_removed)
                {
                    // Example: nodes [0,4], x function 2 gives "line numnodes: 2 n: 1 5 id: 2 tx:
                    // 1 ty: 0 tz: 0".
                    tempStrX += " id: " + x_id.ToString() + " tx: " + 1.ToString() + " ty: " + 0.ToString() + " tz: " + 0.ToString();
                    tempStrY += " id: " + y_id.ToString() + " tx: " + 0.ToString() + " ty: " + 1.ToString() + " tz: " + 0.ToString();
                    tempStrZ += " id: " + z_id.ToString() + " tx: " + 0.ToString() + " ty: " + 0.ToString() + " tz: " + 1.ToString();
                }
                else
                {
                    return result;
                }
                
                if (dbc.is_x)
                {
                    result.Add(tempStrX);
                }

                if (dbc.is_y)
                {
                    result.Add(tempStrY);
                }

                if (dbc.is_z)
                {
                    result.Add(tempStrZ);
                }
            }

            return result;
        }

        /// <summary>
        /// Point load form of line_force_to_string. The line begins "n: k" with a 1-based node, and
        /// its components are written as fx/fy/fz. A normal load uses the orientation vector and a
        /// component load uses unit axes. Removal returns an empty list. dbc.ID must already be in
        /// dynamic_ids.
        /// </summary>
        List<string> point_force_to_string(Stage s, DynamicLoadData dbc, int nodeID, Vector3D orientation, bool to_be_removed)
        {

            var normal_id = dynamic_ids[dbc.ID][0];
            var x_id = dynamic_ids[dbc.ID][1];
            var y_id = dynamic_ids[dbc.ID][2];
            var z_id = dynamic_ids[dbc.ID][3];

            var result = new List<string>();
            string tempStr = "n: " + (nodeID + 1).ToString();

            if (dbc.is_normal)
            {
                var tempStrNormal = tempStr;
                if (!to_be_removed)
                {
                    tempStrNormal += " id: " + normal_id.ToString()
                               + " fx: " +
                               orientation.X.ToString() + " fy: " + orientation.Y.ToString() + " fz: " + orientation.Z.ToString();
                }
                else
                {
                    return result;
                }
                result.Add(tempStrNormal);
            }
            else
            {
                var tempStrX = tempStr;
                var tempStrY = tempStr;
                var tempStrZ = tempStr;
                if (!to_be_removed)
                {
                    // Example: node 7 with y function 3 gives "n: 8 id: 3 fx: 0 fy: 1 fz: 0".
                    tempStrX += " id: " + x_id.ToString() + " fx: " +1.ToString() + " fy: " + 0.ToString() + " fz: " + 0.ToString();
                    tempStrY += " id: " + y_id.ToString() + " fx: " +0.ToString() + " fy: " + 1.ToString() + " fz: " + 0.ToString();
                    tempStrZ += " id: " + z_id.ToString() + " fx: " +0.ToString() + " fy: " + 0.ToString() + " fz: " + 1.ToString();
                }
                else
                {
                    return result;
                }
                if (dbc.is_x)
                {
                    result.Add(tempStrX);
                }

                if (dbc.is_y)
                {
                    result.Add(tempStrY);
                }

                if (dbc.is_z)
                {
                    result.Add(tempStrZ);
                }

            }

            return result;
        }

        /// <summary>
        /// Compliant base lines start with the 1-based element number, node count and 1-based
        /// nodes, followed by the function ID and traction. A normal load uses the orientation
        /// vector, and each enabled axis uses a unit vector. Removal returns an empty list. dbc.ID
        /// must already be in dynamic_ids.
        /// </summary>
        List<string> compliant_base_to_string(Stage s, int element_id, DynamicLoadData dbc, List<int> node_ids, Vector3D orientation, bool to_be_removed)
        {

            var normal_id = dynamic_ids[dbc.ID][0];
            var x_id = dynamic_ids[dbc.ID][1];
            var y_id = dynamic_ids[dbc.ID][2];
            var z_id = dynamic_ids[dbc.ID][3];
            var result = new List<string>();

            string textStr = "e: " + (element_id + 1).ToString() + " numnodes: " + node_ids.Count.ToString() + " n:";
            foreach (var node_id in node_ids)
            {
                textStr += " " + (node_id + 1).ToString();
            }
            if (dbc.is_normal)
            {
                var tempStrNormal = textStr;
                if (!to_be_removed)
                {
                    tempStrNormal += " id: " + normal_id.ToString()
                               + " tx: " +
                               orientation.X.ToString() + " ty: " + orientation.Y.ToString() + " tz: " + orientation.Z.ToString();
                }
                else
                {
                    return result;
                }
                result.Add(tempStrNormal);
            }
            else
            {
                var tempStrX = textStr;
                var tempStrY = textStr;
                var tempStrZ = textStr;

                if (!to_be_removed)
                {
                    tempStrX += " id: " + x_id.ToString() + " tx: " + 1.ToString() + " ty: " + 0.ToString() + " tz: " + 0.ToString();
                    tempStrY += " id: " + y_id.ToString() + " tx: " + 0.ToString() + " ty: " + 1.ToString() + " tz: " + 0.ToString();
                    tempStrZ += " id: " + z_id.ToString() + " tx: " + 0.ToString() + " ty: " + 0.ToString() + " tz: " + 1.ToString();
                }
                else
                {
                    return result;
                }
                if (dbc.is_x)
                {
                    result.Add(tempStrX);
                }

                if (dbc.is_y)
                {
                    result.Add(tempStrY);
                }

                if (dbc.is_z)
                {
                    result.Add(tempStrZ);
                }
            }

            return result;
        }

        /// <summary>
        /// Distributed load lines have the same element header as the compliant base ones. The
        /// difference is on removal: this method still emits one line per active function, carrying
        /// only the function ID and no traction. Example: element 3 with nodes [0,1,2] and a normal
        /// function 1 being removed gives "e: 4 numnodes: 3 n: 1 2 3 id: 1".
        /// </summary>
        List<string> distributed_force_to_string(Stage s, int element_id, DynamicLoadData dbc, List<int> node_ids, Vector3D orientation, bool to_be_removed)
        {

            var normal_id = dynamic_ids[dbc.ID][0];
            var x_id = dynamic_ids[dbc.ID][1];
            var y_id = dynamic_ids[dbc.ID][2];
            var z_id = dynamic_ids[dbc.ID][3];

            var result = new List<string>();

            string textStr = "e: " + (element_id + 1).ToString() + " numnodes: " + node_ids.Count.ToString() + " n:";
            foreach (var node_id in node_ids)
            {
                textStr += " " + (node_id + 1).ToString();
            }
            

            if (dbc.is_normal)
            {
                var tempStrNormal = textStr;
                if (!to_be_removed)
                {
                    tempStrNormal += " id: " + normal_id.ToString()
                               + " tx: " + orientation.X.ToString() + " ty: " + orientation.Y.ToString() + " tz: " + orientation.Z.ToString();

                }
                else
                {
                    tempStrNormal += " id: " + normal_id.ToString();
                    result.Add(tempStrNormal);
                    return result;
                }
                result.Add(tempStrNormal);
            }
            else
            {
                var tempStrX = textStr;
                var tempStrY = textStr;
                var tempStrZ = textStr;

                if (!to_be_removed)
                {
                    tempStrX += " id: " + x_id.ToString() + " tx: " + 1.ToString() + " ty: " + 0.ToString() + " tz: " + 0.ToString();
                    tempStrY += " id: " + y_id.ToString() + " tx: " + 0.ToString() + " ty: " + 1.ToString() + " tz: " + 0.ToString();
                    tempStrZ += " id: " + z_id.ToString() + " tx: " + 0.ToString() + " ty: " + 0.ToString() + " tz: " + 1.ToString();
                }
                else
                {
                    tempStrX += " id: " + x_id.ToString();
                    tempStrY += " id: " + y_id.ToString();
                    tempStrZ += " id: " + z_id.ToString();
                }

                if (dbc.is_x)
                {
                    result.Add(tempStrX);
                }

                if (dbc.is_y)
                {
                    result.Add(tempStrY);
                }

                if (dbc.is_z)
                {
                    result.Add(tempStrZ);
                }
            }
            return result;
        }

        string vector_to_string(Vector3D v)
        {
            // Space-separated x, y and z, with no labels.
            return v.X.ToString() + " " + v.Y.ToString() + " " + v.Z.ToString();
        }

        /// <summary>
        /// Builds the header of a transmitting boundary. The result is an empty string when
        /// dynamic_ids has no entry for the load. Only one function is chosen, in the order normal,
        /// then x, then y, then z. The normal case uses the given orientation, and an axis case
        /// uses the negative unit vector of that axis. If no flag is set, no ID is written and the
        /// direction stays (-1,0,0). Example: an acceleration load on y with function 2 and no
        /// compliant base gives "transienId: 2 typeofMotion: 1 isComplicance: 0 tractionDirection:
        /// 0 -1 0".
        /// </summary>
        string dynamic_tansmit_header_to_string(DynamicLoadData dbc, Vector3D normal_orientation)
        {
            if (dynamic_ids.Count == 0 || !dynamic_ids.ContainsKey(dbc.ID))
                return "";

            string func = "transienId: ";

            var normal_id = dynamic_ids[dbc.ID][0];
            var x_id = dynamic_ids[dbc.ID][1];
            var y_id = dynamic_ids[dbc.ID][2];
            var z_id = dynamic_ids[dbc.ID][3];
            Vector3D orientation = new Vector3D(-1.0, 0.0, 0.0);
            string orientation_str = "";

            if (dbc.is_normal)
            {
                func += normal_id.ToString();
                orientation = normal_orientation;

            }
            else if (dbc.is_x)
            {
                func += x_id.ToString();
                orientation = new Vector3D(-1.0, 0.0, 0.0);

            }
            else if (dbc.is_y)
            {
                func += y_id.ToString();
                orientation = new Vector3D(0.0, -1.0, 0.0);

            }
            else if (dbc.is_z)
            {
                func += z_id.ToString();
                orientation = new Vector3D(0.0, 0.0, -1.0);
            }

            orientation_str = vector_to_string(orientation);

            func += " ";


            int typeofMotion;
            // Velocity is written as 0; every other load type, acceleration included, is written
            // as 1.
            if (dbc.type == DynamicLoadType.Velocity)
            {
                typeofMotion = 0;
            }
            else
            {
                typeofMotion = 1;
            }

            func += "typeofMotion: " + typeofMotion.ToString() + " ";

            int isCompliance;
            if (dbc.compliant_base == true)
            {
                isCompliance = 1;
            }
            else
            {
                isCompliance = 0;
            }

            func += "isComplicance: " + isCompliance.ToString() + " ";


            func += "tractionDirection: " + orientation_str;

            return func;
        }

        /// <summary>
        /// Builds nodal dynamic lines whose component keys are type_label followed by x, y or z. A
        /// normal load writes all three orientation components, and on removal it writes only its
        /// function ID. A component load writes one line per enabled axis with value 1 on that
        /// axis, and on removal it returns an empty list. The result is an empty list if dbc.ID is
        /// not in dynamic_ids.
        /// </summary>
        List<string> dynamic_load_auv_to_string(Stage s, DynamicLoadData dbc, int node_id, Vector3D orientation, string type_label, bool to_be_removed)
        {

            if (dynamic_ids.Count == 0 || !dynamic_ids.ContainsKey(dbc.ID))
                return new List<string>();

            var normal_id = dynamic_ids[dbc.ID][0];
            var x_id = dynamic_ids[dbc.ID][1];
            var y_id = dynamic_ids[dbc.ID][2];
            var z_id = dynamic_ids[dbc.ID][3];
            var result = new List<string>();

            var nodeID = node_id;
            
            string tempStr = "n: " + (nodeID + 1).ToString();

            if (dbc.is_normal)
            {
                var tempStrNormal = tempStr;
                if (!to_be_removed)
                {
                    tempStrNormal += " id: " + normal_id.ToString() + " " + type_label + "x: " +
                               orientation.X.ToString() + " " + type_label + "y: " + orientation.Y.ToString() + " " + type_label +"z: " + orientation.Z.ToString();
                }
                else
                {
                    tempStrNormal += " id: " + normal_id.ToString();
                }
                result.Add(tempStrNormal);
            }
            else
            {
                var tempStrX = tempStr;
                var tempStrY = tempStr;
                var tempStrZ = tempStr;

                if (!to_be_removed)
                {
                    // Example with type_label L: node 2 and x function 4 give "n: 3 id: 4 Lx: 1".
                    // Only the active axis is written, not all three components.
                    tempStrX += " id: " + x_id.ToString() +  " " +type_label + "x: " + 1.ToString();
                    tempStrY += " id: " + y_id.ToString() +  " " + type_label + "y: " + 1.ToString();
                    tempStrZ += " id: " + z_id.ToString() +  " " + type_label + "z: " + 1.ToString();
                }
                else
                {
                    tempStrX += " id: " + x_id.ToString();
                    tempStrY += " id: " + y_id.ToString();
                    tempStrZ += " id: " + z_id.ToString();
                    return result;
                }

                if (dbc.is_x)
                {
                    result.Add(tempStrX);
                }

                if (dbc.is_y)
                {
                    result.Add(tempStrY);
                }

                if (dbc.is_z)
                {
                    result.Add(tempStrZ);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds an area share to each node of a boundary face in data.areas. The share is the area
        /// of the triangle formed by the first three nodes, divided by the total node count. So
        /// nodes must hold at least three entries, and for larger faces only those three define the
        /// area. A node seen for the first time starts at area 0 and id -1. Example: a triangle of
        /// area 6 adds 2 to each of its three nodes, and shared nodes accumulate across faces.
        /// </summary>
        void dynamic_bc_precompute(DynamicBCData data, List<int> nodes)
        {
            var fl = project.GetFEMesh as LORRAVIA.IMesher3D;
            var p1 = fl.Nodes[nodes[0]];
            var p2 = fl.Nodes[nodes[1]];
            var p3 = fl.Nodes[nodes[2]];
            double triangle_area = devDept.Geometry.Utility.TriangleArea(p1, p2, p3);
            var size = nodes.Count();
            triangle_area /= size;
            foreach (var node in nodes)
            {
                if (!data.areas.ContainsKey(node))
                {
                    data.areas.Add(node, 0.0);
                    data.ids.Add(node, -1);
                }

                data.areas[node] += triangle_area;
            }
        }


        string hydro_mass_to_string(int element_id, List<int> node_ids, Vector3D orientation)
        {
            // Hydrodynamic mass line: 1-based element number, node count, 1-based nodes, then the
            // orientation as tx/ty/tz.
            string str = "e: " + (element_id + 1).ToString() + " numnodes: " + node_ids.Count.ToString() + " n:";
            foreach (var node_id in node_ids)
            {
                str += " " + (node_id + 1).ToString();
            }

            str += " tx: " + orientation.X.ToString() + " ty: " + orientation.Y.ToString() + " tz: " + orientation.Z.ToString();

            return str;
        }

        string nodal_mass_to_string(int node, DynamicBCData data)
        {
            // Writes the 1-based node followed by the data's nodal mass x, y and z, unlabeled.
            var str = "n: " + (node + 1).ToString();
            str += " " + data.NodalMass.x.ToString() + " " + data.NodalMass.y.ToString() + " " + data.NodalMass.z.ToString();
            return str;
        }
        string dynamic_transmit_bottom_node_to_string(int element_id, int bottom_node, double area, MaterialData material)
        {
            // The element number is written as given, with no one added. The material is named by
            // its 1-based position in usedSolidMaterials, so a material absent from that list
            // becomes "material0". The stiffness flags are fixed at kx 0, ky 0 and kz 1 for the
            // single bottom node.
            var str = element_id.ToString() + " type: FF_CSF_3D_A1_D_E nodes: [";
            var material_name = "material" + (usedSolidMaterials.IndexOf(material) + 1).ToString();
            str += (bottom_node + 1).ToString() + "] material: " + material_name;
            str += " kx: 0 ky: 0 kz: 1 ";
            str += " area: " + area.ToString();

            return str;
        }
        string dynamic_transmit_load_to_string(int element_id, List<int> node_ids, MaterialData material)
        {
            // Transmitting load element over the given nodes. The nodes are written 1-based and
            // comma-separated inside brackets, e.g. [0,1,2] becomes "nodes: [1,2,3]". The material
            // is named as in the bottom node line, and the element number again is written
            // unchanged.
            var str = element_id.ToString() + " type: FF_CSF_3D_T3_D_E nodes: [";
            var material_name = "material" + (usedSolidMaterials.IndexOf(material) + 1).ToString();
            for (int i = 0; i < node_ids.Count(); i++)
            {
                var node_id = node_ids[i];
                str += (node_id + 1).ToString();
                if (i != node_ids.Count() - 1)
                {
                    str += ",";
                }
            }
            str += "] material: " + material_name;
            return str;
        }

    }
}
