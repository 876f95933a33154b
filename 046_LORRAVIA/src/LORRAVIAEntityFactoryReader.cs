/*
 * Rebuilds Eyeshot entities from a serial hierarchical document by reading each entity's fields in
 * a fixed order. LoadEntity stores the document, the element list and the current element in
 * fields, then picks a loader by label. Each loader pulls its values from the current element.
 * Nested values such as points, planes, intervals and colours come from object elements read off
 * that element. Container types (composite curves, multi-linear paths, regions) read their
 * children as further elements of the list, which rebinds the current element. Writer-version
 * metadata chooses between older and newer stream layouts, and problems are recorded once each in
 * a shared message set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using Environment = System.Environment;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Fem;
using devDept.Geometry;
using Material = devDept.Graphics.Material;
using Point = devDept.Eyeshot.Entities.Point;
using PointCloud = devDept.Eyeshot.Entities.PointCloud;
using Region = devDept.Eyeshot.Entities.Region;

namespace LORRAVIA
{
    /// <summary>
    /// The three stream fields are rebound on every LoadEntity call and by every nested child load,
    /// so one instance can serve only one read at a time.
    /// </summary>
    public class LORRAVIAEntityFactoryReader : IEntityFactoryReader
    {
        /// <summary>
        /// Document whose writer-version metadata selects the stream layout in several loaders.
        /// </summary>
        private SerialHierarchicalDocumentWithMetadata _shDoc;
        /// <summary>
        /// Stream from which LoadElement takes child entities. Container loaders also point the
        /// current element back at it once their children are read.
        /// </summary>
        private SerialHierarchicalObjectElement _shElementList;
        /// <summary>
        /// Element that almost every field read comes from. Reads advance it, so the order of calls
        /// inside each loader defines the stream layout.
        /// </summary>
        private SerialHierarchicalObjectElement _shCurrentElement;
        /// <summary>
        /// Collects warnings about data that could not be read as stored. Being a set, a message
        /// raised by many entities is kept once.
        /// </summary>
        private readonly HashSet<string> _logMessages = new();

        /// <summary>
        /// Reads an Entity from a given Document.
        /// </summary>
        public Entity LoadEntity(string entityLabel, SerialHierarchicalDocumentWithMetadata doc, SerialHierarchicalObjectElement element_list, SerialHierarchicalObjectElement current_element)
        {
            // These fields are overwritten on every call, including the recursive calls made
            // through LoadElement, so after a child load they point at whatever was read last.
            _shDoc = doc;
            _shElementList = element_list;
            _shCurrentElement = current_element;

            Entity entity = null;

            // Each label maps to one loader. Both the null sentinel label and any unlisted label
            // yield a null entity rather than an error, so callers must handle null.
            switch (entityLabel)
            {
                case "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}":
                    entity = LoadNull();
                    break;
                case "Point":
                    entity = LoadPoint();
                    break;
                case "Line":
                    entity = LoadLine();
                    break;
                case "FastPointCloud":
                    entity = LoadFastPointCloud();
                    break;
                case "PointCloud":
                    entity = LoadPointCloud();
                    break;
                case "Arc":
                    entity = LoadArc();
                    break;
                case "Circle":
                    entity = LoadCircle();
                    break;
                case "EllipticalArc":
                    entity = LoadEllipticalArc();
                    break;
                case "Ellipse":
                    entity = LoadEllipse();
                    break;
                case "Curve":
                    entity = LoadCurve();
                    break;
                case "CompositeCurve":
                    entity = LoadCompositeCurve();
                    break;
                case "MultiLinearPath":
                    entity = LoadMultiLinearPath();
                    break;
                case "LinearPath":
                    entity = LoadLinearPath();
                    break;
                case "LinearDim":
                    entity = LoadLinearDim();
                    break;
                case "Region":
                    entity = LoadRegion();
                    break;
                case "Mesh":
                    entity = LoadMesh();
                    break;
                case "FemMesh":
                    entity = LoadFemMesh();
                    break;
                case "Solid":
                    entity = LoadSolid();
                    break;
                case "BoreholeEntity":
                    entity = LoadBoreholeEntity();
                    break;
                case "ContourSurfaceMesh":
                    entity = LoadContourSurfaceMesh();
                    break;
                case "EdgyMesh":
                    // "EdgyMesh" carries only common data and an edge colour, while
                    // "EdgyMeshGeometry" has vertices, triangles and texture coordinates in front
                    // of them.
                    entity = LoadEdgyMeshWithoutGeometry();
                    break;
                case "EdgyMeshGeometry":
                    entity = LoadEdgyMeshWithGeometry();
                    break;
                case "NeverDrawnLinearPath":
                    entity = LoadNeverDrawnLinearPath();
                    break;
                default:
                    break;
            }

            return entity;
        }

        private Entity LoadElement()
        {
            // Takes the next object element from the list and makes it current, so the child's
            // loader reads its own fields. On return the current element still refers to the
            // child, which is why container loaders reset it afterwards.
            _shCurrentElement = _shElementList.ReadObjectElement();
            return LoadEntity(_shCurrentElement.Label, _shDoc, _shElementList, _shCurrentElement);
        }

        private Entity LoadNull()
        {
            return null;
        }

        private void LoadCommonData(Entity entity)
        {
            // Common data layout: colour method as an int, four colour bytes, material name, line
            // weight as a double, visibility, dash pattern count and lengths, then the entity data
            // string. Every loader that builds an entity calls this after its geometric fields.
            entity.ColorMethod = (colorMethodType)_shCurrentElement.ReadInt32();

            // Bytes arrive in red, green, blue, alpha order and are reordered for Color.FromArgb,
            // which takes alpha first.
            byte red = _shCurrentElement.ReadByte();
            byte green = _shCurrentElement.ReadByte();
            byte blue = _shCurrentElement.ReadByte();
            byte alpha = _shCurrentElement.ReadByte();

            entity.Color = Color.FromArgb(alpha, red, green, blue);

            string materialName = _shCurrentElement.ReadString();
            // The sentinel string means no material, leaving MaterialName as the constructor set
            // it.
            if (materialName != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                entity.MaterialName = materialName;
            }

            // The line weight method is always set to by-layer whatever the file holds; only the
            // weight value itself comes from the stream.
            entity.LineWeightMethod = colorMethodType.byLayer;

            float lineWeight = (float)_shCurrentElement.ReadDouble();
            // A stored weight of zero becomes 0.5. For example, 0.0 yields 0.5, while 2.0 is kept
            // as 2.0.
            entity.LineWeight = lineWeight == 0.0f ? 0.5f : lineWeight;

            entity.Visible = _shCurrentElement.ReadBoolean();

            // The count is followed by that many doubles. They are consumed here so that the
            // entity data string after them is read from the right position.
            int num_patterns = _shCurrentElement.ReadInt32();
            if (0 != num_patterns)
            {
                List<float> patternLengths = new();

                for (int p = 0; p < num_patterns; p++)
                {
                    patternLengths.Add((float)_shCurrentElement.ReadDouble());
                }
            }

            string entity_data = _shCurrentElement.ReadString();
            // With the sentinel, the entity data falls back to the entity's ToString text, so
            // EntityData is never left holding the sentinel itself.
            if (entity_data == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                entity_data = entity.ToString();
            }
            entity.EntityData = entity_data;
        }

        private Entity LoadPoint()
        {
            // The optional colour comes first as its own byte-array element. It is null when the
            // stored count is negative, otherwise it holds the stored bytes.
            byte[] rgba = LoadByteArray();

            Point3D vert = LoadPoint3D();

            var point_entity = new Point(vert.X, vert.Y, vert.Z);

            if (rgba is not null)
            {
                point_entity.ColorMethod = colorMethodType.byLayer;

                // Three bytes are red, green, blue with full opacity (255). Four bytes are taken
                // as alpha, red, green, blue. Any other length leaves the colour as constructed.
                if (rgba.Length == 3)
                {
                    point_entity.Color = Color.FromArgb(255, rgba[0], rgba[1], rgba[2]);
                }
                else if (rgba.Length == 4)
                {
                    point_entity.Color = Color.FromArgb(rgba[0], rgba[1], rgba[2], rgba[3]);
                }
            }

            LoadCommonData(point_entity);

            return point_entity;
        }

        private Entity LoadLine()
        {
            // Start point, then end point, each in its own nested element.
            Point3D sp = LoadPoint3D();
            Point3D ep = LoadPoint3D();
            var line_entity = new Line(sp, ep);

            LoadCommonData(line_entity);

            return line_entity;
        }

        private Entity LoadPointCloud()
        {
            // The visualization type is read only to advance the stream; the cloud is built from
            // the nature type alone.
            _ = (PointCloud.visualizationType)_shCurrentElement.ReadInt32();

            var naturetype = (PointCloud.natureType)_shCurrentElement.ReadInt32();

            List<Point3D> verts = null;
            
            double writer_version = _shDoc.getVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL");
            // A missing writer version (NaN) or one below 1.004 is treated as having no vertex
            // list, so nothing more is read before the common data. For example, version 1.003
            // logs the message and yields a cloud of zero points.
            if (double.IsNaN(writer_version) || writer_version < 1.004)
            {
                const string message = "Point Cloud was not saved correctly.";
                if (!_logMessages.Contains(message))
                    _logMessages.Add(message);
            }
            else
            {
                verts = new List<Point3D>();
                LoadPointList(verts);
            }

            PointCloud pointCloudEntity;
            if (verts is null)
            {
                pointCloudEntity = new PointCloud(0, 1.0f, naturetype);
            }
            else
            {
                // The cloud is sized first and then filled by index, so its vertex array length
                // equals the number of points read.
                pointCloudEntity = new PointCloud(verts.Count, 1.0f, naturetype);
                for (int v = 0; v < verts.Count; v++)
                {
                    pointCloudEntity.Vertices[v] = verts[v];
                }
            }

            LoadCommonData(pointCloudEntity);

            return pointCloudEntity;
        }

        private Entity LoadFastPointCloud()
        {
            // The count is of single-precision values, not of points. That many floats are read
            // and handed over as one flat array.
            int verts_count = _shCurrentElement.ReadInt32();
            List<float> verts = new();
            for (int i = 0; i < verts_count; i++)
            {
                verts.Add(_shCurrentElement.ReadSingle());
            }

            FastPointCloud fastPointCloudEntity = new FastPointCloud(verts.ToArray());

            LoadCommonData(fastPointCloudEntity);

            return fastPointCloudEntity;
        }

        private Entity LoadArc()
        {
            // Arc layout: domain (t0, t1), centre, plane, radius. The domain's two ends become the
            // last two constructor arguments.
            Interval domain = LoadInterval();
            Point3D center = LoadPoint3D();
            Plane plane = LoadPlane();
            double radius = _shCurrentElement.ReadDouble();

            Arc arc_entity = new(plane, center, radius, domain.t0, domain.t1);

            LoadCommonData(arc_entity);

            return arc_entity;
        }

        private Entity LoadCircle()
        {
            // Same layout as an arc, without the leading domain.
            Point3D center = LoadPoint3D();
            Plane plane = LoadPlane();
            double radius = _shCurrentElement.ReadDouble();

            Circle circle_entity = new(plane, center, radius);

            LoadCommonData(circle_entity);

            return circle_entity;
        }

        private Entity LoadEllipticalArc()
        {
            EllipticalArc ellipticalArcEntity = null;

            double writer_version = _shDoc.getVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL");
            // A missing or pre-1.003 writer version logs the message and returns null. In that
            // case neither geometry nor common data is read from the element.
            if (double.IsNaN(writer_version) || writer_version < 1.003)
            {
                const string message = "This file contains incorrectly saved elliptical arcs.";
                if (!_logMessages.Contains(message))
                    _logMessages.Add(message);
            }
            else
            {
                Interval domain = LoadInterval();
                Point3D center = LoadPoint3D();
                Plane plane = LoadPlane();
                // Horizontal radius, then vertical radius, passed to the constructor in that
                // order.
                double rH = _shCurrentElement.ReadDouble();
                double rV = _shCurrentElement.ReadDouble();

                ellipticalArcEntity = new(plane, center, rH, rV, domain.t0, domain.t1);

                LoadCommonData(ellipticalArcEntity);
            }

            return ellipticalArcEntity;
        }

        private Entity LoadEllipse()
        {
            Ellipse ellipseEntity = null;

            double writer_version = _shDoc.getVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL");
            // Same version rule as for elliptical arcs: pre-1.003 or unversioned files give null
            // and a logged message.
            if (double.IsNaN(writer_version) || writer_version < 1.003)
            {
                const string message = "This file contains incorrectly saved ellipses.";
                if (!_logMessages.Contains(message))
                    _logMessages.Add(message);
            }
            else
            {
                Point3D center = LoadPoint3D();
                Plane plane = LoadPlane();
                double rH = _shCurrentElement.ReadDouble();
                double rV = _shCurrentElement.ReadDouble();

                ellipseEntity = new(plane, center, rH, rV);

                LoadCommonData(ellipseEntity);
            }

            return ellipseEntity;
        }

        private Entity LoadCurve()
        {
            // Curve layout: degree, knot count and knots, then control point count and one nested
            // four-value element (x, y, z, w) per control point.
            int degree = _shCurrentElement.ReadInt32();

            List<double> knots = [];
            int numKnots = _shCurrentElement.ReadInt32();
            for (int i = 0; i < numKnots; i++)
                knots.Add(_shCurrentElement.ReadDouble());

            List<Point4D> controlPoints = [];
            int numControlPoints = _shCurrentElement.ReadInt32();
            for (int i = 0; i < numControlPoints; i++)
                controlPoints.Add(LoadPoint4D());

            Curve curve_entity = new(degree, knots.ToArray(), controlPoints.ToArray(), true);

            LoadCommonData(curve_entity);

            return curve_entity;
        }

        private Entity LoadCompositeCurve()
        {
            // The child count comes from the current element, but each child is a separate element
            // of the list, loaded through LoadEntity by its own label.
            int num_curves = _shCurrentElement.ReadInt32();
            List<ICurve> curves = new();
            for (int c = 0; c < num_curves; ++c)
            {
                Entity entity = LoadElement();
                // Children that are not curves become null entries through the as cast.
                curves.Add(entity as ICurve);
            }

            // After the loop the current element points at the last child. Resetting it to the
            // list makes the composite's common data come from the element list stream.
            _shCurrentElement = _shElementList;

            CompositeCurve composite_curve_entity = new((IEnumerable<ICurve>)curves);

            LoadCommonData(composite_curve_entity);

            return composite_curve_entity;
        }

        private Entity LoadLinearPath()
        {
            List<Point3D> verts = [];
            LoadPointList(verts);

            // The cast selects the IList<Point3D> constructor overload.
            LinearPath linear_path_entity = new((IList<Point3D>)verts);

            LoadCommonData(linear_path_entity);

            return linear_path_entity;
        }

        private Entity LoadNeverDrawnLinearPath()
        {
            List<Point3D> verts = [];
            LoadPointList(verts);

            // Same vertex layout as LinearPath, wrapped in the annotation polyline type.
            AnnotationPolylineNeverDrawn neverdrawn_entity = new(verts);

            LoadCommonData(neverdrawn_entity);

            return neverdrawn_entity;
        }

        private Entity LoadMultiLinearPath()
        {
            int num_linear_paths = _shCurrentElement.ReadInt32();
            List<LinearPath> paths = new();
            for (int p = 0; p < num_linear_paths; ++p)
            {
                // Each child must load as a LinearPath, since the as cast gives null for any other
                // type. Its vertices seed a new LinearPath that goes into the multi-path.
                LinearPath temp = LoadElement() as LinearPath;
                paths.Add(new(temp.Vertices));
            }

            MultiLinearPath multi = new(paths);
            // Reset after all children, as in the composite curve loader, so the common data is
            // read from the element list.
            _shCurrentElement = _shElementList;

            LoadCommonData(multi);

            return multi;
        }

        private Entity LoadLinearDim()
        {
            // Dimension layout: plane, origin, start point, end point, then the extension-line
            // extent.
            Plane plane = LoadPlane();
            Point3D origin = LoadPoint3D();
            Point3D sp = LoadPoint3D();
            Point3D ep = LoadPoint3D();
            double extensionLineExtent = _shCurrentElement.ReadDouble();

            LinearDim ld = new(plane, origin, sp, ep, extensionLineExtent);

            LoadCommonData(ld);
            return ld;
        }

        /// <summary>
        /// Loads a byte array.
        /// </summary>
        private byte[] LoadByteArray()
        {
            byte[] rgba = null;
            var shBytes = _shCurrentElement.ReadObjectElement();

            int num_bytes = shBytes.ReadInt32();
            // A negative count yields null, which LoadPoint treats as no colour. Zero yields an
            // empty array. For example, count 3 followed by three bytes gives a three-element
            // array.
            if (0 <= num_bytes)
            {
                List<byte> bytes = new();
                for (int i = 0; i < num_bytes; i++)
                    bytes.Add(shBytes.ReadByte());
                rgba = bytes.ToArray();
            }

            return rgba;
        }

        private float[] LoadFloatArray()
        {
            // A count, then that many singles, all inside one nested element.
            var shFloats = _shCurrentElement.ReadObjectElement();
            int numFloats = shFloats.ReadInt32();
            var floats = new List<float>();
            for (int i = 0; i < numFloats; i++)
                floats.Add(shFloats.ReadSingle());
            return floats.ToArray();
        }

        private int LoadPointList(List<Point3D> verts)
        {
            // Passes the instance's current element and document to the static overload, which
            // needs no instance state.
            return LoadPointList(verts, _shCurrentElement, _shDoc);
        }

        /// <summary>
        /// Returns the stored count, which may be negative. In that case no points are added,
        /// because both loops run zero times.
        /// </summary>
        public static int LoadPointList(List<Point3D> verts, SerialHierarchicalObjectElement current_element, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            int num_verts = current_element.ReadInt32();

            double writer_version = shDoc.getVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL");
            // NaN becomes -1 so that unversioned files take the legacy branch.
            writer_version = double.IsNaN(writer_version) ? -1.0 : writer_version;

            // The legacy layout wraps every point in its own nested element. The versioned layout
            // puts all coordinates into one nested element. For example, two points in a versioned
            // file are one element holding six doubles: x1, y1, z1, x2, y2, z2.
            if (writer_version < 0.0)
            {
                for (int v = 0; v < num_verts; v++)
                {
                    verts.Add(LoadPoint3D(current_element));
                }
            }
            else
            {
                SerialHierarchicalObjectElement shPoints = current_element.ReadObjectElement();
                for (int v = 0; v < num_verts; v++)
                {
                    LoadPoint3DToList(verts, shPoints);
                }
            }

            return num_verts;
        }

        private Point3D LoadPoint3D()
        {
            return LoadPoint3D(_shCurrentElement);
        }

        public static Point3D LoadPoint3D(SerialHierarchicalObjectElement current_element)
        {
            // One nested element holding x, y and z as doubles.
            SerialHierarchicalObjectElement shArray = current_element.ReadObjectElement();
            double x = shArray.ReadDouble();
            double y = shArray.ReadDouble();
            double z = shArray.ReadDouble();
            return new(x, y, z);
        }

        /// <summary>
        /// Reads three doubles straight from the given element without opening a nested one, so
        /// repeated calls walk consecutive points.
        /// </summary>
        public static void LoadPoint3DToList(IList<Point3D> verts, SerialHierarchicalObjectElement shP)
        {
            double x = shP.ReadDouble();
            double y = shP.ReadDouble();
            double z = shP.ReadDouble();
            verts.Add(new(x, y, z));
        }

        private Point4D LoadPoint4D()
        {
            // Control point: one nested element with x, y, z and the weight w.
            SerialHierarchicalObjectElement shCPoint = _shCurrentElement.ReadObjectElement();
            double x = shCPoint.ReadDouble();
            double y = shCPoint.ReadDouble();
            double z = shCPoint.ReadDouble();
            double w = shCPoint.ReadDouble();
            return new(x, y, z, w);
        }

        private int LoadIntTripletList(List<(int, int, int)> tuples)
        {
            return LoadIntTripletList(tuples, _shCurrentElement, _shDoc);
        }

        public static int LoadIntTripletList(List<(int, int, int)> tuples, SerialHierarchicalObjectElement current_element, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Mirrors the versioned point list: a count, then one nested element holding all the
            // integers in groups of three.
            int num_tuples = current_element.ReadInt32();

            SerialHierarchicalObjectElement shPoints = current_element.ReadObjectElement();
            for (int v = 0; v < num_tuples; v++)
            {
                LoadIntTripletToList(tuples, shPoints);
            }

            return num_tuples;
        }

        public static void LoadIntTripletToList(IList<(int, int, int)> tuples, SerialHierarchicalObjectElement shP)
        {
            int x = shP.ReadInt32();
            int y = shP.ReadInt32();
            int z = shP.ReadInt32();
            tuples.Add((x, y, z));
        }

        /// <summary>
        /// Builds numTriangles triangles from the flat triplet list. The shared index moves on by
        /// one, two or three triplets per triangle depending on the nature, so numTriangles and the
        /// triplet count differ. For example, 4 ColorSmooth triangles consume 12 triplets.
        /// </summary>
        public void LoadTrianglesFromIntTripletList(Mesh.natureType meshNature, int numTriangles, List<IndexTriangle> triangles, List<(int, int, int)> intTriplets)
        {
            int indexIntoIntTriplets = 0;
            for (int t = 0; t < numTriangles; t++)
            {
                IndexTriangle triangle = LoadTriangleFromIntTriplets(meshNature, ref indexIntoIntTriplets, intTriplets);
                triangles.Add(triangle);
            }
        }

        private Plane LoadPlane()
        {
            return LoadPlane(_shCurrentElement);
        }

        public static Plane LoadPlane(SerialHierarchicalObjectElement current_element)
        {
            // Origin, x axis, then y axis, each in its own nested element.
            Point3D origin = LoadPoint3D(current_element);
            Vector3D x_axis = LoadVector3D(current_element);
            Vector3D y_axis = LoadVector3D(current_element);

            return new(origin, x_axis, y_axis);
        }

        private Interval LoadInterval()
        {
            // Two doubles, start then end, in one nested element.
            SerialHierarchicalObjectElement veShArray = _shCurrentElement.ReadObjectElement();
            double t0 = veShArray.ReadDouble();
            double t1 = veShArray.ReadDouble();
            return new(t0, t1);
        }

        private Vector3D LoadVector3D()
        {
            return LoadVector3D(_shCurrentElement);
        }

        public static Vector3D LoadVector3D(SerialHierarchicalObjectElement current_element)
        {
            SerialHierarchicalObjectElement vdShArray = current_element.ReadObjectElement();
            double x = vdShArray.ReadDouble();
            double y = vdShArray.ReadDouble();
            double z = vdShArray.ReadDouble();
            return new(x, y, z);
        }

        private PointF LoadPointF()
        {
            // Two doubles narrowed to float for a texture coordinate.
            SerialHierarchicalObjectElement veShArray = _shCurrentElement.ReadObjectElement();
            double x = veShArray.ReadDouble();
            double y = veShArray.ReadDouble();
            return new((float)x, (float)y);
        }

        private Entity LoadRegion()
        {
            // Boundary curves come first as list elements. Each must be an ICurve or null, since
            // the direct cast throws InvalidCastException otherwise.
            int num_curves = _shCurrentElement.ReadInt32();
            List<ICurve> curves = new();
            for (int c = 0; c < num_curves; ++c)
            {
                curves.Add((ICurve)LoadElement());
            }

            // After the reset, the plane and the common data are read from the element list rather
            // than from the region's own element.
            _shCurrentElement = _shElementList;
            Plane plane = LoadPlane();
            Region region = new() { Plane = plane, ContourList = curves };

            LoadCommonData(region);

            return region;
        }

        private Entity LoadMesh()
        {
            // The version may be NaN for unversioned files. Every comparison with NaN is false, so
            // such files take the legacy triangle branch below.
            double version = _shDoc.getVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL");

            // Mesh layout: nature, edge style, vertex list, triangle count, triangles, texture
            // coordinate count and coordinates.
            var meshType = (Mesh.natureType)_shCurrentElement.ReadInt32();
            var edgeStyle = (Mesh.edgeStyleType)_shCurrentElement.ReadInt32();

            List<Point3D> verts = [];
            LoadPointList(verts);

            int num_triangles = _shCurrentElement.ReadInt32();

            List<IndexTriangle> triangles = [];

            // Mesh vertices were always saved correctly, but the triangles
            // were not guaranteed to be ordered correctly with respect to
            // the loading order on multiple parse passes in earlier versions of Eyeshot.
            // To new write index triplets, then later convert these index triplets to
            // concrete triangles.
            if (1.004 < version)
            {
                // Only versions strictly above 1.004 take this branch; a file at exactly 1.004
                // uses the per-triangle layout.
                List<(int, int, int)> intTriplets = [];
                LoadIntTripletList(intTriplets);

                LoadTrianglesFromIntTripletList(meshType, num_triangles, triangles, intTriplets);
            }
            else
            {
                // Legacy layout: each triangle is one to three nested point elements whose
                // coordinates hold indices, chosen by the mesh nature.
                for (int t = 0; t < num_triangles; ++t)
                {
                    triangles.Add(LoadTriangle(meshType));
                }
            }

            List<PointF> textureCoords = [];
            // Texture coordinates follow the triangles: a count, then one nested two-double
            // element for each.
            int num_textureCoords = _shCurrentElement.ReadInt32();
            for (int t = 0; t < num_textureCoords; ++t)
            {
                textureCoords.Add(LoadPointF());
            }

            Mesh mesh = new(meshType, edgeStyle)
            {
                Triangles = triangles.ToArray(),
                Vertices = verts.ToArray(),
                TextureCoords = textureCoords.ToArray()
            };

            LoadCommonData(mesh);

            return mesh;
        }

        private Entity LoadFemMesh()
        {
            IList<Point3D> nodes = [];

            // Nodes are stored as plain points and turned into FEM Node objects.
            int num_nodes = _shCurrentElement.ReadInt32();
            for (int n = 0; n < num_nodes; ++n)
            {
                Point3D point = LoadPoint3D();
                nodes.Add(new Node(point.X, point.Y, point.Z));
            }

            IList<Element> elements = [];

            // Elements are read one nested element at a time, and each element's label decides how
            // many node indices follow.
            int numElements = _shCurrentElement.ReadInt32();
            for (int e = 0; e < numElements; ++e)
            {
                elements.Add(LoadTet());
            }

            var femMesh = new FemMesh(nodes, elements);
            // Regen runs before the common data is applied.
            femMesh.Regen(0.0);

            LoadCommonData(femMesh);

            return femMesh;
        }

        private Element LoadTet()
        {
            SerialHierarchicalObjectElement shElement = _shCurrentElement.ReadObjectElement();
            // Tetra4 reads four node indices and Tetra10 reads ten. The label string also becomes
            // the material name.
            if (shElement.Label == "Tetra4")
            {
                int n1 = shElement.ReadInt32();
                int n2 = shElement.ReadInt32();
                int n3 = shElement.ReadInt32();
                int n4 = shElement.ReadInt32();

                return new Tetra4(n1, n2, n3, n4, new Material(shElement.Label));
            }
            else if (shElement.Label == "Tetra10")
            {
                int n1 = shElement.ReadInt32();
                int n2 = shElement.ReadInt32();
                int n3 = shElement.ReadInt32();
                int n4 = shElement.ReadInt32();
                int n5 = shElement.ReadInt32();
                int n6 = shElement.ReadInt32();
                int n7 = shElement.ReadInt32();
                int n8 = shElement.ReadInt32();
                int n9 = shElement.ReadInt32();
                int n10 = shElement.ReadInt32();

                return new Tetra10(n1, n2, n3, n4, n5, n6, n7, n8, n9, n10, new Material(shElement.Label));
            }

            // Any other label reads no values and returns a placeholder Tetra4 on node 0, with a
            // material named after the message.
            return new Tetra4(0, 0, 0, 0, new Material("Unhandled fem element type."));
        }

        private IndexTriangle LoadTriangle(Mesh.natureType nature)
        {
            IndexTriangle triangle = null;

            // Plain and MulticolorPlain share the vertex-only layout, and Smooth and
            // MulticolorSmooth share the vertex-plus-normal layout. Any other nature gives a null
            // triangle and reads nothing.
            switch (nature)
            {
                case Mesh.natureType.Plain:
                case Mesh.natureType.MulticolorPlain:
                    triangle = LoadIndexTriangle();
                    break;
                case Mesh.natureType.ColorPlain:
                    triangle = LoadColorPlainTriangle();
                    break;
                case Mesh.natureType.RichPlain:
                    triangle = LoadRichPlainTriangle();
                    break;
                case Mesh.natureType.Smooth:
                case Mesh.natureType.MulticolorSmooth:
                    triangle = LoadSmoothTriangle();
                    break;
                case Mesh.natureType.ColorSmooth:
                    triangle = LoadColorSmoothTriangle();
                    break;
                case Mesh.natureType.RichSmooth:
                    triangle = LoadRichSmoothTriangle();
                    break;
                default:
                    break;
            }

            return triangle;
        }

        private IndexTriangle LoadRichSmoothTriangle()
        {
            RichSmoothTriangle triangle = new();

            // Three nested elements: vertex indices, texture indices and normal indices, each
            // stored as doubles.
            Point3D v = LoadPoint3D();
            Point3D t = LoadPoint3D();
            Point3D n = LoadPoint3D();

            // Convert.ToInt32 rounds to the nearest integer rather than truncating, so 2.0 gives 2
            // and 2.6 gives 3.
            triangle.V1 = Convert.ToInt32(v.X);
            triangle.V2 = Convert.ToInt32(v.Y);
            triangle.V3 = Convert.ToInt32(v.Z);

            triangle.T1 = Convert.ToInt32(t.X);
            triangle.T2 = Convert.ToInt32(t.Y);
            triangle.T3 = Convert.ToInt32(t.Z);

            triangle.N1 = Convert.ToInt32(n.X);
            triangle.N2 = Convert.ToInt32(n.Y);
            triangle.N3 = Convert.ToInt32(n.Z);

            return triangle;
        }

        private IndexTriangle LoadColorSmoothTriangle()
        {
            ColorSmoothTriangle triangle = new();

            Point3D v = LoadPoint3D();
            // Colour components are stored as doubles in a point. Convert.ToByte rounds and throws
            // OverflowException outside the byte range, so 255.0 passes while 300.0 fails.
            Point3D rgb = LoadPoint3D();
            Point3D n = LoadPoint3D();

            triangle.V1 = Convert.ToInt32(v.X);
            triangle.V2 = Convert.ToInt32(v.Y);
            triangle.V3 = Convert.ToInt32(v.Z);

            triangle.R = Convert.ToByte(rgb.X);
            triangle.G = Convert.ToByte(rgb.Y);
            triangle.B = Convert.ToByte(rgb.Z);

            triangle.N1 = Convert.ToInt32(n.X);
            triangle.N2 = Convert.ToInt32(n.Y);
            triangle.N3 = Convert.ToInt32(n.Z);

            return triangle;
        }

        private IndexTriangle LoadSmoothTriangle()
        {
            SmoothTriangle triangle = new();

            // Vertex indices, then normal indices.
            Point3D v = LoadPoint3D();
            Point3D n = LoadPoint3D();

            triangle.V1 = Convert.ToInt32(v.X);
            triangle.V2 = Convert.ToInt32(v.Y);
            triangle.V3 = Convert.ToInt32(v.Z);

            triangle.N1 = Convert.ToInt32(n.X);
            triangle.N2 = Convert.ToInt32(n.Y);
            triangle.N3 = Convert.ToInt32(n.Z);

            return triangle;
        }

        private IndexTriangle LoadRichPlainTriangle()
        {
            RichTriangle triangle = new();

            // Vertex indices, then texture indices.
            Point3D v = LoadPoint3D();
            Point3D t = LoadPoint3D();

            triangle.V1 = Convert.ToInt32(v.X);
            triangle.V2 = Convert.ToInt32(v.Y);
            triangle.V3 = Convert.ToInt32(v.Z);

            triangle.T1 = Convert.ToInt32(t.X);
            triangle.T2 = Convert.ToInt32(t.Y);
            triangle.T3 = Convert.ToInt32(t.Z);

            return triangle;
        }

        private IndexTriangle LoadColorPlainTriangle()
        {
            ColorTriangle triangle = new();

            Point3D v = LoadPoint3D();
            Point3D rgb = LoadPoint3D();

            triangle.V1 = Convert.ToInt32(v.X);
            triangle.V2 = Convert.ToInt32(v.Y);
            triangle.V3 = Convert.ToInt32(v.Z);

            triangle.R = Convert.ToByte(rgb.X);
            triangle.G = Convert.ToByte(rgb.Y);
            triangle.B = Convert.ToByte(rgb.Z);

            return triangle;
        }

        private IndexTriangle LoadIndexTriangle()
        {
            IndexTriangle triangle = new();

            // Only the three vertex indices.
            Point3D v = LoadPoint3D();

            triangle.V1 = Convert.ToInt32(v.X);
            triangle.V2 = Convert.ToInt32(v.Y);
            triangle.V3 = Convert.ToInt32(v.Z);

            return triangle;
        }

        private IndexTriangle LoadTriangleFromIntTriplets(Mesh.natureType nature, ref int indexIntoIntTriplets,
            List<(int, int, int)> intTriplets)
        {
            IndexTriangle triangle = null;

            // Same nature grouping as LoadTriangle. An unlisted nature returns null without moving
            // the shared index.
            switch (nature)
            {
                case Mesh.natureType.Plain:
                case Mesh.natureType.MulticolorPlain:
                    triangle = LoadIndexTriangleFromIntTriplets(ref indexIntoIntTriplets, intTriplets);
                    break;
                case Mesh.natureType.ColorPlain:
                    triangle = LoadColorPlainTriangleFromIntTriplets(ref indexIntoIntTriplets, intTriplets);
                    break;
                case Mesh.natureType.RichPlain:
                    triangle = LoadRichPlainTriangleFromIntTriplets(ref indexIntoIntTriplets, intTriplets);
                    break;
                case Mesh.natureType.Smooth:
                case Mesh.natureType.MulticolorSmooth:
                    triangle = LoadSmoothTriangleFromIntTriplets(ref indexIntoIntTriplets, intTriplets);
                    break;
                case Mesh.natureType.ColorSmooth:
                    triangle = LoadColorSmoothTriangleFromIntTriplets(ref indexIntoIntTriplets, intTriplets);
                    break;
                case Mesh.natureType.RichSmooth:
                    triangle = LoadRichSmoothTriangleFromIntTriplets(ref indexIntoIntTriplets, intTriplets);
                    break;
                default:
                    break;
            }

            return triangle;
        }

        private IndexTriangle LoadRichSmoothTriangleFromIntTriplets(ref int indexIntoIntTriplets, List<(int, int, int)> intTriplets)
        {
            RichSmoothTriangle triangle = new();

            // Consumes three consecutive triplets: vertices, texture indices, normals.
            var v = intTriplets[indexIntoIntTriplets++];
            var t = intTriplets[indexIntoIntTriplets++];
            var n = intTriplets[indexIntoIntTriplets++];

            triangle.V1 = v.Item1;
            triangle.V2 = v.Item2;
            triangle.V3 = v.Item3;

            triangle.T1 = t.Item1;
            triangle.T2 = t.Item2;
            triangle.T3 = t.Item3;

            triangle.N1 = n.Item1;
            triangle.N2 = n.Item2;
            triangle.N3 = n.Item3;

            return triangle;
        }

        private IndexTriangle LoadColorSmoothTriangleFromIntTriplets(ref int indexIntoIntTriplets, List<(int, int, int)> intTriplets)
        {
            ColorSmoothTriangle triangle = new();

            var v = intTriplets[indexIntoIntTriplets++];
            var rgb = intTriplets[indexIntoIntTriplets++];
            var n = intTriplets[indexIntoIntTriplets++];

            triangle.V1 = v.Item1;
            triangle.V2 = v.Item2;
            triangle.V3 = v.Item3;

            // Colour values are ints here; Convert.ToByte throws OverflowException for anything
            // outside 0 to 255.
            triangle.R = Convert.ToByte(rgb.Item1);
            triangle.G = Convert.ToByte(rgb.Item2);
            triangle.B = Convert.ToByte(rgb.Item3);

            triangle.N1 = n.Item1;
            triangle.N2 = n.Item2;
            triangle.N3 = n.Item3;

            return triangle;
        }

        private IndexTriangle LoadSmoothTriangleFromIntTriplets(ref int indexIntoIntTriplets, List<(int, int, int)> intTriplets)
        {
            SmoothTriangle triangle = new();

            // Two triplets: vertices, then normals.
            var v = intTriplets[indexIntoIntTriplets++];
            var n = intTriplets[indexIntoIntTriplets++];

            triangle.V1 = v.Item1;
            triangle.V2 = v.Item2;
            triangle.V3 = v.Item3;

            triangle.N1 = n.Item1;
            triangle.N2 = n.Item2;
            triangle.N3 = n.Item3;

            return triangle;
        }

        private IndexTriangle LoadRichPlainTriangleFromIntTriplets(ref int indexIntoIntTriplets, List<(int, int, int)> intTriplets)
        {
            RichTriangle triangle = new();

            // Two triplets: vertices, then texture indices.
            var v = intTriplets[indexIntoIntTriplets++];
            var t = intTriplets[indexIntoIntTriplets++];

            triangle.V1 = v.Item1;
            triangle.V2 = v.Item2;
            triangle.V3 = v.Item3;

            triangle.T1 = t.Item1;
            triangle.T2 = t.Item2;
            triangle.T3 = t.Item3;

            return triangle;
        }

        private IndexTriangle LoadColorPlainTriangleFromIntTriplets(ref int indexIntoIntTriplets, List<(int, int, int)> intTriplets)
        {
            ColorTriangle triangle = new();

            // Two triplets: vertices, then colour.
            var v = intTriplets[indexIntoIntTriplets++];
            var rgb = intTriplets[indexIntoIntTriplets++];

            triangle.V1 = v.Item1;
            triangle.V2 = v.Item2;
            triangle.V3 = v.Item3;

            triangle.R = Convert.ToByte(rgb.Item1);
            triangle.G = Convert.ToByte(rgb.Item2);
            triangle.B = Convert.ToByte(rgb.Item3);

            return triangle;
        }

        private IndexTriangle LoadIndexTriangleFromIntTriplets(ref int indexIntoIntTriplets, List<(int, int, int)> intTriplets)
        {
            IndexTriangle triangle = new();

            // One triplet per plain triangle.
            var v = intTriplets[indexIntoIntTriplets++];

            triangle.V1 = v.Item1;
            triangle.V2 = v.Item2;
            triangle.V3 = v.Item3;

            return triangle;
        }

        private Entity LoadSolid()
        {
            // Solid layout: environment-map flag, optional texture block, portion count, then for
            // each portion its region index, edges, faces, cycles and vertices.
            int hasEnvironmentMap = _shCurrentElement.ReadInt32();

            double version = _shDoc.getVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL");
            version = double.IsNaN(version) ? -1.0 : version;

            // When this string differs from the sentinel, a texture block follows: type, fix
            // point, repeat and two points. It must be consumed before the portions; the first
            // point read is passed last to the mapping constructor.
            if (_shCurrentElement.ReadString() != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                int TextureNatureType = _shCurrentElement.ReadInt32();
                double fixPoint = _shCurrentElement.ReadDouble();
                double repeat = _shCurrentElement.ReadDouble();
                Point3D s = LoadPoint3D();
                Point3D o = LoadPoint3D();
                _ = new TextureMappingData((textureMappingType)TextureNatureType, fixPoint, repeat, o, s);
            }

            List<Solid.Portion> portions = [];

            int numOfEntities = _shCurrentElement.ReadInt32();
            for (int r = 0; r < numOfEntities; ++r)
            {
                // Index of the region this portion belongs to, passed as the portion's last
                // constructor argument.
                int BelongingRegion = _shCurrentElement.ReadInt32();

                List<Solid.EdgeData> canon = [];

                int num_edges = _shCurrentElement.ReadInt32();
                // Unversioned files read each edge from its own nested element. Otherwise all
                // edges of the portion share one nested element.
                if (version < 0.0)
                {
                    for (int e = 0; e < num_edges; ++e)
                    {
                        canon.Add(LoadEdgeData());
                    }
                }
                else
                {
                    // Files from earlier versions were writing edge data
                    // directly without storing the data in an object data
                    // stream, so there were (and still are) issues with
                    // object boundaries becoming nonsensical due to 
                    // byte misalignment.  To alleviate this issue attempt 
                    // to wrap the edges in an object data stream, but
                    // if the version of the file is earlier than those
                    // files that should be wrapped in the object data
                    // stream, simply read the edge data from the stream
                    // directly.
                    SerialHierarchicalObjectElement shEdges = _shCurrentElement.ReadObjectElement();
                    for (int e = 0; e < num_edges; ++e)
                    {
                        LoadEdgeDataToList(canon, shEdges);
                    }
                }

                List<Solid.Face> bounds = [];

                // Faces are two ints each (label, first contour), read directly from the current
                // element.
                int num_faces = _shCurrentElement.ReadInt32();
                for (int f = 0; f < num_faces; ++f)
                {
                    bounds.Add(LoadFace());
                }

                List<Solid.Cycle> planes = [];

                // Cycles are two ints each (first edge, next contour), also read directly from the
                // current element.
                int num_cycles = _shCurrentElement.ReadInt32();
                for (int c = 0; c < num_cycles; ++c)
                {
                    planes.Add(LoadCycle());
                }

                List<Point3D> vertices = [];
                // Portion vertices use the shared point-list layout, so they follow the same
                // version rule as meshes.
                LoadPointList(vertices);

                portions.Add(new(canon.ToArray(), bounds.ToArray(), planes.ToArray(), vertices.ToArray(), BelongingRegion));
            }

            // The first argument is true when the stored flag is zero.
            var solidEntity = new Solid(hasEnvironmentMap == 0, (TextureMappingData)null, portions);

            // Runs after construction so that it can see the finished solid. It only adds a log
            // message.
            construct_es9_to_es10_repair_info(solidEntity, portions, hasEnvironmentMap);

            LoadCommonData(solidEntity);

            return solidEntity;
        }

        private Entity LoadBoreholeEntity()
        {
            // A borehole has no geometry in the stream: only common data follows the label.
            BoreholeEntity borehole_entity = new(null, true, false);

            LoadCommonData(borehole_entity);

            return borehole_entity;
        }

        private Entity LoadContourSurfaceMesh()
        {
            // Border vertices and border triangles are present only for writer versions at or
            // above this value.
            const double deprecatedContourSurfaceMeshColorTriangleList = 1.002;
            double version = _shDoc.getVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL");

            var meshType = (Mesh.natureType)_shCurrentElement.ReadInt32();

            // The edge style is read only to advance the stream.
            _ = (Mesh.edgeStyleType)_shCurrentElement.ReadInt32();

            List<Point3D> verts = [];
            LoadPointList(verts);

            int num_triangles = _shCurrentElement.ReadInt32();

            List<IndexTriangle> triangles = [];

            if (1.004 < version)
            {
                List<(int, int, int)> intTriplets = [];
                LoadIntTripletList(intTriplets);

                LoadTrianglesFromIntTripletList(meshType, num_triangles, triangles, intTriplets);
            }
            else
            {
                for (int t = 0; t < num_triangles; ++t)
                {
                    triangles.Add(LoadTriangle(meshType));
                }
            }

            List<Point3D> borderVerts = [];
            List<ColorTriangle> borderTriangles = [];

            // A NaN version fails this test, so unversioned files read no border data.
            if (deprecatedContourSurfaceMeshColorTriangleList <= version)
            {
                LoadPointList(borderVerts);

                int num_borderTriangles = _shCurrentElement.ReadInt32();
                for (int bt = 0; bt < num_borderTriangles; ++bt)
                    borderTriangles.Add(LoadTriangle(meshType) as ColorTriangle);
            }

            // Cast<ColorTriangle>() requires every main triangle to be a ColorTriangle or null.
            // The initializer then assigns the vertex and triangle arrays again.
            ContourSurfaceMesh contourSurfaceMeshEntity = new(verts, triangles.Cast<ColorTriangle>().ToList(), borderVerts, borderTriangles)
            {
                Vertices = verts.ToArray(),
                Triangles = triangles.ToArray()
            };

            LoadCommonData(contourSurfaceMeshEntity);

            return contourSurfaceMeshEntity;
        }

        private Entity LoadEdgyMeshWithoutGeometry()
        {
            EdgyMesh edgyMesh_entity = new();

            LoadCommonData(edgyMesh_entity);
            
            // The edge colour is the last value, read after the common data.
            edgyMesh_entity.EdgeColour = LoadColour();

            return edgyMesh_entity;
        }

        private Entity LoadEdgyMeshWithGeometry()
        {
            double version = _shDoc.getVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL");

            EdgyMesh edgyMesh_entity = new();

            var meshType = (Mesh.natureType)_shCurrentElement.ReadInt32();

            _ = (Mesh.edgeStyleType)_shCurrentElement.ReadInt32();

            List<Point3D> verts = [];
            // A negative stored count marks that there are no vertices and leaves Vertices null.
            if (LoadPointList(verts) < 0) // there are no vertices
                verts = null;

            int num_triangles = _shCurrentElement.ReadInt32();

            List<IndexTriangle> triangles = null;
            // With zero or fewer triangles nothing further is read for them, not even the triplet
            // list, and Triangles stays null.
            if (0 < num_triangles)
            {
                triangles = [];
                if (1.004 < version)
                {
                    List<(int, int, int)> intTriplets = [];
                    LoadIntTripletList(intTriplets);

                    LoadTrianglesFromIntTripletList(meshType, num_triangles, triangles, intTriplets);
                }
                else
                {
                    for (int t = 0; t < num_triangles; ++t)
                    {
                        triangles.Add(LoadTriangle(meshType));
                    }
                }
            }

            List<PointF> textureCoords = [];
            int num_textureCoords = _shCurrentElement.ReadInt32();
            for (int t = 0; t < num_textureCoords; ++t)
            {
                textureCoords.Add(LoadPointF());
            }

            // Null lists become null arrays; otherwise the collection expressions copy the lists
            // into arrays.
            if (triangles is null)
                edgyMesh_entity.Triangles = null;
            else
                edgyMesh_entity.Triangles = [.. triangles];

            if (verts is null)
                edgyMesh_entity.Vertices = null;
            else
                edgyMesh_entity.Vertices = [.. verts];

            edgyMesh_entity.TextureCoords = [.. textureCoords];

            // Common data and then the edge colour follow the geometry, the same tail as the
            // geometry-free variant.
            LoadCommonData(edgyMesh_entity);

            edgyMesh_entity.EdgeColour = LoadColour();

            return edgyMesh_entity;
        }

        private Solid.EdgeData LoadEdgeData()
        {
            Solid.EdgeData ed = new();
            // Legacy edge in its own nested element: seven ints (type, begin and end vertex,
            // previous and next edge, previous and next face), then an angle narrowed to float.
            SerialHierarchicalObjectElement shEdge = _shCurrentElement.ReadObjectElement();
            ed.Type = shEdge.ReadInt32();
            ed.BeginVertex = shEdge.ReadInt32();
            ed.EndVertex = shEdge.ReadInt32();
            ed.PreviousEdge = shEdge.ReadInt32();
            ed.NextEdge = shEdge.ReadInt32();
            ed.PreviousFace = shEdge.ReadInt32();
            ed.NextFace = shEdge.ReadInt32();
            ed.Angle = (float)shEdge.ReadDouble();
            return ed;
        }

        /// <summary>
        /// Same fields as LoadEdgeData, but read from a shared element passed in, so consecutive
        /// calls walk consecutive edges.
        /// </summary>
        private void LoadEdgeDataToList(List<Solid.EdgeData> edgeDatas, SerialHierarchicalObjectElement shEdge)
        {
            Solid.EdgeData ed = new();
            ed.Type = shEdge.ReadInt32();
            ed.BeginVertex = shEdge.ReadInt32();
            ed.EndVertex = shEdge.ReadInt32();
            ed.PreviousEdge = shEdge.ReadInt32();
            ed.NextEdge = shEdge.ReadInt32();
            ed.PreviousFace = shEdge.ReadInt32();
            ed.NextFace = shEdge.ReadInt32();
            ed.Angle = (float)shEdge.ReadDouble();
            edgeDatas.Add(ed);
        }

        private Solid.Face LoadFace()
        {
            return new()
            {
                FaceLabel = _shCurrentElement.ReadInt32(),
                FirstContour = _shCurrentElement.ReadInt32(),
            };
        }

        private Solid.Cycle LoadCycle()
        {
            return new()
            {
                FirstEdge = _shCurrentElement.ReadInt32(),
                NextContour = _shCurrentElement.ReadInt32(),
            };
        }

        private System.Windows.Media.SolidColorBrush LoadSolidColorBrush()
        {
            // Four bytes (red, green, blue, alpha) in a nested element, reordered for the WPF
            // colour.
            SerialHierarchicalObjectElement shBrush = _shCurrentElement.ReadObjectElement();
            byte red = shBrush.ReadByte();
            byte green = shBrush.ReadByte();
            byte blue = shBrush.ReadByte();
            byte alpha = shBrush.ReadByte();

            return new(System.Windows.Media.Color.FromArgb(alpha, red, green, blue));
        }

        private Font LoadFont()
        {
            // Font family name, then the size as a single.
            SerialHierarchicalObjectElement textShFont = _shCurrentElement.ReadObjectElement();
            string fontFamily = textShFont.ReadString();
            float fontSize = textShFont.ReadSingle();

            return new(fontFamily, fontSize);
        }

        private Color LoadColour()
        {
            // Same byte order as the common-data colour, but inside its own nested element.
            SerialHierarchicalObjectElement shColor = _shCurrentElement.ReadObjectElement();
            byte red = shColor.ReadByte();
            byte green = shColor.ReadByte();
            byte blue = shColor.ReadByte();
            byte alpha = shColor.ReadByte();

            return Color.FromArgb(alpha, red, green, blue);
        }

        private Vector2D LoadVector2D()
        {
            // Two doubles in a nested element.
            SerialHierarchicalObjectElement vdShArray = _shCurrentElement.ReadObjectElement();
            double x = vdShArray.ReadDouble();
            double y = vdShArray.ReadDouble();
            return new(x, y);
        }

        private void construct_es9_to_es10_repair_info(Solid es10_solid, List<Solid.Portion> portions, int type)
        {
            // Without a document there is no metadata to check, so nothing is logged.
            if (_shDoc == null)
                return;

            const double es10Version = 10.0;
            System.Version readVersion = null;
            // The version string is parsed with System.Version. A missing key or an unparsable
            // value leaves readVersion null, which counts as old. For example, "9.2.1" gives major
            // 9 and triggers the message, while "10.0" does not.
            if (_shDoc.Metadata.TryGetValue("EYESHOT_VERSION_LABEL", out string versionString))
                System.Version.TryParse(versionString, out readVersion);


            if (readVersion == null || readVersion.Major < es10Version)
            {
                // No message is added when either the solid or its portion list is null.
                if (es10_solid == null || portions == null)
                    return;

                string message = "Deprecated geometry:" + Environment.NewLine +
                    "Please re-divide to upgrade to latest geometry; otherwise, model may be inconsistent";

                if (!_logMessages.Contains(message))
                    _logMessages.Add(message);
            }
        }

        /// <summary>
        /// Exposes the collected messages read-only. Nothing in this class clears them, so they
        /// accumulate across every entity loaded by this instance.
        /// </summary>
        public IReadOnlyCollection<string> LogMessages => _logMessages;
    }
}
