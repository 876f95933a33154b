/*
 * Computes interpolated load magnitudes at finite-element mesh nodes for non-uniform loads.
 * RunComputation walks the model graph's boundary-condition leaf operations, and GetQueryPoints
 * gathers the distinct mesh nodes on each operation's geometry. InterpolateOnFemMesh moves each
 * node along the search direction onto the flat blank region and interpolates the load-point
 * magnitudes there. The results are written into the load condition's interpolated dictionary.
 */
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LORRAVIA;
using RSPrj = RS3.RS3Project;
using RSLC = RS3.RS3LoadConditions;

namespace RS3
{
    public partial class LoadPointSetBuilder
    {
        private RSPrj project;
        public LoadPointSetBuilder(RSPrj project_)
        {
            project = project_;

        }

        /// <summary>
        /// Read from the project on every access, so query points always use the project's current
        /// mesh.
        /// </summary>
        private IMesh3D femsh
        {
            get { return project.GetFEMesh; }
        }

        /// <summary>
        /// Casts a ray from p along direction and returns the first hit, in list order, that lies
        /// inside or on (tolerance 0.1) that entry's region. Example: p=(0,0,5), direction
        /// (0,0,-1), plane z=0 gives hit (0,0,0) and is accepted. If nothing is hit, a copy of p is
        /// returned unchanged.
        /// </summary>
        private static Point3D UnprojectPoint(Point3D p, System.Collections.Generic.List<Tuple<Plane, System.Collections.Generic.List<ICurve>, Region>> ll, Vector3D direction)
        {
            Point3D q = new Point3D(p.X, p.Y, p.Z);
            bool found = false;
            for (int i = 0; i < ll.Count; i++)
            {
                Plane plane = ll[i].Item1;
                Point3D intersection;

                Point3D p2 = p;
                if (Utility.LinePlaneIntersection(p, p2 + direction, plane.Equation, out intersection))
                {
                    Vector3D pntintsct = new Vector3D(p2, intersection);
                    double dotprod = Vector3D.Dot(direction, pntintsct);
                    // Requires the hit to lie strictly ahead of p. With direction (0,0,1) the hit
                    // above has dot product -5 and is rejected, and a hit exactly at p gives 0 and
                    // is rejected too.
                    if (0 < dotprod) 
                    {
                        if (ll[i].Item3.IsPointInside(intersection) || ll[i].Item3.IsPointOnContour(intersection, 0.1))
                        {
                            q.X = intersection.X;
                            q.Y = intersection.Y;
                            q.Z = intersection.Z;
                            found = true;
                            break;
                        }
                    }
                }
            }
            return q;
        }

        /// <summary>
        /// The caller's dictionary is replaced through ref, so entries stored before the call do
        /// not survive. Query points that miss the region keep their own position for
        /// interpolation. A failed TIN interpolation stores 0.
        /// </summary>
        public static void
            InterpolateOnFemMesh(System.Collections.Generic.List<Point3D> query_points, ObservableCollection<LoadPoint> loadpoints, BCApplicationWizardParameters params_, 
            ref Dictionary<Point3D, Double> interpolated)
        {
            interpolated.Clear();
            // This new dictionary matches keys with PointEqualityComparer(1e-04), so nearby query
            // points built by that comparer map to one entry.
            interpolated = new Dictionary<Point3D, Double>(new PointEqualityComparer(1e-04));
             /*  generate local flat surface coorinates */
            List<Tuple<Plane, List<ICurve>, Region>> ll = new List<Tuple<Plane, List<ICurve>, Region>>();

            Dictionary<Point3D, Double> points = new Dictionary<Point3D, Double>();
            foreach(LoadPoint p in loadpoints)
            {
                // Uses the default point equality; for repeated unprojected positions the first
                // load point's magnitude wins.
                if (!points.ContainsKey(p.unprojected))
                {
                    points.Add(p.unprojected, p.Magnitude);
                }
            }

            Region r = params_.getBlankEntity() as Region;
            Mesh rmesh = r.ConvertToMesh();
            List<ICurve> rcurves;
            Plane rplane;
            Region rregion;
            // Only the blank entity's region is used, so ll holds exactly one plane/curves/region
            // entry.
            Geometer.getFlatGeometry(rmesh, out rplane, out rcurves, out rregion);
            
     
            ll.Add(new Tuple<Plane, List<ICurve>, Region>(rplane, rcurves, rregion));

            BCInterpolator I = new BCInterpolator(points);
            Vector3D dir = params_.search_direction;
            foreach (var p in query_points)
            {
                // Skips points the comparer already treats as present, so a point is interpolated
                // once.
                if (!interpolated.ContainsKey(p))
                {
                    Point3D unprojected = UnprojectPoint(p, ll, dir);//find unprjected point for p.
                    Double val = 0.0;
                    if (I.Interpolate_TINTriangulation(unprojected, out val))
                        interpolated[p] = val;
                    else
                        interpolated[p] = 0.0;
                }
            }
        }
        /// <summary>
        /// Collects every mesh vertex index on faces of LoadGeometryNode children; other child
        /// types are ignored. Order follows the HashSet, not the face order.
        /// </summary>
        private List<Point3D> GetQueryPoints(LoadOperationNode lgo)
        {
            HashSet<int> hs = new HashSet<int>();

            foreach (CAD3DNode node in lgo.Children)
            {
                if(node is LoadGeometryNode)
                {
                    LoadGeometryNode lgn = node as LoadGeometryNode;
                    List<List<List<int>>> faces;
                    List<Vector3D> normals;
                    if (femsh.GetFacesAndNormalsOn(lgn, out faces, out normals))
                    {
                        if(faces.Any())
                        {
                            for (int j = 0; j < faces.Count(); j++)
                            {
                                foreach (List<int> coincidents in faces[j])
                                {
                                    foreach (int ivertex in coincidents)
                                    {
                                        // The HashSet drops vertices shared by several faces or
                                        // geometry nodes.
                                        hs.Add(ivertex);
                                    }
                                }
                            }
                        }

                    }

                }
            }

            List<Point3D> points = new List<Point3D>(hs.Count);
            foreach(int ivertex in hs)
            {
                Point3D point = femsh.Nodes[ivertex];
                points.Add(point);

            }

            return points;
        }

        public void 
            RunComputation()
        {
            // ToList takes a snapshot of the leaf operations before iterating.
            IEnumerable<LoadOperationNode> op_nodes = project.RS3ModelGraph.getBCLeaveOperations().OfType<LoadOperationNode>().ToList();
            foreach (LoadOperationNode operationNode in op_nodes)
            {
                IEnumerable<EntityPiece> selections = operationNode.SubEntityPieces;
                RSLC condition = operationNode.AppliedProperty as RSLC;
                BCApplicationWizardParameters wiz_parameters = operationNode.bc_application_parameters;

                // Only non-uniform loads outside Wizard mode are recomputed; other conditions keep
                // their existing interpolated values.
                if (condition.LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM && wiz_parameters.mode != BCGeometryApplicationMode.Wizard)
                {


                    condition.NonUniformLoad.interpolated.Clear();

                    InterpolateOnFemMesh(GetQueryPoints(operationNode), condition.NonUniformLoad.Points, wiz_parameters, ref condition.NonUniformLoad.interpolated);


                }
            }
        }

    }
}
