/*
 * Builds the bolt sections of the staged compute file for one stage. write_bolt_related runs the
 * steps in a fixed order. First it picks the bolt geometries of handled types. Then write_bolts
 * numbers the elements installed in the stage, collects each element's text and nodes from
 * write_add_bolt_element (which hands crossing elements to write_bolt_crossing_element), and
 * writes added nodes, added elements grouped under type headers, and deleted elements to fw. The
 * eID and nID counters advance as ids are handed out, and those ids are stored on the elements for
 * later steps such as the grout material change. Every id written to the file is the internal
 * zero-based id plus one.
 */
using devDept.Geometry;
using LORRAVIA;
using RFCCollections;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Write elements required for bolts included in current stage
        /// Returns a pair consisting of:
        /// 1) file text required for write and
        /// 2) a list of nodes generated
        /// </summary>
        private Tuple<string, List<Tuple<int, Point3D>>> write_add_bolt_element(IBoltElement b, RS3BoltData bolt_prop, Stage s,
            Point3D boltHeadLocation, Vector3D nonNormalizedBoltDirection)
        {
            // Every branch below fills this list with the element's own nodes, and crossing
            // elements of BCJ type add one extra reaction node. write_bolts merges these lists
            // into the add nodes section.
            List<Tuple<int, Point3D>> node_ids = new List<Tuple<int, Point3D>>();
            string to_return = "";
            int bolt_prop_idx = -1;                                 // bolt properties index (corresponds to material index)
            // Body and crossing elements use the position of the bolt property in usedBolts.
            // Interface elements map that position through usedBoltMatIdx_to_usedBoltInterfaceIdx,
            // so the property must have an entry there or the dictionary indexer throws.
            if (b is BoltElement) { bolt_prop_idx = usedBolts.IndexOf(bolt_prop); }
            else if (b is BoltInterfaceElement) { bolt_prop_idx = usedBoltMatIdx_to_usedBoltInterfaceIdx[usedBolts.IndexOf(bolt_prop)]; }
            else if (b is BoltCrossingElement) { bolt_prop_idx = usedBolts.IndexOf(bolt_prop); }

            // Each case pairs nodes[i] with nIDs[i], so nodes must hold at least as many points as
            // nIDs. An element kind with no branch under its case, such as an interface element of
            // an end anchored bolt, returns empty text but still returns its nodes. A bolt type
            // with no case returns both empty.
            var type = bolt_prop.BoltType;
            switch (type)
            {
                case BoltType.END_ANCHORED:
                    for (int i = 0; i < b.nIDs.Count(); i++)
                    {
                        int node_id = b.nIDs[i];
                        var node_location = b.nodes[i];
                        node_ids.Add(new Tuple<int, Point3D>(node_id, node_location));
                    }

                    if (b is BoltElement)
                    {
                        // Line layout is element id, material, connected element ids, node count
                        // and node list, e.g. eID 4 with nIDs 9 and 10 gives "5 material: bolt1 e:
                        // .. nNodes: 2 nodes: [10,11]". End anchored body elements list both the
                        // first and the last connected element.
                        to_return += (b.eID + 1) + " ";
                        to_return += "material: bolt" + (bolt_prop_idx + 1) + " ";
                        int first_e_cxn = b.e_cxn.First();
                        int last_e_cxn = b.e_cxn.Last();
                        to_return += "e: " + (first_e_cxn + 1) + " ";
                        to_return += "e: " + (last_e_cxn + 1) + " ";
                        to_return += "nNodes: " + b.nIDs.Count + " ";
                        to_return += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count; i++)
                        {
                            // Only the last id goes without a trailing comma.
                            to_return += (b.nIDs[i] + 1) + (i < (b.nIDs.Count - 1) ? "," : "");
                        }
                        to_return += "]" + Environment.NewLine;
                    }
                    else if (b is BoltCrossingElement)
                    {
                        Tuple<int, Point3D> bolt_jNode;
                        // Crossing elements are delegated. Only the BCJ type hands back a reaction
                        // node, which is added here so that it appears under add nodes.
                        to_return += write_bolt_crossing_element(b as BoltCrossingElement, bolt_prop_idx, nonNormalizedBoltDirection, out bolt_jNode);
                        if (bolt_jNode != null) { node_ids.Add(bolt_jNode); }
                    }
                    break;
                case BoltType.FULLY_BONDED:
                    for (int i = 0; i < b.nIDs.Count(); i++)
                    {
                        int node_id = b.nIDs[i];
                        var node_location = b.nodes[i];
                        node_ids.Add(new Tuple<int, Point3D>(node_id, node_location));
                    }
                    if (b is BoltElement)
                    {
                        to_return += (b.eID + 1) + " ";
                        to_return += "material: bolt" + (bolt_prop_idx + 1) + " ";
                        // Fully bonded body elements record only the first connected element,
                        // unlike the end anchored case.
                        int first_e_cxn = b.e_cxn.First();
                        to_return += "e: " + (first_e_cxn + 1) + " ";
                        to_return += "nNodes: " + b.nIDs.Count + " ";
                        to_return += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count; i++)
                        {
                            to_return += (b.nIDs[i] + 1) + (i < (b.nIDs.Count - 1) ? "," : "");
                        }
                        to_return += "]" + Environment.NewLine;
                    }
                    else if (b is BoltCrossingElement)
                    {
                        Tuple<int, Point3D> bolt_jNode;
                        to_return += write_bolt_crossing_element(b as BoltCrossingElement, bolt_prop_idx, nonNormalizedBoltDirection, out bolt_jNode);
                        if (bolt_jNode != null) { node_ids.Add(bolt_jNode); }
                    }
                    break;
                case BoltType.PLAIN_STRAND_CABLE:
                    for (int i = 0; i < b.nIDs.Count(); i++)
                    {
                        int node_id = b.nIDs[i];
                        var node_location = b.nodes[i];
                        node_ids.Add(new Tuple<int, Point3D>(node_id, node_location));
                    }
                    if (b is BoltInterfaceElement)
                    {
                        to_return += (b.eID + 1) + " ";
                        // Plain strand cable interface elements use the bolQ prefix with the
                        // interface index. The newline is held back so that a bulge entry can be
                        // appended to the same line.
                        to_return += "material: bolQ" + (bolt_prop_idx + 1) + " ";
                        int first_e_cxn = b.e_cxn.First();
                        to_return += "e: " + (first_e_cxn + 1) + " ";
                        to_return += "nNodes: " + b.nIDs.Count + " ";
                        to_return += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count; i++)
                        {
                            to_return += (b.nIDs[i] + 1) + (i < (b.nIDs.Count - 1) ? "," : "");
                        }
                        to_return += "]";

                        var cableBoltTypeProps = bolt_prop.BoltTypeProps as PlainStrandCableBolt;

                        // Only add bulge if required
                        if (cableBoltTypeProps.HasBulge)
                        {
                            bool needsBulge = false;
                            // Every percentage is tested in turn, and the loop stops at the first
                            // one whose position lies within the element, so the list order does
                            // not matter.
                            foreach (var length in cableBoltTypeProps.BulgePercentages)
                            {
                                // Distances run from the bolt head to this element's two end
                                // nodes, and the bulge position is the given percentage of the
                                // full bolt length. Example: length 10 at 50 percent gives 5, and
                                // an element spanning distances 4 to 6 passes the first test,
                                // since 4 <= 5 < 6.
                                var distanceToBoltHead = boltHeadLocation.DistanceTo(b.nodes[0]);
                                var distanceToEndOfBolt = boltHeadLocation.DistanceTo(b.nodes[1]);
                                var nonNormalizedLength = nonNormalizedBoltDirection.Length;
                                var bulgePercentageInBoltLength = nonNormalizedLength * length / 100.0; 
                                
                                if (distanceToBoltHead <= bulgePercentageInBoltLength)
                                {
                                    if (bulgePercentageInBoltLength < distanceToEndOfBolt)
                                    {
                                        needsBulge = true;
                                        break;
                                    }
                                    else if (bulgePercentageInBoltLength <= Math.Abs(distanceToEndOfBolt + 1.490116119385E-08) && 
                                             bulgePercentageInBoltLength <= Math.Abs(nonNormalizedLength + 1.490116119385E-08))
                                    {
                                        needsBulge = true;
                                        break;
                                    }
                                }
                            }

                            if (needsBulge)
                            {
                                // The bulge type is written one-based from BulgeTypeIndex, once
                                // per element, however many percentages fall inside it.
                                to_return += " bulge: " + ((int)cableBoltTypeProps.BulgeTypeIndex + 1);
                            }
                        }

                        to_return += Environment.NewLine;
                    }
                    else if (b is BoltElement)
                    {
                        // Body elements of cable, Swellex and tieback bolts carry no connected
                        // element entry.
                        to_return += (b.eID + 1) + " ";
                        to_return += "material: bolt" + (bolt_prop_idx + 1) + " ";
                        to_return += "nNodes: " + b.nIDs.Count + " ";
                        to_return += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count; i++)
                        {
                            to_return += (b.nIDs[i] + 1) + (i < (b.nIDs.Count - 1) ? "," : "");
                        }
                        to_return += "]" + Environment.NewLine;
                    }
                    else if (b is BoltCrossingElement)
                    {
                        Tuple<int, Point3D> bolt_jNode;
                        to_return += write_bolt_crossing_element(b as BoltCrossingElement, bolt_prop_idx, nonNormalizedBoltDirection, out bolt_jNode);
                        if (bolt_jNode != null) { node_ids.Add(bolt_jNode); }
                    }
                    break;
                case BoltType.SWELLEX_BOLT:
                    for (int i = 0; i < b.nIDs.Count(); i++)
                    {
                        int node_id = b.nIDs[i];
                        var node_location = b.nodes[i];
                        node_ids.Add(new Tuple<int, Point3D>(node_id, node_location));
                    }
                    if (b is BoltInterfaceElement)
                    {
                        to_return += (b.eID + 1) + " ";
                        // Swellex interface elements use the bolS prefix with the interface index.
                        to_return += "material: bolS" + (bolt_prop_idx + 1) + " ";
                        int first_e_cxn = b.e_cxn.First();
                        to_return += "e: " + (first_e_cxn + 1) + " ";
                        to_return += "nNodes: " + b.nIDs.Count + " ";
                        to_return += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count; i++)
                        {
                            to_return += (b.nIDs[i] + 1) + (i < (b.nIDs.Count - 1) ? "," : "");
                        }
                        to_return += "]" + Environment.NewLine;
                    }
                    else if (b is BoltElement)
                    {
                        to_return += (b.eID + 1) + " ";
                        to_return += "material: bolt" + (bolt_prop_idx + 1) + " ";
                        to_return += "nNodes: " + b.nIDs.Count + " ";
                        to_return += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count; i++)
                        {
                            to_return += (b.nIDs[i] + 1) + (i < (b.nIDs.Count - 1) ? "," : "");
                        }
                        to_return += "]" + Environment.NewLine;
                    }
                    else if (b is BoltCrossingElement)
                    {
                        Tuple<int, Point3D> bolt_jNode;
                        to_return += write_bolt_crossing_element(b as BoltCrossingElement, bolt_prop_idx, nonNormalizedBoltDirection, out bolt_jNode);
                        if (bolt_jNode != null) { node_ids.Add(bolt_jNode); }
                    }
                    break;
                case BoltType.TIEBACK_BOLT:
                    for (int i = 0; i < b.nIDs.Count(); i++)
                    {
                        int node_id = b.nIDs[i];
                        var node_location = b.nodes[i];
                        node_ids.Add(new Tuple<int, Point3D>(node_id, node_location));
                    }
                    if (b is BoltInterfaceElement)
                    {
                        var bolt_interface = b as BoltInterfaceElement;
                        to_return += (b.eID + 1) + " ";
                        // A tieback interface element gets its grout material only when this stage
                        // is its grout stage; otherwise material index 0 is written. For elements
                        // installed in an earlier stage, write_bolt_staged_grout_material switches
                        // them to bolS when their grout stage comes.
                        to_return += "material: bolS" + (s == bolt_interface.install_grout_stage ? bolt_prop_idx + 1 : 0) + " ";
                        int first_e_cxn = b.e_cxn.First();
                        to_return += "e: " + (first_e_cxn + 1) + " ";
                        to_return += "nNodes: " + b.nIDs.Count + " ";
                        to_return += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count; i++)
                        {
                            to_return += (b.nIDs[i] + 1) + (i < (b.nIDs.Count - 1) ? "," : "");
                        }
                        to_return += "]" + Environment.NewLine;
                    }
                    else if (b is BoltElement)
                    {
                        to_return += (b.eID + 1) + " ";
                        to_return += "material: bolt" + (bolt_prop_idx + 1) + " ";
                        to_return += "nNodes: " + b.nIDs.Count + " ";
                        to_return += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count; i++)
                        {
                            to_return += (b.nIDs[i] + 1) + (i < (b.nIDs.Count - 1) ? "," : "");
                        }
                        to_return += "]" + Environment.NewLine;
                    }
                    else if (b is BoltCrossingElement)
                    {
                        Tuple<int, Point3D> bolt_jNode;
                        to_return += write_bolt_crossing_element(b as BoltCrossingElement, bolt_prop_idx, nonNormalizedBoltDirection, out bolt_jNode);
                        if (bolt_jNode != null) { node_ids.Add(bolt_jNode); }
                    }
                    break;
                default:
                    break;
            }
            // Item1 is empty when no branch wrote text. write_bolts checks both items for null
            // before using them.
            return new Tuple<string, List<Tuple<int, Point3D>>>(to_return, node_ids);
        }

        /// <summary>
        /// Writes one line for a HINGE crossing or two lines for a BCJ crossing, and sets
        /// bolt_jNode only for BCJ. Other crossing types give empty text and a null node. jnID and
        /// jeID must already be assigned, which write_bolts does before calling in.
        /// </summary>
        private string write_bolt_crossing_element(BoltCrossingElement b, int bolt_prop_idx, Vector3D non_normalized_bolt_direction, out Tuple<int, Point3D> bolt_jNode)
        {
            string to_return = "";
            bolt_jNode = null;
            if (b.type == BoltCrossingElement.BoltCrossingType.HINGE)
            {
                to_return += (b.eID + 1) + " ";
                to_return += "type: hinge ";

                to_return += "material: bolt" + (bolt_prop_idx + 1) + " ";

                // The connected element comes from get_bolt_crossing_element, which prefers the
                // liner element named by the crossing and can throw BoltWriterException.
                to_return += string.Format("e: {0} ", get_bolt_crossing_element(b) + 1);

                to_return += "nodes: " + (b.nIDs.First() + 1) + " ";
                // A new vector is built from the components so that Normalize acts on it and not
                // on the argument. The normalized bolt direction is then written as y_vector.
                var y_vector = new Vector3D(non_normalized_bolt_direction.X, non_normalized_bolt_direction.Y, non_normalized_bolt_direction.Z);
                y_vector.Normalize();

                to_return += "y_vector: " + y_vector.X + " " + y_vector.Y + " " + y_vector.Z;

                to_return += Environment.NewLine;
            }
            else if (b.type == BoltCrossingElement.BoltCrossingType.BCJ)
            {
                // add reaction node (dummy)
                int jnID = b.jnID;
                // The reaction node takes the crossing's first node location under the separate
                // jnID, so the added node lies at the same point as the bolt node.
                Point3D reaction_node = b.nodes.First();
                bolt_jNode = new Tuple<int, Point3D>(jnID, reaction_node);

                to_return += (b.eID + 1) + " ";
                to_return += "type: BCJ ";

                to_return += "material: bolt" + (bolt_prop_idx + 1) + " ";

                to_return += string.Format("e: {0} ", get_bolt_crossing_element(b) + 1);

                to_return += "nNodes: 2 ";
                // The BCJ element joins the bolt node to the reaction node.
                to_return += "nodes: [" + (b.nIDs.First() + 1) + "," + (b.jnID + 1) + "] ";
                var y_vector = new Vector3D(non_normalized_bolt_direction.X, non_normalized_bolt_direction.Y, non_normalized_bolt_direction.Z);
                y_vector.Normalize();
                to_return += "y_vector: " + y_vector.X + " " + y_vector.Y + " " + y_vector.Z;
                to_return += Environment.NewLine;

                // add joint from j node to bolt joint
                to_return += (b.jeID + 1) + " ";
                // The joint element reuses the same two nodes and y_vector under jeID, but writes
                // no type and no connected element.
                to_return += "material: bolt" + (bolt_prop_idx + 1) + " ";
                to_return += "nNodes: 2 ";
                to_return += "nodes: [" + (b.nIDs.First() + 1) + "," + (b.jnID + 1) + "] ";
                to_return += "y_vector: " + y_vector.X + " " + y_vector.Y + " " + y_vector.Z;
                to_return += Environment.NewLine;
            }
            return to_return;
        }

        /// <summary>
        /// gets the connected element (if any)
        /// </summary>
        private int get_connected_element(IBoltElement b)
        {
            // Crossing elements resolve through the liner lookup; every other element uses its
            // first connected element.
            var bc = b as BoltCrossingElement;
            if (bc != null)
            {
                return get_bolt_crossing_element(bc);
            }
            return get_first_connected_element(b);
        }

        /// <summary>
        /// Determines the liner element to connect to
        /// Applicable only for bolt with type == hinge or jHinge
        /// </summary>
        private int get_bolt_crossing_element(BoltCrossingElement b)
        {
            // Resolution order: a null or empty UID throws; "none" uses the first connected
            // element; a missing lookup table throws; a UID found in liner_elements_uID gives that
            // liner's eID; an unknown UID falls back to the first connected element.
            string liner_uID = b?.linerElementUID;
            if (string.IsNullOrEmpty(liner_uID))
                throw new BoltWriterException("Error getting the liner element UID");
            if (liner_uID == "none")
                return get_first_connected_element(b);
            if (liner_elements_uID == null)
                throw new BoltWriterException("Error in liner data");
            if (liner_elements_uID.TryGetValue(liner_uID, out ILiningElement liner))
                return liner.eID;
            return get_first_connected_element(b);
        }


        /// <summary>
        /// Returns the first id in e_cxn, and throws BoltWriterException when the element or its
        /// list is null or the list is empty.
        /// </summary>
        private static int get_first_connected_element(IBoltElement b)
        {
            if ((b?.e_cxn == null) || !b.e_cxn.Any())
                throw new BoltWriterException("Error getting the connected element id");
            // assume first connected element will do
            return b.e_cxn.First();
        }

        /// <summary>
        /// Maps each bolt type to its section header. Cable, Swellex and tieback bolts share the
        /// shear bolts header, so a switch between two of them in write_bolts writes that header
        /// again.
        /// </summary>
        private string write_bolt_type_header(BoltType type)
        {
            switch (type)
            {
                case BoltType.END_ANCHORED:
                    return "anchor bolts:" + Environment.NewLine;
                case BoltType.FULLY_BONDED:
                    return "bonded bolts:" + Environment.NewLine;
                case BoltType.PLAIN_STRAND_CABLE:
                    return "shear bolts:" + Environment.NewLine;
                case BoltType.SWELLEX_BOLT:
                    return "shear bolts:" + Environment.NewLine;
                case BoltType.TIEBACK_BOLT:
                    return "shear bolts:" + Environment.NewLine;
                default:
                    return "unhandled bolt type:" + Environment.NewLine;
            }
        }

        /// <summary>
        /// Writes the stage's bolt sections in this order and skips them all when no valid geometry
        /// exists. write_bolts must run first because it assigns the eID values that the grout
        /// material step reads back.
        /// </summary>
        private void write_bolt_related(Stage s)
        {
            var validBGNs = get_valid_bolt_geometries(s);
            if ((validBGNs == null) || (validBGNs.Count == 0))
                return;

            write_bolts(s, validBGNs);

            write_bolt_staged_grout_material(s, validBGNs);

            write_bolt_staged_pretension_forces(s, validBGNs);

            write_bolt_staged_pullout_forces(s, validBGNs);
        }

        //----------------------------------------------------------------------------
        private List<LORRAVIA.IBoltNode> get_valid_bolt_geometries(Stage s)
        {
            // Returns null rather than an empty list for a missing stage, bolt element table,
            // project or leaf list; the caller treats null and empty alike.
            if (s == null)
                return null;

            if ((bolt_elements == null) || !bolt_elements.Any())
                return null;

            // Get a list of all the unique bolts in the RS3Model
            var project = this.project;
            if (project == null)
                return null;

            var list = project?.RS3ModelGraph?.getModelLeaves()?.OfType<LORRAVIA.IBoltNode>()?.ToList();
            if ((list == null) || (list.Count == 0))
                return null;

            // Keeps only bolt nodes whose property has one of the five types handled by
            // write_add_bolt_element and write_bolt_type_header.
            return list.Where(b =>
            {
                if (b == null)
                    return false;
                var bolt_properties = b.BoltProperty;
                if ((bolt_properties == null) ||
                    (bolt_properties.BoltType != BoltType.END_ANCHORED &&
                     bolt_properties.BoltType != BoltType.FULLY_BONDED &&
                     bolt_properties.BoltType != BoltType.PLAIN_STRAND_CABLE &&
                     bolt_properties.BoltType != BoltType.SWELLEX_BOLT &&
                     bolt_properties.BoltType != BoltType.TIEBACK_BOLT))
                    return false;
                return true;
            }).ToList();
        }

        //----------------------------------------------------------------------------
        private void write_bolts(Stage s, IList<LORRAVIA.IBoltNode> bgns)
        {
            // Sorted by id, so nodes are written in ascending order. The key check drops nodes
            // that are shared by chain elements or returned more than once.
            SortedDictionary<int, Point3D> add_node_ids = new SortedDictionary<int, Point3D>();
            List<string> add_elements = new List<string>();
            List<string> delete_elements = new List<string>();
            // Holds the type of the last header added, and its starting value matters for the
            // first header, as traced where headers are added.
            BoltType add_bolt_type = BoltType.END_ANCHORED;
            foreach (var bgn in bgns)
            {
                // bolt_elements maps a geometry UID to element lists keyed by material. Geometries
                // with no entry, or whose property is not RS3BoltData, are skipped.
                if (bolt_elements.TryGetValue(bgn.UID, out var eles))
                {
                    // Only write out requested bolts
                    if (!(bgn.BoltProperty is RS3BoltData bolt_prop))
                        continue;

                    // The keys are copied to a list once, and the removal pass below walks them in
                    // the same order.
                    var materialKeys = eles.Select(t => t.Key).ToList();
                    foreach (var key in materialKeys)
                    {
                        // Null entries are dropped before indexing, so chainIndex counts only real
                        // elements and the shared node lookup reads the previous non-null element.
                        var bElements = eles[key]?.Where(b => b != null)?.ToList();
                        if (bElements == null)
                            continue;

                        for (int chainIndex = 0; chainIndex < bElements.Count; chainIndex++)
                        {
                            var b = bElements[chainIndex];
                            var b_install_stage = b.install_stage;
                            // Only elements installed in this stage get ids and text. Elements
                            // from earlier stages keep the eID and nIDs already stored on them.
                            if ((b_install_stage != null) && b_install_stage.Equals(s))
                            {
                                if (b != null)
                                {
                                    // Each element takes the next value of the eID counter, and a
                                    // BCJ crossing also takes the following value as its joint id.
                                    // For example, a counter at 7 gives element 7 and joint 8 and
                                    // leaves the counter at 9.
                                    b.eID = eID;
                                    eID++;
                                }
                                // assign bolt joint element
                                if (b is BoltCrossingElement bc1 && bc1.type == BoltCrossingElement.BoltCrossingType.BCJ)
                                {
                                    (b as BoltCrossingElement).jeID = eID;
                                    eID++;
                                }
                                // Only body elements get fresh node ids here. Interface and
                                // crossing elements write the nIDs they already hold.
                                if (b is BoltElement && (b != null) && (b.nodes != null) && (b.nIDs != null))
                                {
                                    b.nIDs.Clear();
                                    // assign nIDs
                                    for (int i = 0; i < b.nodes.Count; i++)
                                    {
                                        int id = -1;
                                        // In a chain, element 0 takes new ids for all of its
                                        // nodes, and each later element reuses the previous
                                        // element's id at index 1 as its first node. With nID at
                                        // 10 and two-node elements, element 0 gets [10,11] and
                                        // element 1 gets [11,12].
                                        if (chainIndex == 0 || i > 0)
                                        {
                                            id = nID; nID++;
                                        }
                                        else
                                        {
                                            // first node will connect to second node of previous bolt element in element chain
                                            // nodes must be defined in ascending order in the underlying model definition (input files)
                                            id = bElements[chainIndex - 1].nIDs[1];
                                        }
                                        // all other nodes in element chain are unique
                                        b.nIDs.Add(id);
                                    }
                                }
                                // The BCJ reaction node takes the next nID after any body nodes.
                                // write_bolt_crossing_element reads jnID, so this step must come
                                // before the call below.
                                if (b is BoltCrossingElement bc && bc.type == BoltCrossingElement.BoltCrossingType.BCJ)
                                {
                                    (b as BoltCrossingElement).jnID = nID;
                                    nID++;
                                }
                                var bolt_node_id = b.bID;
                                // The head location and direction are looked up on the geometry
                                // node through the element's bID. They feed the bulge test and the
                                // crossing y_vector.
                                var element_data = write_add_bolt_element(b, bolt_prop, s, bgn.StartLocation(bolt_node_id), bgn.GetDirection(bolt_node_id));
                                if (element_data != null)
                                {
                                    string add_element = element_data.Item1;
                                    List<Tuple<int, Point3D>> node_ids = element_data.Item2;
                                    if (add_element != null && node_ids != null)
                                    {
                                        // A header is added, after a blank line, whenever the bolt
                                        // type differs from the last header's type, or with no
                                        // blank line when nothing has been added yet. A first
                                        // END_ANCHORED bolt matches the starting value, so it
                                        // takes the empty-list branch; a first FULLY_BONDED bolt
                                        // gets a blank line and then its header.
                                        if (add_bolt_type != bolt_prop.BoltType)
                                        {
                                            add_bolt_type = bolt_prop.BoltType;
                                            add_elements.Add(Environment.NewLine);
                                            add_elements.Add(write_bolt_type_header(add_bolt_type));
                                        }
                                        else if (add_elements.Any() == false)
                                        {
                                            add_elements.Add(write_bolt_type_header(add_bolt_type));
                                        }
                                        add_elements.Add(add_element);
                                        foreach (var id_node in node_ids)
                                        {
                                            if (id_node != null && id_node.Item2 != null && !add_node_ids.ContainsKey(id_node.Item1)) { add_node_ids.Add(id_node.Item1, id_node.Item2); }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // In the removal pass, elements whose remove stage is this stage give their
                    // eID, and BCJ crossings also give their joint id. The result is at most one
                    // delete entry per geometry.
                    var delete_element_ids = new List<int>();
                    foreach (var key in materialKeys)
                    {
                        var bElements = eles[key]?.Where(b_element => b_element != null)?.ToList();
                        if (bElements == null)
                            continue;

                        foreach (var b in bElements)
                        {
                            var b_remove_stage = b.remove_stage;
                            if ((b_remove_stage != null) && b_remove_stage.Equals(s))
                            {
                                delete_element_ids.Add(b.eID);
                                if (b is BoltCrossingElement bc && bc.type == BoltCrossingElement.BoltCrossingType.BCJ)
                                {
                                    delete_element_ids.Add((b as BoltCrossingElement).jeID);
                                }
                            }
                        }
                    }

                    if (delete_element_ids.Any())
                    {
                        // write_remove_elements formats this geometry's ids, and each result
                        // becomes one line under delete elements.
                        string delete_element = write_remove_elements(delete_element_ids);
                        delete_elements.Add(delete_element);
                    }
                }
            } // end of foreach bgns


              // write all new bolt elements
            if (add_node_ids.Any())
            {
                // Sections are written as add nodes, added elements, then delete elements. Each is
                // followed by a blank line and is left out when empty.
                fw.WriteLine("add nodes:");

                foreach (KeyValuePair<int, Point3D> kvp in add_node_ids)
                {
                    fw.Write(write_add_node(kvp.Key, kvp.Value));
                }
                fw.WriteLine();
            }

            // The added element entries already carry their type headers and line endings, so they
            // are written with no extra separators.
            if (add_elements.Any())
            {
                foreach (string add_element in add_elements)
                {
                    fw.Write(add_element);
                }

                fw.WriteLine();
            }

            // write all delete bolt elements
            if (delete_elements.Any())
            {
                fw.WriteLine("delete elements:");

                foreach (string add_element in delete_elements)
                {
                    fw.WriteLine(add_element);
                }
                fw.WriteLine();
            }

            return;
        }



        //----------------------------------------------------------------------------
        private void write_bolt_staged_grout_material(Stage s, IList<LORRAVIA.IBoltNode> bgns)
        {
            // returns elements to change material
            Dictionary<string, List<int>> change_ele_mats = new Dictionary<string, List<int>>();
            // Groups element ids by grout material name so that each material gets one line. For
            // example, eIDs 4 and 7 with interface index 0 give "e: 5,8 material: bolS1".
            foreach (var bgn in bgns)
            {
                // Only write out requested bolts
                if (!(bgn.BoltProperty is RS3BoltData bolt_prop))
                    continue;

                if (bolt_elements.TryGetValue(bgn.UID, out var eles))
                {
                    // body_index is the property's position in usedBolts, or -1 when that list is
                    // null. It is mapped to the interface material index, and an element whose key
                    // is missing is skipped through TryGetValue.
                    int body_index = usedBolts == null ? -1 : usedBolts.IndexOf(bolt_prop);
                    foreach (var key in eles.Select(t => t.Key).ToList())
                    {
                        var bElements = eles[key]?.Where(b => b is BoltInterfaceElement)?.ToList();
                        if (bElements == null)
                            continue;

                        foreach (BoltInterfaceElement b in bElements)
                        {
                            // Selects tieback interface elements that were installed in an earlier
                            // stage and whose grout stage is this one. Elements installed and
                            // grouted in the same stage already received bolS in
                            // write_add_bolt_element.
                            if ((b.install_stage != null) && (b.install_grout_stage != null) &&
                                !b.install_stage.Equals(s) && bolt_prop.BoltType == BoltType.TIEBACK_BOLT && b.install_grout_stage.Equals(s) &&
                                (usedBoltMatIdx_to_usedBoltInterfaceIdx.TryGetValue(body_index, out int install_grout_mat_idx)))
                            {
                                string grout_matID = "bolS" + (install_grout_mat_idx + 1);
                                if (change_ele_mats.ContainsKey(grout_matID))
                                {
                                    change_ele_mats[grout_matID].Add(b.eID);
                                }
                                else
                                {
                                    change_ele_mats.Add(grout_matID, new List<int>() { b.eID });
                                }
                            }
                        }
                    }
                }
            }

            // change grout material stages
            if (change_ele_mats.Any())
            {
                // This runs right after write_bolts in write_bolt_related, so the eID values used
                // here are the ones stored when these elements were installed.
                fw.WriteLine("change element material:");
                foreach (var kvp in change_ele_mats)
                {
                    string grout_matID = kvp.Key;
                    List<int> ele_ids = kvp.Value;
                    string list_of_nodes = "";

                    for (int i = 0; i < ele_ids.Count; i++)
                    {
                        // Collects the one-based element ids, comma separated, with no comma after
                        // the last one.
                        list_of_nodes += (ele_ids[i] + 1) + (i < (ele_ids.Count - 1) ? "," : "");
                    }
                    fw.WriteLine("e: " + list_of_nodes + " material: " + grout_matID);
                }

                fw.WriteLine();
            }

            return;
        }
    }
}
