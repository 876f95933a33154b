/*
 * Splits each input surface mesh into separate pieces and creates one derived node per piece.
 * perform runs GetDisjointMeshes on every node that has a mesh, checking the progress callback for
 * cancellation before each one. Then, on the GUI thread, it clears this node's children, names
 * each piece after its source, copies the source's properties and role, and connects sources and
 * pieces to this operation. GetAdjMax turns the split option into the adjacency limit that the
 * component search uses.
 */
using System;
using System.Windows;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot.Translators;

using CM2Util;



using EntityOperators.Map;
using static CM2Util.VolumeSkin;
using EntityOperators;

namespace LORRAVIA
{
    public class SplitSurfaceOperationNode : OperationNode
    {
        public enum SplitOption
        {
            [DescriptionWithFileLabel("Disjoint", "Disjoint")]
            Disjoint,
            [DescriptionWithFileLabel("NonManifold", "NonManifold")]
            NonManifold   
        }


        public IReadOnlyCollection<GeometryNode> Geoms { get; private set; }
        public SplitOption                       Option { get; private set; }

        private RFCBackgroundWorker _bw = null;

        public SplitSurfaceOperationNode(string uid, string name, IReadOnlyCollection<GeometryNode> gns, CAD3DGraph graph, SplitOption op, RFCBackgroundWorker bw = null) : base(uid, name, graph)
        {
            NodeType += "SplitSurfaceOperationNode";

            Geoms = gns;
            FileLabel = "SplitSurfaceOperationNode";
            Option = op;

            _bw = bw;
        }


        public override bool perform()
        {
            if (Geoms == null || Geoms.Count == 0)
            {
                return false;
            }


            // ---- Compute ---- //
            var gn_ms = new List<Tuple<GeometryNode, List<Mesh>>>();
            // res counts only nodes that had a mesh, so the reported percentage can stay low when
            // some nodes are skipped; with four meshed nodes, the checks report 0, 25, 50 and 75.
            var res = 0;
            var pcb = GeomProcArgs.ProgressUpdateCallBack(_bw);

            foreach (var gn1 in Geoms)
            {
                // ---- Check if abort ---- //
                if (gn1?.Sub?.Mesh is var m && m != null)
                {
                    var name = string.IsNullOrEmpty(gn1.Name) ? "" : gn1.Name;
                    if (Misc.Abort(pcb, (int)(res * 100.0 / Geoms.Count), "Split " + name))
                    {
                        return false;
                    }
                    
                    if (!GetDisjointMeshes(m.Ts, m.Vs, Option, out var ms))
                    {
                        return false;
                    }

                    gn_ms.Add(new Tuple<GeometryNode, List<Mesh>>(gn1, ms));
                    res++;
                }
            }

            // Nothing is written when no input had a mesh.
            if (gn_ms.Count == 0)
            {
                return false;
            }


            // ---- Connect ---- //
            return RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                clearChildren();
                IEnumerable<CAD3DNode> towrite;

                var oldns = new List<GeometryNode>();
                var newns = new List<GeometryNode>();

                foreach (var tuple in gn_ms)
                {
                    var oldn = tuple.Item1;
                    var ms   = tuple.Item2;

                    if (oldn  == null ||
                        ms    == null)
                    {
                        continue;
                    }

                    // Piece numbering restarts at 1 for each source, so a node named Hull split
                    // into three gives Hull 1, Hull 2 and Hull 3.
                    int i = 1;
                    foreach (var m in ms)
                    {
                        var newn = new DerivedGeometryNode(Guid.NewGuid().ToString(), oldn.Name + " " + i.ToString(), null, m, null, GeomGraph);
                        newn.ApplyProperties(oldn);
                        newn.Role = oldn.Role;
                        newns.Add(newn);
                        i++;
                    }

                    // Only sources that produced pieces are connected as inputs; nodes skipped for
                    // lacking a mesh are left out.
                    oldns.Add(oldn);
                }

                
                
                // The written set also includes this operation node alongside the new pieces.
                towrite = newns.Select(newn => (CAD3DNode)newn).Concat(this.GetEnumerable());

                return this.ConnectNodesToOperation(oldns, newns, towrite,GeomGraph.addNodesWritable, GeomGraph);
            }, _bw);
        }


        /// <summary>
        /// A null mesh yields null triangles and vertices, so this overload then returns false with
        /// ms null.
        /// </summary>
        public static bool GetDisjointMeshes(Mesh m, SplitOption option, out List<Mesh> ms)
        {
            return GetDisjointMeshes(m?.Triangles, m?.Vertices, option, out ms);
        }


        /// <summary>
        /// Returns true only with at least one piece; if vertex filtering fails midway, it returns
        /// false with ms partly filled.
        /// </summary>
        public static bool GetDisjointMeshes(IList<IndexTriangle> mts, IList<Point3D> pts, SplitOption option, out List<Mesh> ms)
        {
            ms = null;
            if (mts == null || pts == null)
            {
                return false;
            }

            // ---- Clean up before analysis to avoid obvious problems
            if(!CM2Util.Repair.BasicCleanUp(mts, out var ots, pts, out var ops, null, out var oi2c, null, true, true, true))
            {
                return false;
            }
            
            // ---- Split mesh if option allows ---- //
            if (!EntityOperators.MeshUtility.Tri.FindDisjoint(ots, out var messy, null, null, SplitSurfaceOperationNode.GetAdjMax(option)))
            {
                return false;
            }


            // ---- Assemble mesh ---- //
            ms = new List<Mesh>();
            foreach (var mts1 in messy)
            {
                // Each piece is rebuilt from the shared cleaned vertex list ops, keeping only the
                // vertices its own triangles use.
                if (!mts1.FilterOutUnusedVertices(ops, out var mtsi, out var mptsi, out var mifv))
                {
                    return false;
                }
                ms.Add(new Mesh(mptsi, mtsi));
            }

            return ms != null && ms.Count > 0;
        }


        /// <summary>
        /// Disjoint gives int.MaxValue and NonManifold gives 2; any other value falls back to
        /// int.MaxValue.
        /// </summary>
        public static int GetAdjMax(SplitOption op)
        {
            var adjmax = int.MaxValue;
            switch (op)
            {
            case SplitOption.Disjoint:
                {
                   adjmax = int.MaxValue;
                   break;
                }
            case SplitOption.NonManifold:
                {
                   adjmax = 2;
                   break;
                }
            }

            return adjmax;
        }
    }
}
