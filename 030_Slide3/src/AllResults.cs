/*
 * Keeps a list of slip-surface results for one result set and derives summary statistics from
 * their factors of safety. Each of the four Add methods builds a ResultSurfaceOutline, fills in
 * the same core fields and sets its own result type, altered flag and user ID before appending it
 * to the shared list. AddRange and OrderResultsFOSAscending change that list afterwards. The
 * statistics are cached in _summaryStats, so adding, merging or reordering results leaves them
 * stale until ReComputeSummaryStats is called.
 */
using System.Collections.Generic;
using System.Linq;

using LORRAVIA;

using devDept.Eyeshot;
using devDept.Geometry;

namespace Slide3 {
	//this contains a set of results
	//each result contains an ID and a surface boundary for that surface
	//a surface boundary is just a list of points
	public class AllResults {
		/// <summary>
		/// Backing store for SurfaceOutlines; results keep the order in which they were added
		/// unless OrderResultsFOSAscending replaces the list.
		/// </summary>
		private List<ResultSurfaceOutline> _results = new List<ResultSurfaceOutline>();
		/// <summary>
		/// Starts as null, so the first GetSummaryStats computes it from the results added so far;
		/// results added after that do not refresh it until ReComputeSummaryStats is called.
		/// </summary>
		private SummaryStatistics _summaryStats;

		public AllResults() { }

		/// <summary>
		/// A plain computed result: not altered, with an empty user ID, and optionally tagged with
		/// the sample number and query ID (both default to -1). The points list is stored by
		/// reference, so later edits to the caller's list show up in this result.
		/// </summary>
		public void AddResult(int id, string displayID, List<Point3D> points, double FOS, Point3D center_of_rot, SurfaceMetrics metrics, double iteration, int sample_num = -1, int queryID = -1) {
			ResultSurfaceOutline newresult = new ResultSurfaceOutline();
			newresult.pts = points;
			newresult.FOS = FOS;
			newresult.ID = id;
			newresult.QueryID = queryID;
			newresult.sample_num = sample_num;
			// The rotation center passes through the Point2D Clone before being stored as a
			// Point3D.
			newresult._rotationCenter = (center_of_rot as Point2D).Clone() as Point3D;
			newresult.ResultType = ResultSurfaceOutline.AllResultType.COMPUTED;
			newresult.IsAltered = false;
			newresult.surf_metrics = metrics;
			newresult.iteration_num = iteration;
			newresult.surfname = displayID;
			newresult.userName = "";
			newresult.userID = ""; //currently no way to get userID for computed surfaces

			SurfaceOutlines.Add(newresult);
		}

		/// <summary>
		/// Same as AddResult, except the result is flagged as altered. QueryID and sample_num are
		/// not assigned here and keep whatever ResultSurfaceOutline starts them at.
		/// </summary>
		public void AddResultAltered(int id, string displayID, List<Point3D> points, double FOS, Point3D center_of_rot, SurfaceMetrics metrics, double iteration) {
			ResultSurfaceOutline newresult = new ResultSurfaceOutline();
			newresult.pts = points;
			newresult.FOS = FOS;
			newresult.ID = id;
            newresult._rotationCenter = (center_of_rot as Point2D).Clone() as Point3D;
			newresult.ResultType = ResultSurfaceOutline.AllResultType.COMPUTED;
			newresult.IsAltered = true;
			newresult.surf_metrics = metrics;
			newresult.iteration_num = iteration;
			newresult.surfname = displayID;
            newresult.userName = "";
            newresult.userID = ""; //currently no way to get userID for computed surfaces

            SurfaceOutlines.Add(newresult);
		}

		/// <summary>
		/// A user-defined result: the type is USERDEFINED, the altered flag comes from the caller,
		/// and the caller's userID is stored.
		/// </summary>
		public void AddResultUserDefined(int id, string displayID, string userID, List<Point3D> points, double FOS, Point3D center_of_rot, bool isAltered, SurfaceMetrics metrics, double iteration) {
			ResultSurfaceOutline newresult = new ResultSurfaceOutline();
			newresult.pts = points;
			newresult.FOS = FOS;
			newresult.ID = id;
			newresult._rotationCenter = (center_of_rot as Point2D).Clone() as Point3D;
			newresult.ResultType = ResultSurfaceOutline.AllResultType.USERDEFINED;
			newresult.IsAltered = isAltered;
			newresult.surf_metrics = metrics;
			newresult.iteration_num = iteration;
			newresult.surfname = displayID;
            newresult.userName = "";
            newresult.userID = userID;

            SurfaceOutlines.Add(newresult);
		}

		/// <summary>
		/// An auto-query result: the type is AUTOQUERY and the auto-query ID is stored in the
		/// userID field.
		/// </summary>
		public void AddResultAutoQuery(int id, string displayID, string autoqueryID, List<Point3D> points, double FOS, Point3D center_of_rot, bool isAltered, SurfaceMetrics metrics, double iteration) {
            ResultSurfaceOutline newresult = new ResultSurfaceOutline();
            newresult.pts = points;
            newresult.FOS = FOS;
            newresult.ID = id;
            newresult._rotationCenter = (center_of_rot as Point2D).Clone() as Point3D;
            newresult.ResultType = ResultSurfaceOutline.AllResultType.AUTOQUERY;
            newresult.IsAltered = isAltered;
            newresult.surf_metrics = metrics;
            newresult.iteration_num = iteration;
            newresult.userName = "";
            newresult.userID = autoqueryID;

			newresult.surfname = displayID;
			SurfaceOutlines.Add(newresult);
		}

		//combines two result sets
		public void AddRange(AllResults other) {
			// Appends the other set's outline objects themselves, not copies, so both sets then
			// share them. This set's cached statistics are not refreshed.
			foreach (ResultSurfaceOutline result in other.SurfaceOutlines) {
				SurfaceOutlines.Add(result);
			}
		}

		public void OrderResultsFOSAscending() {
			// OrderBy is stable, so results with equal FOS keep their previous relative order. The
			// field is replaced by a new list, so a list obtained earlier through SurfaceOutlines
			// does not see this order or any later additions.
			_results = _results.OrderBy(r => r.FOS).ToList();
		}

		//Result Data access
		public List<ResultSurfaceOutline> SurfaceOutlines => _results;

		public SummaryStatistics GetSummaryStats() {
			if ( _summaryStats == null ) {
				_summaryStats = ComputeSummaryStats();
			}
			return _summaryStats;
		}

		public void ReComputeSummaryStats() {
			_summaryStats = ComputeSummaryStats();
		}

		/// <summary>
		/// Always builds fresh statistics from the current outlines without touching the cache;
		/// GetSummaryStats and ReComputeSummaryStats decide when to store the result.
		/// </summary>
		public SummaryStatistics ComputeSummaryStats() {
			SummaryStatistics stats = SummaryStatistics.getEmptyStats();
			NumericalDataSet data = new NumericalDataSet();

			foreach ( ResultSurfaceOutline outline in SurfaceOutlines ) {
				// Each outline's FOS is assigned to data_point in turn. Min, max, mean, standard
				// deviation and count are then read back from the data set.
				data.data_point = outline.FOS;
			}
			//compute stats
			stats.min = data.min;
			stats.max = data.max;
			stats.mean = data.mean;
			stats.stdv = data.std_dev;
			stats.num_data = data.num_data;
			// The data set's values are also copied into stats.data through the ref parameter.
			data.copy_data_to(ref stats.data);
			return stats;
		}

		private SummaryStatistics SummaryStats { get => _summaryStats; }
	}
}
