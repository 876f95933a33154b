using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Linq;

using Tooler;
using LORRAVIA;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;

namespace DFN3DModel
{
	/// <summary>
	/// Stochastic DFNModel (SubType of DFNModel).
	/// </summary>
	public abstract class StochasticDFNModel : DFNModel, IStochasticDFNModel
	{
		/// <summary>
		/// Box values for 3D region where the DFN is generated (derived from Parent DFNSetModel BoundingBox)
		/// </summary>
		protected Solid _OuterBox { get; private set; }

		/// <summary>
		/// Box size for the _OuterBox
		/// </summary>
		protected Size3D _OuterBoxSize { get; private set; }

		/// <summary>
		/// Minimum point of the _OuterBox
		/// </summary>
		protected Point3D _OuterBoxMin {
			// Null when SetExtents has not built the box yet, so callers that dereference the
			// result assume a valid parent bounding box.
			get { return _OuterBox?.BoxMin; }
		}

		/// <summary>
		/// Maximum point of the _OuterBox
		/// </summary>
		protected Point3D _OuterBoxMax {
			get { return _OuterBox?.BoxMax; }
		}

		#region Public properties

		/// <summary>
		/// Returns the type of the current StochasticDFN
		/// </summary>
		public abstract StochasticDFNType StochasticType { get; }

		/// <summary>
		/// Update the 3D model representation
		/// </summary>
		public abstract void UpdateGeometry();

		/// <summary>
		/// Refresh (only regenerate) the geometry of each 3D visual representations.
		/// Be aware that if this DFN model has been truncated, this will regenerate the UNTRUNCATED version again.
		/// </summary>
		public abstract void RefreshGeometry();

		/// <summary>
		/// Truncate the model results based on the geometry
		/// </summary>
		public abstract void TruncateGeometry();

		#endregion /// Public properties

		#region Constructors

		/// <summary>
		/// Copy constructor: takes only the name and file label from d; the rest of the data is
		/// copied by the derived class through CloneData.
		/// </summary>
		public StochasticDFNModel(DFNSetModel parent, StochasticDFNModel d):
			this(parent, d.Name, d.FileLabel)
		{
		}

		protected StochasticDFNModel(DFNSetModel parent, string name, string filelabel):
			base(parent, name, filelabel)
		{
			// The outer box is derived from the parent's bounding box at construction, so a parent
			// without BoxMin/BoxMax leaves the box members null.
			SetExtents();
		}

		#endregion /// Constructors

		#region Serialization

		/// <summary>
		/// Public function meant to deserialize/read/import file data into this object
		/// DeSerialization of data
		/// </summary>
		/// <param name="xData">XML element</param>
		/// <param name="xDoc">XML document</param>
		public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
		{
			// Read the local model data
			base.fromXML(xData, xDoc);

			// Set the _Outer box size
			SetExtents();
		}

		/// <summary>
		/// Public function meant to write the object.
		/// Serialization of data
		/// </summary>
		/// <param name="xData">XML element</param>
		/// <param name="xDoc">XML document</param>
		/// <returns>The same XML element parameter with the added data from this object</returns>
		public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
		{
			// Write the local model data
			base.toXML(xData, xDoc);

			// Now return
			return xData;
		}

		#endregion /// Serialization

		#region Clone

		/// <summary>
		/// A non-stochastic source is ignored entirely, so the base data is copied only when types
		/// match.
		/// </summary>
		protected override void CloneData(ToolData other)
		{
			// Check the type of our "other"
			var o = other as StochasticDFNModel;
			if (o == null)
				return;

			// Clone the basic
			base.CloneData(other);
		}

		#endregion /// Clone

		#region Utility

		protected bool IsPreConditionOK()
		{
			// Both parent bounds must exist before any routine that reads _OuterBoxMin or
			// _OuterBoxMax can run.
			return (_ParentModel?.BoxMin != null) && (_ParentModel?.BoxMax != null);
		}

		/// <summary>
		/// Whether the region the DFN was generated in covers the box from lower to upper; when it
		/// does not, the DFN has to be regenerated rather than only updated.
		/// </summary>
		public bool DoExtentsSpan(Point3D lower, Point3D upper)
		{
			var min = _OuterBoxMin;
			var max = _OuterBoxMax;
			if (min == null || max == null || lower == null || upper == null)
				return false;

			return min.X <= lower.X && min.Y <= lower.Y && min.Z <= lower.Z
				&& max.X >= upper.X && max.Y >= upper.Y && max.Z >= upper.Z;
		}

		protected void SetExtents()
		{
			// Clones keep later translation of the box from moving the parent's own bounding
			// points.
			var min = _ParentModel?.BoxMin?.Clone() as Point3D;
			var max = _ParentModel?.BoxMax?.Clone() as Point3D;

			if (min == null || max == null)
				return;

			// Get difference Max - Min
			var size = new Size3D(min, max);

			// A zero diagonal, such as min equal to max, would give a degenerate box and a zero
			// regen tolerance, so the previous box is kept.
			if (size.Diagonal <= 0)
				return;

			// Initiate the outer box
			_OuterBoxSize = size;
			_OuterBox = Solid.CreateBox(size.X, size.Y, size.Z);
			// CreateBox starts at the origin; translating by min places it over the parent's
			// bounds, e.g. min (10,20,0) and size (5,5,5) span to (15,25,5).
			_OuterBox.Translate(min.X, min.Y, min.Z);
			// Tessellation tolerance scales with the box, e.g. a diagonal of 100 gives 0.1.
			_OuterBox.Regen(size.Diagonal / 1000);
		}

		protected Brep GetOuterBoxAsBrep()
		{
			if (_OuterBox == null)
				return null;

			// A Brep copy is built fresh each call, so callers may modify the result without
			// touching _OuterBox.
			var outer_brep = Brep.CreateBox(_OuterBoxSize.X, _OuterBoxSize.Y, _OuterBoxSize.Z, 0.001); // 3D region standard
			outer_brep.Translate(_OuterBoxMin.X, _OuterBoxMin.Y, _OuterBoxMin.Z);
			outer_brep.Regen(_OuterBoxSize.Diagonal / 1000);

			return outer_brep;
		}

		protected IList<Point3D> GetOuterBoxBottom()
		{
			// Corners are ordered counter-clockwise seen from above, P0 to P3 at z min;
			// GetOuterBoxTop repeats the same XY order as P4 to P7 so Pi and Pi+4 lie vertically
			// aligned.
			var x1 = _OuterBoxMin.X;
			var y1 = _OuterBoxMin.Y;
			var z1 = _OuterBoxMin.Z;
			var x2 = _OuterBoxMax.X;
			var y2 = _OuterBoxMax.Y;

			return new List<Point3D>() {
				new Point3D(x1, y1, z1), // P0
				new Point3D(x2, y1, z1), // P1
				new Point3D(x2, y2, z1), // P2
				new Point3D(x1, y2, z1)  // P3
			};
		}

		protected IList<Point3D> GetOuterBoxTop()
		{
			var x1 = _OuterBoxMin.X;
			var y1 = _OuterBoxMin.Y;
			var x2 = _OuterBoxMax.X;
			var y2 = _OuterBoxMax.Y;
			var z2 = _OuterBoxMax.Z;

			return new List<Point3D>() {
				new Point3D(x1, y1, z2), // P4
				new Point3D(x2, y1, z2), // P5
				new Point3D(x2, y2, z2), // P6
				new Point3D(x1, y2, z2)  // P7
			};
		}

		/// <summary>
		/// Returns a discretization set of values within 0 and len
		/// </summary>
		/// <param name="p">Univariate distribution</param>
		/// <param name="len">Length of the area of interest</param>
		/// <returns>A list of double values denoting the discretized space between 0 and len</returns>
		protected IList<double> GetDiscretizationAlongLength(DistributionModels p, double len)
		{
			// The minimum piece is 0.1% of the length, e.g. 0.1 for a length of 100.
			var min_discretization = len * 0.001;

			return GetDiscretizationAlongLength(p, len, min_discretization);
		}

		/// <summary>
		/// Returns a discretization set of values within 0 and len
		/// </summary>
		/// <param name="p">Univariate distribution</param>
		/// <param name="len">Length of the area of interest</param>
		/// <param name="min_discretization">Minimum discretization allowed</param>
		/// <returns>A list of double values denoting the discretized space between 0 and len</returns>
		protected IList<double> GetDiscretizationAlongLength(DistributionModels p, double len, double min_discretization)
		{
			// Initial batch size is the expected piece count, e.g. len 100 with mean 8 gives 13
			// after rounding; a mean above twice len rounds to 0 and yields an empty list.
			var num_initial = Convert.ToInt32(len / p.Distribution.Mean);

			return GetDiscretizationAlongLength(p, len, min_discretization, num_initial);
		}

		/// <summary>
		/// Returns a discretization set of values within 0 and len
		/// </summary>
		/// <param name="p">Univariate distribution</param>
		/// <param name="len">Length of the area of interest</param>
		/// <param name="num_samples">Number of initial samples from the "p" univariate distribution</param>
		/// <returns>A list of double values denoting the discretized space between 0 and len</returns>
		protected IList<double> GetDiscretizationAlongLength(DistributionModels p, double len, int num_samples)
		{
			var discretize = len * 0.001;

			return GetDiscretizationAlongLength(p, len, discretize, num_samples);
		}

		/// <summary>
		/// Returns a discretization set of values within 0 and len
		/// </summary>
		/// <param name="p">Univariate distribution</param>
		/// <param name="len">Length of the area of interest</param>
		/// <param name="min_discretization">Minimum discretization allowed</param>
		/// <param name="num_samples">Number of initial samples from the "p" univariate distribution</param>
		/// <returns>A list of double values denoting the discretized space between 0 and len</returns>
		protected IList<double> GetDiscretizationAlongLength(DistributionModels p, double len, double min_discretization, int num_samples)
		{
			var list1 = new List<double>(num_samples);
			// Zero or negative counts return an empty list rather than sampling, which also avoids
			// an endless loop with no samples per pass.
			if (num_samples <= 0)
				return list1;

			var sum = 0.0;

			do {
				var list_values = p.Distribution.GetTruncatedSamples(num_samples);

				foreach (var item in list_values) {
					// Samples are made positive and at least min_discretization, so each pass adds
					// a strictly positive amount and the outer loop terminates.
					var i = Math.Max(Math.Abs(item), min_discretization);
					list1.Add(i);

					sum += i;

					// Only the inner loop stops here; the outer condition then also fails since
					// sum exceeds len.
					if (sum > len) // go out of the loop
						break;
				}
			}
			while (sum < len); // For sure ONE of the two break criteria will be reached, so it's a finite loop

			// Addtionally, make sure to close the loop with a value that corresponds to "len"
			var v = len - sum;
			// The remainder is added only when sum stopped short of len, which the loop above
			// prevents, so usually the last piece overshoots len instead.
			if (v > 0.001)
				list1.Add(v);

			return list1;
		}

		/// <summary>
		/// Returns a transform that first tilts the Z axis onto the plane normal, then rotates
		/// about that normal to match dip direction; T2 * T1 applies T1 first.
		/// </summary>
		protected Transformation GetOrientationTransformation(DipDipDirectionPlaneModel DDR, Point3D ctr)
		{
			var normal_vector = DDR.DipDipDirToNormal();
			
			// Rotation 1
			var T1 = this.GetRotationTransformation(normal_vector, ctr);

			// Rotation 2: since the DIP direction is not necessarily comming north, rotate about the Z axis
			var T2 = DDR.RotateAboutNormal(normal_vector, ctr);

			// return T2*T1
			return T2 * T1;
		}

		protected Transformation GetRotationTransformation(Vector3D normal_vector, Point3D ctr)
		{
			var T = new Transformation(1.0);

			var src = normal_vector.Clone() as Vector3D;
			src.Normalize();
			var tgt = Vector3D.AxisZ;

			// Rotating Z by the angle between Z and the normal about their cross product can turn
			// the wrong way depending on axis sign, which the check below catches.
			var angle = Vector3D.AngleBetween(tgt, src);
			// When the normal is parallel to Z the cross product is zero, so the X axis is used
			// as the rotation axis instead.
			var axis = Vector3D.Cross(src, tgt);
			if (axis.IsZero)
				axis = Vector3D.AxisX;
			T.Rotation(angle, axis, ctr);

			var _check_src = tgt.Clone() as Vector3D;
			_check_src.TransformBy(T);
			if (!Vector3D.AreCoincident(_check_src, src, 0.0001)) {
				// Rotation composes onto T, so the inverse turn undoes the first; the result is
				// not rechecked after this.
				T.Rotation(-angle, axis, ctr);
			}
			return T;
		}

		/// <summary>
		/// Fit a region using a different shape
		/// </summary>
		/// <param name="shape">An enum denoting the shape of interest</param>
		/// <param name="r">A region object</param>
		/// <param name="xlen">Length along the X axis of the bounding box enclosing the original region</param>
		/// <param name="ylen">Length along the Y axis of the bounding box enclosing the original region</param>
		/// <returns>A new transformed shape</returns>
		protected Region FitShape(ShapeType shape, Region r, double xlen, double ylen)
		{
			// QUAD keeps the generated region untouched and skips the fitting.
			if (shape == ShapeType.QUAD)
				return r;

			// for safety, ensure that the curve has algorithm elements 
			if (r.Vertices == null) {
				// Tessellation is needed because the fit works on vertices, e.g. xlen 4 and ylen 2
				// give a tolerance of 0.02.
				var d = Math.Min(xlen, ylen) / 100; // max allowed size for the fitting
				r.Regen(d);
			}

			switch (shape) {
				case ShapeType.CIRCLE:
					try {
						Utility.FitCircle(r.Vertices, out var pln, out var rad);
						// Only the fitted plane is used; the radius is half the shorter side, e.g.
						// 4 by 2 gives radius 1.
						return Region.CreateCircle(pln, Math.Min(xlen, ylen) / 2.0);
					}
					catch (Exception) {
						// A failed fit falls through to return the unfitted region.
						break;
					}

				case ShapeType.ELLIPSE:
					try {
						Utility.FitCircle(r.Vertices, out var pln, out var rad);
						var old_primary_axis = pln.AxisX.Clone() as Vector3D;
						var old_second_axis = pln.AxisY.Clone() as Vector3D;
						var src_primary_axis = r.Plane.AxisX.Clone() as Vector3D;
						var src_second_axis = r.Plane.AxisY.Clone() as Vector3D;

						// If the fitted X axis matches the region's X within 0.001 rad, xlen goes
						// on the primary axis; otherwise the semi-axes swap.
						var is_on_X = Vector3D.AngleBetween(old_primary_axis, src_primary_axis) < 0.001;

						var a = is_on_X ? xlen / 2.0 : ylen / 2.0;
						var b = is_on_X ? ylen / 2.0 : xlen / 2.0;
						return Region.CreateEllipse(pln, a, b);
					}
					catch (Exception) {
						break;
					}
			}

			return r;
		}

		/// <summary>
		/// Try to clip a fracture (mesh) to belong to a given box, giving as output the region of the fracture that fits inside the box
		/// Note: to guarantee that we trully have a solid, we need first to regenerate the mesh using its own surface triangles
		/// </summary>
		/// <param name="refbox">A solid entity box</param>
		/// <param name="r">A mesh entity representing a fracture to be clipped according to the box</param>
		/// <param name="r_clipped">The fracture clipped, if there is no overlapping, returns null</param>
		/// <returns>A boolean value denoting if the fracture can be clipped to the largest box, or partially.</returns>
		protected bool CanClipPolygonAsMeshToVolume(Solid refbox, Mesh r, out Mesh r_clipped)
		{
			var s = r.ConvertToSolid();
			// An empty or null result means the fracture misses the box.
			var res = Solid.Intersection<Solid>(refbox, s, 0);
			var can_clip = res != null && res.Any();

			r_clipped = null;
			if (can_clip) {
				var sld = res.First();
				var r1 = sld.ConvertToMesh(false);
				r_clipped = Aux.ToPlainMesh(r1);
			}
			// A clip that produces an invalid mesh counts as not clippable, so the caller drops
			// that fracture.
			return can_clip && r_clipped != null && r_clipped.IsValid();
		}

		/// <summary>
		/// Returns fractures fully inside, kept whole, or clipped to the outer box; fractures
		/// wholly outside, with no vertices, or failing to clip are dropped.
		/// </summary>
		protected IList<Mesh> TruncatePolygonsToOuter(IReadOnlyList<Mesh> polygons_as_mesh)
		{
			// Deviation for the Mesh.Regen function
			var dev = _OuterBoxSize.Diagonal / 1000;

			// List of mesh polygons already truncated (or not) to the outer box
			var outer_truncated_polygons = new List<Mesh>();

			// Iterate over each mesh polygon
			foreach (var pg in polygons_as_mesh) {

				// If necessary regen
				if (pg.Vertices == null ||
					!pg.Vertices.Any()) {
					// Meshes without vertices are regenerated at the box-scaled tolerance before
					// testing.
					pg.Regen(dev);
				}

				// If the mesh is valid, continue with its truncation
				if (pg.Vertices != null && pg.Vertices.Any()) {

					// Working copy of points for the mesh
					var pts = pg.Vertices.Select(p => p.Clone() as Point3D).ToList();

					// Check if "pts" is totally inside - true, outside - false
					var (IsInside, IsOutside) = ArePointsInsideOutside(_OuterBoxMin, _OuterBoxMax, pts);

					// Not outside means some point or the bounding box overlaps the outer box.
					if (!IsOutside) { // at least one of the pts must be inside the box
						if (IsInside || // The whole fracture is inside, no need to clip it.
							!_ParentModel.ClipDFNsToBoundingBox) { // Or the user has manually selected to not clip (keep the fractures generated)
							
							// Add the original polygon
							outer_truncated_polygons.Add(pg);
						}
						else {
							// Try to clip the original pg to the outer box
							// This applies for the fractures that are outside OR are not totally inside
							if (CanClipPolygonAsMeshToVolume(_OuterBox, pg, out var clip)) {
								outer_truncated_polygons.Add(clip);
							}
						}
					}
				}
			}

			return outer_truncated_polygons;
		}

		/// <summary>
		/// Method to check if all of points in pts are insid/outside the reference box.
		/// The check is performed by explicitly looping over all the points in pts and checking if each value of point
		/// x,y, and z lays inside/outside. 
		/// </summary>
		/// <param name="ref_min">Reference point denoting the minimum bound of the reference box</param>
		/// <param name="ref_max">Reference point denoting the maximum bound of the reference box</param>
		/// <param name="pts">point list to evaluate, should be the vertices of a polygon</param>
		/// <returns></returns>
		protected Tuple<bool, bool> ArePointsInsideOutside(Point3D ref_min, Point3D ref_max, IList<Point3D> pts)
		{
			// Null points are treated as not inside and fully outside, so they are skipped.
			if (pts == null)
				return Tuple.Create(false, true);

			bool b_in = true; // assume that all of the points are inside
			bool b_res = true; // use this as intermediate holder

			foreach (var pt in pts) {
				var gx = ref_min.X <= pt.X && pt.X <= ref_max.X; // Greater greater than then min, less than the max
				var gy = ref_min.Y <= pt.Y && pt.Y <= ref_max.Y; // Greater greater than then min, less than the max
				var gz = ref_min.Z <= pt.Z && pt.Z <= ref_max.Z; // Greater greater than then min, less than the max
				var in_out = gx && gy && gz; // final check result
				
				// b_res stays true only if every point lies outside the box, bounds inclusive.
				b_res &= !in_out; // outside assumption flag (after conjunction, will tell us if all of the pts are inside)
				b_in &= in_out; // inside assumption flag
			}

			// if after the loop ALL the pts are outside, perform additional check to verify
			// if the bounding box limits actually overalps the region
			if (b_res) {
				Point3D min, max;
				Utility.BoundingBox(pts, out min, out max);

				// Points can all be outside while the polygon still crosses the box, so overlap of
				// bounding boxes clears the outside flag.
				b_res = !Utility.DoOverlap(ref_min, ref_max, min, max);
			}

			return Tuple.Create(b_in, b_res);
		}

		/// <summary>
		/// Triangualtes the polygon using the vertices of solid entity contour as the vertices of the polygon.
		/// </summary>
		/// <param name="polygon_pts">Points to include as polygon vertices and triangulate</param>
		/// <returns>A mesh denoting the triangulation of the entity</returns>
		protected Mesh TriangulatePolygon(IList<Point3D> polygon_pts)
		{
			var tri = UtilityEx.Triangulate(polygon_pts);

			// Verify the mesh when it has vertices and triangles
			if (tri != null &&
				tri.Vertices.Any() &&
				tri.Triangles.Any()) {
				// The validity result is discarded; the mesh is returned either way, including
				// null or empty.
				tri.IsValid();
			}

			return tri;
		}

		/// <summary>
		/// Fit the shape of a circle for a ICurve
		/// </summary>
		/// <param name="Shape">An enumeration denoting the type of shge</param>
		/// <param name="contour">ICurve entity</param>
		/// <param name="pln">Plane mean to be used for fitting</param>
		/// <param name="xlen">Length of the bounding box in X</param>
		/// <param name="ylen">Length of the bounding box in Y</param>
		/// <returns>A mesh denoting the triangulation of the entity</returns>
		protected Mesh FitShapeAsMesh(ShapeType Shape, ICurve contour, Plane pln, double xlen, double ylen)
		{
			// Build a region from the contour and fit it to the requested shape
			Region r = new Region(contour, pln);
			r = FitShape(Shape, r, xlen, ylen);

			// for safety, ensure that the curve has algorithm elements 
			if (r.Vertices == null) {
				var dev = Math.Min(xlen, ylen) / 100; // max allowed size for the fitting
				r.Regen(dev);
			}

			var pts = r.Vertices;

			// GenPoly
			return TriangulatePolygon(pts);
		}

		#endregion /// Utility

		#region XML Serialization of complex data

		/// <summary>
		/// Read the DistributionModels information from the xml_tag
		/// </summary>
		/// <param name="xData">XML document in this case</param>
		/// <param name="xDoc">XML document with metadata</param>
		/// <param name="xml_tag">XML tag to fetch</param>
		/// <returns>DistributionModels read from xml_tag</returns>
		protected DistributionModels fromXML_DistributionModel(XObjectElement xData, XDocumentWithMetadata xDoc, string xml_tag)
		{
			var xDist = xData.ObjectElement(xml_tag);
			// A missing tag returns a default normal distribution rather than null.
			var uni = new DistributionModels(UnivariateDistributionType.NORMAL, new UnivariateParameters());

			if (xDist != null) {
				uni.fromXML(xDist, xDoc);
			}
			return uni;
		}

		/// <summary>
		/// First, an XML element is created with info pertaining to the DistributionModels.
		/// Then, the XML element is added to parent xData, generating a new sub-tree of xml_tags
		/// </summary>
		/// <param name="xData">XML document in this case</param>
		/// <param name="xDoc">XML document with metadata</param>
		/// <param name="dist">DistributionModels instance</param>
		/// <param name="xml_tag">XML tag to write</param>
		protected void toXML_DistributionModel(XObjectElement xData, XDocumentWithMetadata xDoc, DistributionModels dist, string xml_tag)
		{
			if (dist != null) {
				var xDist = new XObjectElement(xml_tag, typeof(DistributionModels));
				xData.Add(dist.toXML(xDist, xDoc));
			}
		}

		/// <summary>
		/// Deserialization of data of the DipDipDirectionPlaneModel from the xml_tag
		/// </summary>
		/// <param name="xData">XML document in this case</param>
		/// <param name="xDoc">XML document with metadata</param>
		/// <param name="xml_tag">XML tag to fetch</param>
		/// <returns>DistributionModels read from xml_tag</returns>
		protected DipDipDirectionPlaneModel fromXML_DDR(XObjectElement xData, XDocumentWithMetadata xDoc, string xml_tag)
		{
			var xDDR = xData.ObjectElement(xml_tag);
			// A missing tag returns a default orientation object.
			var ddr = new DipDipDirectionPlaneModel();

			if (xDDR != null) {
				ddr.fromXML(xDDR, xDoc);
			}
			return ddr;
		}

		/// <summary>
		/// Serialization of DipDipDirectionPlaneModel from the xml_tag.
		/// First, an XML element is created with info pertaining to the DipDipDirectionPlaneModel.
		/// Then, the XML element is added to parent xData, generating a new sub-tree of xml_tags
		/// </summary>
		/// <param name="xData">XML document in this case</param>
		/// <param name="xDoc">XML document with metadata</param>
		/// <param name="DDR">DipDipDirection instance</param>
		/// <param name="xml_tag">XML tag to write</param>
		protected void toXML_DDR(XObjectElement xData, XDocumentWithMetadata xDoc, DipDipDirectionPlaneModel DDR, string xml_tag)
		{
			if (DDR != null) {
				var xDDR = new XObjectElement(xml_tag, typeof(DipDipDirectionPlaneModel));
				xData.Add(DDR.toXML(xDDR, xDoc));
			}
		}

		/// <summary>
		/// Deserialization of data
		/// Read the data of a list of entites stored in xData using the xml_tag as secondary tag
		/// </summary>
		/// <typeparam name="T">An Entity derived type</typeparam>
		/// <param name="xData">XML document in this case</param>
		/// <param name="xDoc">XML document with metadata</param>
		/// <param name="xml_tag">XML tag to read</param>
		protected IList<T> fromXML_ListEntity<T>(XObjectElement xData, XDocumentWithMetadata xDoc, string xml_tag) where T : Entity
		{
			// Set the number of vertices found in xDoc, list of the vertices will track 1 to 1 by vert_id
			var num_vertices = xData.Item(xml_tag, 0);
			// Entities live in the document's ArbitraryData keyed by model ID, tag and index; only
			// the count is in the element, so the same ID must be used as when written.
			IList<T> entities = new List<T>(num_vertices);

			// Check that "non-trivials" exist also "non-ours"
			if (num_vertices > 0) {
				for (int vert_id = 0; vert_id < num_vertices; vert_id++) {

					// Make sure the key exists
					if (xDoc.ArbitraryData.ContainsKey($"<!DFN>{this.ID}{xml_tag}{vert_id.ToString()}")) {

						// Attempt to read the key as prescribed by seeds_xml_tag+vert_id
						var p = xDoc.ArbitraryData[$"<!DFN>{this.ID}{xml_tag}{vert_id.ToString()}"] as T;

						// Add the readed vertex
						entities.Add(p);
					}
				}
			}

			return entities;
		}

		/// <summary>
		/// Serialization of data
		/// Write the data of a list of entites stored in xData using the xml_tag as secondary tag
		/// The XML doc has no metadata key store for these values
		/// </summary>
		/// <typeparam name="T">An Entity derived type</typeparam>
		/// <param name="xData">XML document in this case</param>
		/// <param name="xDoc">XML document with metadata</param>
		/// <param name="list_ents">List of entitites to serialize</param>
		/// <param name="xml_tag">XML tag to read</param>
		protected void toXML_ListEntity<T>(XObjectElement xData, XDocumentWithMetadata xDoc, IList<T> list_ents, string xml_tag) where T : Entity
		{
			// Set the number of vertices found in xDoc, list of the vertices will track 1 to 1 by vert_id
			xData.Item(xml_tag, list_ents != null ? list_ents.Count : 0);

			// Save the array of seeds, "vert_id" here means simply an additional index
			if (list_ents != null) {
				for (int vert_id = 0; vert_id < list_ents.Count; vert_id++) {
					// Clones are stored so later edits to the model's entities do not change saved
					// data.
					xDoc.ArbitraryData[$"<!DFN>{this.ID}{xml_tag}{vert_id.ToString()}"] = list_ents[vert_id].Clone();
				}
			}
		}

		/// <summary>
		/// Deserialization of data
		/// Read the data of a list of doubles stored in xData using the xml_tag as secondary tag
		/// </summary>
		/// <param name="xData">XML document in this case</param>
		/// <param name="xml_tag">XML tag to read</param>
		protected IList<double> fromXML_ListDouble(XObjectElement xData, string xml_tag)
		{
			// Set the number of vertices found in xDoc, list of the vertices will track 1 to 1 by vert_id
			var nv = xData.Item(xml_tag, 0);
			IList<double> sols = new List<double>(nv);

			for (int i = 0; i < nv; i++) {
				// Missing values read as 0.0.
				var v = xData.Item(xml_tag + @"_v" + i.ToString(), 0.0);
				sols.Add(v);
			}
			return sols;
		}

		/// <summary>
		/// Serialization of data
		/// Write the data of a list of doubles stored in xData using the xml_tag as secondary tag
		/// </summary>
		/// <param name="xData">XML document in this case</param>
		/// <param name="vals">List of doubles to serialize</param>
		/// <param name="xml_tag">XML tag to write</param>
		protected void toXML_ListDouble(XObjectElement xData, IList<double> vals, string xml_tag)
		{
			// An empty or null list writes no count, so reading returns an empty list.
			if (vals == null || !vals.Any())
				return;

			// Set the number of vertices found in xDoc, list of the vertices will track 1 to 1 by vert_id
			xData.Item(xml_tag, vals.Count);

			// Alternative way to store the solution, it should have the same length as the number of "vertices in sols"
			for (int i = 0; i < vals.Count(); i++) {
				xData.Item(xml_tag + @"_v" + i.ToString(), vals[i]);
			}
		}

		/// <summary>
		/// Deserialization of data
		/// Read the data of a list of List doubles stored in xData using the xml_tag as secondary tag
		/// </summary>
		/// <param name="xData">XML document in this case</param>
		/// <param name="xml_tag">XML tag to read</param>
		protected IList<IList<double>> fromXML_ListListDouble(XObjectElement xData, string xml_tag)
		{
			// Set the number of vertices found in xDoc, list of the vertices will track 1 to 1 by vert_id
			var nv = xData.Item(xml_tag, 0);
			IList<IList<double>> sols = new List<IList<double>>(nv);

			for (int i = 0; i < nv; i++) {

				// Set the number of vertices found in xDoc, list of the vertices will track 1 to 1 by vert_id
				// only the second dimension is kept track, not the first
				var nv_2 = xData.Item(xml_tag + @"_num_i" + i.ToString(), 0);
				IList<double> vec = new List<double>(nv_2);
				for (int j = 0; j < nv_2; j++) {
					// fetch ach independently; the indices are joined with "_" so that (1,11) and (11,1)
					// differ, and files written before that are read from the unjoined key
					var v = xData.Item(xml_tag + @"_v" + i.ToString() + "_" + j.ToString(), xData.Item(xml_tag + @"_v" + i.ToString() + j.ToString(), 0.0));
					vec.Add(v);
				}
				sols.Add(vec);
			}
			return sols;
		}

		/// <summary>
		/// Serialization of data
		/// Write the data of a list of List of doubles stored in xData using the xml_tag as secondary tag
		/// </summary>
		/// <param name="xData">XML document in this case</param>
		/// <param name="vals">List of List of doubles to serialize</param>
		/// <param name="xml_tag">XML tag to write</param>
		protected void toXML_ListListDouble(XObjectElement xData, IList<IList<double>> vals, string xml_tag)
		{
			// Set the number of vertices found in xDoc, list of the vertices will track 1 to 1 by vert_id
			xData.Item(xml_tag, vals.Count);

			// Alternative way to store the solution, it should have the same length as the number of "vertices in sols"
			for (int i = 0; i < vals.Count(); i++) {
				xData.Item(xml_tag + @"_num_i" + i.ToString(), vals[i].Count);
				for (int j = 0; j < vals[i].Count(); j++) {
					xData.Item(xml_tag + @"_v" + i.ToString() + "_" + j.ToString(), vals[i][j]);
				}
			}
		}

		/// <summary>
		/// Deserialization of data
		/// Read the data of a list of List of List doubles stored in xData using the xml_tag as secondary tag
		/// </summary>
		/// <param name="xData">XML document in this case</param>
		/// <param name="xml_tag">XML tag to read</param>
		protected IList<IList<IList<double>>> fromXML_ListListListDouble(XObjectElement xData, string xml_tag)
		{
			// Set the number of vertices found in xDoc, list of the vertices will track 1 to 1 by vert_id
			var nv = xData.Item(xml_tag, 0);
			var sols = new List<IList<IList<double>>>(nv);

			for (int i = 0; i < nv; i++) {

				// Set the number of vertices found in xDoc, list of the vertices will track 1 to 1 by vert_id
				// only the second dimension is kept track, not the first
				var nv_2 = xData.Item(xml_tag + @"_num_i" + i.ToString(), 0);
				var vec = new List<IList<double>>(nv_2);
				for (int j = 0; j < nv_2; j++) {

					// Now third dimension is also only kept track, not the first; the indices are joined
					// with "_" as in fromXML_ListListDouble, with the unjoined key read for older files
					var nv_3 = xData.Item(xml_tag + @"_num_ij" + i.ToString() + "_" + j.ToString(), xData.Item(xml_tag + @"_num_ij" + i.ToString() + j.ToString(), 0));
					var vec1 = new List<double>(nv_3);

					// fetch the val independently
					for (int k = 0; k < nv_3; k++) {
						var v = xData.Item(xml_tag + @"_v" + i.ToString() + "_" + j.ToString() + "_" + k.ToString(), xData.Item(xml_tag + @"_v" + i.ToString() + j.ToString() + k.ToString(), 0.0));
						vec1.Add(v);
					}
					vec.Add(vec1);
				}
				sols.Add(vec);
			}
			return sols;
		}

		/// <summary>
		/// Serialization of data
		/// Write the data of a list of List of List doubles stored in xData using the xml_tag as secondary tag
		/// </summary>
		/// <param name="xData">XML document in this case</param>
		/// <param name="vals">List of List of List doubles to serialize</param>
		/// <param name="xml_tag">XML tag to write</param>
		protected void toXML_ListListListDouble(XObjectElement xData, IList<IList<IList<double>>> vals, string xml_tag)
		{
			// Set the number of vertices found in xDoc, list of the vertices will track 1 to 1 by vert_id
			xData.Item(xml_tag, vals.Count);

			// Alternative way to store the solution, it should have the same length as the number of "vertices in sols"
			for (int i = 0; i < vals.Count(); i++) {
				xData.Item(xml_tag + @"_num_i" + i.ToString(), vals[i].Count);
				for (int j = 0; j < vals[i].Count(); j++) {
					xData.Item(xml_tag + @"_num_ij" + i.ToString() + "_" + j.ToString(), vals[i][j].Count);
					for (int k = 0; k < vals[i][j].Count(); k++) {
						xData.Item(xml_tag + @"_v" + i.ToString() + "_" + j.ToString() + "_" + k.ToString(), vals[i][j][k]);
					}
				}
			}
		}
		#endregion /// End of XML Serialization

	}
}
