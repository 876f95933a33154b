/*
 * Computes one pore pressure per mesh node for each project stage from pore-water-pressure
 * point-set data. RunComputation gathers the point sets from the project library and checks
 * whether any holds negative values. It then runs calculate_pore_pressures for every stage in
 * parallel inside a long action and stores each result in pp_by_stage under a lock. For each
 * volume leaf whose phreatic condition uses a point set, pressures are interpolated at the
 * vertices of that leaf's mesh elements, converted according to the point-set type, and merged
 * into a per-node list by taking the maximum. Nodes that no leaf sets end at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using devDept.Geometry;
using BlockModel;

namespace RS3
{
    public class PWPPointSetBuilder
    {
        /// <summary>
        /// Result per stage: one pressure per mesh node, in the same 0-based order as mesh.Nodes,
        /// or null until RunComputation stores a list for that stage.
        /// </summary>
        public Dictionary<LORRAVIA.Stage, List<double>> pp_by_stage;
        /// <summary>
        /// Offset between the 1-based vertex ids from GetElementIds and 0-based positions in
        /// mesh.Nodes and the per-node lists; it is also passed as the progress value in
        /// ReportProgress.
        /// </summary>
        const int IDX_BEGIN = 1;

        private readonly RS3Project project;
        public PWPPointSetBuilder(RS3Project project_)
        {
            project = project_;
            // Every stage gets a key here, so the parallel loop later only replaces values and
            // never adds keys.
            pp_by_stage = new Dictionary<LORRAVIA.Stage, List<double>>(project.Stages.Count);
            foreach (LORRAVIA.Stage s in project.Stages)
            {
                pp_by_stage.Add(s, null);
            }
        }

        /// <summary>
        /// Returns an element's vertex ids shifted up by one, e.g. stored ids {0, 5, 7} become {1,
        /// 6, 8}; ToArray makes a new array, so the increment does not touch the mesh's own element
        /// list.
        /// </summary>
        private static int[] GetElementIds(IMesh3D mesh, int element_id)
        {
            int[] vs = mesh.Elements[element_id].ToArray();

            for (int i = 0; i < vs.Count(); i++)
            {
                vs[i]++; //need 1-based index here since we access the arrays from Mesh3D
            }

            return vs;
        }

        /// <summary>
        /// Returns one pressure per mesh node for a single stage; double.MaxValue marks "not set"
        /// both in the result and in each leaf's list until the final pass.
        /// </summary>
        private static List<double> calculate_pore_pressures(RS3Project project, IReadOnlyList<LORRAVIA.GeometryNode> leaves,
            IReadOnlyDictionary<string, LORRAVIA.PWPPointSetData> water_dic, bool has_negative_pressures, LORRAVIA.Stage stage)
        {
            IMesh3D mesh = project.GetFEMesh;
            IReadOnlyList<Point3D> nodes = mesh.Nodes;

            var pp = new List<double>();
            pp.Capacity = nodes.Count;
            for (int i = 0; i < nodes.Count; i++)
            {
                pp.Add(double.MaxValue);
            }

            foreach (LORRAVIA.GeometryNode leaf in leaves)
            {
                PhreaticCondition pc = project.GetPhreaticCondition(leaf, stage);
                // A leaf contributes only if it has material properties in this stage, a point-set
                // phreatic condition, and a groundwater method other than none.
                if (leaf.AppliedProperties[stage] is MaterialData && pc != null
                    && pc.Type == PhreaticCondition.WaterType.PWP_POINT_SET && project.GWSetting.Method != LORRAVIA.GWMethod.GW_NONE)
                {
                    // The point-set id is taken from the properties applied to the phreatic
                    // condition's geometry node in the first stage, and is then looked up in
                    // water_dic.
                    LORRAVIA.PropertyData wp = (project.RS3ModelGraph.getNodeFromID(pc.UID) as LORRAVIA.PrimitiveGeomNode).AppliedProperties[project.Stages.First()];
                    LORRAVIA.PWPInterpolationContext context = new LORRAVIA.PWPInterpolationContext(water_dic[wp.ID]);
                    var pp_leaf = new List<double>();
                    pp_leaf.Capacity = nodes.Count;
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        pp_leaf.Add(double.MaxValue);
                    }

                    // A null result means the leaf has no mesh elements, so it contributes
                    // nothing.
                    var element_indexes = mesh.GetMeshElements(leaf.UID);

                    if (element_indexes != null)
                    {
                        // A set, so a vertex shared by several elements is interpolated only once.
                        HashSet<int> element_vertex_indexes = new HashSet<int>();

                        foreach (var e in element_indexes)
                        {
                            foreach (var v in GetElementIds(mesh, e))
                            {
                                element_vertex_indexes.Add(v);
                            }
                        }

                        // The interpolator must be created before any call to interpolate_at on
                        // this context.
                        context.createInterpolator(project.RS3ModelGraph.BoxMin, project.RS3ModelGraph.BoxMax);

                        foreach (var v in element_vertex_indexes)
                        {
                            var pos = mesh.Nodes[v - IDX_BEGIN];
                            double ppv = 0.0; //pore pressure value
                            // Mesh positions are shifted by the global offset before
                            // interpolation; a result of double.MaxValue skips conversion and
                            // leaves the node unset.
                            ppv = context.interpolate_at(pos + project.GeomGraph.GlobalOffset, project.RS3ModelGraph.BoxMin, project.RS3ModelGraph.BoxMax);
                            if (ppv != double.MaxValue)
                            {
                                switch (context.Data.Type)
                                {
                                    case LORRAVIA.PWPPointSetType.TotalHead:
                                        // Total head becomes pressure, e.g. head 12, Z 10 and
                                        // fluid weight 9.81 give (12 - 10) * 9.81 = 19.62.
                                        ppv -= pos.Z;
                                        ppv *= project.GWSetting.PoreFluidWeight;
                                        break;
                                    case LORRAVIA.PWPPointSetType.PressureHead:
                                        // Pressure heads are only multiplied by the fluid
                                        // weight, with no elevation subtracted.
                                        ppv *= project.GWSetting.PoreFluidWeight;
                                        break;
                                    case LORRAVIA.PWPPointSetType.PorePressure:
                                        break;
                                }
                                // Values within ±1e-10 snap to 0. Negative values are clamped to 0
                                // unless some point set in the library holds negative values.
                                if (ppv <= 1e-10 && ppv >= -1e-10)
                                {
                                    ppv = 0.0;
                                }
                                else if (ppv < -1e-10 && !has_negative_pressures)
                                {
                                    ppv = 0.0;
                                }
                            }
                            pp_leaf[v - IDX_BEGIN] = ppv;
                        }

                        // Where several leaves set the same node, such as a shared boundary
                        // vertex, the larger value wins, e.g. 5.0 and 7.5 give 7.5.
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (pp_leaf[i] != double.MaxValue)
                            {
                                if (pp[i] == double.MaxValue)
                                {
                                    pp[i] = pp_leaf[i];
                                }
                                else
                                {
                                    pp[i] = Math.Max(pp_leaf[i], pp[i]);
                                }
                            }
                        }
                    }
                }
            }

            //vertices that were not set by any interpolation get zero pressure
            for (int i = 0; i < pp.Count; i++)
            {
                if (pp[i] == double.MaxValue)
                {
                    pp[i] = 0.0;
                }
            }

            return pp;
        }

        /// <summary>
        /// Returns at once, leaving every pp_by_stage entry null, when the point-set library is
        /// empty.
        /// </summary>
        public void RunComputation()
        {
            var water_props = new List<LORRAVIA.PWPPointSetData>();
            var water_dic = new Dictionary<string, LORRAVIA.PWPPointSetData>();
            bool has_data = false;
            foreach (LORRAVIA.PWPPointSetData wp in project.PWPPointSetPropsLibrary)
            {
                water_props.Add(wp);
                water_dic[wp.ID] = wp;
                has_data = true;
            }

            if (!has_data)
            {
                return;
            }
            // Checked across every point set in the library, not only those in use, and applied to
            // all stages.
            bool has_negative_pressures = false;
            for (int i = 0; i < water_props.Count; i++)
            {
                if (water_props[i].calculate_has_negative())
                {
                    has_negative_pressures = true;
                    break;
                }
            }

            List<LORRAVIA.GeometryNode> leaves = project.RS3ModelGraph.getExternalVolumeLeaves().ToList();
            // Counts stages in the order they finish, not in stage order. It is shared by the
            // parallel workers, so it is only changed under lock_obj.
            int real_count = 1; //start from 1 and not 0 for human-readable stage numbers
            object lock_obj = new object();
            project.LongActionHandler.SetupLongAction("Computing initial pore pressures", false, false, null);
            project.LongActionHandler.DoLongAction((sender, e) =>
            {
                var bw = sender as LORRAVIA.RFCBackgroundWorker;
                int num_stages = project.Stages.Count;
                bw.ReportProgress(IDX_BEGIN, "Stage " + real_count + " of " + num_stages);
                // Stages run concurrently and share read-only access to project, leaves and
                // water_dic. Writes to pp_by_stage and the counter are serialized by the lock.
                Parallel.ForEach(project.Stages, stage =>
                {
                    var pp = calculate_pore_pressures(project, leaves, water_dic, has_negative_pressures, stage);
                    lock (lock_obj)
                    {
                        pp_by_stage[stage] = pp;
                        bw.ReportProgress(IDX_BEGIN, "Stage " + (real_count) + " of " + num_stages);
                        ++real_count;
                    }

                });
            }, null);
        }

        public List<WP_ElementData> Get_WP_Interpolations()
        {
            return new List<WP_ElementData>();
        }
    }

    /// <summary>
    /// Pairs a centre point with a map from an int stage key to material; the map is created empty
    /// and exposed for callers to fill.
    /// </summary>
    public class WP_ElementData
    {
        Point3D _centre;
        private Dictionary<int, MaterialData> _stage_material;

        public WP_ElementData(Point3D centre)
        {
            _centre = centre;
            _stage_material = new Dictionary<int, MaterialData>();
        }

        public Point3D Centre { get { return _centre; } }
        public Dictionary<int, MaterialData> StageMaterial { get { return _stage_material; } }
    }
}
