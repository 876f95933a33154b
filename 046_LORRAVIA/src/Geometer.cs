/*
 * Derives size-relative tolerances for curves, surfaces, solids, meshes and regions, and answers
 * point queries against geometry: whether a point lies on a line, segment, face, edge or vertex,
 * and where its nearest or projected point is. Most tolerances are RELATIVE_EPSILON times a
 * bounding-box diagonal or point spread, so they grow with the size of the part. Face queries
 * convert the face entity to a mesh with ConvertToMesh, fit a plane, extract its boundary contours
 * and build a Region, which is then used for inside and on-contour tests. Sub-entity queries
 * dispatch on EntityPiece.EntityLevel, and face, edge and vertex each take their own path. Box and
 * plane-section helpers build meshes or solids from two corner points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using Mesh  = devDept.Eyeshot.Entities.Mesh;
using devDept.Eyeshot;
using EntityOperators;



namespace LORRAVIA {
    public static partial class Geometer {
        /// <summary>
        /// Fraction of an object's overall size used as its tolerance; for example, a part whose
        /// bounding-box diagonal is 500 gets 500 * 0.002 = 1.0.
        /// </summary>
        public const double RELATIVE_EPSILON = 0.002;
        private const double BCGEOMETRY_EPS = 1e-09;

        /// <summary>
        /// Measures spread as the largest distance from the first vertex, not a true diameter. For
        /// example, points (0,0,0), (300,0,0) and (0,400,0) give 400 and a tolerance of 0.8. An
        /// empty sequence throws at First().
        /// </summary>
        public static double getTolerance( IEnumerable<Point3D> verts ) {
            double dist = 0;
            var first = verts.First ();
            foreach( Point3D v in verts ) {
                var d = first.DistanceTo ( v );
                dist = Math.Max ( dist, d );
            }
            return RELATIVE_EPSILON * dist;
        }
        /// <summary>
        /// Uses the diagonal of the NURBS control-point box, which encloses the curve, so a control
        /// box diagonal of 10 gives 0.02. A null curve, or any exception from the NURBS conversion,
        /// falls back to the fixed tiny value.
        /// </summary>
        public static double getTolerance( this ICurve curve ) {
            if ( curve == null ) {
                return 2.220446049250313e-16;
            } else {
                try {
                    Point3D min;
                    Point3D max;
                    curve.GetNurbsForm ().ControlBoundingBox ( out min, out max );
                    return RELATIVE_EPSILON * min.DistanceTo ( max );
                } catch( Exception ) {
                    return 2.220446049250313e-16;
                }
            }
        }
        /// <summary>
        /// Same rule as the curve overload, but it reads the surface's control-point box directly.
        /// Null or failing surfaces return the fixed tiny value.
        /// </summary>
        public static double getTolerance( Surface surf ) {
            if ( surf == null ) {
                return 2.220446049250313e-16;
            } else {
                try {
                    Point3D min;
                    Point3D max;
                    surf.ControlBoundingBox ( out min, out max );
                    return RELATIVE_EPSILON * min.DistanceTo ( max );
                } catch( Exception ) {
                    return 2.220446049250313e-16;
                }
            }
        }
        /// <summary>
        /// Reads the solid's current BoxSize as it is, without regenerating first.
        /// </summary>
        public static double getTolerance(Solid sol)
        {
            return RELATIVE_EPSILON * sol.BoxSize.Diagonal;
        }
        /// <summary>
        /// A Brep with no bounding box yet is regenerated with tol and its box is updated first,
        /// because BoxSize would otherwise have nothing to measure.
        /// </summary>
        public static double getTolerance(Brep sol,double tol=.1) {
            if ( sol.BoxMin == null ) {
                sol.RegenNoChanges(tol);
                sol.UpdateBoundingBox(null);
            }
            return RELATIVE_EPSILON * sol.BoxSize.Diagonal;
        }

        /// <summary>
        /// Reads the mesh's current BoxSize without regenerating.
        /// </summary>
        public static double getTolerance( Mesh m ) {
            return RELATIVE_EPSILON * m.BoxSize.Diagonal;
        }

        /// <summary>
        /// Regenerates the region only when its box is missing, so that BoxSize is defined.
        /// </summary>
        public static double getTolerance( Region r ) {
            if ( r.BoxMin == null )
                r.Regen(0);
            return RELATIVE_EPSILON * r.BoxSize.Diagonal;
        }

        /// <summary>
        /// Order of checks matters: NURBS entities are handled before the general ICurve branch, so
        /// NURBS curves and surfaces get their control-box tolerance. Linear paths, and entities
        /// that are neither NURBS nor curves, get 0.
        /// </summary>
        static public double getToleranceForRegen( devDept.Eyeshot.Entities.Entity ent ) {
            
            if( ent is NurbsBase )
            {
                var curve = ent as devDept.Eyeshot.Entities.Curve;
                if ( curve != null ) {
                    return getTolerance ( curve );
                } else if ( ent is devDept.Eyeshot.Entities.Surface ) {
                    return getTolerance ( ent as devDept.Eyeshot.Entities.Surface );
                } else {
                    // A NURBS entity that is neither a Curve nor a Surface gets this fixed value.
                    return 1.490116119385e-08;
                }
            } else if( ent is devDept.Eyeshot.Entities.ICurve )
            {
                if ( ent is devDept.Eyeshot.Entities.LinearPath ) {
                    return 0;
                } else if ( ent is devDept.Eyeshot.Entities.CompositeCurve ) {
                    // An empty CurveList also satisfies All, so it returns 0 as well.
                    var comp = ent as devDept.Eyeshot.Entities.CompositeCurve;
                    // for performance: if all curves are linear paths then return 0
                    if ( comp.CurveList.All ( c => c is devDept.Eyeshot.Entities.LinearPath ) ) {
                        return 0;
                    }
                    return getTolerance ( comp );
                } else {
                    return getTolerance ( ent as devDept.Eyeshot.Entities.ICurve );
                }
            } else {
                return 0;
            }
        }
        /// <summary>
        /// Linear interpolationg for parameter in range [0.. 1]
        /// </summary>
        static public Point3D lerp( double t, Point3D p0, Point3D p1 ) {
            // t is not clamped, so values outside [0,1] extrapolate; for example, t=0.25 between
            // (0,0,0) and (4,0,0) gives (1,0,0).
            return p0 + t * ( p1 - p0 );
        }
        /// <summary>
        /// Squared perpendicular distance is |lineDir × ptDir|² / |lineDir|², compared with eps² so
        /// no square root is needed. When the point is on the line, tVal receives its signed
        /// position, where linePt1 is 0 and linePt2 is 1.
        /// </summary>
        static public bool isPointOnInfiniteLine( Point3D pt, SingleItemBuffer<double>tVal, Point3D linePt1, Point3D linePt2,
            double eps=-1 ) {
            // Any negative eps, including the default of -1, selects the built-in tolerance.
            if( eps < 0.0 )
                eps = 1.490116119385e-08;

            bool isPointOn;
            double sqrEps = eps * eps;
            var lineDir = new Vector3D ( linePt1, linePt2 );
            double sqrLen = lineDir.LengthSquared;
            if( sqrLen < sqrEps )
            {
                // line is an eps point
                isPointOn = false;
            } else
            {
                // Vector from the first line point to the tested point; its squared length is also
                // reused for the tVal ratio.
                var ptDir = new Vector3D ( linePt1, pt );
                double sqrOtherLen = ptDir.LengthSquared;
                // They should never be identical 
                double sqrDist;
                if( sqrOtherLen < eps )
                    sqrDist = 0.0;
                else
                    sqrDist = Vector3D.Cross ( lineDir, ptDir ).LengthSquared / sqrLen;
                if( sqrDist < sqrEps )
                {
                    isPointOn = true;
                    if( tVal != null )
                    {
                        // The -1 case explained:  The direction when finding the first point
                        // may not go along the line but instead away from it.
                        // Warning.  If the linePt1 and linePt2 are identical, this value will
                        // equal 1 since they are not opposite directions
                        double dir = ( Vector3D.Dot ( lineDir, ptDir ) < 0 ) ? -1.0 : 1.0;
                        // For the line (0,0,0)-(2,0,0): the point (1,0,0) gives sqrt(1/4) = 0.5,
                        // and (-1,0,0) has a negative dot product and gives -0.5.
                        tVal.Value = dir * Math.Sqrt ( sqrOtherLen / sqrLen );
                    }
                } else
                    isPointOn = false;
            }
            return isPointOn;
        }
        static public bool isPointOnInfiniteLine( Point3D pt, Point3D linePt1, Point3D linePt2, double eps=-1 ) {
            return isPointOnInfiniteLine(pt,null,linePt1,linePt2,eps);
        }


        /// <summary>
        /// Counts triangles over all polygon meshes of an IFace entity, skipping null meshes and
        /// null triangle arrays. Entities that are not IFace give 0.
        /// </summary>
        public static int getNumTriangles( devDept.Eyeshot.Entities.Entity entity ) {
            int ret = 0;
            var poly = entity as devDept.Eyeshot.Entities.IFace;
            if ( poly != null ) {
                var meshes = poly.GetPolygonMeshes ();
                if ( meshes != null ) {
                    foreach ( var mesh in meshes ) {
                        if ( mesh != null && mesh.Triangles != null )
                            ret += mesh.Triangles.Length;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Find 3 points who have an area. If we check all points and cannot find 3 points, return false
        /// </summary>
        static public bool getSomeTriangle( double eps, IList<Point3D> pts,out int t1,out int t2,out int t3) {
            // Makes one pass in index order: the first point is always taken, the second is the
            // first point whose squared distance from it exceeds eps, and the third is the first
            // later point off the infinite line through those two. For pts (0,0,0), (0,0,0),
            // (1,0,0), (2,0,0), (0,1,0) this yields 0, 2 and 4.
            int curIdx=0;
            int[] foundIdx = new int[3];

            for( int i=0; i < pts.Count && curIdx < 3; ++i ) {
                switch( curIdx ) {
                    case 0:
                        foundIdx[curIdx] = i;
                        ++curIdx;
                        break;
                    case 1:
                        if( eps < Point3D.DistanceSquared ( pts[foundIdx[0]], pts[i] ) ) {
                            foundIdx[curIdx] = i;
                            ++curIdx;
                        }
                        break;
                    case 2:
                        // A point lying on the line through the first two picks would give a
                        // zero-area triangle, so it is skipped.
                        if( !isPointOnInfiniteLine ( pts[i], pts[foundIdx[0]], pts[foundIdx[1]], eps ) ) {
                            foundIdx[curIdx] = i;
                            ++curIdx;
                        }
                        break;
                }
            }
            if( curIdx == 3 ) {
                t1 = foundIdx[0];
                t2 = foundIdx[1];
                t3 = foundIdx[2];
                return true;
            } else {
                // With fewer than three suitable points, all out indices are -1.
                t1 = -1;
                t2 = -1;
                t3 = -1;
                return false;
            }
        }
        
        /// <summary>
        /// Returns null when any extent is zero, so flat or degenerate corner pairs give no mesh.
        /// Corner order does not matter because the size uses absolute differences.
        /// </summary>
        public static devDept.Eyeshot.Entities.Mesh getMeshBox( Point3D corner0, Point3D corner1 ) {

            devDept.Eyeshot.Entities.Mesh mesh = null;
            var abs = new Size3D ( 
                Math.Abs ( corner1.X - corner0.X ),
                Math.Abs ( corner1.Y - corner0.Y ),
                Math.Abs ( corner1.Z - corner0.Z )
            );

            //for whatever reason a plane needs to have a sense of 3D to make it find proper faces.
            if ( 0 < abs.X && 0 < abs.Y && 0 < abs.Z ) {
                mesh = devDept.Eyeshot.Entities.Mesh.CreateBox (abs.X,abs.Y,abs.Z );

                // Corners (0,0,0) and (2,4,6) give a 2x4x6 box. It is shifted by (-1,-2,-3) and
                // then by the corner midpoint (1,2,3).
                Point3D t0 = -0.5 * abs;
                mesh.Translate ( t0.X, t0.Y, t0.Z );

                Point3D t1 = 0.5 * ( corner0 + corner1 );
                mesh.Translate ( t1.X, t1.Y, t1.Z );
            }
            return mesh;
        }

        public static Solid getSolidBox ( Point3D corner0, Point3D corner1 )
            {
                // Same construction as getMeshBox, but it builds a Solid and requires each extent
                // to exceed 1e-12 instead of zero.
                Solid sol = null;
                Size3D abs = new Size3D (
                    Math.Abs ( corner1.X - corner0.X ),
                    Math.Abs ( corner1.Y - corner0.Y ),
                    Math.Abs ( corner1.Z - corner0.Z )
                );

                //for whatever reason a plane needs to have a sense of 3D to make it find proper faces.
                if ( 1e-12 < abs.X && 1e-12 < abs.Y && 1e-12 < abs.Z ) {
                    sol = Solid.CreateBox ( abs.X, abs.Y, abs.Z );

                    Point3D t0 = -0.5 * abs;
                    sol.Translate ( t0.X, t0.Y, t0.Z );

                    Point3D t1 = 0.5 * ( corner0 + corner1 );
                    sol.Translate ( t1.X, t1.Y, t1.Z );
                }
                return sol;
            }

            /// <summary>
            /// Create a mesh using the provided scale.  Note that this operation is in general incredibly expensive.
            /// The smaller that size gets
            /// </summary>
            /// <param name="bmin">bottom corners</param>
            /// <param name="bmax">top corners</param>
            /// <param name="pln">The <see cref="Plane"/></param>
            /// <param name="scale">The scale to use.  Defaults to 1"</param>
            /// <returns></returns>
            public static Mesh getPlanePolygon( Point3D bmin, Point3D bmax, Plane pln, double scale = 1 ) {
                // A box spanning bmin to bmax, scaled about its center by scale, is sectioned by
                // the plane. The vertices of the section curves become a planar mesh.
                Size3D full = new Size3D ( bmin, bmax );
                if ( Math.Abs ( full.X ) < 1e-12 || Math.Abs ( full.Y ) < 1e-12 || Math.Abs (full.Z) < 1e-12 ) {
                    //ok in this case we can't do the box thing because one of the directions is too small.
                    return Custom.CreatePlanar(bmin,bmax, pln, scale, true);
                }


                // The box is placed at bmin and regenerated, so that BoxMin and BoxMax exist for
                // the scale center on the next line.
                Mesh cube = Mesh.CreateBox ( full.X, full.Y, full.Z );
                cube.Translate ( new Vector3D ( bmin.X, bmin.Y, bmin.Z ) );
                cube.Regen( 0.1 );
                cube.Scale ( ( cube.BoxMin + cube.BoxMax ) / 2, scale, scale, scale );
                // No section curves means the plane misses the box, and null is returned.
                var curves = cube.Section( pln.Equation, default(LinkedList<SharedEdge>[]) );
                if( !curves.Any() )
                    return null;
                UtilityEx.SortAndOrient(curves);
                List<Point3D> pts = new List<Point3D>();
                //Assuming we worked all that correctly we get a candidate region.
                foreach( var cur in curves )
                {
                    // Only LinearPath and Line section curves supply vertices; other curve types
                    // are ignored.
                    if( cur is LinearPath )
                    {
                        pts.AddRange(((cur as LinearPath)).Vertices);

                    } else if( cur is Line )
                    {
                        pts.AddRange(((cur as Line)).Vertices);
                    }
                }
                // Adjacent curves share end points, so duplicates are removed before the planar
                // mesh is built.
                pts = Utility.RemoveDuplicates(pts).ToList();

                Mesh m = Mesh.CreatePlanar ( pts, Mesh.natureType.Smooth );
                m.Regen ( 0 );
                return m;
            }

        /// <summary>
        /// Averages each coordinate, so (0,0,0) and (2,4,6) give (1,2,3). An empty list returns
        /// Point3D.MaxValue rather than dividing by zero.
        /// </summary>
        public static Point3D pointSetAverage(IReadOnlyList<Point3D> vertices) {
            Point3D sum;
            if (vertices.Count == 0)
                sum = Point3D.MaxValue;
            else {
                sum = new Point3D ( 0, 0, 0 );
                foreach (var p in vertices) {
                    sum.X += p.X;
                    sum.Y += p.Y;
                    sum.Z += p.Z;
                }
                sum.X /= vertices.Count;
                sum.Y /= vertices.Count;
                sum.Z /= vertices.Count;
            }

            return  sum;
        }

        /// <summary>
        /// Dispatches on the piece's level; any level other than face, edge or vertex reports
        /// false.
        /// </summary>
        static public bool IsPointOnSubEntity( EntityPiece e, Point3D p ) {

            if( e.EntityLevel == EntityLevel.FACE ) {
                return isPointOnFace ( e, p );
            } else if( e.EntityLevel == EntityLevel.EDGE ) {
                return isPointOnEdge ( e, p );
            } else if( e.EntityLevel == EntityLevel.VERTEX ) {
                return EntityOperators.CustomVector.AreTheSame(( e?.Entity as devDept.Eyeshot.Entities.Point )?.Position, p,1e-3 ); //Checking distance between p & the vertex Point3D P(0,0,0), this can generate an error.
            }
            return false;
        }

        /// <summary>
        /// Face pieces go to the fitted face plane. Edge pieces return a projection only when it
        /// lies on the edge, otherwise falling through to return p unchanged. Vertex pieces return
        /// a copy of the vertex position.
        /// </summary>
        static public Point3D ProjectPointOnSubEntity( EntityPiece e, Point3D p ) {

            if( e.EntityLevel == EntityLevel.FACE ) {
                return projectToFacePlane ( e, p );
            } else if( e.EntityLevel == EntityLevel.EDGE ) {
                Point3D ret;
                // Project to the plane first and if there is a intersection on the entity, return the point, otherwise use the project point method.
                if( isPointOnEdge ( e, p, out ret ) ) {
                    return ret;
                }
            } else if( e.EntityLevel == EntityLevel.VERTEX ) {
                return ( ( e?.Entity as devDept.Eyeshot.Entities.Point )?.Position?.Clone() as Point3D );
            }
            return p;
        }

        /// <summary>
        /// A point counts as on the face only if it already lies on the fitted plane. It must then
        /// be inside the face region or on one of the boundary contours within AreTheSame's
        /// tolerance.
        /// </summary>
        static private bool isPointOnFace( EntityPiece face, Point3D p ) {
            if (! EntityOperators.CustomVector.AreTheSame ( projectToFacePlane ( face, p ), p ) ) {
                return false;
            }

            Plane facePlane;
            List<ICurve> faceContours;
            Region faceRegion;
            getFaceGeometry ( face, out facePlane, out faceContours,out faceRegion );

            if( faceRegion.IsPointInside ( p ) ) {
                return true;
            } else {
                foreach ( ICurve contour in faceContours) {
                    if ( EntityOperators.CustomVector.AreTheSame ( contour.NearestPointTo ( p ), p ) ) {
                        return true;
                    }   
                }
            }

            return false;
        }

        static private bool isPointOnEdge( EntityPiece pc, Point3D p ) {
            Point3D ret;
            return isPointOnEdge(pc,p,out ret);
        }

        static private bool isPointOnEdge( EntityPiece pc, Point3D p, out Point3D p_proj ) {
            // Assigned before the early returns because an out parameter must be set on every
            // path; the failure cases leave it at the origin.
            p_proj = new Point3D();
            if( pc == null )
                return false;


            // Only edges stored as LinearPath are tested; any other edge entity reports false.
            if( pc.EntityLevel != EntityLevel.EDGE || !(pc.Entity is LinearPath) )
                return false;

            var edge = pc.Entity as LinearPath;
            double tval=0;
            edge.Project ( p, out tval );
            p_proj =  edge.PointAt ( tval );
            // The tval bounds are against edge.Length(), so tval is taken as a distance along the
            // path. A match needs the projected and input points to be the same within tolerance.
            return EntityOperators.CustomVector.AreTheSame ( p_proj, p ) && 0 <= tval && tval <= edge.Length ();
        }

        /// <summary>
        /// ref:http://geomalgorithms.com/a02-_lines.html#dist3D_Segment_to_Segment
        /// Tolerance here needs to be absolute. 
        /// </summary>
        /// <param name="ev0"></param>
        /// <param name="ev1"></param>
        /// <param name="p"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        static public GeometricContainment isPointOnEdge ( Point3D ev0, Point3D ev1, Point3D p,double tolerance=1.490116119385e-08 ) {
            Point3D p_proj;
            return isPointOnEdge(ev0,ev1,p,out p_proj, tolerance);
        }

        /// <summary>
        /// The tolerance is absolute and compared in squared form. Points within it of either end
        /// point are BOUNDARY and take that end point itself as the projection. Null inputs give
        /// EXTERIOR with a null projection.
        /// </summary>
        static public GeometricContainment isPointOnEdge ( Point3D ev0, Point3D ev1, Point3D p, out Point3D p_proj, double tolerance = 1.490116119385e-08 ) {
            var retVal = GeometricContainment.EXTERIOR;
            if( ev0 == null || ev1 == null || p == null ) {
                p_proj = null;
            } else {
                double tolerance2 = tolerance * tolerance;
                double dist0 = Point3D.DistanceSquared (ev0,p ) ;
                double dist1 = Point3D.DistanceSquared (ev1,p ) ;
                if( dist0 < tolerance2 ) {
                    retVal = GeometricContainment.BOUNDARY; 
                    p_proj = ev0;
                } else if( dist1 < tolerance2 ) {
                    retVal = GeometricContainment.BOUNDARY;
                    p_proj = ev1;
                } else {
                    // For ev0 (0,0,0) and ev1 (10,0,0): p (5,0,0) projects to T=0.5 and is
                    // INTERIOR, p (12,0,0) has T past the end and is EXTERIOR, and p (5,1,0) is 1
                    // away and EXTERIOR.
                    var seg = new Segment3D ( ev0, ev1 );
                    var T = seg.Project ( p );
                    p_proj = seg.PointAt( T );
                    if( Point3D.DistanceSquared (p,p_proj)< tolerance2 ) {
                        //on edge
                        if( T < 0 ) {
                            retVal = GeometricContainment.EXTERIOR;
                        } else if( T < 1 ) {
                            retVal = GeometricContainment.INTERIOR;
                        } else {
                            retVal = GeometricContainment.EXTERIOR;
                        }
                    } else {
                        retVal = GeometricContainment.EXTERIOR;
                    }
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// Returns null when the face cannot be converted to a mesh; otherwise it gives the foot of
        /// p on the plane fitted to the mesh vertices.
        /// </summary>
        static private Point3D projectToFacePlane( EntityPiece face, Point3D p ) {
            var m = ConvertToMesh ( face.Entity, null, true, true );
            if ( m == null ) {
                return null;
            }

            var mPlane = Utility.FitPlane ( m.Vertices );
            return mPlane.PointAt ( mPlane.Project ( p ) );
        }

        /// <summary>
        /// http://geomalgorithms.com/a05-_intersect-1.html#intersect3D_SegPlane()
        /// This function could become a class to thought (with lots of state) and help 
        /// out with the more complex transform operations as well
        /// </summary>
        static public Point3D NearestPointOnFace( EntityPiece pc, Point3D input ) {
            // Returns null on a null input, a missing or empty mesh, a zero normal or no contours.
            // Otherwise the result is the input's projection when it falls on or inside the face
            // region, and the closest contour point when it does not.
            if( input == null ) {
                return null;
            }

            var m = ConvertToMesh ( pc?.Entity, null, false, true );
            if ( m == null || m.Triangles.Length == 0 || m.Vertices.Length == 0 ) {
                return null;
            }

            var normal = pc.GetNormal();
            if( normal == null || normal.IsZero ) {
                return null;
            }


            List<ICurve> contours;
            GetBoundingCurves( m, out contours );
            if( contours == null )
                return null;


            //Direct computing face's plane using one triangle
            normal.Normalize();
            Point3D plStart = null;
            foreach( var t0 in m.Triangles )
            {
                if ( m.Vertices.IsValidIndex( t0.V1 ) )
                {
                    // Each valid index overwrites plStart, so the plane point becomes the third
                    // vertex of the first triangle whose three indices are all valid.
                    plStart = m.Vertices[t0.V1];
                    if ( m.Vertices.IsValidIndex( t0.V2 ) )
                    {
                        plStart = m.Vertices[t0.V2];
                        if ( m.Vertices.IsValidIndex( t0.V3 ) )
                        {
                            plStart = m.Vertices[t0.V3];
                            if ( plStart != null )
                                break;
                        }
                    }
                }
            }

            if( plStart == null )
                return null;

            // The plane takes its orientation from the piece's normal and its position from a mesh
            // vertex, so the region lies in the face.
            Plane pl = new Plane ( plStart, normal );
            Region clipRegion = new Region ( contours, pl );
            clipRegion.Regen( 0.0 );

            Point3D ret;
            // With exclusivelyInside false, a point above or below the face returns its in-plane
            // projection.
            if( !PointOnOrInsideRegion( clipRegion, input,false, out ret, 0.001 ) ) {
                //Shortcut... not computing the perpenticular point... just using the one found on the ICurves
                double distToTragetPoint = Double.MaxValue;
                // If there are no contours here, ret keeps the null left by the failed region
                // test.
                foreach( var c in contours ) {
                    var p1 = c.NearestPointTo ( input );
                    var dist = Math.Abs ( p1.DistanceTo ( input ) );
                    if( dist < distToTragetPoint ) {
                        ret = p1;
                        distToTragetPoint = dist;
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// On-contour points are returned unchanged. Otherwise tpt is projected into plane
        /// coordinates, tested for insideness and mapped back to 3D. With exclusivelyInside set,
        /// the projection is accepted only when it is within tol of tpt, meaning tpt already lies
        /// in the plane.
        /// </summary>
        static public bool PointOnOrInsideRegion( Region r, Point3D tpt, bool exclusivelyInside, out Point3D found, double tol = 0.001 ) {
            found = null;
            if( r?.Plane == null || !r.IsValid () || tpt == null ) {
                return false;
            }
            try {
                // For a region on the XY plane, tpt (1,1,5) inside the region gives (1,1,0) when
                // not exclusive, and fails when exclusive because it is 5 away.
                if( r.IsPointOnContour ( tpt, tol ) ) {
                    found = tpt;
                    return true;
                }

                var l = r.Plane.Project ( tpt );
                if( l == null || !r.IsPointInside ( l ) ) {
                    return false;
                }

                var ptFound = r.Plane.PointAt ( l );
                if( ptFound != null ) {
                    if( exclusivelyInside ) {
                        if( Point3D.DistanceSquared ( ptFound, tpt ) <= tol * tol ) {
                            found = ptFound;
                        }
                    } else {
                        found = ptFound;
                    }
                }
            } catch( Exception ) {
                //Eh.... whatever... just keep going 
            }
            // Exceptions raised after the validity check leave found as it was, so the result is
            // true only if a point was actually assigned.
            return found != null;
        }

        /// <summary>
        /// For a given sub entity (face, edge, vertice) find the nearest point on it.  
        /// http://geomalgorithms.com/a02-_lines.html#dist3D_Segment_to_Segment()
        /// </summary>
        /// <param name="pc">The sub entity to compute against.  The sub entity is embedded inside a model entity 
        /// and thus is stored inside a <see cref="EntityPiece"/> object.</param>
        /// <param name="p">The Point3D which is normally projected onto the plane generated by the entity.  
        /// Projections for face are computed by using a regenerated mesh </param>
        /// <returns></returns>
        static public Point3D NearestPointOnSubEntity( EntityPiece pc, Point3D p ) {

            // Null inputs, and levels other than face, edge or vertex, return null. Vertex results
            // are a copy, so callers can change them without moving the entity's point.
            Point3D ret = null;
            if( pc == null || p == null ) {
                return ret;
            }
            switch( pc.EntityLevel ) {
                case EntityLevel.FACE:
                    ret = NearestPointOnFace ( pc, p );
                    break;
                case EntityLevel.EDGE:
                    ret = ( pc.Entity as ICurve ).NearestPointTo ( p );
                    break;
                case EntityLevel.VERTEX:
                    ret = ( pc.Entity as Point ).Position.Clone () as Point3D;
                    break;
            };

            return ret;
        }

        static public Plane FitPlane( Mesh m ) {
            
            // Plane.XY is the fallback when fitting fails and the mesh has too few triangles or
            // vertices.
            Plane pl = default(Plane) ?? Plane.XY;
            try {
                pl = Utility.FitPlane(m.Vertices.ToList());
            } catch( Exception ) {
                if ( m?.Triangles?.Length < 1 || m != null && m.Vertices.Length < 3 ) {
                    return pl;
                }

                // Fallback for when fitting over all vertices throws: the plane is taken through
                // the first triangle.
                var v1 = m.Vertices [ m.Triangles [ 0 ].V1 ];
                var v2 = m.Vertices [ m.Triangles [ 0 ].V2 ];
                var v3 = m.Vertices [ m.Triangles [ 0 ].V3 ];
                try {
                    pl = new Plane(v1,v2,v3);
                } catch( Exception ) {
                    // If even the first triangle cannot define a plane, the XY orientation is kept
                    // and only the origin is moved to its first vertex.
                    pl.Origin = v1; // hmm?  This really shouldnt happen.  
                    return pl;
                }
            }

            return pl;
        }

        static public void getFaceGeometry( EntityPiece face, out Plane facePlane, 
            out List<ICurve> faceContours, out Region faceRegion ) {

            // Converts the face entity to a mesh and delegates all the work to getFlatGeometry.
            getFlatGeometry( ConvertToMesh ( face.Entity, null, true, true ),out facePlane,out faceContours,out faceRegion);
        }
        static public void getFlatGeometry( Mesh face, out Plane facePlane, 
            out List<ICurve> faceContours, out Region faceRegion ) {
            
            // Fits a plane to the mesh, then projects each LinearPath boundary into that plane to
            // form the contours and the Region. With no boundary paths, it returns an empty
            // contour list and an empty Region.
            var curMesh = face;
            facePlane = FitPlane(curMesh);
            faceContours = new List<ICurve> ();
            var extractedCurves = getBoundingCurves(curMesh)?.OfType<LinearPath> ();
            if (extractedCurves == null || !extractedCurves.Any()) {
                faceRegion = new Region ();
                return;
            }
            // Copied to a local because an out parameter cannot be captured inside the lambda
            // below.
            var facePl = facePlane;
            foreach( var ls in extractedCurves.WhereInstanced().Select ( contour => contour.Vertices.WhereInstanced().Where ( pt => pt != null ).Select ( pt => facePl.Project ( pt ) ).ToList () ) ) {
                // Contours of more than two points are closed by appending the first point when
                // the ends differ by more than 1e-6. Shorter ones are added as they are.
                if (2 < ls.Count) {
                    if ( ! EntityOperators.CustomVector.AreTheSame(ls.First(),ls.Last(),1e-6) ) {
                        ls.Add(ls.First());
                    }
                }

                faceContours.Add ( new LinearPath ( facePlane, ls.ToArray () ) );
            }

            // Regen builds the region's internal data before callers run IsPointInside against it.
            faceRegion = new Region( faceContours, facePlane );
            faceRegion.Regen( 0.0 );
        }
        
    }
}
