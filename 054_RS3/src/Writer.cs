/*
 * Builds text for a compute file: element writers that pick groundwater boundary conditions and
 * map them onto mesh geometry, and a per-node displacement record store. The plane and line
 * writers override the same base hooks and differ only in which level they keep (FACE or EDGE),
 * the mesh lookup they use, the element type string built from a node count and the material
 * label. The seepage writer keeps the plane behaviour but picks its conditions from gWBCs by their
 * applied data instead of by type. DisplacementWriter keeps one record string per node id, and a
 * later update for the same node replaces the earlier one.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using RS3;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// Handles conditions applied on faces: each face comes from the mesh as a list of node ids,
    /// and the solid elements on that face are narrowed to one side by a BoundaryOnSide.
    /// </summary>
    class UnknownBCPlaneElementWriter : UnknownBCElementWriter
    {
        /// <summary>
        /// Returns null when proj is null, so callers must check the result before using it.
        /// </summary>
        public static UnknownBCPlaneElementWriter Create(RS3Project proj, int idx_base, Dictionary<int, int> prop_id_to_used_id)
        {
            if (proj == null) return null;

            return new UnknownBCPlaneElementWriter(proj, idx_base, prop_id_to_used_id);
        }

        protected UnknownBCPlaneElementWriter(RS3Project proj, int idx_base, Dictionary<int, int> prop_id_to_used_id) : base(proj, idx_base, prop_id_to_used_id)
        {
        }

        protected override bool describeElementType(IList<int> nids, out string type)
        {
            type = null;

            string type_prefix;
            // When PlateType does not accept the node count, the method returns false and type
            // stays null. Otherwise the prefix goes into the middle of the type string.
            if (!nids.Count.PlateType(out type_prefix)) return false;

            type = "type: WICKPLANE_CSF_3D_" + type_prefix + "_D_E ";

            return !string.IsNullOrEmpty(type);
        }

        protected override string describeMaterialType()
        {
            return "wickplane";
        }

        protected override bool getGWBCGeometryNodes(out IEnumerable<GWBCGeometryNode> gns)
        {
            // The return value of the lookup is ignored. If gns comes back null, the
            // null-conditional keeps it null and the method returns false. The Where filter is
            // lazy and only runs when the caller enumerates gns.
            getGroundWaterBoundaryConditionGeometryNodeByType(GWBCType.UnknownElementFormulation, out gns);
            gns = gns?.Where(gn => gn != null && gn.AppliedOn == EntityLevel.FACE);

            return gns != null;
        }

        protected override bool getMappedGeometriesFromMesh(GWBCGeometryNode gn, out List<List<int>> geoms)
        {
            geoms = null;

            // Succeeds only when the mesh yields at least one face. If FEMesh or gn is null, the
            // check stops early and geoms stays null.
            return FEMesh != null && gn != null && FEMesh.GetFacesOn(gn, out geoms) && geoms.Any();
        }

        protected override bool getConnectedSolidElementIDs(List<int> geom, ComputeFileWriter.BoundaryOnSide bos, out IReadOnlyList<int> eids)
        {
            eids = null;

            if (FEMesh != null && geom != null && FEMesh.TryGetElementsConnectedToFace(geom, out var ids) && ids.Any())
            {
                // The connected elements are narrowed to one side and copied into a read-only
                // list. For example, if a face touches two solids and bos keeps one, eids has one
                // entry and the result is true. If bos keeps none, the result is false.
                eids = bos.GetElementOnSide(ids).ToList().AsReadOnly();
            }

            return eids?.Any() == true;
        }
    }

    /// <summary>
    /// The edge counterpart of the plane writer: it keeps conditions applied on EDGE, uses LineType
    /// for the node count and gets edges and connected elements from the mesh's edge lookups.
    /// </summary>
    class UnknownBCLineElementWriter : UnknownBCElementWriter
    {
        public static UnknownBCLineElementWriter Create(RS3Project proj, int idx_base, Dictionary<int, int> prop_id_to_used_id)
        {
            if (proj == null) return null;

            return new UnknownBCLineElementWriter(proj, idx_base, prop_id_to_used_id);
        }

        protected UnknownBCLineElementWriter(RS3Project proj, int idx_base, Dictionary<int, int> prop_id_to_used_id) : base(proj, idx_base, prop_id_to_used_id)
        {
        }

        protected override bool describeElementType(IList<int> nids, out string type)
        {
            type = null;

            string type_prefix;
            if (!nids.Count.LineType(out type_prefix)) return false;

            type = "type: WICKLINE_CSF_3D_" + type_prefix + "_D_E ";

            return !string.IsNullOrEmpty(type);
        }

        protected override string describeMaterialType()
        {
            return "wickline";
        }

        protected override bool getGWBCGeometryNodes(out IEnumerable<GWBCGeometryNode> gns)
        {
            getGroundWaterBoundaryConditionGeometryNodeByType(GWBCType.UnknownElementFormulation, out gns);
            gns = gns?.Where(gn => gn != null && gn.AppliedOn == EntityLevel.EDGE);

            return gns != null;
        }

        protected override bool getMappedGeometriesFromMesh(GWBCGeometryNode gn, out List<List<int>> edges)
        {
            edges = null;

            // Unlike the plane variant, this returns true whenever GetEdgesOn succeeds, even if
            // the edge list it gives back is empty.
            return FEMesh != null && gn != null && FEMesh.GetEdgesOn(gn, out edges);
        }

        protected override bool getConnectedSolidElementIDs(List<int> geom, ComputeFileWriter.BoundaryOnSide bos, out IReadOnlyList<int> eids)
        {
            eids = null;

            if (FEMesh != null && geom != null && FEMesh.TryGetElementsConnectedToEdge(geom, out var ids) && ids.Any())
            {
                eids = bos.GetElementOnSide(ids).ToList().AsReadOnly();
            }

            return eids?.Any() == true;
        }
    }

    /// <summary>
    /// Inherits the plane element type, material label, face mapping and side filtering. It
    /// replaces only the choice of which conditions to write.
    /// </summary>
    class SeepageElementWriter : UnknownBCPlaneElementWriter
    {
        /// <summary>
        /// The new modifier hides the base Create, so a call through this class builds a
        /// SeepageElementWriter rather than a plane writer.
        /// </summary>
        public new static SeepageElementWriter Create(RS3Project proj, int idx_base, Dictionary<int, int> prop_id_to_used_id)
        {
            if (proj == null) return null;

            return new SeepageElementWriter(proj, idx_base, prop_id_to_used_id);
        }

        protected SeepageElementWriter(RS3Project proj, int idx_base, Dictionary<int, int> prop_id_to_used_id) : base(proj, idx_base, prop_id_to_used_id)
        {
        }

        protected override bool getGWBCGeometryNodes(out IEnumerable<GWBCGeometryNode> gns)
        {
            // Keeps a condition only when it is applied on a face, its parent operation is a
            // PropertyApplicatorNode and the applied property is GWBCData of type TotalHead or
            // Transient with is_seepage set. A face condition whose data type is any other type is
            // dropped even if is_seepage is true.
            gns = 
            gWBCs?.Where(bc => 
            { 
                if( bc != null && bc.AppliedOn == EntityLevel.FACE)
                {
                    PropertyApplicatorNode an = bc?.ParentOperation as PropertyApplicatorNode;
                    if (an != null)
                    {
                        GWBCData data = an?.AppliedProperty as GWBCData; 
                        if (data != null)
                        {
                            if( data.type == GWBCType.TotalHead || data.type == GWBCType.Transient)
                            {
                                return data.is_seepage;
                            }
                        }
                    }

                }
                return false;
            });
             
            return gns != null;
        }
    }


    public class DisplacementWriter
    {
        /// <summary>
        /// Maps a node id to its single record string.
        /// </summary>
        Dictionary<int, string> displacements;

        public IReadOnlyDictionary<int, string> GetRecords()
        {
            // Returns the live dictionary rather than a copy, so later updates are visible to
            // anyone who kept the returned reference.
            return displacements;
        }

        public DisplacementWriter()
        {
            displacements = new Dictionary<int, string>();
        }

        /// <summary>
        /// The structure of displacement record string is as follows:
        /// n: free, n: fixed x: float, y: float, z: float, ux: free uy: free uz: free, ux: free uy: free uz: fixed, u x: free uy: fixed uz: free, 
        /// u x: free uy: fixed uz: fixed, ux: fixed  uy: free uz: free, ux: fixed  uy: free uz: fixed, ux: fixed  uy: fixed uz: free, 
        /// ux: fixed  uy: fixed uz: fixed
        /// </summary>
        void UpdateRecord(int n, Vector3D v, Dictionary<int, string> displacements, DisplacementType type, bool isRemoved, DisplacementVector dv)
        {
            // Last write wins. A node that is updated twice keeps only the record from the second
            // call.
            if (displacements.ContainsKey(n))
            {
                displacements[n] = write_record(type, isRemoved, v, dv);
            }
            else
            {
                displacements.Add(n, write_record(type, isRemoved, v, dv));
            }
        }

        public void UpdateRecord(List<int> n, List<Vector3D> v, DisplacementType type, bool isRemoved, DisplacementVector dv)
        {
            // v is read in step with n, so it needs at least n.Count entries or the indexer
            // throws.
            for(int i = 0; i < n.Count; i++)
            {
                UpdateRecord(n[i], v[i], displacements, type, isRemoved, dv);
            }
        }

        public void UpdateRecord(List<int> n, DisplacementType type, bool isRemoved, DisplacementVector dv)
        {
            // The orientation matters only for RESTRAIN_NORMAL, where these nodes get "n: fixed x:
            // 1 y: 0 z: 0". Every other type ignores it.
            Vector3D v = Vector3D.AxisX;
            for (int i = 0; i < n.Count; i++)
            {
                UpdateRecord(n[i], v, displacements, type, isRemoved, dv);
            }
        }

        /// <summary>
        /// All nodes nested under n[i] share the orientation v[i], so v needs one entry per outer
        /// group, not one per node.
        /// </summary>
        public void UpdateRecord(List<List<List<int>>> n, List<Vector3D> v, DisplacementType type, bool isRemoved, DisplacementVector dv)
        {
            for(int i = 0; i < n.Count; i++)
            {
                for(int j = 0; j < n[i].Count; j++)
                {
                    for(int k = 0; k < n[i][j].Count; k++)
                    {
                        UpdateRecord(n[i][j][k], v[i], displacements, type, isRemoved, dv);
                    }
                }
            }
        }

        /// <summary>
        /// Write out the record for a displacement given restraint type and orientation
        /// Orientation: (n: fixed x: float, y: float, z: float, ux: free uy: free uz: free, ux: free uy: free uz: fixed, u x: free uy: fixed uz: free,
        /// u x: free uy: fixed uz: fixed, ux: fixed  uy: free uz: free, ux: fixed  uy: free uz: fixed, ux: fixed  uy: fixed uz: free,
        /// ux: fixed  uy: fixed uz: fixed)
        /// </summary>
        string write_record(DisplacementType type, bool isRemoved, Vector3D orientation, DisplacementVector dv)
        {
            string s = "";

            // DISPLACE reads dv, and RESTRAIN_NORMAL reads the orientation. The other cases write
            // fixed text and ignore isRemoved, orientation and dv. An unmatched type gives an
            // empty string, which UpdateRecord still stores for the node.
            switch (type)
            {
                case DisplacementType.DISPLACE:
                    s = write_displacement(isRemoved, dv);
                    break;
                case DisplacementType.RESTRAIN_NORMAL:
                    s = write_restraint_normal(orientation, isRemoved);
                    break;
                case DisplacementType.FREE_XYZ:
                    s = "ux: free uy: free uz: free";
                    break;
                case DisplacementType.RESTRAIN_X:
                    s = "ux: fixed uy: free  uz: free";
                    break;
                case DisplacementType.RESTRAIN_Y:
                    s = "ux: free uy: fixed uz: free";
                    break;
                case DisplacementType.RESTRAIN_Z:
                    s = "ux: free uy: free uz: fixed";
                    break;
                case DisplacementType.RESTRAIN_XY:
                    s = "ux: fixed  uy: fixed uz: free";
                    break;
                case DisplacementType.RESTRAIN_XZ:
                    s = "ux: fixed uy: free uz: fixed";
                    break;
                case DisplacementType.RESTRAIN_YZ:
                    s = "ux: free uy: fixed  uz: fixed";
                    break;
                case DisplacementType.RESTRAIN_XYZ:
                    s = "ux: fixed uy: fixed uz: fixed";
                    break;
                default:
                    break;
            }
            return s;
        }

        string write_restraint_normal(Vector3D orientation, bool isRemoved)
        {
            string s = "";
            // A removed normal restraint writes "n: free" and ignores the orientation. Components
            // use double.ToString(), so they are formatted with the current culture.
            if (isRemoved)
                s += "n: free";
            else
                s += "n: fixed x: " + orientation.X.ToString() + " y: " + orientation.Y.ToString() + " z: " + orientation.Z.ToString();

            return s;
        }

        string write_displacement(bool isRemoved, LORRAVIA.DisplacementVector dv = null)
        {
            string s = "";
            bool free_x = false, free_y = false, free_z = false;

            double x = 0, y = 0, z = 0;

            bool xfixed = false, yfixed = false, zfixed = false;

            // Removal frees all three axes and ignores dv, giving "ux: free uy: free uz: free".
            if (isRemoved)
            {
                free_z = true;
                free_y = true;
                free_x = true;

                x = 0;
                y = 0;
                z = 0;
            }
            else
            {
                // When the displacement is not removed and dv is null, the record is empty.
                if (dv == null) return s;

                free_x = dv.Item1.IsFree;
                free_y = dv.Item2.IsFree;
                free_z = dv.Item3.IsFree;
                x = dv.Item1.Displacement;

                y = dv.Item2.Displacement;

                z = dv.Item3.Displacement;

                // An axis whose type is FIXED is written as "fixed" even when a displacement
                // value is set; the value is written only when the axis is neither free nor fixed.
                xfixed = (dv.Item1.displacement_axis_type == DisplacementAxisType.FIXED);
                yfixed = (dv.Item2.displacement_axis_type == DisplacementAxisType.FIXED);
                zfixed = (dv.Item3.displacement_axis_type == DisplacementAxisType.FIXED);

            }

            // Free takes precedence over fixed, so an axis flagged both free and fixed is written as
            // "free".
            if (free_x == true)
                s += "ux: free ";
            else if (xfixed)
                s += "ux: fixed ";
            else
                s += "ux: " + x.ToString() + " ";

            if (free_y == true)
                s += "uy: free ";
            else if (yfixed)
                s += "uy: fixed ";
            else

                s += "uy: " + y.ToString() + " ";

            // Example: Item1 free, Item2 of type FIXED, and Item3 neither free nor fixed with
            // displacement 0.5 gives "ux: free uy: fixed uz: 0.5".
            if (free_z == true)
                s += "uz: free";
            else if (zfixed)
                s += "uz: fixed";
            else
                s += "uz: " + z.ToString();

            // The x and y parts end with a space as separators, and the z part does not, so the
            // record has no trailing space.
            return s;
        }
    }
}
