// Stand-in for devDept.Eyeshot.Translators.WriteFile (outside library not served by any registry): the writer of the vendor's own
// binary file format. That format is not written: the entities go into a binary layout of this stand-in's own, which the ReadFile
// stand-in reads back. Each entity is its kind, its attributes (material and layer names, colour, line weight, visibility) and its
// geometry: points, lines, linear paths and point clouds by their points; circles, arcs, ellipses and elliptical arcs by plane,
// radii and range; NURBS curves by degree, knots and control points; composite curves and regions by the curves they are made of
// (a region with its plane); meshes by nature, vertices and triangles. An entity of any other kind is left out and counted in Log.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Serialization;

namespace devDept.Eyeshot.Translators
{

    public class WriteFile : WriteFileAsync
    {
        /// <summary>The first string of a file in this stand-in's layout.</summary>
        internal const string Signature = "devDept stand-in entity file 1";

        private readonly Entity[] _entities;

        public WriteFile(WriteFileParams parameters, string fileName, FileSerializer serializer = null)
            : base(fileName)
        {
            _entities = parameters.Entities;
        }

        public override void DoWork()
        {
            List<Entity> kept = _entities.Where(IsWritable).ToList();
            using (var writer = new BinaryWriter(File.Create(FileName)))
            {
                writer.Write(Signature);
                writer.Write(kept.Count);
                foreach (Entity entity in kept)
                    WriteEntity(writer, entity);
            }
            int left = _entities.Length - kept.Count;
            Log = "Wrote " + kept.Count + " entities to " + FileName + (left > 0 ? "; " + left + " of a kind this stand-in has no layout for were left out." : ".");
        }

        private static bool IsWritable(Entity entity)
        {
            switch (entity)
            {
                case CompositeCurve composite:
                    return composite.CurveList.All(c => IsWritable(c as Entity));
                case Region region:
                    return region.ContourList.All(c => IsWritable(c as Entity));
                case Curve _:
                case Line _:
                case LinearPath _:
                case Mesh _:
                case PointCloud _:
                case Point _:
                    return true;
                default:
                    return false;
            }
        }

        private static void WriteEntity(BinaryWriter writer, Entity entity)
        {
            // The more derived kinds come first: an arc is a circle, a circle and an ellipse are curves.
            switch (entity)
            {
                case EllipticalArc arc:
                    WriteHead(writer, "EllipticalArc", entity);
                    WritePlane(writer, arc.Plane);
                    writer.Write(arc.RadiusX);
                    writer.Write(arc.RadiusY);
                    writer.Write(arc.Domain.t0);
                    writer.Write(arc.Domain.t1);
                    break;
                case Ellipse ellipse:
                    WriteHead(writer, "Ellipse", entity);
                    WritePlane(writer, ellipse.Plane);
                    writer.Write(ellipse.RadiusX);
                    writer.Write(ellipse.RadiusY);
                    break;
                case Arc arc:
                    WriteHead(writer, "Arc", entity);
                    WritePlane(writer, arc.Plane);
                    writer.Write(arc.Radius);
                    writer.Write(arc.Domain.t0);
                    writer.Write(arc.Domain.t1);
                    break;
                case Circle circle:
                    WriteHead(writer, "Circle", entity);
                    WritePlane(writer, circle.Plane);
                    writer.Write(circle.Radius);
                    break;
                case Curve curve:
                    WriteHead(writer, "Curve", entity);
                    writer.Write(curve.Degree);
                    writer.Write(curve.KnotVector.Length);
                    foreach (double knot in curve.KnotVector)
                        writer.Write(knot);
                    writer.Write(curve.ControlPoints.Length);
                    foreach (Point4D p in curve.ControlPoints)
                    {
                        WritePoint(writer, p);
                        writer.Write(p.W);
                    }
                    break;
                case Line line:
                    WriteHead(writer, "Line", entity);
                    WritePoint(writer, line.StartPoint);
                    WritePoint(writer, line.EndPoint);
                    break;
                case CompositeCurve composite:
                    WriteHead(writer, "CompositeCurve", entity);
                    writer.Write(composite.CurveList.Count);
                    foreach (ICurve piece in composite.CurveList)
                        WriteEntity(writer, (Entity)piece);
                    break;
                case Region region:
                    WriteHead(writer, "Region", entity);
                    WritePlane(writer, region.Plane);
                    writer.Write(region.ContourList.Count);
                    foreach (ICurve contour in region.ContourList)
                        WriteEntity(writer, (Entity)contour);
                    break;
                case Mesh mesh:
                    WriteHead(writer, "Mesh", entity);
                    writer.Write((int)mesh.MeshNature);
                    WritePoints(writer, mesh.Vertices);
                    writer.Write(mesh.Triangles.Length);
                    foreach (IndexTriangle t in mesh.Triangles)
                    {
                        writer.Write(t.V1);
                        writer.Write(t.V2);
                        writer.Write(t.V3);
                    }
                    break;
                default:
                    // Linear paths, point clouds and points are their points.
                    WriteHead(writer, entity is LinearPath ? "LinearPath" : entity is PointCloud ? "PointCloud" : "Point", entity);
                    WritePoints(writer, entity.Vertices);
                    break;
            }
        }

        private static void WriteHead(BinaryWriter writer, string kind, Entity entity)
        {
            writer.Write(kind);
            WriteText(writer, entity.MaterialName);
            WriteText(writer, entity.LayerName);
            writer.Write(entity.Color.ToArgb());
            writer.Write((int)entity.ColorMethod);
            writer.Write(entity.LineWeight);
            writer.Write((int)entity.LineWeightMethod);
            writer.Write(entity.Visible);
        }

        private static void WriteText(BinaryWriter writer, string text)
        {
            writer.Write(text != null);
            if (text != null)
                writer.Write(text);
        }

        private static void WritePoint(BinaryWriter writer, Point3D p)
        {
            writer.Write(p.X);
            writer.Write(p.Y);
            writer.Write(p.Z);
        }

        private static void WritePoints(BinaryWriter writer, Point3D[] points)
        {
            writer.Write(points.Length);
            foreach (Point3D p in points)
                WritePoint(writer, p);
        }

        private static void WritePlane(BinaryWriter writer, Plane plane)
        {
            WritePoint(writer, plane.Origin);
            WritePoint(writer, new Point3D(plane.AxisX.X, plane.AxisX.Y, plane.AxisX.Z));
            WritePoint(writer, new Point3D(plane.AxisY.X, plane.AxisY.Y, plane.AxisY.Z));
        }
    }
}
