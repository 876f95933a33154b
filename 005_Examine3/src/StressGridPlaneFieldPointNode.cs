/*
 * Represents a rectangular stress-grid plane that turns into a triangulated surface and then into
 * field points. The plane comes in through GeometryPrimitiveParameters, and the mesh type,
 * automatic mesh settings and grid spacing come in through SetParameters; both must be in place
 * before ConstructFieldPoints runs. In automatic mode, ConstructFieldPoints hands a copy of the
 * clean entity to the shared triangulation step. In regular mode, it first builds an evenly spaced
 * grid mesh and its outline points. getFieldPointIndexToUIDs later maps each field point to the
 * UIDs of the triangles that cover it. The node also acts as a mesh refinement region, with
 * settings derived from the plane size.
 */
using EntityOperators;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Serialization;

using FC = LORRAVIA;
using UI = System.Drawing;

namespace Examine3
{
	/// <summary>
	/// A node of triangles in a geometric plane, which also supports the generation field points and structural surface meshing
	/// </summary>
	public partial class StressGridPlaneFieldPointNode : FC.StressGridFieldPointNode, FC.IMeshRefinement, IFieldPointSurface
	{
		#region Fields
		public const string StressGridPlaneNodeFileLabel = "StressGridPlaneNode";

		private FC.StressGridFieldPointNode.eMeshType _meshType;
		private Examine3FieldPointMeshSettings _automaticMeshSettings;
		/// <summary>
		/// Counts of grid points along the width and height, not distances. A regular grid divides
		/// by each count minus one, so each count needs to be at least 2.
		/// </summary>
		private int _gridSpacingWidth;
		private int _gridSpacingHeight;
		#endregion Fields

		#region Constructors
		/// <summary>
		/// The plane parameters reach PlaneParameters through the base constructor, which sets
		/// GeometryPrimitiveParameters. The mesh type, settings and grid spacing are set afterwards
		/// through SetParameters.
		/// </summary>
		public StressGridPlaneFieldPointNode(string uid, string name, Entity origEnt, Entity cleanEnt, FC.CAD3DGraph graph, bool initializeLater, string role, FC.PrimitivePlaneParameters param)
			: base(uid, name, origEnt, cleanEnt, graph, initializeLater, role, param)
		{
			// The automatic settings object is created once here. The AutomaticMeshSettings setter
			// copies values into it and never replaces it.
			_automaticMeshSettings = new Examine3FieldPointMeshSettings(Examine3MeshSettings.eMeshDensity.LOW);
			FileLabel = StressGridPlaneNodeFileLabel;
		}
		#endregion Constructors

		#region properties
		public FC.FieldPointNode FieldPointSurfaceNode //IFieldPointSurface
		{
			get { return this; }
		}

		/// <summary>
		/// The plane the grid lies in; kept in step with GeometryPrimitiveParameters.
		/// </summary>
		public FC.PrimitivePlaneParameters PlaneParameters { get; private set; }

		/// <summary>
		/// Null when GeomGraph is not an Examine3ModelGraph.
		/// </summary>
		protected Examine3ModelGraph examine3GeomGraph => GeomGraph as Examine3ModelGraph;

		/// <summary>
		/// For each point of CleanStressGridPointsOnOutline, the plane axis its grid line runs along.
		/// </summary>
		public List<FC.eStressGridLineAxis> StressGridLineDrawingAxes { get; protected set; }

		public IReadOnlyList<IndexTriangle> MeshTriangles { get; set; }

		public Dictionary<FC.Stage, HashSet<int>> ExcavatedFieldPointElements { get; set; }

		public HashSet<int> FieldPointElementsOutsideBoundsOfGroundSurface { get; set; }

		public EntityOperators.Map.KeyedHashset<int, string> FieldPointIndexToUIDs { get; set; }

		/// <summary>
		/// Only plane parameters are accepted. Any other value, or null, leaves both
		/// PlaneParameters and the base value unchanged, so the two never diverge.
		/// </summary>
		public override FC.PrimitiveParameters GeometryPrimitiveParameters
		{
			get { return base.GeometryPrimitiveParameters; }
			set
			{
				if (value is FC.PrimitivePlaneParameters planeParams)
				{
					PlaneParameters = planeParams;
					base.GeometryPrimitiveParameters = value;
				}
			}
		}
	

        [DisplayName("Mesh Type")]
		public FC.StressGridFieldPointNode.eMeshType MeshType
		{
			get { return _meshType; }
			set
			{
				if (_meshType != value)
				{
					_meshType = value;
					RaisePropertyChanged("MeshType");
				}
			}
		}

		public Examine3FieldPointMeshSettings AutomaticMeshSettings
		{
			get { return _automaticMeshSettings; }
			set { _automaticMeshSettings.CopyFrom(value); }
		}

		public int GridSpacingWidth
		{
			get { return _gridSpacingWidth; ; }
			set
			{
				if (_gridSpacingWidth != value)
				{
					_gridSpacingWidth = value;
					RaisePropertyChanged("GridSpacingWidth");
				}
			}
		}

		public int GridSpacingHeight
		{
			get { return _gridSpacingHeight; ; }
			set
			{
				if (_gridSpacingHeight != value)
				{
					_gridSpacingHeight = value;
					RaisePropertyChanged("GridSpacingHeight");
				}
			}
		}
		#endregion Properties

		#region Functions
		#region Public setters

		/// <summary>
		/// Writes the fields directly, skipping the per-property change events, and raises at most
		/// one combined "StressGridParameters" notification.
		/// </summary>
		public void SetParameters(FC.StressGridFieldPointNode.eMeshType newMeshType, Examine3FieldPointMeshSettings automaticMeshSettings, int newGridSpacingHeight, int newGridSpacingWidth, bool notifyOfChange)
		{
			_meshType = newMeshType;
			AutomaticMeshSettings = automaticMeshSettings;
			_gridSpacingHeight = newGridSpacingHeight;
			_gridSpacingWidth = newGridSpacingWidth;
			if (notifyOfChange)
			{
				RaisePropertyChanged("StressGridParameters");
			}
		}

		public void SetMeshTriangles(List<IndexTriangle> newMeshTriangles, bool notifyOfChange)
		{
			MeshTriangles = newMeshTriangles;
			if (notifyOfChange)
			{
				RaisePropertyChanged("MeshTriangles");
			}
		}

		/// <summary>
		/// Stores the given collections by reference, with no copy.
		/// </summary>
		internal void SetSupplementalElementData(Dictionary<FC.Stage, HashSet<int>> excavatedElementFlags, HashSet<int> groundSurfaceFlags)
		{
			ExcavatedFieldPointElements = excavatedElementFlags;
			FieldPointElementsOutsideBoundsOfGroundSurface = groundSurfaceFlags;
		}
		#endregion Public setters

		#region FieldPoint Generation

		/// <summary>
		/// The mesh comes either from the clean entity or from a generated grid, and then goes
		/// through the shared surface triangulation. For a mesh type other than AUTOMATIC or
		/// REGULAR, mesh stays null when it is passed on.
		/// </summary>
		public override void ConstructFieldPoints()
		{
			Mesh mesh = null;
			if (MeshType == FC.StressGridFieldPointNode.eMeshType.AUTOMATIC)
			{
				// Cloning keeps the triangulation from altering CleanEntity. The result is null if
				// the clean entity is not a Mesh.
				Mesh cleanMesh = CleanEntity.Clone() as Mesh;
				mesh = cleanMesh;
			}
			else if (MeshType == FC.StressGridFieldPointNode.eMeshType.REGULAR)
			{
				// the clean points
				Point2D origin = new Point2D((-1.0 * PlaneParameters.Width) / 2, (-1.0 * PlaneParameters.Height) / 2);
				// The grid is centred on the plane origin in local XY. For example, width 10 with
				// GridSpacingWidth 6 gives a step of 2 and x values from -5 to 5.
				double deltaWidth = PlaneParameters.Width / (GridSpacingWidth - 1);
				double deltaHeight = PlaneParameters.Height / (GridSpacingHeight - 1);
				Transformation transformation = PlaneParameters.GetPlanarTransformationFromXYWithGlobalOffset(examine3GeomGraph?.GlobalOffset.AsPoint);
				List<Point3D> factoredPoints = new List<Point3D>();
				// The capacity is exact: two triangles per cell, and (W-1)(H-1) cells.
				List<IndexTriangle> ts = new List<IndexTriangle>((GridSpacingHeight - 1) * (GridSpacingWidth - 1) * 2);

				for (int h = 0; h < GridSpacingWidth; h++)
				{
					for (int v = 0; v < GridSpacingHeight; v++)
					{
						Point3D p = new Point3D(origin.X + h * deltaWidth, origin.Y + v * deltaHeight, 0);
						p.TransformBy(transformation);
						factoredPoints.Add(p);
						if ((h < GridSpacingWidth - 1) && (v < GridSpacingHeight - 1))
						{
							// Points are added column by column, so point (h, v) has index
							// h*GridSpacingHeight+v. Each cell is split into two triangles. For
							// example, with GridSpacingHeight 3, cell (0,0) gives triangles 0,3,4
							// and 4,1,0.
							ts.Add(new IndexTriangle(h * GridSpacingHeight + v, (h + 1) * GridSpacingHeight + v, (h + 1) * GridSpacingHeight + 1 + v));
							ts.Add(new IndexTriangle((h + 1) * GridSpacingHeight + 1 + v, h * GridSpacingHeight + 1 + v, h * GridSpacingHeight + v));
						}
					}
				}

				mesh = new Mesh(factoredPoints, ts);
				// Outline points are only rebuilt for regular grids.
				ConstructCleanStressGridPointsOnOutline();
			}
			double largestDimension = Math.Max(PlaneParameters.Width, PlaneParameters.Height);
			FC.FieldPointMeshSettings settings = new FC.FieldPointMeshSettings(
					AutomaticMeshSettings.MeshElementSizeType,
					AutomaticMeshSettings.Gradation1D,
					AutomaticMeshSettings.Gradation2D,
					AutomaticMeshSettings.RelativeMinElementSize,
					AutomaticMeshSettings.RelativeMaxElementSize,
					AutomaticMeshSettings.AbsoluteMinElementSize,
					AutomaticMeshSettings.AbsoluteMaxElementSize
					)
				{
				};
			// In automatic mode, a StressGridImprinter sized by the larger plane dimension is
			// used. Otherwise a plain SurfaceImprinter is used, and the settings built above go
			// unused.
			FC.SurfaceImprinter imprinter = MeshType == FC.StressGridFieldPointNode.eMeshType.AUTOMATIC ? new FC.StressGridImprinter(settings, largestDimension) : new FC.SurfaceImprinter() { MainColr = 0 };
			this.TriangulateSurfaceToGenerateFieldPoints(mesh, AutomaticMeshSettings, imprinter, examine3GeomGraph);
		}

		/// <summary>
		/// Returns, for each field point index, the distinct UIDs of the triangles that contain it,
		/// where triangle_index_2_uid runs parallel to mts. Returns null when the plane data, the
		/// inputs or the lookup structures are missing, or when mts and the UID array differ in
		/// length.
		/// </summary>
		protected EntityOperators.Map.KeyedHashset<int, string> getFieldPointIndexToUIDs(IList<IndexTriangle> mts, IList<Point3D> pts, string[] triangle_index_2_uid)
		{
			var plane = GeometryPrimitiveParameters as FC.PrimitivePlaneParameters;
			if (plane?.Origin == null || plane.PlanarDirectionData?.NormalDirection == null)
			{
				return null;
			}
			if (FieldPoints == null || mts == null || pts == null || triangle_index_2_uid == null || mts.Count != triangle_index_2_uid.Length)
			{
				return null;
			}
			// map a field point to the surfaces which cover it
			var pln = new Plane(plane.Origin, plane.PlanarDirectionData.NormalDirection);
			// Field points and mesh vertices are projected into the same plane, so all containment
			// tests run in 2D.
			Point2D[] fps_2d = FieldPoints.Select(pt => pln.Project(pt)).ToArray();
			Point2D[] pts_2d = pts.Select(pt => pln.Project(pt)).ToArray();
			// The spatial tree is built over the triangle bounds, and its hits are triangle
			// indices.
			var tr = FC.RTreeUtility.BuildTree2D(mts, pts_2d);
			if (tr == null)
			{
				return null;
			}
			// Edge-to-triangle and vertex-to-triangle maps let a point lying on a shared vertex or
			// edge collect every neighbouring triangle, not just the one the tree returned.
			EntityOperators.Map.KeyedHashset<(int, int), int> e2f = MeshUtility.Edge.EdgeToMTMap(mts);
			EntityOperators.Map.KeyedHashset<int, int> v2f = MeshUtility.Vert.VertToMTMap(mts);
			if (e2f == null || v2f == null)
			{
				return null;
			}
			// Adds every triangle around any vertex that matches the point within 1e-6. Returns
			// true only if something was added.
			var pt_is_same_as_vert = new Func<Point2D, IEnumerable<int>, List<int>, bool>((test, vids, adjs) =>
			{
				if (test == null || vids == null || adjs == null)
				{
					return false;
				}
				int countBefore = adjs.Count;
				foreach (int vid in vids)
				{
					if (CustomVector.AreTheSame(test, pts_2d[vid], 1e-6))
					{
						if (v2f.TryGetValue(vid, out var tris))
						{
							adjs.AddRange(tris);
						}
					}
				}
				int countAfter = adjs.Count;
				return countAfter > countBefore;
			});
			// Works the same way for edges: a point on an edge, within 1e-6, pulls in all
			// triangles sharing that edge.
			var pt_is_on_same_as_edge = new Func<Point2D, IEnumerable<(int, int)>, List<int>, bool>((test, es, adjs) =>
			{
				if (test == null || es == null || adjs == null)
				{
					return false;
				}
				int countBefore = adjs.Count;
				foreach ((int, int) e in es)
				{
					if (Utility.IsPointOnSegment(test, pts_2d[e.Item1], pts_2d[e.Item2], 1e-6))
					{
						if (e2f.TryGetValue(e, out var tris))
						{
							adjs.AddRange(tris);
						}
					}
				}
				int countAfter = adjs.Count;
				return countAfter > countBefore;
			});
			var map = new EntityOperators.Map.KeyedHashset<int, string>();
			for (int i = 0; i < FieldPoints.Count; i++)
			{
				Point2D test = fps_2d[i];
				if (test == null)
				{
					continue;
				}
				// A tiny box around the point is used as the tree query.
				Dallatix.RTree.Rectangle rect = FC.RTreeUtility.PointToRect(new Point3D(test.X, test.Y, 0), 1e-6);
				if (rect == null)
				{
					continue;
				}
				List<int> hits = tr.Intersects(rect);
				if (hits == null || hits.Count == 0)
				{
					continue;
				}
				var adjacent_tris = new List<int>();
				foreach (int ti in hits)
				{
					if (!triangle_index_2_uid.IsValidIndex(ti))
					{
						continue;
					}
					IndexTriangle t = mts[ti];
					if (t == null)
					{
						continue;
					}
					if (!pts_2d.IsValidIndex(t.V1, t.V2, t.V3))
					{
						continue;
					}
					// The tests run in order: vertex, then edge, then interior. A vertex or edge
					// match has already added the neighbouring triangles, so the interior test is
					// skipped.
					if (pt_is_same_as_vert(test, MeshUtility.Vert.ToVerts(t, false), adjacent_tris))
					{
						continue;
					}
					if (pt_is_on_same_as_edge(test, MeshUtility.Edge.ToEdges(t, true), adjacent_tris))
					{
						continue;
					}
					if (MeshUtility.IsPointInsideTriangle(test, new[] { pts_2d[t.V1], pts_2d[t.V2], pts_2d[t.V3] }))
					{
						adjacent_tris.Add(ti);
					}
				}
				// The same triangle can be added through several hits. Distinct removes the
				// duplicate UIDs.
				foreach (string uid in triangle_index_2_uid.SubSet(adjacent_tris).Distinct())
				{
					map.Add(i, uid);
				}
			}
			return map;
		}

		#endregion FieldPoint generation

		#region Surface meshing handling/generation

		/// <summary>
		/// Uses the same step sizes as the regular grid, so outline points line up with grid
		/// vertices.
		/// </summary>
		protected override void ConstructCleanStressGridPointsOnOutline()
		{
			double deltaWidth = PlaneParameters.Width / (GridSpacingWidth - 1);
			double deltaHeight = PlaneParameters.Height / (GridSpacingHeight - 1);
			constructCleanStressGridPointsOnOutline(PlaneParameters, deltaWidth, deltaHeight);
		}
		/// <summary>
		/// Construct the stress grid points on the outline of the plane, transformed to global coordinates, with the drawing axis of each point.
		/// </summary>
		private void constructCleanStressGridPointsOnOutline(FC.PrimitivePlaneParameters planeParameters, double deltaWidth, double deltaHeight)
		{
			// Corners are left out, giving 2(W-2)+2(H-2) points. For example, W=4 and H=3 gives
			// 4+2=6.
			int outlineCount = 2 * (GridSpacingWidth + GridSpacingHeight - 4);
			 CleanStressGridPointsOnOutline = new List<Point3D>(outlineCount);
			StressGridLineDrawingAxes = new List<FC.eStressGridLineAxis>(outlineCount);

			Point2D origin = new Point2D((-1.0 * planeParameters.Width) / 2, (-1.0 * planeParameters.Height) / 2);
			Transformation transformation = planeParameters.GetPlanarTransformationFromXYWithGlobalOffset(examine3GeomGraph.GlobalOffset.AsPoint);

			// do not double-add at corners so do not start/end at zero or max height/width
			for (int h = 1; h < GridSpacingWidth - 1; h++)
			{
				// Bottom and top points come in pairs. The axis list gets a matching pair, so both
				// lists stay index-aligned.
				CleanStressGridPointsOnOutline.Add(new Point3D(origin.X + h * deltaWidth, origin.Y, 0));
				CleanStressGridPointsOnOutline.Add(new Point3D(origin.X + h * deltaWidth, origin.Y + planeParameters.Height, 0));
				StressGridLineDrawingAxes.AddRange(Enumerable.Repeat(FC.eStressGridLineAxis.Y, 2));
			}
			// do not double-add at corners so do not start/end at zero or max height/width
			for (int v = 1; v < GridSpacingHeight - 1; v++)
			{
				CleanStressGridPointsOnOutline.Add(new Point3D(origin.X, origin.Y + v * deltaHeight, 0));
				CleanStressGridPointsOnOutline.Add(new Point3D(origin.X + planeParameters.Width, origin.Y + v * deltaHeight, 0));
				StressGridLineDrawingAxes.AddRange(Enumerable.Repeat(FC.eStressGridLineAxis.X, 2));
			}
			for (int i = 0; i < CleanStressGridPointsOnOutline.Count; i++)
			{
				// Points are built in plane-local XY and then moved into place to global
				// coordinates.
				CleanStressGridPointsOnOutline[i].TransformBy(transformation);
			}
		}
		protected override void InvalidateFieldPointVisualizations()
		{
			// Stored triangles are cleared along with the base visualizations.
			MeshTriangles = new List<IndexTriangle>();
			base.InvalidateFieldPointVisualizations();
		}
		#endregion Mesh Construction
		#endregion Functions

		#region Nested types and interfaces

		#region IMeshRefinement implementation

		public devDept.Eyeshot.Entities.Entity RefinementRegion => CleanEntity;
		public FC.MeshRefinementSettings RefinementSettings
		{
			get
			{
				if (GeometryPrimitiveParameters is FC.PrimitivePlaneParameters planeParams)
				{
					// A new object is built on every read. For example, a 10 by 4 plane gives a
					// length of 10, a minimum size of 0.5 and a factor of 4, with uniform
					// distribution and relative metric.
					double refinementLength = Math.Max(planeParams.Height, planeParams.Width);
					double defaultFactor = 4.0;
					double defaultMinimumSize = refinementLength / 20;

					var settings = new FC.MeshRefinementSettings(
						-1,
						defaultFactor,
						FC.MeshRefinementSettings.DistributionType.UNIFORM,
						defaultMinimumSize,
						FC.MeshRefinementSettings.MetricType.RELATIVE);

					return settings;
				}
				else
				{
					return null;
				}
			}
		}
		/// <summary>
		/// Refinement is active only when the node refines around the stress grid.
		/// </summary>
		public bool Active => RefineAroundStressGrid;
		#endregion

		#region IFieldPointSurface implementation

		/// <summary>
		/// Explicit interface members forward to the base field point lists.
		/// </summary>
		List<Point3D> IFieldPointSurface.FieldPoints
		{
			get
			{
				return FieldPoints;
			}
			set
			{
				FieldPoints = value;
			}
		}

		List<Point3D> IFieldPointSurface.CleanFieldPoints { get => CleanFieldPoints; }
		#endregion IFieldPointSurface implementation

		#endregion Nested types and interfaces
	}
}
