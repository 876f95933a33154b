/*
 * Merges several geometries into one mesh by concatenating their input meshes, cleaning them,
 * resolving intersections with a hybrid intersector and cleaning again. The mesh work runs on the
 * calling thread, with progress reported through the background worker. Only node creation and
 * graph wiring go through RunOnGUIIfPossible. The merged node takes its name, properties and role
 * from the first non-null input, so input order matters.
 */
using CM2Util;
using static CM2Util.VolumeSkin;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace LORRAVIA
{
    public class MergeOperationNode : OperationNode
    {
        RFCBackgroundWorker _bw;
        #region Operation
        public MergeOperationNode(string uid, string name, IReadOnlyCollection<GeometryNode> gns, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
            : base(uid, name, graph)
        {
            NodeType += "MergeOperationNode";
            FileLabel = "MergeOperationNode";
            Geoms = gns;
            // Falls back to low partition quality when no arguments are given.
            GPA = gpa == null ? new GeomProcArgs(PartitionSettings.Quality.Low) : gpa;
            _bw = bw;
        }
        override public bool perform()
        {
            if (Geoms == null || Geoms.Count == 0) { return false; }
            var uc = GeomProcArgs.ProgressUpdateCallBack(_bw);
            // Geometries without a Sub, ControlMesh or Input are dropped here rather than failing
            // the merge.
            var fms = from gn in Geoms
                      select gn?.Sub?.Mesh?.Input into mesh
                      where mesh != null
                      select mesh;
            uc?.Invoke(-1, "Merging geometries");
            List<IndexTriangle> input_ts;
            List<Point3D> input_vs;
            KeyedHashset<int, int> input_c2o;
            // Concat fuses all input meshes into one triangle list and one vertex list, plus a
            // keyed map that is carried through the first cleanup and the intersection.
            Misc.Concat(fms, out input_ts, out input_vs, out input_c2o);
            if (!Repair.BasicCleanUp(input_ts, out input_ts, input_vs, out input_vs, input_c2o, out input_c2o, GPA.Msg, false, true, false))
            { return false; }
            // Vertices are shifted so the bounding box centre sits at the origin while
            // intersecting. For example, a centre of (1000,0,0) moves a vertex at (1001,0,0) to
            // (1,0,0). The same offset is added back once cleanup is done.
            Point3D offset = Misc.GetBoundingBoxCentre(input_vs);
            if (offset != null)
            {
                input_vs = input_vs.Select(pt => pt - offset).ToList();
            }
            List<IndexTriangle> output_ts;
            List<Point3D> output_vs;
            KeyedHashset<int, int> output_c2o;
            int count_before, count_after;
            if (!Intersect.RunHybrid(input_ts, out output_ts, input_vs, out output_vs, input_c2o, out output_c2o, GPA.ISet, out count_before, out count_after, GPA.Msg, true, null))
            { return false; }
            //ignore returned output_c2o in clean up 
            //because there is only one mesh (one color) returned so we are not going to need any mapping
            KeyedHashset<int, int> output_c2o_clean;
            if (!Repair.BasicCleanUp(output_ts, out output_ts, output_vs, out output_vs, null, out output_c2o_clean, GPA.Msg, true, true, true))
            { return false; }
            // Checked only after intersection and cleanup have finished, so an abort request takes
            // effect between stages, not during them.
            if (Misc.Abort(uc, -1, "Cleaning up...")) { return false; }
            if (offset != null)
            {
                output_vs = output_vs.Select(pt => pt + offset).ToList();
            }
            if (!RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() =>
            {
                clearChildren();
                GeometryNode pg = null;
                // pg is the first non-null geometry in enumeration order. When there is none, the
                // node falls back to the graph's current default property and the construction
                // role.
                if (Geoms.Any(gn => gn != null)) { pg = Geoms.First(gn => gn != null); }

                devDept.Eyeshot.Entities.Mesh em = new devDept.Eyeshot.Entities.Mesh(output_vs, output_ts);
                DerivedGeometryNode np_gn = new DerivedGeometryNode(Guid.NewGuid().ToString(), NameUtility.AppendedName("merged w/", pg, null), null, em, null, GeomGraph, true, false);
                if (pg != null)
                {
                    np_gn.ApplyProperties(pg);
                    np_gn.Role = pg.Role;
                }
                else
                {
                    np_gn.ApplyPropertyForAllStages(GeomGraph.GetCurrentDefaultProperty());
                    np_gn.Role = CAD3DGraph.CONSTRUCTION_ROLE;
                }

                // Hands the inputs, the merged node and the pair of new nodes (this operation and
                // its result) to ConnectNodesToOperation, along with the graph's writable add
                // method.
                return this.ConnectNodesToOperation(Geoms, np_gn.GetEnumerable(), new CAD3DNode[] { this, np_gn }, GeomGraph.addNodesWritable, GeomGraph, true);
            }), _bw)) { return false; };
            // Success also requires that the wiring left this node with at least one parent and at
            // least one child.
            return Parents.Count > 0 && Children.Count > 0;
        }
        public IReadOnlyCollection<GeometryNode> Geoms { get; private set; }
        public GeomProcArgs GPA { get; private set; }
        #endregion
    }
}
