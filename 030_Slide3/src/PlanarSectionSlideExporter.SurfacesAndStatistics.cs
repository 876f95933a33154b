/*
 * Writes slope-stability sections of a text export through a LORRAVIA.SimpleFileWriter: slope
 * limits, candidate surfaces, an automatically sized search grid, slip-surface search options,
 * random-variable statistics for materials, supports and seismic load, generalized Hoek-Brown
 * parameters and a 3D block model. It also interpolates load magnitudes at points. Most Write
 * methods emit a header line, indent the body with AddOneIndent, balance it with RemoveOneIndent,
 * end with a blank line and return true. WriteGrids alone can return false, and it sets
 * FailureReason when it does. WriteGrids calls AutoGrid, which calls FindToeAndCrest to locate a
 * slope's toe and crest and derive a grid rectangle from them. The methods share _project and
 * _lstMaterialsToExport, which must be assigned before any of them runs; several sections identify
 * materials by their position in that list, so all of them must see the same list.
 */
using BlockModel;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
namespace Slide3
{
    public partial class PlanarSectionSlideExporter : LORRAVIA.PlanarSectionExporter
    {
        /// <summary>
        /// Project whose surface options, units, libraries, seismic load and block model supply the
        /// values written by the sections here.
        /// </summary>
        private SlideProject _project;
        /// <summary>
        /// Materials being exported. Their order defines the indices written in the stats rows
        /// (zero-based), the Hoek-Brown rows (one-based) and the block-model material map.
        /// </summary>
        private List<MaterialData> _lstMaterialsToExport;
        /// <summary>
        /// Set by WriteGrids when no automatic grid can be built, just before it returns false;
        /// nothing in these methods clears it.
        /// </summary>
        public string FailureReason = null;

        /// <summary>
        /// Interpolates a load magnitude at pt from loadPoints, which give magnitudes at entity
        /// vertices. For a volume it searches the mesh edges for one that contains pt; for anything
        /// else it uses the straight segment from the entity's first vertex to its last. Returns 0
        /// when any argument is null, when no segment contains pt, or when a volume entity is
        /// neither a Solid nor a Mesh.
        /// </summary>
        private double GetMagnitudeAtPoint(Point3D pt, LORRAVIA.EntityPiece entityPiece, List<LORRAVIA.LoadPoint> loadPoints)
        {
            if (pt == null || loadPoints == null || entityPiece == null)
                return 0;

            var magnitude = 0.0;

            // Endpoints are later looked up by point, so every endpoint reached must appear in
            // loadPoints or the indexer throws KeyNotFoundException. Two load points with equal
            // points make Add throw ArgumentException.
            var dictLoadPoints = new Dictionary<Point3D, double>();
            foreach (var p in loadPoints)
                dictLoadPoints.Add(p.Point, p.Magnitude);

            //Check if it is a solid (or other) with volume
            if (entityPiece.EntityLevel == LORRAVIA.EntityLevel.VOLUME)
            {
                Mesh mesh = null;

                if (entityPiece?.Entity == null)
                    return magnitude;

                if (entityPiece.Entity as Solid is Solid s)
                {
                    // Solids are converted to a mesh so that both kinds are scanned through the
                    // same Edges and Vertices; Regen(0) runs on either kind before Edges is read.
                    mesh = s.ConvertToMesh(true);
                    mesh.Regen(0);
                }
                else if (entityPiece.Entity as Mesh is Mesh m)
                {
                    mesh = m as Mesh;
                    mesh.Regen(0);
                }

                if (mesh == null || mesh.Edges == null)
                    return magnitude;

                // For each edge, e runs from V1 to V2 and p runs from V1 to pt. A zero cross
                // product means pt lies on the edge's line, and dot(e,p)/dot(e,e) is then the
                // fraction along the edge. Only fractions from 0 to 1 put pt on the edge itself.
                foreach (var ed in mesh.Edges)
                {
                    Point3D ptE1 = mesh.Vertices[ed.V1];
                    Point3D ptE2 = mesh.Vertices[ed.V2];

                    var e = new Vector3D(ptE2.X - ptE1.X, ptE2.Y - ptE1.Y, ptE2.Z - ptE1.Z);
                    var p = new Vector3D(pt.X - ptE1.X, pt.Y - ptE1.Y, pt.Z - ptE1.Z);
                    var c = Vector3D.Cross(e, p);
                    var dotProduct = Vector3D.Dot(e, p);
                    var eLength = Vector3D.Dot(e, e);

                    if (c.IsZero)
                    {
                        if(dotProduct > eLength || dotProduct < 0)
                        {//don't process since its off the end of the line
                            continue;
                        }

                        //point is between ends of line, get magniture
                        var percDistAlongLine = dotProduct / eLength;

                        // Worked example: magnitudes of 10 at V1 and 20 at V2, with pt a quarter
                        // of the way along, give 10 + 0.25 * (20 - 10) = 12.5.
                        var v1Magnitude = dictLoadPoints[ptE1];
                        var v2Magnitude = dictLoadPoints[ptE2];

                        magnitude = v1Magnitude + (percDistAlongLine * (v2Magnitude - v1Magnitude));

                        // The first edge that contains pt decides the result; later edges, even
                        // ones sharing pt as a vertex, are not visited.
                        break;
                    }
                }
            }
            else //all other curves and lines (everything with 1 or 0 volume)
            {
                var eee = entityPiece.Entity as LinearPath;

                // Only the end vertices are used, so the intermediate vertices of a polyline or
                // curve are ignored and the entity is treated as the chord between its ends.
                var ptStart = entityPiece.Entity.Vertices.First();
                var ptEnd = entityPiece.Entity.Vertices.Last();

                var e = new Vector3D(ptEnd.X - ptStart.X, ptEnd.Y - ptStart.Y, ptEnd.Z - ptStart.Z);
                var p = new Vector3D(pt.X - ptStart.X, pt.Y - ptStart.Y, pt.Z - ptStart.Z);
                var c = Vector3D.Cross(e, p);
                var dotProduct = Vector3D.Dot(e, p);
                var eLength = Vector3D.Dot(e, e);

                if (c.IsZero)
                {
                    // A point that is off the chord or beyond either end leaves magnitude at 0.
                    if (dotProduct > eLength || dotProduct < 0)
                    {//don't process since its off the end of the line
                        return magnitude;
                    }

                    //point is between ends of line, get magniture
                    var percDistAlongLine = dotProduct / eLength;

                    var v1Magnitude = dictLoadPoints[ptStart];
                    var v2Magnitude = dictLoadPoints[ptEnd];

                    magnitude = v1Magnitude + (percDistAlongLine * (v2Magnitude - v1Magnitude));

                }
            }

            return magnitude;
        }

        /// <summary>
        /// Writes one or two slope-limit segments as coordinate pairs on a single line under the
        /// header. With null or empty input nothing is written. With more than two tuples neither
        /// branch matches, so only the header and the trailing line breaks are written. Always
        /// returns true.
        /// </summary>
        private bool WriteSlopeLimits(LORRAVIA.SimpleFileWriter fileWriter, List<Tuple<System.Windows.Point, System.Windows.Point>> slopeLimits)
        {
            if (slopeLimits != null && slopeLimits.Count > 0)
            {
                fileWriter.WriteLine("slope limits:");
                if (slopeLimits.Count() == 1)
                {
                    System.Windows.Point pt1 = slopeLimits[0].Item1;
                    System.Windows.Point pt2 = slopeLimits[0].Item2;
                    fileWriter.Write("  x1: " + pt1.X.ToString() + " y1: " + pt1.Y.ToString() +
                                       " x2: " + pt2.X.ToString() + " y2: " + pt2.Y.ToString());
                }
                else if (slopeLimits.Count() == 2)
                {
                    System.Windows.Point pt1 = slopeLimits[0].Item1;
                    System.Windows.Point pt2 = slopeLimits[0].Item2;
                    System.Windows.Point pt3 = slopeLimits[1].Item1;
                    System.Windows.Point pt4 = slopeLimits[1].Item2;
                    // The second segment continues the same line as x3..y4, so both segments form
                    // one record.
                    fileWriter.Write("  x1: " + pt1.X.ToString() + " y1: " + pt1.Y.ToString() +
                                       " x2: " + pt2.X.ToString() + " y2: " + pt2.Y.ToString());
                    fileWriter.Write(" x3: " + pt3.X.ToString() + " y3: " + pt3.Y.ToString() +
                                       " x4: " + pt4.X.ToString() + " y4: " + pt4.Y.ToString());
                }

                // Closes the record line and leaves a blank line before the next section.
                fileWriter.Write("\n\n");
            }

            return true;
        }

        /// <summary>
        /// Writes one record per surface: its vertex indices followed by three per-vertex arrays. A
        /// null list writes nothing at all; an empty list writes only the header and a blank line.
        /// </summary>
        private bool WriteSurfaces(LORRAVIA.SimpleFileWriter fileWriter, List<List<int>> resultSurfaces, LORRAVIA.UniqueVertexDictionary vertexDict)
        {
            if (resultSurfaces == null)
                return true;

            int surfInd = 1; // starts at 1 for sf compute file syntax

            fileWriter.WriteLine("surfaces:");

            // A new Guid is generated for every surface on every call, so unique_id values differ
            // between two exports of the same data.
            foreach (var surf in resultSurfaces)
            {
                // this is to match compute file syntax, starts at 1
                fileWriter.Write("  " + surfInd.ToString() + " unique_id: {" + Guid.NewGuid().ToString() + "} use_computed_val: 0 vertices: [");

                // Indices are written as stored, comma separated with no trailing comma; for
                // example, the list 4, 7, 9 becomes "4,7,9".
                for (int i = 0; i < surf.Count(); i++)
                {
                    fileWriter.Write(surf[i].ToString());

                    if (i != surf.Count() - 1)
                    {
                        fileWriter.Write(",");
                    }
                }
                fileWriter.Write("]\n");

                // slice_angles, slice_cohs and slice_phis each get exactly one entry per vertex,
                // so all four arrays of a surface have the same length. Their values are constants
                // (-1, 0 and 35), not taken from project data.
                fileWriter.Write(" slice_angles: [");

                for (int i = 0; i < surf.Count(); i++)
                {
                    fileWriter.Write("-1");

                    if (i != surf.Count() - 1)
                    {
                        fileWriter.Write(",");
                    }
                }
                fileWriter.Write("]\n");

                fileWriter.Write(" slice_cohs: [");

                for (int i = 0; i < surf.Count(); i++)
                {
                    fileWriter.Write("0");

                    if (i != surf.Count() - 1)
                    {
                        fileWriter.Write(",");
                    }
                }
                fileWriter.Write("]\n");
                
                fileWriter.Write(" slice_phis: [");

                for (int i = 0; i < surf.Count(); i++)
                {
                    fileWriter.Write("35");

                    if (i != surf.Count() - 1)
                    {
                        fileWriter.Write(",");
                    }
                }
                fileWriter.Write("]\n");

                ++surfInd;
            }

            fileWriter.WriteLine("");
            return true;
        }

        /// <summary>
        /// Writes the grid section only when the project's search method is GRID; for any other
        /// method it writes nothing and returns true. The rectangle comes from AutoGrid with its
        /// corners ordered so that x1 ≤ x2 and y1 ≤ y2, and the resolution is fixed at 20 by 20.
        /// </summary>
        private bool WriteGrids(LORRAVIA.SimpleFileWriter fileWriter, List<int> slope, LORRAVIA.UniqueVertexDictionary verticesDictionary, bool is_right_to_left)
        {
            if(_project.SurfOptions.method == SurfaceOptions.SearchMethod.GRID)
            {
                if(AutoGrid(slope, verticesDictionary, is_right_to_left, out double xa, out double ya, out double xb, out double yb))
                {
                    // AutoGrid returns ya ≥ yb, and for left-to-right slopes it also returns xa ≥
                    // xb, so each pair is swapped as needed to put the smaller value first.
                    if (xa > xb)
                    {
                        var temp1 = xa;
                        xa = xb;
                        xb = temp1;
                    }
                    if (ya > yb)
                    {
                        var temp1 = ya;
                        ya = yb;
                        yb = temp1;
                    }
                    fileWriter.WriteLine("grids:");
                    fileWriter.AddOneIndent();
                    fileWriter.WriteLine(string.Format("1: x1: {0} y1: {1}  x2: {2} y2: {3}  nx: 20 ny: 20 unique_id: abc", xa, ya, xb, yb));
                    fileWriter.RemoveOneIndent();
                    fileWriter.WriteLine("");
                }
                else
                {
                    // Failure is reported only through FailureReason and the false return; no grid
                    // header is written in this case.
                    FailureReason = "Error: Unable to export due to inability to create auto grid.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Derives a grid rectangle from the slope's toe and crest. The slope angle fixes a point
        /// (mx, my). The point 80% of the way from toe to crest is moved a third of the way toward
        /// (mx, my) to give (topx, topy). A square with a side of twice the larger offset between
        /// these two points is then laid out from (topx, topy). Returns FindToeAndCrest's result
        /// and leaves the outputs at 0 when it fails.
        /// </summary>
        private bool AutoGrid(List<int> slope, LORRAVIA.UniqueVertexDictionary verticesDictionary, bool is_right_to_left, out double xa, out double ya, out double xb, out double yb)
        {
            xa = ya = xb = yb = 0;
            bool bFound = FindToeAndCrest(slope, verticesDictionary, is_right_to_left, out double xt, out double yt, out double xc, out double yc);
            if (bFound)
            {

                //Calculate slope angle
                double angle = Math.Atan2(yc - yt, xc - xt);
                angle = LORRAVIA.BCGeometry.ConvertToDegrees(angle);
                if (is_right_to_left == false && angle > 90)
                    angle = 180 - angle;
                // This guard keeps the formulas below from dividing by zero. With a zero angle the
                // corners stay at 0, while the method still returns true from the toe/crest
                // search.
                if (angle != 0)
                {
                    //coordinates of the midpoint
                    double mx;
                    if (is_right_to_left == true)
                        mx = ((90 / (3 * angle)) - 1) * (yc - yt) + xt;
                    else
                        mx = ((1 - (90 / (3 * angle))) * (yc - yt) + xt);

                    // Worked example, left-to-right, with toe (0,0), crest (10,10) and angle 45:
                    // mx = (1 - 90/135) * 10 = 3.33 and my = (90/90 + 1) * 7.5 = 15. The 80% point
                    // is (8,8) and top is (6.44, 10.33). Height = max(4.67, 3.11) = 4.67, so the
                    // corners are (15.78, 19.67) and (6.44, 10.33).
                    double my = ((90 / (2 * angle)) + 1) * ((yc - yt) * 3 / 4) + yt;

                    //Calculate 1/4 slope Location
                    double f_yc = (yc - yt) / 1.25 + yt;
                    double f_xc = (xc - xt) / 1.25 + xt;

                    //calculate coordinates of mid grid location
                    double topy = (my - f_yc) / 3 + f_yc;
                    double topx = (mx - f_xc) / 3 + f_xc;

                    //calculate the height and width of grid
                    double height = Math.Abs(my - topy) > Math.Abs(mx - topx) ? Math.Abs(my - topy) : Math.Abs(mx - topx);
                    double ys = topy + (2 * height);
                    // The square extends 2 * height upward, and along x toward smaller values for
                    // right-to-left slopes or toward larger values otherwise.
                    double xs = is_right_to_left?topx - (2 * height):topx + (2 * height);

                    xa = xs;
                    ya = ys;
                    xb = topx;
                    yb = topy;
                }
            }

            return bFound;
        }

        /// <summary>
        /// Finds the toe and crest of a slope given as 1-based vertex ids into verticesDictionary.
        /// A first pass takes the extreme-x point as the toe (largest x, or smallest for
        /// right-to-left) and the highest point as the crest. Later passes move each of them toward
        /// the other among points within 5% of the height of its original elevation. Returns false
        /// with fewer than two ids, when toe and crest coincide, or when they have equal elevation.
        /// </summary>
        private bool FindToeAndCrest(List<int> slope, LORRAVIA.UniqueVertexDictionary verticesDictionary, bool is_right_to_left,
            out double xt, out double yt, out double xc, out double yc)
        {
            xt = yt = xc = yc = 0;
            double xa, ya, xb, yb, xp, yp;
            xa = ya = xb = yb = 0;
            int i;

            // Each iteration reads pts[i] and pts[i + 1], so running to Count - 1 visits every
            // point, with the inner ones visited twice. With one id or none, ptsCount is at most 0
            // and the method returns false.
            var ptsCount = (long)slope.Count - 1;
            if (ptsCount > 0)
            {
                // Ids are 1-based, so id 1 reads entry 0 of the dictionary.
                var pts = slope.Select(id => verticesDictionary[id - 1]).ToList();
                xb = pts[0].X;
                yb = pts[0].Y;
                xa = xb;
                ya = yb;
                for (i = 0; i < ptsCount; i++)
                {
                    xp = pts[i].X;
                    yp = pts[i].Y;
                    if (is_right_to_left)
                    {
                        if (xp < xb)
                        {
                            yb = yp;
                            xb = xp;
                        }
                    }
                    else
                    {
                        if (xp > xb)
                        {
                            yb = yp;
                            xb = xp;
                        }
                    }
                    // Only a strictly higher y replaces the crest, so among equally high points
                    // the first in list order is kept.
                    if (yp > ya)
                    {
                        ya = yp;
                        xa = xp;
                    }
                    xp = pts[i + 1].X;
                    yp = pts[i + 1].Y;
                    if (is_right_to_left)
                    {
                        if (xp < xb)
                        {
                            yb = yp;
                            xb = xp;
                        }
                    }
                    else
                    {
                        if (xp > xb)
                        {
                            yb = yp;
                            xb = xp;
                        }
                    }
                    if (yp > ya)
                    {
                        ya = yp;
                        xa = xp;
                    }
                }

                // This is the tolerance band: 5% of the crest-to-toe height, for example 0.5 for a
                // crest at y 10 and a toe at y 0.
                var y = 0.05 * (ya - yb);

                xt = xb;
                yt = yb;
                xc = xa;
                yc = ya;

                // Toe refinement: a point replaces the toe when it lies within the band of the
                // original toe elevation yb, is nearer in x to the crest than the current toe, and
                // lies on the toe's side of the crest. Because xt changes during the loop, each
                // candidate is compared with the latest toe.
                for (i = 0; i < ptsCount; i++)
                {
                    xp = pts[i].X;
                    yp = pts[i].Y;
                    if (Math.Abs(xa - xp) < Math.Abs(xa - xt) && Math.Abs(yp - yb) < y)
                    {
                        if (is_right_to_left)
                        {
                            if (xp < xa)
                            {
                                xt = xp;
                                yt = yp;
                            }
                        }
                        else
                        {
                            if (xp > xa)
                            {
                                xt = xp;
                                yt = yp;
                            }
                        }
                    }

                    xp = pts[i + 1].X;
                    yp = pts[i + 1].Y;
                    if (Math.Abs(xa - xp) < Math.Abs(xa - xt) && Math.Abs(yp - yb) < y)
                    {
                        if (is_right_to_left)
                        {
                            if (xp < xa)
                            {
                                xt = xp;
                                yt = yp;
                            }
                        }
                        else
                        {
                            if (xp > xa)
                            {
                                xt = xp;
                                yt = yp;
                            }
                        }
                    }
                }

                // Crest refinement works the same way against the refined toe: a point within the
                // band of ya, nearer in x to the toe than the current crest and on the crest's
                // side of the toe, becomes the crest. Example, left-to-right, with points (0,10),
                // (2,10), (8,0.2), (10,0): the first pass gives toe (10,0) and crest (0,10), the
                // band is 0.5, the toe moves to (8,0.2) and the crest moves to (2,10).
                for (i = 0; i < ptsCount; i++)
                {
                    xp = pts[i].X;
                    yp = pts[i].Y;
                    if (Math.Abs(xp - xt) < Math.Abs(xc - xt) && Math.Abs(yp - ya) < y)
                    {
                        if (is_right_to_left)
                        {
                            if (xp > xt)
                            {
                                xc = xp;
                                yc = yp;
                            }
                        }
                        else
                        {
                            if (xp < xt)
                            {
                                xc = xp;
                                yc = yp;
                            }
                        }
                    }

                    xp = pts[i + 1].X;
                    yp = pts[i + 1].Y;
                    if (Math.Abs(xp - xt) < Math.Abs(xc - xt) && Math.Abs(yp - ya) < y)
                    {
                        if (is_right_to_left)
                        {
                            if(xp > xt)
                            {
                                xc = xp;
                                yc = yp;
                            }
                        }
                        else
                        {
                            if (xp < xt)
                            {
                                xc = xp;
                                yc = yp;
                            }
                        }
                    }
                }

                var ptoe = new Point2D(xt, yt);
                var pcrest = new Point2D(xc, yc);
                if (ptoe == pcrest)
                    return false;
                // A zero vertical separation is rejected as well, because AutoGrid scales all of
                // its offsets by yc - yt.
                y = Math.Abs(yc - yt);
                if (y == 0)
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one search-method block chosen from the surface options, followed by optional
        /// limits and two fixed flags. Manual searching gives a user-defined header and automatic
        /// searching gives a header per method. When neither flag is set, a particle-swarm block is
        /// written whose unimodal flag comes from FindMultipleFailureSurfaces.
        /// </summary>
        private bool WriteSlipSurfaceOptions(LORRAVIA.SimpleFileWriter fileWriter, Tuple<LORRAVIA.GeometryNode, List<System.Windows.Point>> user_def_surface, List<int>user_def_surface_points, LORRAVIA.UniqueVertexDictionary vertexDictionary)
        {
            var options = _project.SurfOptions;
            if (options.IsManualSearching)
            {
                fileWriter.WriteLine("user defined search:");
                fileWriter.AddOneIndent();
            }
            else if (options.IsAutomaticSearching)
            {
                switch (options.method)
                {
                    case SurfaceOptions.SearchMethod.AUTO_REFINE:
                        fileWriter.WriteLine("maxcoverage search:");
                        fileWriter.AddOneIndent();
                        fileWriter.WriteLine("composite: " + ((options.composite_surfaces == true) ? "1" : "0"));
                        break;
                    case SurfaceOptions.SearchMethod.CUCKOO_SEARCH:
                        fileWriter.WriteLine("cuckoo search:");
                        fileWriter.AddOneIndent();
                        break;
                    case SurfaceOptions.SearchMethod.PARTICLE_SWARM_SEARCH:
                        fileWriter.WriteLine("pso search:");
                        fileWriter.AddOneIndent();
                        // The flag is inverted: multi-modal true writes b_unimodal 0, and false
                        // writes 1.
                        fileWriter.WriteLine("b_unimodal: " + ((options.pswrm_is_multi_modal == true) ? "0" : "1"));
                        break;
                    case SurfaceOptions.SearchMethod.GRID:
                        fileWriter.WriteLine("grid search:");
                        fileWriter.AddOneIndent();
                        fileWriter.WriteLine("rinc: " + options.grid_radius_increment.ToString());
                        break;
                    default:
                        break;
                }
            }
            else
            {
                fileWriter.WriteLine("pso search:");
                fileWriter.AddOneIndent();
                fileWriter.WriteLine("b_unimodal: " + ((options.FindMultipleFailureSurfaces == true) ? "0" : "1"));
            }

            // Each limit line is written only when its switch is on, using the option value's
            // default ToString.
            if (options.is_min_elevation)
            {
                fileWriter.WriteLine("elevation: " + options.min_elevation.ToString());
            }

            if (options.is_min_depth)
            {
                fileWriter.WriteLine("depth: " + options.min_depth.ToString());
            }

            if (options.is_min_weight)
            {
                fileWriter.WriteLine("weight: " + options.min_weight.ToString());
            }

            // optimize comes from the surface-altering setting; convex is always written as 1.
            fileWriter.WriteLine("optimize: " + ((options.get_use_surface_altering_for_compute_file() == true) ? "1" : "0"));
            fileWriter.WriteLine("convex: 1");

            // Balances the AddOneIndent of whichever header was written above.
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");
            return true;
        }

        /// <summary>
        /// Writes one row for each material statistics property that has a distribution and a
        /// Slide2 code. The list is walked twice, first to count rows for the num line and then to
        /// write them, so both passes must apply the same filters. Each row holds the zero-based
        /// material index, the property code, the distribution enum plus 1, then standard
        /// deviation, relative minimum, relative maximum and mean, formatted with the invariant
        /// culture.
        /// </summary>
        private bool WriteStatsMaterials(LORRAVIA.SimpleFileWriter fileWriter)
        {
            fileWriter.WriteLine("material random vars:");
            fileWriter.AddOneIndent();

            //Count the number of stats that are not defaults and allocate the space
            var cnt = 0;
            foreach (var mat in _lstMaterialsToExport)
            {
                //add all props and then assign
                var lstStats = LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(mat, _project);
                // Materials with DefineByCOV set also contribute their ShearStrengthFactor as a
                // statistics property, in both passes.
                if (mat.DefineByCOV)
                    lstStats.Add(mat.ShearStrengthFactor);
                foreach (var p in lstStats)
                {
                    if (p.dist != LORRAVIA.StatsDistribution.StatsDistributionType.NONE)
                    {
                        var prop_type = Slide3ToSlide2EnumStringConverter(mat.StrengthType, p.prop_name);
                        if (prop_type != -1)
                            ++cnt;
                    }
                }
            }

            //Now write out all the data pertaining to stats properties
            fileWriter.WriteLine("num: " + cnt);
            fileWriter.AddOneIndent();

            int i = 0;
            foreach (var mat in _lstMaterialsToExport)
            {
                var lstStats = LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(mat, _project);
                if (mat.DefineByCOV)
                    lstStats.Add(mat.ShearStrengthFactor);
                foreach (var p in lstStats)
                {
                    if (p.dist != LORRAVIA.StatsDistribution.StatsDistributionType.NONE)
                    {
                        var prop_type = Slide3ToSlide2EnumStringConverter(mat.StrengthType, p.prop_name);
                        // Properties with no Slide2 code are neither counted above nor
                        // written, so num matches the number of rows.
                        if (prop_type != -1)
                        {
                            fileWriter.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, {4}, {5}, {6}", i, prop_type, (int)p.dist + 1, p.stdv, p.relative_min, p.relative_max, p.mean));
                        }
                    }
                }
                // i advances once per material even when that material wrote no rows, so it always
                // equals the material's position in _lstMaterialsToExport.
                ++i;
            }

            // The two removals undo the indent after the header and the one after num.
            fileWriter.RemoveOneIndent(); fileWriter.RemoveOneIndent(); fileWriter.WriteLine("");
            return true;
        }

        /// <summary>
        /// Same two-pass layout as WriteStatsMaterials, applied to the bolt library. Codes come
        /// from Slide3ToSlide2BoltEnumStringConverter, and the row index is the bolt's position in
        /// BoltPropsLibrary.
        /// </summary>
        private bool WriteStatsBolts(LORRAVIA.SimpleFileWriter fileWriter)
        {
            fileWriter.WriteLine("support random vars:");
            fileWriter.AddOneIndent();

            //Count the number of stats that are not defaults and allocate the space
            var cnt = 0;
            // Cast throws InvalidCastException if any library entry is not a SlideBoltData. The
            // list is built once, so both passes walk the same sequence.
            var boltsProps = new List<SlideBoltData>(_project.BoltPropsLibrary.Cast<SlideBoltData>());
            foreach (var bolt in boltsProps)
            {
                //add all props and then assign
                var lstStats = LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(bolt, _project);
                foreach (var p in lstStats)
                {
                    if (p.dist != LORRAVIA.StatsDistribution.StatsDistributionType.NONE)
                    {
                        var prop_type = Slide3ToSlide2BoltEnumStringConverter(bolt.BoltType, p.prop_name);
                        if (prop_type != -1)
                            ++cnt;
                    }
                }
            }

            //Now write out all the data pertaining to stats properties
            fileWriter.WriteLine("num: " + cnt);
            fileWriter.AddOneIndent();

            int i = 0;
            foreach (var bolt in boltsProps)
            {
                var lstStats = LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(bolt, _project);
                foreach (var p in lstStats)
                {
                    if (p.dist != LORRAVIA.StatsDistribution.StatsDistributionType.NONE)
                    {
                        var prop_type = Slide3ToSlide2BoltEnumStringConverter(bolt.BoltType, p.prop_name);
                        if (prop_type != -1)
                            fileWriter.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, {4}, {5}, {6}", i, prop_type, (int)p.dist + 1, p.stdv, p.relative_min, p.relative_max, p.mean));
                    }
                }
                ++i;
            }

            fileWriter.RemoveOneIndent(); fileWriter.RemoveOneIndent(); fileWriter.WriteLine("");
            return true;
        }

        /// <summary>
        /// Always writes exactly two rows, horizontal coefficient then vertical, followed by a
        /// constant row. A coefficient missing from the property list falls back to a new
        /// StatsDistribution. The distribution column is 2 when the type is NONE and the enum plus
        /// 1 otherwise, and is_on is 1 only when a matching property has isInUse set.
        /// </summary>
        private bool WriteStatsSeismic(LORRAVIA.SimpleFileWriter fileWriter)
        {
            fileWriter.WriteLine("seismic random var:");
            fileWriter.AddOneIndent();
            var lstStats = LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(_project.SeismicLoad, _project);
            // If several properties share the name, the first one supplies the values, while is_on
            // checks whether any of them is in use.
            var horz = lstStats.Any(p => p.prop_name == "HorzCoefficient") == true ? lstStats.First(p => p.prop_name == "HorzCoefficient") : new LORRAVIA.StatsDistribution();
            var vert = lstStats.Any(p => p.prop_name == "VertCoefficient") == true ? lstStats.First(p => p.prop_name == "VertCoefficient") : new LORRAVIA.StatsDistribution();

            fileWriter.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, is_on: {4}", horz.dist == LORRAVIA.StatsDistribution.StatsDistributionType.NONE ? 2 : (int)horz.dist + 1, horz.stdv, horz.relative_min, horz.relative_max, lstStats.Any(p => p.prop_name == "HorzCoefficient" && p.isInUse) == true ? 1 : 0));
            fileWriter.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, is_on: {4}", vert.dist == LORRAVIA.StatsDistribution.StatsDistributionType.NONE ? 2 : (int)vert.dist + 1, vert.stdv, vert.relative_min, vert.relative_max, lstStats.Any(p => p.prop_name == "VertCoefficient" && p.isInUse) == true ? 1 : 0));
            fileWriter.WriteLine("0, 0.5"); //correlation matrix
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");
            return true;
        }

        /// <summary>
        /// Writes only an empty interface header followed by a blank line.
        /// </summary>
        private bool WriteInterface(LORRAVIA.SimpleFileWriter fileWriter)
        {
            fileWriter.WriteLine("interface: ");
            fileWriter.WriteLine("");
            return true;
        }

        /// <summary>
        /// Writes one generalized Hoek-Brown row per exported material, numbered from 1 in list
        /// order. Each row has the standard GSI, mi and D values and 0/1 flags for GSI definition
        /// and for block-model data use.
        /// </summary>
        private bool WriteGSIParameters(LORRAVIA.SimpleFileWriter fileWriter)
        {
            fileWriter.WriteLine("material gen. hoek-brown:");
            fileWriter.AddOneIndent();

            var i = 1;
            foreach (var mat in _lstMaterialsToExport)
            {
                // Each exported material needs a GeneralizedHoekBrownStrength at index 6 of
                // Strengths; any other type there leaves gsi null, and the row below cannot be
                // built.
                var gsi = mat.Strengths[6] as GeneralizedHoekBrownStrength;
                fileWriter.WriteLine("num: " + i + "  gsi: " + gsi.GsiParameters.GetStandardGSI() + "  mi: " + gsi.GsiParameters.GetStandardMi() + "  disturbance: " + gsi.GsiParameters.GetStandardD()+
                                       "  use_gsi_mi_d: " + ((gsi.defineType == GeneralizedHoekBrownStrength.GHBType.GSI) ? "1" : "0") + 
                                       "  use_block_gsi: " + (gsi.GsiParameters.GSI.metaData.UseBlockData() ? "1" : "0")+
                                       "  use_block_mi: " + (gsi.GsiParameters.IntactRockConstantMI.metaData.UseBlockData() ? "1" : "0")+
                                       "  use_block_d: " + (gsi.GsiParameters.DisturbanceFactorD.metaData.UseBlockData() ? "1" : "0"));
                ++i;
            }

            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");
            return true;
        }

        /// <summary>
        /// Always writes the block-model header, but writes the details only when the active
        /// block-model strength function exists and contains blocks. The details cover size and
        /// extent, a map from block-model materials to exported-material indices, the min, max and
        /// mean of each data type in Slide2 units, and the coordinate offset.
        /// </summary>
        private bool Write3DBlockModelInfo(LORRAVIA.SimpleFileWriter fileWriter)
        {
            fileWriter.WriteLine("block model 3d:");
            fileWriter.AddOneIndent();

            var bmfd = _project.GetActiveBlockModelStrengthFunction();
            if (bmfd != null && bmfd.ContainsBlocks)
            {
                fileWriter.WriteLine($"name: {ReplaceSpacesWithUnderscores(bmfd.Name)}");
                fileWriter.WriteLine($"id: {bmfd.UUID}");
                // The file path comes from the first library material with BLOCK_MODEL strength
                // type, so such a material holding a BlockModelStrength must exist whenever blocks
                // are present.
                fileWriter.WriteLine($"filepath: {(_project.MaterialsLibrary.OfType<MaterialData>().Where(m => m.StrengthType == MaterialStrengthType.BLOCK_MODEL).FirstOrDefault()?.Strength as BlockModelStrength).block_model_file_string}");
                fileWriter.WriteLine($"total_num_blocks: {bmfd.NumBlocks}");
                fileWriter.WriteLine($"rotation: {bmfd.Rotation}");
                fileWriter.WriteLine($"definition_type: {(int)bmfd.DefineType}");
                fileWriter.WriteLine($"block_size_x: {bmfd.BlockSizeX}  block_size_y: {bmfd.BlockSizeY}  block_size_z: {bmfd.BlockSizeZ}");
                fileWriter.WriteLine($"num_blocks_i: {bmfd.NumBlocksX}  num_blocks_j: {bmfd.NumBlocksY}  num_blocks_k: {bmfd.NumBlocksZ}");
                fileWriter.WriteLine($"min_centroid_x: {bmfd.MinCentroid.X}  min_centroid_y: {bmfd.MinCentroid.Y}  min_centroid_z: {bmfd.MinCentroid.Z}");
                fileWriter.WriteLine($"max_centroid_x: {bmfd.MaxCentroid.X}  max_centroid_y: {bmfd.MaxCentroid.Y}  max_centroid_z: {bmfd.MaxCentroid.Z}");
                fileWriter.WriteLine($"min_corner_x: {bmfd.MinCorner.X}  min_corner_y: {bmfd.MinCorner.Y}  min_corner_z: {bmfd.MinCorner.Z}");
                fileWriter.WriteLine($"max_corner_x: {bmfd.MaxCorner.X}  max_corner_y: {bmfd.MaxCorner.Y}  max_corner_z: {bmfd.MaxCorner.Z}");
                fileWriter.WriteLine($"num_materials: {bmfd.NumMaterials}");

                fileWriter.AddOneIndent();
                var i = 1;
                // Each block-model material ID is mapped to its zero-based position in
                // _lstMaterialsToExport, and an ID not found there leaves matIndex equal to the
                // list's count. Example: IDs found at positions 2 and 0 give bm_material_1: 2 and
                // bm_material_2: 0.
                foreach (var mat in bmfd.MaterialList)
                {
                    var matIndex = 0;
                    for (; matIndex < _lstMaterialsToExport.Count; matIndex++)
                    {
                        if (mat == _lstMaterialsToExport[matIndex].ID)
                            break;
                    }

                    fileWriter.WriteLine($"bm_material_{i}: {matIndex}");
                    ++i;
                }

                fileWriter.RemoveOneIndent();

                //Extract extra params
                var num_extra_params = bmfd.BlockModelNew.GetAllDataTypes().Count(d => d is BlockModel.StatsHavingBlockModelDataTypeTest);
                fileWriter.WriteLine($"extra_params: {num_extra_params}");

                fileWriter.AddOneIndent();
                i = 1;
                var names = new NamesToUnitType();
                foreach (var dataName in bmfd.BlockModelNew.GetAllDataTypes())
                {
                    if (dataName is StatsHavingBlockModelDataTypeTest tt)
                    {
                        var param_name = ReplaceSpacesWithUnderscores(dataName.DataName.Name);
                        // min, max and mean are converted from the project's units to Slide2
                        // units, using the unit type mapped from the data name; extra_param
                        // numbering starts at 1.
                        fileWriter.WriteLine($"min: {LORRAVIA.Units.SpecialConversions(tt.min(), _project.Units, GetSlide2Units(), names.GetUnitTypeByDataTypeName(dataName.DataName), 3)}  max: {LORRAVIA.Units.SpecialConversions(tt.max(), _project.Units, GetSlide2Units(), names.GetUnitTypeByDataTypeName(dataName.DataName), 3)}  mean: {LORRAVIA.Units.SpecialConversions(tt.mean(), _project.Units, GetSlide2Units(), names.GetUnitTypeByDataTypeName(dataName.DataName), 3)}  extra_param_{i}: {param_name}");
                        ++i;
                    }
                }

                fileWriter.RemoveOneIndent();

                // A coordinate system without an origin offset exports an offset of 0, 0, 0.
                var coordOffset = new Tuple<double, double, double>(0, 0, 0);
                if (bmfd.BlockModelNew.Coordinates is BlockModelCoordinateSystemWithOffset withOffset)
                {
                    coordOffset = new Tuple<double, double, double>(withOffset.OriginOffset.Item1, withOffset.OriginOffset.Item2, withOffset.OriginOffset.Item3);
                }
                fileWriter.WriteLine($"offset_x: {coordOffset.Item1}  offset_y: {coordOffset.Item2}  offset_z: {coordOffset.Item3}");

            }


            // Removes the indent added after the header, whether or not the details were written.
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");
            return true;
        }
    }
}
