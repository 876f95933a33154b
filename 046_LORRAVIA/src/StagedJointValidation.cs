/*
 * Checks, before simulation, that joints active during the same stage do not cover the same
 * boundary triangle. Run gets the joint geometry nodes and stops with a message when they are
 * null. It passes at once when none has an install and removal duration; otherwise checkOverlap
 * colours the boundary and finds, per stage, the triangles claimed by two or more active joints.
 * On overlap Res and Msg name those joints per stage; otherwise Res keeps its default, NotRun.
 */
#region Using Directives


using EntityOperators;
using EntityOperators.Map;

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace LORRAVIA {
    /// <summary>
    /// Jointer Validation before geo-simulation
    /// </summary>
    public class StagedJointValidation
    {
        private const string _invalid_input_data = "Invalid Input Data";

        #region Constructors

        public StagedJointValidation(IStagedProject proj, CAD3DGraph g)
        {
            Proj = proj;
            Graph = g;
        }

        #endregion

        #region Public Properties

        public IStagedProject Proj { get; private set; }

        public CAD3DGraph Graph { get; private set; }

        public ValidationResult Res { get; private set; }

        /// <summary>
        /// Run sets the input-data text when no geometry nodes come back, and checkOverlap replaces
        /// it on overlap.
        /// </summary>
        public string Msg { get; private set; } = "";

        #endregion

        #region Public Methods

        public bool Run()
        {
            var gns = SolidJointerBase.JointGeometryNodes(Graph);
            if (gns == null)
            {
                Msg = _invalid_input_data;
                return false;
            }
                
            if (!gns.Any(gn => gn is IJointDuration))
                return true;

            KeyedHashset<Stage, IGraphGeometryNode> overlapped;
            if (!checkOverlap(gns, out overlapped))
                return false;

            return true;
        }

        #endregion

        #region Private Methods

        protected bool checkOverlap(IEnumerable<GeometryNode> gns, out KeyedHashset<Stage, IGraphGeometryNode> overlapped)
        {
            overlapped = null;
            IEnumerable<Stage> stages;

            // Failing here or at the boundary build returns false with Msg and Res left unchanged.
            if (!StagedSolidJointer.GetStages(Proj, gns, out stages, true, false))
                return false;
            var gbm = GeometryBoundaryMap.Create(gns, null);
            List<devDept.Geometry.IndexTriangle> tris;
            List<devDept.Geometry.Point3D> nodes;
            KeyedHashset<int, int> tri2colorgns;
            if (gbm == null ||
                !gbm.CleanConcat(out tris, out nodes, out tri2colorgns))
                return false;

            // Triangle-to-colours is inverted into colour-to-triangles, which the stage loop
            // reads.
            var color2trisgns = tri2colorgns?.InverseMap(0);
            if (color2trisgns == null)
                return false;
                                                                
            overlapped = new KeyedHashset<Stage, IGraphGeometryNode>(stages.Count());

            foreach (var s in stages)
            {
                // at this stage, checking overlapped joints colors dictionary
                var overlapped_jids = new KeyedHashset<int, int>();
                foreach (var gn in gns.Where(gn => gn is IJointable && (gn as IJointable).HasJoint))
                {
                    if (gn is IJointDuration)
                    {
                        var install_stage = (gn as IJointDuration).JointInstallStage;
                        var removal_stage = (gn as IJointDuration).JointRemovalStage;
                        HashSet<int> colrs;
                        // A joint counts from its install stage up to, but not including, its
                        // removal stage; for install 2 and removal 4 it is checked at stages 2 and
                        // 3.
                        if (Proj.lessThanOrEqual(install_stage, s) && 
                            Proj.lessThan(s, removal_stage) &&
                            gbm.IGN2Colr.TryGetValue(gn, out colrs))
                        {                          
                            foreach (var c in colrs)
                            {
                                HashSet<int> ts;                               
                                if (color2trisgns.TryGetValue(c, out ts))
                                {
                                    // The set is keyed by triangle, so each triangle gathers the
                                    // colours of all joints active on it at this stage.
                                    foreach (var t in ts)
                                        overlapped_jids.Add(t, c);
                                }
                            }
                        }
                    }
                }

                foreach (var c in overlapped_jids)
                {
                    // One colour means a single joint owns the triangle; two or more mean those
                    // joints overlap there, and each colour's geometry node is recorded for the
                    // stage.
                    if (c.Value.Count < 2)
                        continue;
                    foreach (var n in c.Value)
                    {
                        IGraphGeometryNode gn;
                        if (gbm.Colr2IGN.TryGetValue(n, out gn))
                            overlapped.Add(s, gn);
                    }       
                }
            }

            var ok = !overlapped.Any();
            if (!ok)
            {
                Res = ValidationResult.OverlappingJoints;
                clearMessage();
                foreach (var kv in overlapped)
                    Msg += compose_message(kv.Key, kv.Value);
            }
            return ok;
        }

        /// <summary>
        /// clear message
        /// </summary>
        protected void clearMessage()
        {
            Msg = String.Empty;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds "Stage: A, B" with commas only between names, using the counter to spot the last
        /// one. checkOverlap appends one such text per stage with no separator between stages.
        /// </summary>
        internal static string compose_message(Stage s, IEnumerable<IGraphGeometryNode> igns)
        {
            if (s == null || igns == null || !igns.Any())
                return "";
            var count = igns.Count();
            var msg = s.Name + ": ";
            var i = 1;
            foreach (var ign in igns)
                msg += ign.Name + (i++ == count ? "" : ", ");
            return msg;
        }

        #endregion

        #region Inner Classes

        public enum ValidationResult
        {
            NotRun,
            OverlappingJoints
        }

        #endregion
    }
}
