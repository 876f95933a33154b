/*
 * Base for model-cleaning commands. Execute asks for a tolerance, accepts only a number from 0 to
 * 1, and passes it to the abstract run. The class also provides shared tetrahedral partition
 * settings and a cluster helper. That helper gives each low-quality tetrahedron of one domain its
 * own new domain, builds a skin mesh for every domain, merges the boundaries and groups the
 * domains around the given pivots.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;

using LORRAVIA.UserInterface;

using MeshUtility = EntityOperators.MeshUtility;
using Filter = EntityOperators.Filter;

using DevExpress.Xpf.Core;

using System.Collections.Generic;

using Map = EntityOperators.Map;
using System.Linq;
using System.Windows;
using CM2Util;

namespace LORRAVIA
{
    public abstract class ModelCleaningUIC : UICommandList.GenericUIC, ICommandLineUIC
    {
        /// <summary>
        /// Through Execute, tol always lies in [0, 1], so the default of 0.1 only matters for
        /// direct callers.
        /// </summary>
        protected abstract void run(double tol = 0.1);


        public ModelCleaningUIC(Workspace context) : base(context, "")
        { }


        public override void Execute(object parameter)
        {
            EditTextPopup w = new EditTextPopup(Application.Current.MainWindow, "", "Edit Name");
            w.ShowDialog();
            if (!w.ModelessResult)
                return;
            string val = w.new_ent_name;
            // Empty text, non-numeric text, negatives and values above 1 are rejected. For
            // example, "0.25" runs with 0.25 and "1.5" stops here. Parsing follows the current
            // culture's number format.
            if (string.IsNullOrEmpty(val) || !double.TryParse(val, out double tol) || tol < 0 || tol > 1)
            {
                MessageBox.Show("Invalid tolerance");
                return;
            }
            run(tol);
        }
        
        
        protected VolumeSkin.PartitionSettings pSet
        {
            
            // Each access builds a fresh settings object, so a caller can change it without
            // affecting later calls.
            get => new VolumeSkin.PartitionSettings(VolumeSkin.PartitionSettings.Quality.Default)
            {
                TSet = {ShapeQualityWeight = 1.0, OptimLevel = 10, MaxGradation = 0.1, LengthUpperBound = 1.0}
            };
            
        }

        protected bool cluster(HashSet<int> pivots,
                               int ext_d,
                               double tol,
                               TetraMesh tm,
                               IList<Point3D> ipts, 
                               out Map.KeyedHashset<int, int> d2cl)
        {
            // d2cl stays null on every failure path, and the method returns false at once if any
            // required input is null.
            d2cl = null;
            if (pivots == null || tm == null || ipts == null) return false;
            tm.TetID2CorrectedDom = new List<(int TetID, int CorrDom)>();
            var dom2tet = tm.Dom2TetIDs;
            // New ids start above the largest pivot and above the largest domain, so a split
            // tetrahedron never takes the id of an existing domain.
            int nextDom = pivots.Concat(dom2tet.Keys).Max() + 1;
            var q = tm.TetID2Q;
            // Only tetrahedra of domain ext_d whose quality is below tol are moved. With existing
            // ids up to 7, the first one gets 8 and the next gets 9.
            foreach (var t in dom2tet[ext_d])
                if (q[t] < tol)
                    tm.TetID2CorrectedDom.Add((t, nextDom++));

            // convert each domain to mesh
            Dictionary<int, Mesh> dom2mesh = new Dictionary<int, Mesh>();
            Map.KeyedHashset<(int, int, int), int> faces = default;
            // The face map is passed by ref and shared across every domain's skin search. Domains
            // whose skin is null or fails vertex filtering are left out of dom2mesh.
            foreach (var d in tm.Dom2Tets)
            {

                var skin = MeshUtility.Tri.FindSkin(d.Value, ref faces, true);
                if (skin != null && Filter.FilterOutUnusedVertices(skin, ipts, out var tris2, out var pts2, out var _))
                    dom2mesh.Add(d.Key, new Mesh(pts2, tris2));
            }

            if (!Boundary.Merge(dom2mesh, out var merged_ipts, out var map))
                return false;

            // Both steps must succeed, and d2cl is set only by D2Cluster.
            return Domain.Cluster(pivots, map, merged_ipts, out var clusters) &&
                ClusterExtension.D2Cluster(clusters, out d2cl);
        }
    }

}
