// Stand-in for ShapeLib (outside library not served by any registry): the shapefile calls of
// MapTools that the suite makes, with the reading handed on to the served
// NetTopologySuite.IO.Esri.Shapefile. A handle is an open file whose shapes are read at SHPOpen;
// an object handle is unmanaged memory laid out as SHPObject, freed by SHPDestroyObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri.Shp;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;

namespace MapTools
{
    public partial class ShapeLib
    {
        /// <summary>
        /// An open shapefile: its header values and each shape's vertices as x, y, z, m arrays.
        /// </summary>
        private sealed class OpenShapefile
        {
            public ShapeType Type;
            public double[] MinBound = new double[4];
            public double[] MaxBound = new double[4];
            public readonly List<double[][]> Shapes = new List<double[][]>();
        }

        /// <summary>
        /// Opens the .shp file and reads its header and all its shapes. Returns IntPtr.Zero when the
        /// file can't be opened or read. Only reading is offered; the access string is not checked.
        /// </summary>
        public static IntPtr SHPOpen(string szShapeFile, string szAccess)
        {
            try
            {
                string path = Path.ChangeExtension(szShapeFile, ".shp");
                if (!File.Exists(path))
                {
                    return IntPtr.Zero;
                }

                var file = new OpenShapefile();
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The 100-byte header: the shape type at byte 32, then the bounds as little-endian
                    // doubles Xmin, Ymin, Xmax, Ymax, Zmin, Zmax, Mmin, Mmax from byte 36.
                    var header = new byte[100];
                    if (stream.Read(header, 0, 100) != 100)
                    {
                        return IntPtr.Zero;
                    }
                    file.Type = (ShapeType)BitConverter.ToInt32(header, 32);
                    file.MinBound[0] = BitConverter.ToDouble(header, 36);
                    file.MinBound[1] = BitConverter.ToDouble(header, 44);
                    file.MaxBound[0] = BitConverter.ToDouble(header, 52);
                    file.MaxBound[1] = BitConverter.ToDouble(header, 60);
                    file.MinBound[2] = BitConverter.ToDouble(header, 68);
                    file.MaxBound[2] = BitConverter.ToDouble(header, 76);
                    file.MinBound[3] = BitConverter.ToDouble(header, 84);
                    file.MaxBound[3] = BitConverter.ToDouble(header, 92);

                    stream.Position = 0;
                    var options = new ShapefileReaderOptions { GeometryBuilderMode = GeometryBuilderMode.IgnoreInvalidShapes };
                    using (var reader = Shp.OpenRead(stream, options))
                    {
                        while (reader.Read())
                        {
                            file.Shapes.Add(Vertices(reader.Geometry));
                        }
                    }
                }

                return GCHandle.ToIntPtr(GCHandle.Alloc(file));
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Gives the number of shapes, the shape type and the header bounds (x, y, z, m) of an open
        /// file. A zero handle leaves the values as they are.
        /// </summary>
        public static void SHPGetInfo(IntPtr hSHP, ref int pnEntities, ref ShapeType pshpType, double[] adfMinBound, double[] adfMaxBound)
        {
            if (hSHP == IntPtr.Zero)
            {
                return;
            }

            var file = (OpenShapefile)GCHandle.FromIntPtr(hSHP).Target;
            pnEntities = file.Shapes.Count;
            pshpType = file.Type;
            Array.Copy(file.MinBound, adfMinBound, Math.Min(4, adfMinBound.Length));
            Array.Copy(file.MaxBound, adfMaxBound, Math.Min(4, adfMaxBound.Length));
        }

        /// <summary>
        /// Returns shape iShape as unmanaged memory laid out as SHPObject, with its four coordinate
        /// arrays; IntPtr.Zero when the index is out of range. Free it with SHPDestroyObject.
        /// </summary>
        public static IntPtr SHPReadObject(IntPtr hSHP, int iShape)
        {
            if (hSHP == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            var file = (OpenShapefile)GCHandle.FromIntPtr(hSHP).Target;
            if (iShape < 0 || iShape >= file.Shapes.Count)
            {
                return IntPtr.Zero;
            }

            double[][] xyzm = file.Shapes[iShape];
            var obj = new SHPObject { nVertices = xyzm[0].Length };
            obj.padfX = Copy(xyzm[0]);
            obj.padfY = Copy(xyzm[1]);
            obj.padfZ = Copy(xyzm[2]);
            obj.padfM = Copy(xyzm[3]);

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SHPObject)));
            Marshal.StructureToPtr(obj, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Frees an object returned by SHPReadObject and its coordinate arrays.
        /// </summary>
        public static void SHPDestroyObject(IntPtr psObject)
        {
            if (psObject == IntPtr.Zero)
            {
                return;
            }

            var obj = new SHPObject();
            Marshal.PtrToStructure(psObject, obj);
            Marshal.FreeHGlobal(obj.padfX);
            Marshal.FreeHGlobal(obj.padfY);
            Marshal.FreeHGlobal(obj.padfZ);
            Marshal.FreeHGlobal(obj.padfM);
            Marshal.FreeHGlobal(psObject);
        }

        /// <summary>
        /// Closes a file opened by SHPOpen.
        /// </summary>
        public static void SHPClose(IntPtr hSHP)
        {
            if (hSHP != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(hSHP).Free();
            }
        }

        /// <summary>
        /// All vertices of a shape in file order (the parts one after another, rings with their
        /// closing vertex), as x, y, z, m arrays; a missing z or m reads as 0.
        /// </summary>
        private static double[][] Vertices(Geometry geometry)
        {
            var x = new List<double>();
            var y = new List<double>();
            var z = new List<double>();
            var m = new List<double>();
            AddVertices(geometry, x, y, z, m);
            return new[] { x.ToArray(), y.ToArray(), z.ToArray(), m.ToArray() };
        }

        private static void AddVertices(Geometry geometry, List<double> x, List<double> y, List<double> z, List<double> m)
        {
            if (geometry == null || geometry.IsEmpty)
            {
                return;
            }

            switch (geometry)
            {
                case Point point:
                    AddSequence(point.CoordinateSequence, x, y, z, m);
                    break;
                case LineString line:
                    AddSequence(line.CoordinateSequence, x, y, z, m);
                    break;
                case Polygon polygon:
                    AddSequence(polygon.Shell.CoordinateSequence, x, y, z, m);
                    foreach (var hole in polygon.Holes)
                    {
                        AddSequence(hole.CoordinateSequence, x, y, z, m);
                    }
                    break;
                default:
                    for (int i = 0; i < geometry.NumGeometries; i++)
                    {
                        AddVertices(geometry.GetGeometryN(i), x, y, z, m);
                    }
                    break;
            }
        }

        private static void AddSequence(CoordinateSequence sequence, List<double> x, List<double> y, List<double> z, List<double> m)
        {
            for (int i = 0; i < sequence.Count; i++)
            {
                x.Add(sequence.GetX(i));
                y.Add(sequence.GetY(i));
                z.Add(OrZero(sequence.GetZ(i)));
                m.Add(OrZero(sequence.GetM(i)));
            }
        }

        private static double OrZero(double value) => double.IsNaN(value) ? 0.0 : value;

        private static IntPtr Copy(double[] values)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Math.Max(1, values.Length) * sizeof(double));
            Marshal.Copy(values, 0, ptr, values.Length);
            return ptr;
        }
    }
}
