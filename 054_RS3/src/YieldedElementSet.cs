/*
 * Builds and caches, for a results set, the list of mesh elements whose Gauss points have failed,
 * keeping for each failed point its location, interpolated displacement and failure bits. The
 * caches are kept separately for normal stages and for strength-reduction (SRF) results.
 * storeYieldedElements fills both caches through a long-action handler that reports progress.
 * getYieldedElementsFor later picks the right cache for a stage and SRF value, so it returns null
 * until the matching entry has been stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using EntityOperators.Map;
using LORRAVIA;

namespace RS3
{
	public struct GaussPointData
	{
		public devDept.Geometry.Point3D Location;

		public devDept.Geometry.Vector3D UnscaledDisplacement;

		public ulong FailureBitField;

		public List<AnisotropicInfo> AnisotropicInfos;

		/// <summary>
		/// anisotropicInfos defaults to null, so callers must allow for a missing list.
		/// </summary>
		public GaussPointData(devDept.Geometry.Point3D location, devDept.Geometry.Vector3D unscaledDisplacement, ulong failureBitField, List<AnisotropicInfo> anisotropicInfos = null)
		{
			Location = location;
			UnscaledDisplacement = unscaledDisplacement;
			FailureBitField = failureBitField;
			AnisotropicInfos = anisotropicInfos;
		}
	}

	public struct AnisotropicInfo
	{
		public ulong JointId;
		public ulong JointSurfaceId;
		public devDept.Geometry.Vector3D NormalToMainJointSurface;
		public int FailureBitField;

		public AnisotropicInfo(ulong jointId, ulong surfaceId, devDept.Geometry.Vector3D normalToMainJointSurface, int failureBitField)
		{
			JointId = jointId;
			JointSurfaceId = surfaceId;
			NormalToMainJointSurface = normalToMainJointSurface;
			FailureBitField = failureBitField;
		}
	}

	public struct YieldedElement
	{
		public UInt64 ElementID;
		public IList<GaussPointData> GaussPoints;
		public YieldedElement(UInt64 elementID, IList<GaussPointData> gaussPoints)
		{
			ElementID = elementID;
			GaussPoints = gaussPoints;
		}
	}

	public class YieldedElementSet : GeometryNode
	{
		/// <summary>
		/// Convenience overload that passes a null label to the main constructor.
		/// </summary>
		public YieldedElementSet(string uid, string name, RS3ModelGraph graph, bool initializeLater) : this(uid, name, null, graph, initializeLater) { }

		Dictionary<Stage, List<YieldedElement>> _stagedYieldedElements = new Dictionary<Stage, List<YieldedElement>>();
		Dictionary<SRFValue, List<YieldedElement>> _srfYieldedElements = new Dictionary<SRFValue, List<YieldedElement>>();

		/// <summary>
		/// The node is created with an empty point cloud and given the query role; its content
		/// lives in the two caches, not in geometry.
		/// </summary>
		public YieldedElementSet(string uid, string name, LabelModel label, CAD3DGraph graph, bool initializeLater) :
			base(uid, name, new PointCloud(0), null, label, graph, false, initializeLater, null, null)
		{
			FileLabel = "YieldedElementSet";
			Role = CAD3DGraph.QUERY_ROLE;
		}

		public void storeYieldedElements(ResultsCache resultsCache, RS3Project proj)
		{
			// Total step count used for progress. For example, 3 normal stages and 2 SRF results
			// give 5 steps, so progress reads 20% after the first stage and 80% after the first
			// SRF result.
			var num_steps = resultsCache.StagedResults.Count + resultsCache.SRFResults.Count;


			proj.LongActionHandler.SetupLongAction("Building yielded elements set", true);
			proj.LongActionHandler.DoLongAction((sender, e) =>
			{
				RFCBackgroundWorker bw = sender as RFCBackgroundWorker;

				// All the work is done inside the action passed to ExecOnGUI on the background
				// worker's handler.
				bw.LongActionHandler.ExecOnGUI(new Action(() =>
				{
					int stage_num = 0;

					foreach (var resultsForStageRecord in resultsCache.StagedResults)
					{
						++stage_num;
						var progress_message = "Stage " + stage_num.ToString() + " of " + resultsCache.StagedResults.Count.ToString();
						if (resultsCache.SRFResults.Count > 0)
						{
							progress_message += " (" + num_steps.ToString() + " total with SSR stages)";
						}
						int prog_percent = Convert.ToInt32(100 * (stage_num / (double)num_steps));
						bw.ReportProgress(prog_percent, progress_message);

						// Stages already cached are skipped, so calling this again only computes
						// entries that are still missing.
						if (!_stagedYieldedElements.ContainsKey(resultsForStageRecord.Key))
						{
							var ys = getYieldedElementsForResults(resultsForStageRecord.Value.Solids);
							_stagedYieldedElements.Add(resultsForStageRecord.Key, ys);
						}
					}

					var ssr_stage_num = 0;
					// stage_num carries on from the normal stages, so the SRF progress continues
					// upward toward 100% instead of starting again.
					foreach (var resultsForStageRecord in resultsCache.SRFResults)
					{
						++stage_num;
						++ssr_stage_num;
						var progress_message = "SSR Stage " + ssr_stage_num.ToString() + " of " + resultsCache.SRFResults.Count.ToString() + " (" + num_steps.ToString() + " stages total)";
						int prog_percent = Convert.ToInt32(100 * (stage_num / (double)num_steps));
						bw.ReportProgress(prog_percent, progress_message);

						if (!_srfYieldedElements.ContainsKey(resultsForStageRecord.Key))
						{
							var ys = getYieldedElementsForResults(resultsForStageRecord.Value.Solids);
							_srfYieldedElements.Add(resultsForStageRecord.Key, ys);
						}
					}
				}));
			});
		}

		/// <summary>
		/// GeomGraph must be an RS3ModelGraph with an FE mesh node. For each failed element it
		/// gathers the Gauss-point failures and interpolates the X, Y and Z displacement at each
		/// failure point as components 0, 1 and 2.
		/// </summary>
		public List<YieldedElement> getYieldedElementsForResults(ResultsSolidsForStage solidResults)
		{
			var ret = new List<YieldedElement>();
			var mesh = (GeomGraph as RS3ModelGraph).FEMeshNode.Msh;
			foreach (var id in solidResults.getFailedElementIDs())
			{
				var gpinfos = solidResults.getElementFailures(id);
				var gp_data = new List<GaussPointData>(gpinfos.Count);
				foreach (var failure_info in gpinfos)
				{
					// The element hint is reset to the failed element's id for every Gauss point,
					// because getSolidValAtLocation can change it through ref.
					var e_ind = (int)id;
					var disp = new devDept.Geometry.Vector3D();
					disp.X = Interpolator.getSolidValAtLocation(mesh, solidResults, null, 0ul, failure_info.FailurePoint, ref e_ind);
					disp.Y = Interpolator.getSolidValAtLocation(mesh, solidResults, null, 1ul, failure_info.FailurePoint, ref e_ind);
					disp.Z = Interpolator.getSolidValAtLocation(mesh, solidResults, null, 2ul, failure_info.FailurePoint, ref e_ind);
					var gp = new GaussPointData(failure_info.FailurePoint, disp, failure_info.FailureBitField, failure_info.AnisotropicInfos);
					gp_data.Add(gp);
				}
				var outgoing_failed_element = new YieldedElement(id, gp_data);
				ret.Add(outgoing_failed_element);
			}
			return ret;
		}

		/// <summary>
		/// The SRF cache is used only when stage is the project's last stage and srf is not
		/// SRFNONE. Any other stage, or SRFNONE, reads the staged cache. A key that hasn't been
		/// stored gives null.
		/// </summary>
		public IReadOnlyList<YieldedElement> getYieldedElementsFor(Stage stage, SRFValue srf)
		{
			List<YieldedElement> els = null;
			if (stage == GeomGraph.StagedProject.Stages.Last() && srf != SRFValue.SRFNONE)
			{
				_srfYieldedElements.TryGetValue(srf, out els);
			}
			else
			{
				_stagedYieldedElements.TryGetValue(stage, out els);
			}
			return els;
		}
	}
}
