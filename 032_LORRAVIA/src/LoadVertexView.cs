/*
 * Carries the data needed to draw load boundary conditions, and defines a point-cloud view that
 * produces it. UpdateDrawData keeps only face-level geometry pieces that have an entity. For each
 * one it records a normal from getNormal, the entity's point position and a magnitude label
 * formatted to four significant digits, and returns the three lists together. The staged subclass
 * adds a stage factor container alongside those lists. Render draws the cloud only while the view
 * options ask to show the surface.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using System.Collections.Generic;
using devDept.Geometry;
using System.Linq;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
	public class BoundaryBCDrawData
	{
		/// <summary>
		/// As UpdateDrawData fills them, the three lists are index-aligned: entry i of each
		/// describes the same load point.
		/// </summary>
		public List<Point3D> draw_pts;
		public List<Vector3D> draw_normals;
		public List<string> draw_magnitudes;

		public BoundaryBCDrawData(List<Point3D> draw_pts_, List<Vector3D> draw_normals_, List<string> draw_magnitudes_)
		{
			this.draw_pts = draw_pts_;
			this.draw_normals = draw_normals_;
			this.draw_magnitudes = draw_magnitudes_;
		}
	}

	public class BoundaryBCDrawStagedData : BoundaryBCDrawData
	{
		public IStageFactorContainer<LoadStageFactors> stage_factors;

		public BoundaryBCDrawStagedData(IStageFactorContainer<LoadStageFactors> stage_factors_, List<Point3D> draw_pts_, List<Vector3D> draw_normals_, List<string> draw_magnitudes_) : base(draw_pts_, draw_normals_, draw_magnitudes_)
		{
			this.stage_factors = stage_factors_;
		}
	}

	public class LoadVertexView : FastPointCloud, IBoundaryBC
	{
		public LoadVertexView(FastPointCloud ent, NewLoadViewOptions view_options_) : base(ent)
		{
			this.view_options = view_options_;
		}
		public NewLoadViewOptions view_options { get; private set; }

		/// <summary>
		/// Skipping base.Render hides the cloud while ShowSurface is false, without touching its
		/// points.
		/// </summary>
		protected override void Render(RenderParams data)
		{
			if(this.view_options.ShowSurface)
			{
				base.Render(data);
			}
		}

		public virtual BoundaryBCDrawData UpdateDrawData(PropertyData prop, List<EntityPiece> geom, double point_discritization)
		{
			IEnumerable<EntityPiece> load_geometrys = geom.Where(s => s.EntityLevel == EntityLevel.FACE);

			//points on the plane
			List<Point3D> drawPts = new List<Point3D>();
			VertexView.setDrawPoints(this.PointArray, drawPts, 45);

			//sample points world normals
			List<Point3D> drawLoadPts = new List<Point3D>();
			List<Vector3D> drawLoadNormal = new List<Vector3D>();
			List<string> loadMagnitudeStrings = new List<string>();

			// prop must be LoadConditions; any other type leaves props null, and the next member
			// access throws.
			LoadConditions props = prop as LoadConditions;

			// Stays 1 unless stage factors apply; only the elevation branch scales by it, while
			// the uniform branch passes the current stage to props.Magnitude.
			double magnitudeFactorTemp = 1.0;

			if (props.ApplyStageFactors)
			{
				Stage s = this.view_options.ProjectViewContext.CurrentStage;

				magnitudeFactorTemp = props.StageFactors[s].MagnitudeFactor;
			}
			if (props.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
			{
				foreach (EntityPiece piece in load_geometrys)
				{
					if (piece.Entity != null)
					{
						Vector3D normal = getNormal(piece, props);

						drawLoadNormal.Add(normal);

						devDept.Eyeshot.Entities.Point loadPt = piece.Entity as devDept.Eyeshot.Entities.Point;

						drawLoadPts.Add(loadPt.Position);

						Stage s = this.view_options.ProjectViewContext.CurrentStage;

						loadMagnitudeStrings.Add($"{props.Magnitude(s, loadPt.Position):G4}");
					}
				}
			}
			else if (props.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
			{
				foreach (EntityPiece piece in load_geometrys)
				{
					if (piece.Entity != null)
					{
						Vector3D normal = getNormal(piece, props);

						drawLoadNormal.Add(normal);

						devDept.Eyeshot.Entities.Point loadPt = piece.Entity as devDept.Eyeshot.Entities.Point;

						drawLoadPts.Add(loadPt.Position);
						
						// Shows the top magnitude and its change per unit length, both scaled:
						// 12.5 and 0.3 with a factor of 2 give "25 / 0.6".
						loadMagnitudeStrings.Add($"{ props.ElevationLoad.TopElevationMagnitude * magnitudeFactorTemp:G4}" + " / " + $"{ props.ElevationLoad.DeltaElevationPerUnitLength * magnitudeFactorTemp:G4}");
					}
				}
			}

			return new BoundaryBCDrawData(drawLoadPts, drawLoadNormal, loadMagnitudeStrings);
		}

		/// <summary>
		/// A constant normal from the conditions is returned as is, so FlipOrientation does not
		/// affect it; otherwise the piece's own normal is negated when FlipOrientation is set.
		/// </summary>
		private Vector3D getNormal(EntityPiece piece, LoadConditions prop)
		{
			if (prop.isConstantNormal())
			{
				return prop.getConstantNormal();
			}

			Vector3D normal = new Vector3D(piece.GetNormal().ToArray());
			if (prop.FlipOrientation)
			{
				normal *= -1;
			}

			return normal;
		}
	}
}
