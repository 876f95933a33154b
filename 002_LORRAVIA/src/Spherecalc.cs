/*
 * Builds a triangle mesh of the unit sphere by repeated subdivision of a base solid and stores it
 * as shared vertices plus index triples. The constructor builds four base solids once from fixed
 * unit-length points. SetFunction picks the winding flag, the recursion count and the base shape.
 * GenerateSphere then splits each triangle into four, projects the new edge midpoints onto the
 * sphere, and hands the finest level to CollectVertices, which merges coincident vertices and
 * fills outputVertices and outputIndexedTriangles. The base triangles may be flipped in place
 * during a call, but they are flipped back before it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Generates an equal spaced array of points on a sphere.
    /// 
    /// The results are stored in an array of Cartesian (x,y,z) points.
    /// The points remaining are centered at (0,0,0) and adhere to the rules:
    /// 1) They are equally spaced.
    /// 2) They are on the sphere.
    /// 
    /// Distance between two points is the angle (deg) between the two sphere points, 
    /// not the linear distance between.
    /// </summary>
    public class Spherecalc
    {
        /// <summary>
        /// Square root of 1/3, so a point with ±sqrt_3 on every axis has length 1 and lies on the
        /// unit sphere.
        /// </summary>
        private static readonly double sqrt_3 = Math.Sqrt(1.0 / 3.0);
        /// <summary>
        /// Scales the pair (GoldenRatio, 1) to unit length: normalization is the scaled 1 and tau
        /// the scaled GoldenRatio, so a point such as (tau, normalization, 0) has length
        /// sqrt(GoldenRatio² + 1) / sqrt(1 + GoldenRatio²) = 1.
        /// </summary>
        private static readonly double normalization = 1.0 / Math.Sqrt(1 + Math.Pow(NumericConstants.GoldenRatio, 2));
        private static readonly double tau = NumericConstants.GoldenRatio * normalization;
        #region Points used
        //XY plane
        private class point
        {
            public double x;
            public double y;
            public double z;

            public point() { }
            public point(double x, double y, double z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }
        };
        /// <summary>
        /// The six axis points are the octahedron vertices. Triangles share these point objects by
        /// reference, so a swap in FlipObject moves references and leaves coordinates untouched.
        /// </summary>
        private point XPLUS = new point()
        {
            x = +1.0,
            y = +0.0,
            z = +0.0,
        };
        private point XMIN = new point()
        {
            x = -1.0,
            y = +0.0,
            z = +0.0,
        };
        private point YPLUS = new point()
        {
            x = +0.0,
            y = +1.0,
            z = +0.0,
        };
        private point YMIN = new point()
        {
            x = +0.0,
            y = -1.0,
            z = +0.0,
        };
        private point ZPLUS = new point()
        {
            x = +0.0,
            y = +0.0,
            z = +1.0,
        };
        private point ZMIN = new point()
        {
            x = +0.0,
            y = +0.0,
            z = -1.0,
        };
        /// <summary>
        /// Four alternate cube corners, each with an even number of minus signs, used as the
        /// tetrahedron vertices; each has length 1 through sqrt_3.
        /// </summary>
        private point PPP = new point()
        {
            x = sqrt_3,
            y = sqrt_3,
            z = sqrt_3,
        };
        private point MMP = new point()
        {
            x = -sqrt_3,
            y = -sqrt_3,
            z = sqrt_3,
        };
        private point MPM = new point()
        {
            x = -sqrt_3,
            y = +sqrt_3,
            z = -sqrt_3,
        };
        private point PMM = new point()
        {
            x = +sqrt_3,
            y = -sqrt_3,
            z = -sqrt_3,
        };


        /// <summary>
        /// The twelve golden-ratio points, four in each coordinate plane, are the icosahedron
        /// vertices. They are static because the static TriangleCentroid calls in the D field
        /// initializers read them.
        /// </summary>
        private static point ZA = new point()
        {
            x = tau,
            y = normalization,
            z = 0.0,
        };
        private static point ZB = new point()
        {
            x = -tau,
            y = +normalization,
            z = +0.0,
        };
        private static point ZC = new point()
        {
            x = -tau,
            y = -normalization,
            z = +0.0,
        };
        private static point ZD = new point()
        {
            x = +tau,
            y = -normalization,
            z = +0.0,
        };

        //YZ plane
        private static point YA = new point()
        {
            x = normalization,
            y = +0.0,
            z = tau,
        };
        private static point YB = new point()
        {
            x = normalization,
            y = +0.0,
            z = -tau,
        };
        private static point YC = new point()
        {
            x = -normalization,
            y = +0.0,
            z = -tau,
        };
        private static point YD = new point()
        {
            x = -normalization,
            y = +0.0,
            z = tau,
        };

        //XZ plane
        private static point XA = new point()
        {
            x = +0.0,
            y = tau,
            z = normalization,
        };
        private static point XB = new point()
        {
            x = +0.0,
            y = -tau,
            z = normalization,
        };
        private static point XC = new point()
        {
            x = +0.0,
            y = -tau,
            z = -normalization,
        };
        private static point XD = new point()
        {
            x = +0.0,
            y = tau,
            z = -normalization,
        };

        /// <summary>
        /// Centroids of the 20 icosahedron faces, scaled onto the unit sphere and taken from the same vertex triples as
        /// icosahedron[0] to [19], used as dodecahedron vertices. Field initializers cannot use
        /// instance members, so TriangleCentroid and the points it reads must be static.
        /// </summary>
        private point D1 = TriangleCentroid(YA, XA, YD);
        private point D2 = TriangleCentroid(YA, YD, XB);
        private point D3 = TriangleCentroid(YB, YC, XD);
        private point D4 = TriangleCentroid(YB, XC, YC);

        private point D5 = TriangleCentroid(ZA, YA, ZD);
        private point D6 = TriangleCentroid(ZA, ZD, YB);
        private point D7 = TriangleCentroid(ZC, YD, ZB);
        private point D8 = TriangleCentroid(ZC, ZB, YC);

        private point D9 = TriangleCentroid(XA, ZA, XD);
        private point D10 = TriangleCentroid(XA, XD, ZB);
        private point D11 = TriangleCentroid(XB, XC, ZD);
        private point D12 = TriangleCentroid(XB, ZC, XC);

        private point D13 = TriangleCentroid(XA, YA, ZA);
        private point D14 = TriangleCentroid(XD, ZA, YB);
        private point D15 = TriangleCentroid(YA, XB, ZD);
        private point D16 = TriangleCentroid(YB, ZD, XC);
        private point D17 = TriangleCentroid(YD, XA, ZB);
        private point D18 = TriangleCentroid(YC, ZB, XD);
        private point D19 = TriangleCentroid(YD, ZC, XB);
        private point D20 = TriangleCentroid(YC, XC, ZC);


        #endregion

        #region Structure
        /// <summary>
        /// One face as three point references. Every triangle built in this class passes 0.0 as its
        /// area.
        /// </summary>
        private class triangle
        {
            public double area;
            public point[] pt = new point[3];

            public triangle(point ver1, point ver2, point ver3, double area)
            {
                pt[0] = ver1;
                pt[1] = ver2;
                pt[2] = ver3;
                this.area = area;
            }
        };
        /// <summary>
        /// A triangle list with its count; every builder here sets npoly to poly.Length, and the
        /// subdivision loop relies on npoly for its bounds.
        /// </summary>
        private class sphere
        {
            public int npoly;
            public triangle[] poly;

        };

        /// <summary>
        /// Storage for the four base solids; the sizes must match the number of faces the
        /// constructor assigns, 8, 4, 20 and 36.
        /// </summary>
        triangle[] octahedron = new triangle[8];
        triangle[] tetrahedron = new triangle[4];
        triangle[] icosahedron = new triangle[20];
        triangle[] dodecahedron = new triangle[36];
        #endregion

        /// <summary>
        /// Fills each base array and wraps it in a sphere. Only the icosahedron is flipped here,
        /// and that flip is permanent, so all four bases share one winding before GenerateSphere
        /// applies any flip of its own.
        /// </summary>
        public Spherecalc()
        {
            octahedron[0] = new triangle(XPLUS, ZPLUS, YPLUS, 0.0);
            octahedron[1] = new triangle(YPLUS, ZPLUS, XMIN, 0.0);
            octahedron[2] = new triangle(XMIN, ZPLUS, YMIN, 0.0);
            octahedron[3] = new triangle(YMIN, ZPLUS, XPLUS, 0.0);
            octahedron[4] = new triangle(XPLUS, YPLUS, ZMIN, 0.0);
            octahedron[5] = new triangle(YPLUS, XMIN, ZMIN, 0.0);
            octahedron[6] = new triangle(XMIN, YMIN, ZMIN, 0.0);
            octahedron[7] = new triangle(YMIN, XPLUS, ZMIN, 0.0);
            oct = new sphere()
            {
                npoly = octahedron.Length,
                poly = octahedron
            };

            tetrahedron[0] = new triangle(PPP, MMP, MPM, 0.0);
            tetrahedron[1] = new triangle(PPP, PMM, MMP, 0.0);
            tetrahedron[2] = new triangle(MPM, MMP, PMM, 0.0);
            tetrahedron[3] = new triangle(PMM, PPP, MPM, 0.0);
            tet = new sphere()
            {
                npoly = tetrahedron.Length,
                poly = tetrahedron
            };

            icosahedron[0] = new triangle(YA, XA, YD, 0.0);
            icosahedron[1] = new triangle(YA, YD, XB, 0.0);
            icosahedron[2] = new triangle(YB, YC, XD, 0.0);
            icosahedron[3] = new triangle(YB, XC, YC, 0.0);
            icosahedron[4] = new triangle(ZA, YA, ZD, 0.0);
            icosahedron[5] = new triangle(ZA, ZD, YB, 0.0);
            icosahedron[6] = new triangle(ZC, YD, ZB, 0.0);
            icosahedron[7] = new triangle(ZC, ZB, YC, 0.0);
            icosahedron[8] = new triangle(XA, ZA, XD, 0.0);
            icosahedron[9] = new triangle(XA, XD, ZB, 0.0);
            icosahedron[10] = new triangle(XB, XC, ZD, 0.0);
            icosahedron[11] = new triangle(XB, ZC, XC, 0.0);
            icosahedron[12] = new triangle(XA, YA, ZA, 0.0);
            icosahedron[13] = new triangle(XD, ZA, YB, 0.0);
            icosahedron[14] = new triangle(YA, XB, ZD, 0.0);
            icosahedron[15] = new triangle(YB, ZD, XC, 0.0);
            icosahedron[16] = new triangle(YD, XA, ZB, 0.0);
            icosahedron[17] = new triangle(YC, ZB, XD, 0.0);
            icosahedron[18] = new triangle(YD, ZC, XB, 0.0);
            icosahedron[19] = new triangle(YC, XC, ZC, 0.0);
            ico = new sphere()
            {
                npoly = icosahedron.Length,
                poly = icosahedron
            };
            // The faces above are listed with the opposite winding to the other bases.
            FlipObject(ico);

            // The dodecahedron base is 36 triangles over the 20 centroid points D1 to D20, with
            // every vertex already on the unit sphere.
            dodecahedron[0] = new triangle(D1, D13, D5, 0.0);
            dodecahedron[1] = new triangle(D1, D5, D2, 0.0);
            dodecahedron[2] = new triangle(D5, D15, D2, 0.0);
            dodecahedron[3] = new triangle(D6, D4, D16, 0.0);
            dodecahedron[4] = new triangle(D4, D6, D3, 0.0);
            dodecahedron[5] = new triangle(D6, D14, D3, 0.0);
            dodecahedron[6] = new triangle(D4, D8, D20, 0.0);
            dodecahedron[7] = new triangle(D4, D3, D8, 0.0);
            dodecahedron[8] = new triangle(D8, D3, D18, 0.0);
            dodecahedron[9] = new triangle(D1, D7, D17, 0.0);
            dodecahedron[10] = new triangle(D1, D2, D7, 0.0);
            dodecahedron[11] = new triangle(D7, D2, D19, 0.0);
            dodecahedron[12] = new triangle(D5, D14, D6, 0.0);
            dodecahedron[13] = new triangle(D5, D9, D14, 0.0);
            dodecahedron[14] = new triangle(D5, D13, D9, 0.0);
            dodecahedron[15] = new triangle(D7, D8, D18, 0.0);
            dodecahedron[16] = new triangle(D7, D18, D17, 0.0);
            dodecahedron[17] = new triangle(D10, D17, D18, 0.0);
            dodecahedron[18] = new triangle(D12, D20, D19, 0.0);
            dodecahedron[19] = new triangle(D20, D8, D19, 0.0);
            dodecahedron[20] = new triangle(D8, D7, D19, 0.0);
            dodecahedron[21] = new triangle(D15, D16, D11, 0.0);
            dodecahedron[22] = new triangle(D15, D6, D16, 0.0);
            dodecahedron[23] = new triangle(D15, D5, D6, 0.0);
            dodecahedron[24] = new triangle(D1, D9, D13, 0.0);
            dodecahedron[25] = new triangle(D1, D10, D9, 0.0);
            dodecahedron[26] = new triangle(D1, D17, D10, 0.0);
            dodecahedron[27] = new triangle(D19, D11, D12, 0.0);
            dodecahedron[28] = new triangle(D19, D2, D11, 0.0);
            dodecahedron[29] = new triangle(D15, D11, D2, 0.0);
            dodecahedron[30] = new triangle(D12, D4, D20, 0.0);
            dodecahedron[31] = new triangle(D12, D16, D4, 0.0);
            dodecahedron[32] = new triangle(D12, D11, D16, 0.0);
            dodecahedron[33] = new triangle(D9, D3, D14, 0.0);
            dodecahedron[34] = new triangle(D9, D10, D3, 0.0);
            dodecahedron[35] = new triangle(D10, D18, D3, 0.0);
            dod = new sphere()
            {
                npoly = dodecahedron.Length,
                poly = dodecahedron
            };
        }

        private sphere oct;
        private sphere tet;
        private sphere ico;
        private sphere dod;
        /// <summary>
        /// GenerateSphere reads this through a negated local copy, so the in-place flip happens
        /// when this field is false.
        /// </summary>
        private bool clockwise = false; // When True, make triangles clockwise instead of counterclockwise
        /// <summary>
        /// GenerateSphere runs recursion - 1 subdivision passes; a value of 1 or less leaves the
        /// base solid unsplit.
        /// </summary>
        private int recursion = 4; // Choose the number of times to subdivide - 4 is recommended
        /// <summary>
        /// Read by GenerateSphere: 0 tetrahedron, 1 octahedron, 2 icosahedron, 3 dodecahedron; any
        /// other value falls back to the octahedron, because obj starts as oct.
        /// </summary>
        private int shape = 1; //selects recursion base shape: 
     


        /// <summary>
        /// Stores the settings without checking them; they take effect at the next GenerateSphere
        /// call.
        /// </summary>
        public void SetFunction(bool clockwise, int l, int s)
        {
            this.clockwise = clockwise;
            this.recursion = l;
            this.shape = s;
        }
        /// <summary>
        /// Picks the base solid, flips it when required, subdivides, collects vertices, then
        /// restores the base. Each pass multiplies the triangle count by four, so the octahedron
        /// with recursion 4 goes 8, 32, 128, 512 triangles, and the counts grow as 4 to the power
        /// recursion - 1.
        /// </summary>
        public void GenerateSphere()
        {
            sphere obj = oct;
            sphere tmp;
            int i;
            // True when the field is false; this local decides both the flip before subdivision
            // and the flip back after collection.
            bool clockwise = this.clockwise == false;
            int rec = 4; // recursion in most cases
            rec = this.recursion;

            // The default recursion base shape is an octahedron.
            // A tetrahedron, an icosahedron and a dodecahedron are also available.
            if (shape == 0)
                obj = tet;
            else if (shape == 1)
                obj = oct;
            else if (shape == 2)
                obj = ico;
            else if (shape == 3)
                obj = dod;
            // FlipObject changes the stored base triangles in place. They are flipped back once
            // the vertices have been collected.
            if (clockwise)
                FlipObject(obj);
            // Keeps a reference to the flipped base, because obj is replaced by each new level and
            // the restore must reach the stored triangles.
            sphere baseObj = obj;


            // The recursion procedure
            for (int loop = 1; loop < rec; loop++)
            {
                // Each pass builds a fresh level from the previous one, leaving the base arrays
                // unchanged apart from the flip.
                tmp = new sphere();
                tmp.npoly = obj.npoly * 4;
                tmp.poly = new triangle[tmp.npoly];
                for (i = 0; i < obj.npoly; i++)
                {
                    triangle triangle = obj.poly[i];
                    // pt0, pt1 and pt2 are the midpoints of edges 0-2, 0-1 and 1-2. A chord
                    // midpoint lies inside the sphere, so Normalize pushes it back onto the
                    // surface. Neighbouring triangles compute a shared midpoint separately, as
                    // distinct objects with equal coordinates.
                    point pt0 = Normalize(Midpoint(triangle.pt[0], triangle.pt[2]));
                    point pt1 = Normalize(Midpoint(triangle.pt[0], triangle.pt[1]));
                    point pt2 = Normalize(Midpoint(triangle.pt[1], triangle.pt[2]));
                    // The three corner triangles and the centre triangle each keep the parent's
                    // vertex order around the face, so the winding chosen for the base carries
                    // through every level.
                    tmp.poly[i * 4] = new triangle(triangle.pt[0], pt1, pt0, 0.0);
                    tmp.poly[i * 4 + 1] = new triangle(pt1, triangle.pt[1], pt2, 0.0);
                    tmp.poly[i * 4 + 2] = new triangle(pt0, pt1, pt2, 0.0);
                    tmp.poly[i * 4 + 3] = new triangle(pt0, pt2, triangle.pt[2], 0.0);

                }
                // The new level becomes the input of the next pass; after the last pass obj holds
                // the finest mesh.
                obj = tmp;
            }

            // Collection must come before the flip back, since with recursion 1 or less obj is the
            // base itself.
            CollectVertices(obj);
            if (clockwise)
                FlipObject(baseObj);
        }


        #region Helper Functions


        /// <summary>
        /// Averages three points and scales the result to unit length. For (1,0,0), (0,1,0) and
        /// (0,0,1) the average is (1/3, 1/3, 1/3), of length 1/sqrt(3), giving (sqrt_3, sqrt_3,
        /// sqrt_3).
        /// </summary>
        private static point TriangleCentroid(point a, point b, point c)
        {
            double x = (a.x + b.x + c.x) / 3.0;
            double y = (a.y + b.y + c.y) / 3.0;
            double z = (a.z + b.z + c.z) / 3.0;
            double len = Math.Sqrt(x * x + y * y + z * z);
            return new point() { x = x / len, y = y / len, z = z / len };
        }

        // Return a normalized version of the supplied point
        private point Normalize(point p)
        {
            point r = new point() { x = p.x, y = p.y, z = p.z };
            double length;

            // A zero-length input is returned as an unscaled copy rather than divided by zero.
            length = (p.x * p.x) + (p.y * p.y) + (p.z * p.z);
            if (length != 0)
            {
                length = 1 / Math.Sqrt(length);
                r.x = r.x * length;
                r.y = r.y * length;
                r.z = r.z * length;
            }
            return (r);
        }

        // Return the midpoint of the two supplied points
        private point Midpoint(point a, point b)
        {
            point r = new point();
            r.x = (a.x + b.x) / 2;
            r.y = (a.y + b.y) / 2;
            r.z = (a.z + b.z) / 2;
            return (r);
        }

        // Invert the vertex order of every triangle of the object
        private void FlipObject(sphere obj)
        {
            // Swapping the first and last vertex reverses the winding of each triangle. The change
            // is made in place, so it is visible to every holder of these triangle objects.
            for (int i = 0; i < obj.npoly; i++)
            {
                point tmp = obj.poly[i].pt[0];
                obj.poly[i].pt[0] = obj.poly[i].pt[2];
                obj.poly[i].pt[2] = tmp;
            }
        }

        /// <summary>
        /// Merges equal points into one vertex list and rewrites each triangle as three indices
        /// into it. The search is a linear scan over the vertices found so far, so the first
        /// triangle always gives indices 0, 1, 2, and a later triangle sharing two of those points
        /// reuses their indices and adds one new vertex.
        /// </summary>
        private void CollectVertices(sphere obj)
        {
            List<(double x, double y, double z)> outputVert = new List<(double x, double y, double z)>();
            List<(int v1Indx, int v2Indx, int v3Indx)> outputIdx = new List<(int , int , int )>();

            foreach (triangle prim in obj.poly)
            {
                List<int> indexArr = new List<int>();
                foreach(point p in prim.pt)
                {
                    bool found = false;
                    int cnt = 0, idx=0;
                    foreach(var outp in outputVert)
                    {
                        // Midpoints computed separately for neighbouring triangles may differ by
                        // rounding, so points are matched within 0.000001 on each axis rather than
                        // by reference or exact equality.
                        if (PointsEqualEps(p.x, p.y, p.z, outp.x, outp.y, outp.z, 0.000001))
                        {
                            found = true;
                            idx = cnt;
                            break;
                        }
                        cnt++;
                    }
                    //the vertex was not found in the list, so add it
                    if (!found)
                    {
                        outputVert.Add((p.x, p.y, p.z));
                        // When no match is found, cnt equals the list count before the add, which
                        // is the index of the new entry.
                        idx = cnt;
                    }
                    indexArr.Add(idx);
                }
                // Index order follows the triangle's vertex order, so the winding carries over to
                // the output.
                outputIdx.Add((indexArr[0], indexArr[1], indexArr[2]));
            }

            // Each call replaces both results in full.
            this.outputVertices = outputVert.ToArray();
            this.outputIndexedTriangles = outputIdx.ToArray();
        }

        /// <summary>
        /// Compares each axis on its own with a strict bound, so points are equal only if every
        /// coordinate differs by less than eps; this is a box test, not a distance test.
        /// </summary>
        private bool PointsEqualEps(double x1, double y1, double z1, double x2, double y2, double z2, double eps)
        {
            var dist_x = x1 - x2;
            dist_x = dist_x < 0.0 ? -dist_x : dist_x;

            var dist_y = y1 - y2;
            dist_y = dist_y < 0.0 ? -dist_y : dist_y;

            var dist_z = z1 - z2;
            dist_z = dist_z < 0.0 ? -dist_z : dist_z;

            if (dist_x < eps && dist_y < eps && dist_z < eps)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Null until GenerateSphere has run; afterwards each entry is a unit-length point.
        /// </summary>
        public (double x, double y, double z)[] outputVertices
        {
            get;
            private set;
        }
        /// <summary>
        /// Each triple indexes outputVertices, one triple per triangle of the finest level.
        /// </summary>
        public (int v1Indx, int v2Indx, int v3Indx)[] outputIndexedTriangles
        {
            get;
            private set;
        }

        

        #endregion
    }
}
