using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// A class for accessing DischargeSectionGeometryNode's mesh surface elements
    /// </summary>
    public partial class DischargeElementGenerator: ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Maps a discharge section UID to its group ID and its per-element sections; serialisation
        /// depends on this shape.
        /// </summary>
        Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>> _dischargeSectionUID_To_dischargeSectionElements;

        /// <summary> The CAD 3D graph of Mesher3DTool. 
        /// This graph also includes DischargeSectionGeometryNode discretized in a preliminary 
        /// tetrahedral mesh.
        /// </summary>
        private CAD3DGraph _geometry_graph;

        /// <summary>
        /// The model
        /// </summary>
        private Mesher3D _m3D;

        public DischargeElementGenerator(CAD3DGraph cad_geometry_graph, Mesher3D fem3D)
        {
            _geometry_graph = cad_geometry_graph;
            _m3D = fem3D;
            _dischargeSectionUID_To_dischargeSectionElements = new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>();
        }

        /// <summary>
        /// Layout: count, then per entry UID, group ID, element count and a type tag before each
        /// element; readers must follow the same order.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // A null map is written as an empty one, so it reads back as an empty dictionary, not
            // null.
            if (_dischargeSectionUID_To_dischargeSectionElements == null)
                shObject.Write(0);
            else
            {
                shObject.Write(_dischargeSectionUID_To_dischargeSectionElements.Count);
                foreach (KeyValuePair<string, Tuple<int, IList<DischargeSectionInElement>>> kv in _dischargeSectionUID_To_dischargeSectionElements)
                {
                    string uid = kv.Key;
                    var (group_id, eids) = kv.Value;
                    shObject.Write(uid);
                    shObject.Write(group_id);
                    shObject.Write(eids.Count);
                    foreach (var e in eids)
                    {
                        shObject.Write("DischargeSectionElement");
                        e.toSerialObject(shObject, shDoc);
                    }
                }
            }
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            int idx_count = shObject.ReadInt32();
            _dischargeSectionUID_To_dischargeSectionElements = new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>(idx_count);

            for (int idx = 0; idx < idx_count; idx++)
            {
                string uid = shObject.ReadString();
                int group_id = shObject.ReadInt32();
                int element_count = shObject.ReadInt32();
                IList<DischargeSectionInElement> element_list = new List<DischargeSectionInElement>(element_count);
                for (int j = 0; j < element_count; j++)
                {
                    string type = shObject.ReadString();
                    DischargeSectionInElement e = null;
                    // An unknown type tag adds a null element without reading its data, which
                    // leaves the stream out of step for the rest.
                    if (type == "DischargeSectionElement")
                    {
                        e = new DischargeSectionInElement();
                        e.fromSerialObject(shObject, shDoc);
                    }
                    element_list.Add(e);
                }
                _dischargeSectionUID_To_dischargeSectionElements.Add(uid, Tuple.Create(group_id, element_list));
            }
        }

        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            // Binary files older than version 2.0011 hold no discharge data and leave the map
            // null.
            if (2.0011 <= version)
            {
                int idx_count = reader.ReadInt32();
                _dischargeSectionUID_To_dischargeSectionElements =
                    new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>(idx_count);

                for (int idx = 0; idx < idx_count; idx++)
                {
                    string uid = reader.ReadString();
                    int group_id = reader.ReadInt32();
                    int element_count = reader.ReadInt32();
                    IList<DischargeSectionInElement> element_list = new List<DischargeSectionInElement>(element_count);
                    for (int j = 0; j < element_count; j++)
                    {
                        string type = reader.ReadString();
                        DischargeSectionInElement e = null;
                        if (type == "DischargeSectionElement")
                        {
                            e = new DischargeSectionInElement();
                            e.fromSerialObject(reader, version, idToObjectMap);
                        }
                        element_list.Add(e);
                    }
                    _dischargeSectionUID_To_dischargeSectionElements.Add(uid,
                        Tuple.Create(group_id, element_list));
                }
                return;
            }
            _dischargeSectionUID_To_dischargeSectionElements = null;
        }

        /// <summary>
        /// Rebuilds the map from scratch; boundary sections are numbered after the open surface
        /// ones by passing on the last section and group IDs.
        /// </summary>
        public List<Tuple<string, int, List<Tuple<int, List<int>, devDept.Geometry.PlaneEquation, double>>>>
            createAndStoreDischargeSectionElements()
        {
            _dischargeSectionUID_To_dischargeSectionElements =
                new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>();

            var normal = GetDischargeSectionElements(out int init_sectionID, out int init_groupID);
            var on_boundary = GetDischargeSectionElementsOnBoundary(init_sectionID, init_groupID);

            normal.AddRange(on_boundary);
            return normal;
        }

        /// <summary>
        /// Gets the elements of the Discharge Section geometry nodes on the boundary elements. Also stores them.
        /// </summary>
        /// <param name="init_sectionID">The initialize section identifier.</param>
        /// <param name="init_groupID">The initialize group identifier.</param>
        /// <returns></returns>
        protected List<Tuple<string, int, List<Tuple<int, List<int>, devDept.Geometry.PlaneEquation, double>>>> 
            GetDischargeSectionElementsOnBoundary(int init_sectionID, int init_groupID)
        {
            // A node is skipped when the face query fails, returns nothing, or the counts of face
            // lists and normals differ.
            var dis_surfs = _geometry_graph.GeometryNodeEnumerator.OfType<DischargeSectionOnBoundaryGeometryNode>().ToList();
            var res = new List<Tuple<string, int, List<Tuple<int, List<int>,devDept.Geometry.PlaneEquation, double>>>>();

            int section_id = init_sectionID;

            foreach (DischargeSectionOnBoundaryGeometryNode dis_surf in dis_surfs)
            {
                //gets a face ids and normals of boundary volume elements to boundary condition (dis_surf)
                if (_m3D.GetFacesAndNormalsOn(dis_surf,
                    out List<List<List<int>>> face_id_list, out List<devDept.Geometry.Vector3D> normals)
                    && face_id_list.Any() && face_id_list.Count == normals.Count)
                {
                    var p_res = new List<Tuple<int, List<int>, devDept.Geometry.PlaneEquation, double>>();
                    // for each face id of a boundary volume element, derive its plane equation
                    for (int k = 0; k < face_id_list.Count; k++)
                    {
                        var node_ids_which_form_the_face = new HashSet<int>();
                        // gets the node ids from the face ids on the boundary element
                        foreach (var face_ids in face_id_list[k])
                        {
                            // some sanity checks
                            if (face_ids == null || face_ids.Any(idx => idx < 0 || _m3D.Nodes.Count <= idx))
                                continue;
                            node_ids_which_form_the_face.AddRange(face_ids);
                        }

                        // compute the plane equation on which the surface discharge geometry node is placed on.
                        // ensure that it has the same normals as the boundary volume element
                        if (node_ids_which_form_the_face.Any())
                        {
                            // One plane is fitted through every node of the face group; a group
                            // with no valid nodes gives no section.
                            var eq = devDept.Geometry.Utility.FitPlane(
                                node_ids_which_form_the_face.Select(idx => _m3D.Nodes[idx].Clone() as devDept.Geometry.Point3D)
                                .ToList());
                            if (eq != null)
                            {
                                // ensure the normals are consistent
                                var normal_consistency_check = normals[k];
                                // The fitted plane's orientation is arbitrary, so it is flipped to
                                // face the same way as the element normal.
                                if (devDept.Geometry.Vector3D.Dot(normal_consistency_check, eq.AxisZ) < 0)
                                    eq.Flip();

                                // store the plane equation and the node ids which form the plane
                                // until the stored info is done after the outer loop, they 
                                // are stored in a temporary variable
                                foreach (var face_ids in face_id_list[k])
                                {
                                    // some sanity checks
                                    if (face_ids == null || 
                                        face_ids.Any(idx => idx < 0 || _m3D.Nodes.Count <= idx))
                                        continue;

                                    // Element IDs are stored one-based; each valid face gets its
                                    // own section ID, all sharing the group's plane and an area
                                    // ratio of 1.
                                    var elems = _m3D.FaceNodeIDs_To_AdjElementIDs[face_ids].Select(idx => idx + 1).ToList();
                                    section_id++;
                                    p_res.Add(Tuple.Create(section_id, elems, eq.Equation, 1.0));
                                }
                            }
                        }
                    }

                    // Add the section's group id and elements
                    int group_id = init_groupID + res.Count;
                    res.Add(Tuple.Create(dis_surf.UID, group_id, p_res));
                }
            }

            // Store this
            storeDischargeSectionElements(res);
            return res;
        }

        /// <summary>
        /// Storing the discharge section elements determined.
        /// </summary>
        protected void storeDischargeSectionElements(List<Tuple<string, int, List<Tuple<int, List<int>, devDept.Geometry.PlaneEquation, double>>>> 
            ds_elements)
        {
            foreach (var (uid, group_id, ds_el) in ds_elements)
            {
                // store the plane eqns + node ids of discharge section elements
                IList<DischargeSectionInElement> element_list = new List<DischargeSectionInElement>(ds_el.Count);
                foreach (var (section_id, elem_ids, plane, area_ratio) in ds_el)
                {
                    DischargeSectionInElement d = new DischargeSectionInElement(uid, section_id,
                        elem_ids, plane, area_ratio);
                    element_list.Add(d);
                }
                // Add throws on a UID already stored, so each node must appear once per rebuild.
                _dischargeSectionUID_To_dischargeSectionElements.Add(uid, 
                    Tuple.Create(group_id, element_list));
            }
        }

        /// <summary>
        /// Gets the discharge section uid to discharge section elements that have been stored
        /// as readonly succinct format
        /// </summary>
        /// <value>
        /// The discharge section UID to discharge section elements.
        /// </value>
        public IReadOnlyDictionary<string, Tuple<int, IList<DischargeSectionInElement>>>
            DischargeSectionUID_To_DischargeSectionElements
        {
            get { return _dischargeSectionUID_To_dischargeSectionElements; }
        }
    }
}
