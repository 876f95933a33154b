using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Reads elevation grids in the ESRI ASCII grid format (.asc: a header of ncols, nrows,
    /// xllcorner/xllcenter, yllcorner/yllcenter, cellsize and an optional NODATA_value, then the
    /// rows from north to south) and gridded XYZ files (one "x y z" line per grid node).
    /// </summary>
    public static class ESRI_ASC_XYZ_Reader
    {
        private static readonly char[] Separators = { ' ', '\t', ',', ';' };

        /// <summary>
        /// A regular grid of elevations: node (i, j) lies at (X0 + i * DX, Y0 + j * DY) with
        /// row j = 0 at the south; a NaN elevation is a missing node.
        /// </summary>
        private class Grid
        {
            public int Columns;
            public int Rows;
            public double X0;
            public double Y0;
            public double DX;
            public double DY;
            public double[,] Z;

            public Point3D NodeAt(int i, int j) => new Point3D(X0 + i * DX, Y0 + j * DY, Z[i, j]);
        }

        /// <summary>
        /// Reads an ESRI ASCII grid or a gridded XYZ file into a triangulated surface: two
        /// triangles for each cell whose four corners have values, one for a cell missing one
        /// corner. Returns the mesh and the grid spacing. Throws when the file is no such grid.
        /// </summary>
        public static Tuple<Mesh, double> parseASC(string filePath)
        {
            var grid = ReadGrid(filePath);
            var pts = new List<Point3D>();
            var index = new int[grid.Columns, grid.Rows];
            for (int j = 0; j < grid.Rows; j++)
            {
                for (int i = 0; i < grid.Columns; i++)
                {
                    if (double.IsNaN(grid.Z[i, j]))
                    {
                        index[i, j] = -1;
                        continue;
                    }
                    index[i, j] = pts.Count;
                    pts.Add(grid.NodeAt(i, j));
                }
            }

            var tris = new List<IndexTriangle>();
            for (int j = 0; j + 1 < grid.Rows; j++)
            {
                for (int i = 0; i + 1 < grid.Columns; i++)
                {
                    int a = index[i, j], b = index[i + 1, j], c = index[i + 1, j + 1], d = index[i, j + 1];
                    // Counter-clockwise seen from above, so the normals point up.
                    if (a >= 0 && b >= 0 && c >= 0 && d >= 0)
                    {
                        tris.Add(new IndexTriangle(a, b, c));
                        tris.Add(new IndexTriangle(a, c, d));
                    }
                    else if (a >= 0 && b >= 0 && c >= 0)
                        tris.Add(new IndexTriangle(a, b, c));
                    else if (a >= 0 && c >= 0 && d >= 0)
                        tris.Add(new IndexTriangle(a, c, d));
                    else if (a >= 0 && b >= 0 && d >= 0)
                        tris.Add(new IndexTriangle(a, b, d));
                    else if (b >= 0 && c >= 0 && d >= 0)
                        tris.Add(new IndexTriangle(b, c, d));
                }
            }

            if (tris.Count == 0)
                throw new InvalidDataException("The grid has no cell with elevations: " + filePath);

            var mesh = new Mesh(pts, tris);
            return Tuple.Create(mesh, Math.Abs(grid.DX));
        }

        /// <summary>
        /// Reads an ESRI ASCII grid or a gridded XYZ file as one point entity per grid node that
        /// has an elevation.
        /// </summary>
        public static Point[] GetASC_PointCloud(string filePath)
        {
            var grid = ReadGrid(filePath);
            var points = new List<Point>();
            for (int j = 0; j < grid.Rows; j++)
                for (int i = 0; i < grid.Columns; i++)
                    if (!double.IsNaN(grid.Z[i, j]))
                        points.Add(new Point(grid.NodeAt(i, j)));
            return points.ToArray();
        }

        private static Grid ReadGrid(string filePath)
        {
            var lines = File.ReadAllLines(filePath).Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
            if (lines.Count == 0)
                throw new InvalidDataException("The file is empty: " + filePath);
            var first = Split(lines[0]);
            double dummy;
            if (first.Length >= 2 && !TryParse(first[0], out dummy))
                return ReadEsriGrid(lines, filePath);
            return ReadXyzGrid(lines, filePath);
        }

        /// <summary>Reads the header keywords and the rows of an ESRI ASCII grid.</summary>
        private static Grid ReadEsriGrid(List<string> lines, string filePath)
        {
            var header = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            int line = 0;
            for (; line < lines.Count; line++)
            {
                var parts = Split(lines[line]);
                double value;
                if (parts.Length != 2 || TryParse(parts[0], out value))
                    break;
                if (!TryParse(parts[1], out value))
                    throw new InvalidDataException("Bad header line '" + lines[line] + "' in " + filePath);
                header[parts[0]] = value;
            }

            if (!header.ContainsKey("ncols") || !header.ContainsKey("nrows") || !header.ContainsKey("cellsize"))
                throw new InvalidDataException("The ESRI grid header needs ncols, nrows and cellsize: " + filePath);

            var grid = new Grid
            {
                Columns = (int)header["ncols"],
                Rows = (int)header["nrows"],
                DX = header["cellsize"],
                DY = header["cellsize"]
            };
            // A corner origin is the outer corner of the lower-left cell; the node is its centre.
            if (header.ContainsKey("xllcenter"))
                grid.X0 = header["xllcenter"];
            else if (header.ContainsKey("xllcorner"))
                grid.X0 = header["xllcorner"] + grid.DX / 2;
            if (header.ContainsKey("yllcenter"))
                grid.Y0 = header["yllcenter"];
            else if (header.ContainsKey("yllcorner"))
                grid.Y0 = header["yllcorner"] + grid.DY / 2;
            double noData;
            bool hasNoData = header.TryGetValue("nodata_value", out noData);

            var values = new List<double>(grid.Columns * grid.Rows);
            for (; line < lines.Count; line++)
            {
                foreach (var s in Split(lines[line]))
                {
                    double v;
                    if (!TryParse(s, out v))
                        throw new InvalidDataException("Bad value '" + s + "' in " + filePath);
                    values.Add(v);
                }
            }
            if (values.Count < grid.Columns * grid.Rows)
                throw new InvalidDataException("The ESRI grid has fewer values than ncols * nrows: " + filePath);

            grid.Z = new double[grid.Columns, grid.Rows];
            for (int r = 0; r < grid.Rows; r++)
            {
                // The first row in the file is the northernmost.
                int j = grid.Rows - 1 - r;
                for (int i = 0; i < grid.Columns; i++)
                {
                    double v = values[r * grid.Columns + i];
                    grid.Z[i, j] = hasNoData && v == noData ? double.NaN : v;
                }
            }
            return grid;
        }

        /// <summary>
        /// Reads "x y z" lines whose x and y values lie on a regular grid; nodes without a line
        /// are missing.
        /// </summary>
        private static Grid ReadXyzGrid(List<string> lines, string filePath)
        {
            var pts = new List<Point3D>(lines.Count);
            foreach (var l in lines)
            {
                var parts = Split(l);
                double x, y, z;
                if (parts.Length < 3 || !TryParse(parts[0], out x) || !TryParse(parts[1], out y) || !TryParse(parts[2], out z))
                    throw new InvalidDataException("Bad XYZ line '" + l + "' in " + filePath);
                pts.Add(new Point3D(x, y, z));
            }

            var xs = pts.Select(p => p.X).Distinct().OrderBy(v => v).ToList();
            var ys = pts.Select(p => p.Y).Distinct().OrderBy(v => v).ToList();
            var grid = new Grid
            {
                Columns = xs.Count,
                Rows = ys.Count,
                X0 = xs[0],
                Y0 = ys[0],
                DX = xs.Count > 1 ? xs[1] - xs[0] : 1,
                DY = ys.Count > 1 ? ys[1] - ys[0] : 1
            };
            grid.Z = new double[grid.Columns, grid.Rows];
            for (int i = 0; i < grid.Columns; i++)
                for (int j = 0; j < grid.Rows; j++)
                    grid.Z[i, j] = double.NaN;

            var xIndex = xs.Select((v, i) => new { v, i }).ToDictionary(a => a.v, a => a.i);
            var yIndex = ys.Select((v, i) => new { v, i }).ToDictionary(a => a.v, a => a.i);
            foreach (var p in pts)
            {
                int i = xIndex[p.X], j = yIndex[p.Y];
                // Unequal spacing means the points are scattered, not a grid.
                if (Math.Abs(xs[0] + i * grid.DX - p.X) > 1e-6 * Math.Max(1, Math.Abs(p.X)) ||
                    Math.Abs(ys[0] + j * grid.DY - p.Y) > 1e-6 * Math.Max(1, Math.Abs(p.Y)))
                    throw new InvalidDataException("The XYZ points are not on a regular grid: " + filePath);
                grid.Z[i, j] = p.Z;
            }
            return grid;
        }

        private static string[] Split(string line) => line.Split(Separators, StringSplitOptions.RemoveEmptyEntries);

        private static bool TryParse(string s, out double value) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
