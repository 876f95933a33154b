/*
 * Stores where one section plane sits, as an origin (U, V, Z) and a strike angle in degrees, along
 * with 2D contours for each geometry node. It also turns that placement into 3D transformations.
 * GetTransformation builds the plane-to-world transform from the stored values, and
 * SetTransformation reads a transform back into them. Contours are kept in section-local 2D
 * coordinates. GeometryTo2DContoursInWorldSpace shifts their Y by Z, and
 * Get2DWorldSpaceTo3DTransform removes that shift again before it applies the section transform.
 * Equivalence checks, copying and XML persistence all cover the placement values and the parent
 * ID, but only copying carries the contour dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using devDept.Geometry;
using devDept.Serialization;

namespace LORRAVIA {
	[Serializable()]
	public class SingleSectionData : SectionData {
		public const string SINGLE_SECTION_DATA_STRING = "Single Section Data";
		private double _u;
		private double _v;
		private double _z;
		/// <summary>
		/// Strike defaults to 90 degrees, which makes the Z rotation in GetTransformation zero.
		/// </summary>
		private double _strike = 90;
		/// <summary>
		/// An empty ID is the no-parent state that HasParent checks for.
		/// </summary>
		private String _parentID = "";
		/// <summary>
		/// Maps each geometry node to its contours in section-local 2D coordinates. toXML does not
		/// write this map and CheckEquivalent does not compare it.
		/// </summary>
		private IDictionary<GeometryNode, List<PolygonWithHoles>> _geometryTo2DContoursDictionary = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
		public SingleSectionData()
			: base()
		{
			FileLabel = SINGLE_SECTION_DATA_STRING;
		}

		/// <summary>
		/// No explicit base() call is written, but the base parameterless constructor still runs
		/// implicitly before this body.
		/// </summary>
		public SingleSectionData(String parentID) {
			_parentID = parentID;
			FileLabel = SINGLE_SECTION_DATA_STRING;
		}

		public double U {
			get { return _u; }
			set {
				// The same pattern is used in U, V, Z, Strike and ParentID: a change notification
				// is raised only when the value actually changes, using exact comparison.
				if (_u != value) {
					_u = value;
					RaisePropertyChanged("U");
				}
			}
		}

		public double V {
			get { return _v; }
			set {
				if (_v != value) {
					_v = value;
					RaisePropertyChanged("V");
				}
			}
		}

		public double Z {
			get { return _z; }
			set {
				if (_z != value) {
					_z = value;
					RaisePropertyChanged("Z");
				}
			}
		}

		public double Strike {
			get { return _strike; }
			set {
				if (_strike != value) {
					_strike = value;
					RaisePropertyChanged("Strike");
				}
			}
		}

		public string ParentID {
			get { return _parentID; }
			set {
				if (_parentID != value) {
					_parentID = value;
					RaisePropertyChanged("ParentID");
				}
			}
		}

		/// <summary>
		/// A null ParentID is unequal to the empty string, so it also reports true.
		/// </summary>
		public bool HasParent { 
			get { return _parentID != ""; } 
		}

		public IDictionary<GeometryNode, List<PolygonWithHoles>> GeometryTo2DContoursDictionary {
			get { return _geometryTo2DContoursDictionary; }
			// Replaces the dictionary reference without raising a change notification, unlike the
			// other setters.
			set {
				if (_geometryTo2DContoursDictionary != value) {
					_geometryTo2DContoursDictionary = value;
				}
			}
		}

		/// <summary>
		/// The transforms compose right to left. t2 stands the local XY plane upright by rotating
		/// 90 degrees about X, t1 turns it about Z by (90 - Strike) degrees, and t3 moves it to (U,
		/// V, Z). For Strike = 30 the Z rotation is 60 degrees. With flip_z the two Z rotations
		/// add, giving 240 degrees.
		/// </summary>
		public Transformation GetTransformation(bool flip_z = false) {
			Transformation t2 = new Transformation();
			t2.Rotation(Utility.DegToRad(90), Vector3D.AxisX);
			Transformation t1 = new Transformation();
			double strike = (90 - Strike) * Math.PI / 180;
			t1.Rotation(strike, Vector3D.AxisZ);
			if (flip_z) {
				Transformation flip_about_z = new Transformation();
				flip_about_z.Rotation(Utility.DegToRad(180), Vector3D.AxisZ);
				t1 = flip_about_z * t1;
			}
			Transformation t3 = new Transformation();
			t3.Translation(U, V, Z);
			return t3 * t1 * t2;
		}

		/// <summary>
		/// The translation column (column 3) gives U, V and Z. Column 2, the image of the local Z
		/// axis, is used as the plane normal from which Strike is derived. A null transform leaves
		/// every value unchanged, and each setter raises its own notification.
		/// </summary>
		public void SetTransformation(Transformation transformation) {
			if (transformation != null) {
				Point3D p = new Point3D(transformation[0, 3], transformation[1, 3], transformation[2, 3]);
				this.U = p.X;
				this.V = p.Y;
				this.Z = p.Z;
				double strike = getArbitraryStrikeAngleRadians(new Vector3D(transformation[0, 2], transformation[1, 2], transformation[2, 2]));
				this.Strike = Utility.RadToDeg(strike);
			}
		}

		/// <summary>
		/// Returns the normal's trend plus 90 degrees, in radians. SetTransformation converts the
		/// result to degrees.
		/// </summary>
		public static double getArbitraryStrikeAngleRadians(Vector3D normal) {
			return LinearDirection.toTrendPlunge(normal.X, normal.Y, normal.Z).X + Math.PI / 2;
		}

		/// <summary>
		/// Builds a new dictionary of copied contours in which every boundary and hole point has Z
		/// added to its Y. For example, with Z = 10 the point (3, 1) becomes (3, 11). The stored
		/// contours are left unchanged.
		/// </summary>
		public IDictionary<GeometryNode, List<PolygonWithHoles>> GeometryTo2DContoursInWorldSpace() {
			IDictionary<GeometryNode, List<PolygonWithHoles>> y = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
			foreach (GeometryNode geomNode in _geometryTo2DContoursDictionary.Keys) {
				List<PolygonWithHoles> contours = _geometryTo2DContoursDictionary[geomNode];
				List<PolygonWithHoles> contoursInWorldSpace = new List<PolygonWithHoles>();
				for (int i=0; i < contours.Count; i++) {
					List<Point> boundary = contours[i].Boundary;
					List<Point> boundaryInWorldSpace = new List<Point>(boundary.Count);
					// AddRange only fills the list to the right length; the loop below overwrites
					// every entry with a shifted point.
					boundaryInWorldSpace.AddRange(boundary);
					for (int j = 0; j < boundaryInWorldSpace.Count; j++ ) {
						boundaryInWorldSpace[j] = new Point(boundary[j].X, boundary[j].Y + Z);
					}
					// holesInWorldSpace holds the unshifted source holes; the shifted copies are
					// collected in holes.
					List<List<Point>> holesInWorldSpace = contours[i].Holes;
					List<List<Point>> holes = new List<List<Point>>(holesInWorldSpace.Count);
					for (int j=0; j<holesInWorldSpace.Count; j++) {
						List<Point> holeBoundary = new List<Point>();
						for (int k=0; k<holesInWorldSpace[j].Count; k++) {
							Point currentPoint = holesInWorldSpace[j][k];
							holeBoundary.Add(new Point(currentPoint.X, currentPoint.Y + Z));
						}
						holes.Add(holeBoundary);
					}
					contoursInWorldSpace.Add(new PolygonWithHoles(boundaryInWorldSpace, holes));
				}
				y.Add(geomNode, contoursInWorldSpace);
			}
			return y;
		}

		/// <summary>
		/// Undoes the Y shift of GeometryTo2DContoursInWorldSpace before applying the section
		/// transform. With Z = 10, the 2D point (3, 11) first becomes (3, 1, 0) and is then placed
		/// by GetTransformation(false).
		/// </summary>
		public Transformation Get2DWorldSpaceTo3DTransform() {
			Transformation t = GetTransformation(false);
			Transformation t1 = new Transformation();
			t1.Translation(0, -Z, 0);
			return t * t1;
		}

		/// <summary>
		/// Adds exact comparisons of the placement values and the parent ID to the base check. The
		/// contour dictionary is not compared, and an argument that is not a SingleSectionData
		/// yields false.
		/// </summary>
		public override bool CheckEquivalent(SectionData other) {
			bool ret = base.CheckEquivalent(other);
			SingleSectionData o = other as SingleSectionData;
			if (o != null) {
				ret &= (U == o.U);
				ret &= (V == o.V);
				ret &= (Z == o.Z);
				ret &= (Strike == o.Strike);
				ret &= (ParentID == o.ParentID);
				return ret;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Expects other to be a SingleSectionData. The new dictionary holds the same keys and the
		/// same contour lists, so those lists are shared with the source. ParentID is written to
		/// the field directly, so no ParentID notification is raised.
		/// </summary>
		public override void copyProperties(PropertyData other) {
			base.copyProperties(other);
			SingleSectionData o = other as SingleSectionData;
			U = o.U;
			V = o.V;
			Z = o.Z;
			Strike = o.Strike;
			_parentID = o.ParentID;
			_geometryTo2DContoursDictionary = new Dictionary<GeometryNode, List<PolygonWithHoles>>(o.GeometryTo2DContoursDictionary);
		}


		/// <summary>
		/// Reads the same five keys that toXML writes, after the base data. Contours are not
		/// restored here.
		/// </summary>
		public override void fromXML(XObjectElement xPropertyData, XDocumentWithMetadata xDoc) {
			base.fromXML(xPropertyData, xDoc);
			U = xPropertyData.Item("U",U);
			V = xPropertyData.Item("V",V);
			Z = xPropertyData.Item("Z", Z);
			Strike = xPropertyData.Item("Strike", Strike);
			ParentID = xPropertyData.Item("ParentID", ParentID);
		}

		public override XObjectElement toXML(XObjectElement xPropertyData, XDocumentWithMetadata xDoc) {
			xPropertyData = base.toXML(xPropertyData, xDoc); //Load parent save items
			xPropertyData.Item("U", U);
			xPropertyData.Item("V", V);
			xPropertyData.Item("Z", Z);
			xPropertyData.Item("Strike", Strike);
			xPropertyData.Item("ParentID", ParentID);
			return xPropertyData;
		}
	}
}
