// Stand-in for devDept.Eyeshot.Translators.ReadFile (outside library not served by any registry): the reader of the vendor's own
// binary file format. That format is not read: the reader reads the stand-in layout that the WriteFile stand-in writes (see there)
// and gives back the entities it holds, each of its kind with its attributes and geometry. A file of any other layout gives no
// entities and says so in Log.
using System.Collections.Generic;
using Color = System.Drawing.Color;
using System.IO;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Serialization;

namespace devDept.Eyeshot.Translators
{

    public class ReadFile : ReadFileAsync
    {
        public ReadFile(string fileName)
            : this(fileName, false, contentType.GeometryAndTessellation)
        {
        }

        /// <summary>
        /// In this stub, checkVersion and content are ignored, so every file is read the same way;
        /// in Eyeshot, checkVersion checks the file's version and content chooses which of geometry
        /// and tessellation is loaded.
        /// </summary>
        public ReadFile(string fileName, bool checkVersion, contentType content)
            : base(fileName)
        {
            FileSerializer = new FileSerializer();
        }

        public FileSerializer FileSerializer { get; }

        public override void DoWork()
        {
            Entities = new Entity[0];
            using (var reader = new BinaryReader(OpenStream()))
            {
                if (reader.BaseStream.Length == 0 || reader.ReadString() != WriteFile.Signature)
                {
                    Log = FileName + " is not in the layout of the WriteFile stand-in; no entities were read.";
                    return;
                }
                var entities = new Entity[reader.ReadInt32()];
                for (int i = 0; i < entities.Length; i++)
                    entities[i] = ReadEntity(reader);
                Entities = entities;
            }
            Result = true;
            Log = "Read " + Entities.Length + " entities from " + FileName + ".";
        }

        private static Entity ReadEntity(BinaryReader reader)
        {
            string kind = reader.ReadString();
            string materialName = ReadText(reader), layerName = ReadText(reader);
            Color color = Color.FromArgb(reader.ReadInt32());
            var colorMethod = (colorMethodType)reader.ReadInt32();
            float lineWeight = reader.ReadSingle();
            var lineWeightMethod = (colorMethodType)reader.ReadInt32();
            bool visible = reader.ReadBoolean();

            Entity entity;
            switch (kind)
            {
                case "EllipticalArc":
                {
                    Plane plane = ReadPlane(reader);
                    double radiusX = reader.ReadDouble(), radiusY = reader.ReadDouble();
                    entity = new EllipticalArc(plane, plane.Origin, radiusX, radiusY, reader.ReadDouble(), reader.ReadDouble());
                    break;
                }
                case "Ellipse":
                {
                    Plane plane = ReadPlane(reader);
                    entity = new Ellipse(plane, plane.Origin, reader.ReadDouble(), reader.ReadDouble());
                    break;
                }
                case "Arc":
                {
                    Plane plane = ReadPlane(reader);
                    double radius = reader.ReadDouble();
                    entity = new Arc(plane, plane.Origin, radius, reader.ReadDouble(), reader.ReadDouble());
                    break;
                }
                case "Circle":
                {
                    Plane plane = ReadPlane(reader);
                    entity = new Circle(plane, plane.Origin, reader.ReadDouble());
                    break;
                }
                case "Curve":
                {
                    int degree = reader.ReadInt32();
                    var knots = new double[reader.ReadInt32()];
                    for (int i = 0; i < knots.Length; i++)
                        knots[i] = reader.ReadDouble();
                    var controlPoints = new Point4D[reader.ReadInt32()];
                    for (int i = 0; i < controlPoints.Length; i++)
                        controlPoints[i] = new Point4D(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
                    entity = new Curve(degree, knots, controlPoints, true);
                    break;
                }
                case "Line":
                    entity = new Line(ReadPoint(reader), ReadPoint(reader));
                    break;
                case "CompositeCurve":
                    entity = new CompositeCurve(ReadCurves(reader));
                    break;
                case "Region":
                {
                    Plane plane = ReadPlane(reader);
                    entity = new Region(ReadCurves(reader), plane);
                    break;
                }
                case "Mesh":
                {
                    var nature = (Mesh.natureType)reader.ReadInt32();
                    Point3D[] vertices = ReadPoints(reader);
                    var triangles = new IndexTriangle[reader.ReadInt32()];
                    for (int i = 0; i < triangles.Length; i++)
                        triangles[i] = new IndexTriangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                    entity = new Mesh(vertices, triangles, nature);
                    break;
                }
                case "LinearPath":
                    entity = new LinearPath(ReadPoints(reader));
                    break;
                case "PointCloud":
                    entity = new PointCloud(ReadPoints(reader), lineWeight);
                    break;
                // Any kind not named above, including a point, is read as a point list and becomes
                // a Point at its first entry.
                default:
                    entity = new Point(ReadPoints(reader)[0]);
                    break;
            }

            entity.MaterialName = materialName;
            entity.LayerName = layerName;
            entity.Color = color;
            entity.ColorMethod = colorMethod;
            entity.LineWeight = lineWeight;
            entity.LineWeightMethod = lineWeightMethod;
            entity.Visible = visible;
            return entity;
        }

        private static List<ICurve> ReadCurves(BinaryReader reader)
        {
            var curves = new List<ICurve>();
            for (int count = reader.ReadInt32(); count > 0; count--)
                curves.Add((ICurve)ReadEntity(reader));
            return curves;
        }

        private static string ReadText(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        private static Point3D ReadPoint(BinaryReader reader)
        {
            return new Point3D(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
        }

        private static Point3D[] ReadPoints(BinaryReader reader)
        {
            var points = new Point3D[reader.ReadInt32()];
            for (int i = 0; i < points.Length; i++)
                points[i] = ReadPoint(reader);
            return points;
        }

        private static Plane ReadPlane(BinaryReader reader)
        {
            Point3D origin = ReadPoint(reader), x = ReadPoint(reader), y = ReadPoint(reader);
            return new Plane(origin, new Vector3D(x.X, x.Y, x.Z), new Vector3D(y.X, y.Y, y.Z));
        }
    }
}
