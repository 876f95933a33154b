using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace RS3
{
  /// <summary>
  /// For the purposes of interpolation in boundary conditions, the input should map a set of 3d points in space to real numbers as referred to by an interpolation method.
  /// It should be possible to quickly interpolate an arbitrary 3d point in space and evaluate the value of the function represented by the interpolated object.
  /// </summary>
  public partial class BCInterpolator
  {
    private Dictionary<Point3D, double> point_to_value;
    private bool isRotated = false;
    private Rotation rotation;

    public BCInterpolator()
    {
    }

    public BCInterpolator(Dictionary<Point3D, double> input_point_to_value)
    {
      Initialize(input_point_to_value);
    }


    /// <summary>
    /// Initialize the object with a set of points to interpolate through. MUST INCLUDE AN IMPLEMENTATION OF [Point.Clone]
    /// </summary>
    public void Initialize(Dictionary<Point3D, double> input_point_to_value)
    {
      point_to_value = new Dictionary<Point3D, double>();
      foreach (KeyValuePair<Point3D, double> entry in input_point_to_value)
      {
        // Keys are cloned so that the rotation below never moves the caller's points.
        point_to_value.Add((entry.Key as Point2D).Clone() as Point3D, entry.Value);
      }

      // With fewer than three points there is no triangle, and the mesh stays unset, so
      // Interpolate returns false.
      if (point_to_value.Count() < 3)
      {
        return;
      }
      IList<Point3D> points3D = point_to_value.Keys.ToList();

      isRotated = false;
      // find the z axis of the plane we have
      Vector3D normalVector = Utility.FitPlane(points3D).AxisZ;
      normalVector.Normalize();
      // define what it would look like aligned in the global coordinates
      Vector3D shouldBeNormalVector = new Vector3D(0.0, 0.0, 1.0);
      // to test, find out if they are perpendicular
      if (Math.Abs(Vector3D.Dot(shouldBeNormalVector, normalVector)) < Math.Sqrt(2.220446049250313e-16))
      {
        isRotated = true;
        // fit the plane with this vector
        Vector3D toFit = Vector3D.Cross(shouldBeNormalVector, normalVector);
        // The first point is the pivot, so that point keeps its position while the rest turn about
        // it.
        Point3D pivot = (point_to_value.First().Key as Point2D).Clone() as Point3D;
        double angle = Vector3D.AngleBetween(shouldBeNormalVector, normalVector);
        rotation = new Rotation(angle, toFit, pivot);
        // apply the rotation
        foreach (Point3D p in point_to_value.Keys.ToList())
        {
          double valeur = point_to_value[p];
          Point3D p0 = (p as Point2D).Clone() as Point3D;
          point_to_value.Remove(p);
          p0.TransformBy(rotation);
          point_to_value.Add(p0, valeur);
        }
        // reset
        points3D = point_to_value.Keys.ToList();
      }

      // The values stay keyed by the transformed points, so triangle vertices can be used directly
      // as lookups later.
      triMesh = UtilityEx.Triangulate(points3D, Mesh.natureType.Smooth);
      if (triMesh != null)
      {
        triMesh.Regen(0.0);
      }
    }

    /// <summary>
    /// Performs an interpolation by utilizing a tin mesh and using the value interpolated in that predefined system at the point's position on the RS3 bounds plane
    /// </summary>
    /// <returns>true if the point was interpolated within a triangle in the mesh</returns>
    public bool Interpolate_TINTriangulation(Point3D testPoint, out double interpolatedValue, double epsilon = -1)
    {
      bool toReturn = false;
      // MaxValue is what the caller gets whenever false is returned.
      interpolatedValue = double.MaxValue;

      if (point_to_value.Count() < 3 || triMesh == null)
      {
        return toReturn;
      }

      // Test points get the same rotation as the data points, so both share one frame.
      Point3D testPointRot = (testPoint as Point2D).Clone() as Point3D;
      if (isRotated)
      {
        testPointRot.TransformBy(rotation);
      }

      // The default tolerance is the square root of double machine epsilon, about 1.49e-8.
      double eps = (epsilon > 0 ? epsilon : Math.Sqrt(2.220446049250313e-16));

      /// just to check if the box is within the extreme points of the mesh
      if (triMesh.BoxMin.X - eps > testPointRot.X || testPointRot.X > triMesh.BoxMax.X + eps ||
        triMesh.BoxMin.Y - eps > testPointRot.Y || testPointRot.Y > triMesh.BoxMax.Y + eps ||
        triMesh.BoxMin.Z - eps > testPointRot.Z || testPointRot.Z > triMesh.BoxMax.Z + eps)
      {
        return toReturn;
      }
      /// quickly test all triangles to see if they are withing their respective boxes
      for (int i = 0; i < triMesh.Triangles.Length; ++i)
      {
        var coords = new Point3D[3] {
            triMesh.Vertices[triMesh.Triangles[i].V1],
            triMesh.Vertices[triMesh.Triangles[i].V2],
            triMesh.Vertices[triMesh.Triangles[i].V3]
          };

        Point3D boxMin_ = new Point3D(Math.Min(coords[0].X, Math.Min(coords[1].X, coords[2].X))
          , Math.Min(coords[0].Y, Math.Min(coords[1].Y, coords[2].Y))
          , Math.Min(coords[0].Z, Math.Min(coords[1].Z, coords[2].Z)));
        Point3D boxMax_ = new Point3D(Math.Max(coords[0].X, Math.Max(coords[1].X, coords[2].X))
          , Math.Max(coords[0].Y, Math.Max(coords[1].Y, coords[2].Y))
          , Math.Max(coords[0].Z, Math.Max(coords[1].Z, coords[2].Z)));

        ///test if the POINT is within the bounds of the TRIANGLE
        if (boxMin_.X - eps <= testPointRot.X && testPointRot.X <= boxMax_.X + eps
          && boxMin_.Y - eps <= testPointRot.Y && testPointRot.Y <= boxMax_.Y + eps
          && boxMin_.Z - eps <= testPointRot.Z && testPointRot.Z <= boxMax_.Z + eps
          )
        {
          // source plane
          Plane sourcePlane = new Plane(
              coords[0]
            , coords[1]
            , coords[2]
            );
          // the point projected into the 2D coords under the source plane
          Point2D p = sourcePlane.Project(testPointRot);
          // small check here to make sure that the distance between the actual planar point in 3D
          // and where it should be is less than some acceptable limit
          // if it's not, the point is outside the bounds of the mesh
          if (sourcePlane.PointAt(p).DistanceTo(testPointRot) >= eps)
          {
            continue;
          }

          Point2D[] p2D = new Point2D[3];
          // all of the points of the triangle projected onto the 2D plane
          p2D[0] = sourcePlane.Project(coords[0]);
          p2D[1] = sourcePlane.Project(coords[1]);
          p2D[2] = sourcePlane.Project(coords[2]);

          // if the projected point of the test point is contained within the triangle
          if (Utility.PointInTriangle(p.X, p.Y, p2D[0].X, p2D[0].Y, p2D[1].X, p2D[1].Y, p2D[2].X, p2D[2].Y))
          {
            // These lookups succeed only if the mesh vertices are equal to the stored keys.
            double[] valuesToInterp = new double[3] { point_to_value[coords[0]], point_to_value[coords[1]], point_to_value[coords[2]] };
            Point3D[] pointArr = new Point3D[3] { coords[0], coords[1], coords[2] };

            interpolatedValue = Interpolator.interpolateInTri(valuesToInterp, pointArr, testPointRot);
            toReturn = true;
            break;
          }

          /// or we check if it is on the edge
          /// we perform this check because my interpolate in triangle function can mess up if you pass in an edge and the 3rd point is equal to one of the other two
          /// and behaves effectively as a linear interpolate between two points
          for (int j = 0; j < 3; ++j)
          {
            if (Utility.IsPointOnSegment(p, p2D[j], p2D[(j + 1) % 3], eps))
            {
              double[] valuesToInterp = new double[2] { point_to_value[coords[j]], point_to_value[coords[(j + 1) % 3]] };
              Point3D[] pointArr = new Point3D[2] { coords[j], coords[(j + 1) % 3] };
              interpolatedValue = Interpolator.interpolateOnEdge(valuesToInterp, pointArr, testPointRot);
              toReturn = true;
              break;
            }
          }
        }
      }

      return toReturn;
    }

  }
}
