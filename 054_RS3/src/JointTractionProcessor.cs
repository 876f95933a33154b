/*
 * Builds per-element joint tractions for joint and liner interface elements whose interface data
 * carries additional pressure, and hands them to a tracker that decides what to write, update or
 * remove at each stage. On construction it gathers the piezo surface ids referenced by jointable
 * geometry and builds a spatially indexed topography for each matching mesh. Add and Update then
 * compute, for each node pair, either a constant pressure or a water pressure measured from that
 * surface above the node. The stage-facing methods only read back from the tracker.
 */
using System;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using System.Collections.Generic;
using Dallatix.RTree;
using EntityOperators;

namespace RS3
{
    /// <summary>
    /// This class deals with preparing joint tractions to be written to cpt file for RS3. this class assumes that island all are traversed and found before it is called.
    /// </summary>
    internal class JointTractionProcessor
    {
        protected Dictionary<string, JointTractionTopography> _waterUID2Topo;
        protected JointTractionTracker _jTT;
        public readonly RS3Project Proj;

        public static JointTractionProcessor Create(RS3Project proj)
        {
            // A null project yields no processor, so callers must check the result.
            return proj != null ? new JointTractionProcessor(proj) : null;
        }

        protected JointTractionProcessor(RS3Project proj)
        {
            this.Proj = proj;
            // Runs the water-surface lookup once here, so interface data must already be applied
            // to the geometry graph when the processor is created.
            this.Initialize();
        }

        public void Initialize()
        {
            // Calling this again discards every traction tracked so far.
            _jTT = new JointTractionTracker();
            findAdditionalPressure();
        }

        protected void findAdditionalPressure()
        {
            // Only jointable nodes with at least one stage value are scanned below.
            var jes = Proj?.GeomGraph?.Nodes?.OfType<GeometryNode>()?.Where(gn => gn is IJointable);
            if (jes == null)
                return;

            var uids = new HashSet<string>();
            foreach(var je in jes.Where(gn=>gn.AppliedProperties != null && gn.AppliedProperties.StageValues.Any()))
            {//tag all water ids that got added to mesh tree. obviously to create mesh tree this ids will be fetched from joint/liner data
                var propStages = (je as IJointable).GetInterfaceData();
                if (propStages == null)
                    continue;
                foreach (var prop_part in propStages)
                    if (getsAdditionalPressureFromWater(prop_part))
                        uids.Add(prop_part.piezo_surface_node_id);
            }
            createWater2UIDMeshTree(uids);
        }

        protected bool createWater2UIDMeshTree(HashSet<string> uids)
        {//create dictionary from uid of water surface to mesh tree
            if (uids == null)
                return false;
            // Only nodes whose clean entity is a mesh can serve as a water surface; ids with no
            // such node are dropped and later fall back to constant pressure.
            var water_meshes = Proj.GeomGraph?.Nodes?.OfType<GeometryNode>()?.Where(gn =>
            !string.IsNullOrEmpty(gn?.UID) && uids.Contains(gn.UID) && gn.CleanEntity is Mesh)?.Distinct();
            if (water_meshes == null || !water_meshes.Any())
                return false;
            // The map is replaced only when at least one matching mesh exists.
            _waterUID2Topo = new Dictionary<string, JointTractionTopography>();
            foreach (var wm in water_meshes)
            {
                var topo = JointTractionTopography.Create(wm.CleanEntity as Mesh);
                if (topo == null)
                    continue;
                // Keyed by geometry UID, which is the same value as piezo_surface_node_id in the
                // interface data.
                _waterUID2Topo.Add(wm.UID, topo);
            }
            return _waterUID2Topo.Any();
        }

        protected static bool getsAdditionalPressureFromWater(InterfaceData prop)
        {
            // All three must hold: additional pressure on, a surface id set, and the flag asking
            // for piezo-surface pressure.
            return getsAdditionalPressure(prop) && !string.IsNullOrEmpty(prop.piezo_surface_node_id) && prop.apply_pressure_using_piezo_surface;
        }

        protected static bool getsAdditionalPressure(InterfaceData prop)
        {
            return prop != null && prop.HasAdditionalPressure;
        }

        public void Add(JointElement je, InterfaceData prop)
        {
            if (je == null || !je.IsValid || !getsAdditionalPressure(prop))
                return;
            add(je.eID, je.Unjointed, je.nIDs, je.jIDs, prop);
        }

        public void Update(JointElement je, InterfaceData prop)
        {
            if (je == null || !je.IsValid || !getsAdditionalPressure(prop))
                return;
            // Unlike Add, the element is recomputed only if the tracker already accepts an update
            // for its id.
            update(je.eID, je.Unjointed, je.nIDs, je.jIDs, prop);
        }

        public void Add(LinerInterfaceElement lie, InterfaceData prop)
        {
            if (lie == null || !getsAdditionalPressure(prop))
                return;

            // For example, with 3 unjointed nodes and six nIDs, the first three become one face
            // and the last three the other.
            var n = lie.nIDs_unjointed.Count;
            // remember node order in liner interface element is not the same as joint element, that is we have first n (n is the number of unjointed nodes) unjointed nodes star/solid and then joint nodes
            add(lie.eID, lie.nIDs_unjointed, lie.nIDs.Take(n).ToArray(), lie.nIDs.Skip(n).ToArray(), prop);
        }

        protected void add(int id, IReadOnlyList<int> nids, IList<int> f1, IList<int> f2, InterfaceData prop)
        {
            if (getJointTraction(id, nids, f1, f2, prop, out var jt))
                _jTT.Add(jt);
        }

        protected void update(int id, IReadOnlyList<int> nids, IList<int> f1, IList<int> f2, InterfaceData prop)
        {
            if (_jTT != null && _jTT.CanUpdate(id) && getJointTraction(id, nids, f1, f2, prop, out var jt))
                _jTT.Update(jt);
        }

        protected bool getJointTraction(int id, IReadOnlyList<int>nids, IList<int> f1, IList<int> f2, InterfaceData prop, out JointTraction jt)
        {
            jt = null;
            // Needs at least three node pairs, and the unjointed list and both faces must line up
            // index by index.
            if (f1 == null || f1.Count < 3 || f2 == null || f2.Count != f1.Count || nids == null || nids.Count != f1.Count || prop == null)
                return false;
            // The element direction comes from the first three unjointed nodes; if it is zero the
            // element gets no traction.
            var v = new Vector3D(FEMesh.Nodes[nids[0]], FEMesh.Nodes[nids[1]], FEMesh.Nodes[nids[2]]);
            if (v.IsZero)
                return false;
            v.Normalize();
            var tt = new List<Tuple<int, int, double>>();
            if (getTopo(prop, out var topo))
            {
                var uvt = default(Vector3);
                for (int i = 0; i < nids.Count; ++i)
                {
                    var p = FEMesh.Nodes[nids[i]];
                    var z = Double.MaxValue;
                    // The query box runs vertically from the node up to the topography's Z with a
                    // 0.001 tolerance, so only triangles above or below the node's plan position
                    // are tested.
                    var bb = RTreeUtility.BoxToRect(p, new Point3D(p.X, p.Y, topo.Z), 0.001);
                    foreach (var mtid in topo.RTree.Intersects(bb).Where(mtid => topo.Mesh.Triangles.IsValidIndex(mtid)))
                    {
                        var t = topo.Mesh.Triangles[mtid];
                        // A ray is cast from the node along +Z; when several triangles are hit,
                        // the last one tested wins.
                        if (LORRAVIAIntersection.ray_triangle(p.to_vector3() , Vector3.Z,
                            topo.Mesh.Vertices[t.V1].to_vector3(), topo.Mesh.Vertices[t.V2].to_vector3(), topo.Mesh.Vertices[t.V3].to_vector3(), out uvt, 1e-09))
                            z = uvt.z;
                    }
                    // Pressure is the height difference times the pore fluid unit weight, e.g. z
                    // 12 and node Z 10 with weight 9.81 gives 19.62; a node with no hit gets 0.
                    tt.Add(new Tuple<int, int, double>(f1[i], f2[i], z == Double.MaxValue ? 0 : (z - p.Z) * PoreFluidUnitWeight));
                }
            }
            else//just additional pressure
            {
                for (int i = 0; i < f1.Count; ++i)
                {
                    // Without a surface, every node pair gets the same constant pressure.
                    tt.Add(new Tuple<int, int, double>(f1[i], f2[i], prop.AdditionalPressure));
                }
            }
            var result = tt.Any();
            if (result)
                jt = new JointTraction(id, tt, v, prop);
            return result;
        }

        protected bool getTopo(InterfaceData prop, out JointTractionTopography topo)
        {
            topo = null;
            // A piezo-surface id with no built topography makes the caller use constant pressure
            // instead.
            return getsAdditionalPressureFromWater(prop) && _waterUID2Topo != null && _waterUID2Topo.TryGetValue(prop.piezo_surface_node_id, out topo);
        }

        public void Remove(int id)
        {
            _jTT?.Remove(id);
        }

        public List<JointTraction> TractionsToAdd(Stage s)
        {
            return _jTT?.GetJointTractionsToWrite(s);
        }

        /// <summary>
        /// Merges the tractions to remove with those removed ahead of an update; always returns a
        /// list, empty when there is nothing.
        /// </summary>
        public List<JointTraction> Remove()
        {
            var result = new List<JointTraction>();
            var tt = _jTT?.GetJointTractionsToRemove();
            if (tt != null)
                result.AddRange(tt);
            var ttbu = _jTT?.GetJointTractionsToRemoveBeforeUpdate();
            if (ttbu != null)
                result.AddRange(ttbu);
            return result;
        }

        /// <summary>
        /// Without groundwater settings the weight is 0, so every water-driven pressure becomes 0.
        /// </summary>
        protected double PoreFluidUnitWeight => Proj?.GWSetting == null ? 0 : Proj.GWSetting.PoreFluidWeight;

        protected IMesh3D FEMesh => Proj?.GetFEMesh;
    }
}
