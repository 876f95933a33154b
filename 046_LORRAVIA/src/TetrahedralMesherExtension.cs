using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
  public static class TetrahedralMesherExtension
  {
    public delegate PropertyData GetMaterialAtStage(GeometryNode gn, Stage s);

    /// <summary>
    /// Keeps all solid nodes of input face_nids and changes all plate nodes to those at the solid-solid joint interface.
    /// This works on the principle that the input face_nids does not exist so that we can find any elements that connect to it to tell us which side is the solid side.
    /// Input original_nids CANNOT be empty as there has to exist a corresponding face that spawned face_nids.
    /// </summary>
    /// <param name="m">the tetmesher that contains the face_nids</param>
    /// <param name="original_nids">solid side nodes of face_nids before snapping to plate node</param>
    /// <param name="face_nids">face that contains connecting nodes to solids and plates</param>
    /// <param name="sjt">solid plate joint tracker for this tetmesher</param>
    /// <param name="corrected_face">set to NULL if func return false. Otherwise a copy of face_nids with corrected links to solid-solid joint node</param>
    /// <returns>true if corrected_face is non-null and has the same count as face_nids. Face needs to be contacted with a solid as well as its original face.</returns>
    public static bool CorrectFaceBasedOnJointedSolid(this TetrahedralMesher m, List<int> original_nids, List<int> face_nids, StagedJointTracker sjt, out List<int> corrected_face, out List<(int, int)> corrections)
    {
      corrected_face = null;
      corrections = null;
      // face_nids must hold at least as many nodes as original_nids, since it is original_nids
      // with some nodes snapped to plate nodes.
      if (m == null || original_nids == null || !original_nids.Any() || face_nids == null || face_nids.Count < original_nids.Count || sjt == null) { return false; }
      // Elements are looked up from original_nids, not face_nids, because face_nids is expected to
      // have no elements of its own.
      if (!TryGetElementsConnectedToFace(m, original_nids, out IReadOnlyList<int> original_eids)) { return false; }
      corrected_face = new List<int>();
      corrections = new List<(int, int)>();
      
      foreach (int oeid in original_eids)
      {
        if (sjt.GetFaceOfSolidElement(oeid, original_nids, out List<int> solid_face))
        {
          IEnumerable<int> intersection = solid_face.Intersect(face_nids);
          if (intersection.Any())
          {
            // A solid face wholly inside face_nids already links to solid nodes, so that element
            // adds nothing; only partially shared faces are rewritten.
            if (intersection.Count() == solid_face.Count)
            {
              continue;
            }
            // Every node of face_nids is appended once per qualifying element, so corrected_face
            // keeps the order and length of face_nids for that element.
            foreach (int fn1 in face_nids)
            {
              // The snap is looked up per (node, element) pair, so the same plate node can map to
              // different joint nodes depending on which solid element is on this side.
              bool success = sjt.GetActiveSolidJointNode((fn1, oeid), out int snap_nid);
              //(uncorrected node, corrected node)
              if (success)
              {
                corrections.Add((fn1, snap_nid));
              }
              corrected_face.Add(success ? snap_nid : fn1);
            }
          }
        }
      }
      // Succeeds only when exactly one connected solid face produced a full copy of face_nids; two
      // such faces give double the count and fail, e.g. a 3-node face appended twice gives 6 != 3.
      return corrected_face.Count == face_nids.Count;
    }
    /// <summary>
    /// Checks whether a solid face attached to original_nids lies completely within face_nids
    /// </summary>
    /// <param name="original_nids">solid side nodes of face_nids before snapping to plate node</param>
    /// <param name="face_nids">plate contacting face that potentially has solid-solid joint nodes</param>
    /// <param name="sjt">solid plate joint tracker for this tetmesher</param>
    /// <returns>true if at least one solid face of an element connected to original_nids is contained in face_nids</returns>
    public static bool CheckSolidFaceExists(this TetrahedralMesher m, List<int> original_nids, List<int> face_nids, StagedJointTracker sjt)
    {
      if (m == null || original_nids == null || !original_nids.Any() || face_nids == null || face_nids.Count < original_nids.Count || sjt == null) { return false; }
      if (!TryGetElementsConnectedToFace(m, original_nids, out IReadOnlyList<int> original_eids)) { return false; }

      bool solid_face_exists = false;
      foreach (int oeid in original_eids)
      {
        if (sjt.GetFaceOfSolidElement(oeid, original_nids, out List<int> solid_face))
        {
          //as long as all solid_face nodes are in proposed_face, it means that proposed_face has a solid face attached to it
          solid_face_exists |= !solid_face.Except(face_nids).Any();
        }
      }
      return solid_face_exists;
    }
    /// <summary>
    /// Attempts to retrieve elements that connectes to this face
    /// </summary>
    /// <param name="face">connecting node id for an element</param>
    /// <param name="eids">null if return false, else is an array of elements that connects to this face (could be 0 length)</param>
    /// <returns>true if face is not null AND m can retrieve elements from GetElementsConnectedToFace for the face or its reverse</returns>
    public static bool TryGetElementsConnectedToFace(this TetrahedralMesher m, List<int> face, out IReadOnlyList<int> eids)
    {
      eids = null;
      if (face == null || m == null) { return false; }
      eids = m.GetElementsConnectedToFace(face);
      // Faces are stored with one winding; if the given order is unknown to the mesher, the
      // reversed order is tried before giving up.
      if (eids == null) { eids = m.GetElementsConnectedToFace(TetrahedralMesher.ReverseFace(face)); }
      return eids != null;
    }
    /// <summary>
    /// Attempts to retrieve elements that connectes to this edge
    /// </summary>
    /// <param name="edge">non-null list of node ids. this is not tested against winding order.</param>
    /// <param name="eids">null if this function returns false. Otherwise it is the elements this edge contacts (could be 0 length)</param>
    /// <returns>false if edge is null or m is null, or that one of the input node of m does not contain any connection to an element</returns>
    public static bool TryGetElementsConnectedToEdge(this TetrahedralMesher m, List<int> edge, out IReadOnlyList<int> eids)
    {
      eids = null;
      if (edge == null || m == null) { return false; }
      //retrieve all elements connecting to an edge.
      IEnumerable<int> all_eids = null;
      foreach (int n in edge)
      {
        IReadOnlyList<int> temp = m.GetElementsConnectedToNode(n);
        // A node with no elements means no element can hold the whole edge, so this returns false
        // instead of an empty result.
        if (temp == null || !temp.Any()) { return false; }
        // Intersect is deferred, so the chained intersections are only evaluated by ToArray below;
        // an edge of nodes 1 and 2 keeps only elements listed for both.
        all_eids = all_eids == null ? temp : all_eids.Intersect(temp);
      }
      // all_eids stays null only for an empty edge list, which therefore returns false.
      eids = all_eids?.ToArray();
      return eids != null;
    }
    /// <summary>
    /// This function cannot have the face that are actually inside the mesher add.
    /// </summary>
    /// <param name="f">face node ids</param>
    /// <param name="s">stage to look up the materials at</param>
    /// <param name="uid2gn">geometry nodes by uid</param>
    /// <param name="d">material lookup for a geometry node at a stage</param>
    /// <param name="props">materials of the solid elements connected to f</param>
    /// <returns>true if at least one material was found</returns>
    public static bool SolidMaterialsNextToFace(this TetrahedralMesher m, List<int> f, Stage s, Dictionary<string, GeometryNode> uid2gn, GetMaterialAtStage d, out List<MaterialProperty> props)
    {
      props = null;
      if (f == null || m == null) { return false; }
      if (!TryGetElementsConnectedToFace(m, f, out IReadOnlyList<int> eids)) { return false; }
      
      props = new List<MaterialProperty>();
      foreach (int eid in eids)
      {
        // Elements without a geometry node or without a MaterialProperty at stage s are skipped
        // rather than failing the lookup.
        if (GetMaterialOfSolidElement(m, eid, s, uid2gn, d, out MaterialProperty prop))
        {
          props.Add(prop);
        }
      }
      // False when the face has connected elements but none yields a material; props is then an
      // empty list, not null.
      return props.Any();
    }

    /// <summary>
    /// Resolves the element's geometry node, then asks d for its property at stage s; a null d or a
    /// property that is not a MaterialProperty gives false.
    /// </summary>
    public static bool GetMaterialOfSolidElement(this TetrahedralMesher m, int eid, Stage s, Dictionary<string, GeometryNode> uid2gn, GetMaterialAtStage d, out MaterialProperty prop)
    {
      prop = null;
      if(GetGeometryNodeOfSolidElement(m, eid, uid2gn, out GeometryNode gn))
      {
        return (prop = d?.Invoke(gn, s) as MaterialProperty) != null;
      }
      return false;
    }
    public static bool GetGeometryNodeOfSolidElement(this TetrahedralMesher m, int eid, Dictionary<string, GeometryNode> uid2gn, out GeometryNode gn)
    {
      gn = null;
      if(m == null || uid2gn == null) { return false; }
      string guid = m.GetGeometryNodeUID(eid);
      // An element with no UID, or one missing from uid2gn, gives false with gn left null.
      return !string.IsNullOrEmpty(guid) && uid2gn.TryGetValue(guid, out gn);
    }
  }
}
