using System;
using devDept.Geometry;
using LORRAVIA;

namespace RS3 {

    public class SpringResultsNode {

        private readonly SummaryStatistics[] spring_stats;
        private readonly ResultsForStage stage_results;
        private readonly System.Collections.Generic.Dictionary<ulong, (ulong, Vector3D)> springIDs;
        private readonly RS3Project proj;

        /// <summary>
        /// With no cached stage results, all fields except the project stay null, and every getter
        /// besides isSpringDataValid would throw.
        /// </summary>
        public SpringResultsNode(RS3Project project, Stage stage) {
            proj = project;

            // Accessing the stage_results when a stage does not have data causes a crash
            if (project.CachedResults.StagedResults.Count == 0) return;

            this.stage_results = project.CachedResults.StagedResults[stage];
            this.spring_stats = stage_results.Solids.SpringSummary();
            this.springIDs = stage_results.Solids.SpringIDs();
        }

        /// <summary>
        /// Returns the magnitude of the maximum nodal spring force
        /// </summary>
        /// <returns>magnitude of nodal spring force</returns>
        public double getMaxSpringMagnitude() {
            // This combines each axis maximum, which may come from different springs, so the
            // result can exceed every single spring's magnitude. For example, maxima 3, 4 and 0
            // give 5.
            double fx = spring_stats[0].max * spring_stats[0].max;
            double fy = spring_stats[1].max * spring_stats[1].max;
            double fz = spring_stats[2].max * spring_stats[2].max;
            return Math.Sqrt(fx + fy + fz);
        }

        /// <summary>
        /// Returns the minimum nodal spring force magnitude
        /// </summary>
        /// <returns>magnitude of nodal spring force</returns>
        public double getMinSpringMagnitude() {
            // As with the maximum, the axis minima are combined, so this is not the smallest
            // magnitude of any single spring.
            double fx = spring_stats[0].min * spring_stats[0].min;
            double fy = spring_stats[1].min * spring_stats[1].min;
            double fz = spring_stats[2].min * spring_stats[2].min;
            return Math.Sqrt(fx + fy + fz);
        }

        /// <summary>
        /// Returns the mean spring magnitude
        /// </summary>
        /// <returns>magnitude of nodal spring force</returns>
        public double getMeanSpringMagnitude() {
            double fx = spring_stats[0].mean * spring_stats[0].mean;
            double fy = spring_stats[1].mean * spring_stats[1].mean;
            double fz = spring_stats[2].mean * spring_stats[2].mean;
            return Math.Sqrt(fx + fy + fz);
        }

        /// <summary>
        /// Throws when the id has no spring.
        /// </summary>
        public Vector3D getSpringForce(ulong elementID) {
            return springIDs[elementID].Item2;
        }

        /// <summary>
        /// Returns the magnitude of the given vector
        /// </summary>
        /// <param name="f_vec">vector</param>
        /// <returns>magnitude</returns>
        public double getSpringForceMag(Vector3D f_vec) {
            double fx = f_vec.X * f_vec.X;
            double fy = f_vec.Y * f_vec.Y;
            double fz = f_vec.Z * f_vec.Z;
            return Math.Sqrt(fx + fy + fz);
        }

        /// <summary>
        /// Checks that the contents of the nodal spring results exist
        /// and are valid to read
        /// </summary>
        /// <returns>true if nodal spring results contain valid data</returns>
        public bool isSpringDataValid {
            get {
                // Check this before the other getters; it returns false when no stage results are
                // cached.
                if (proj.CachedResults.StagedResults.Count == 0) return false;
                return this.stage_results.Solids.readSpringResults();
            }
        }

        public System.Collections.Generic.List<(Point3D, Vector3D)> getNodalSprings() {
            var results = new System.Collections.Generic.List<(Point3D, Vector3D)>(springIDs.Count);
            foreach (var id in springIDs.Values) {
                // The stored node id starts at one, and the mesh point index starts at zero.
                var item = (proj.CachedResults.getMeshPoint(id.Item1 - 1), id.Item2);
                results.Add(item);
            }
            return results;
        }
    }
}
