/*
 * Serializes Eyeshot entities into a hierarchical object document. WriteElement picks a writer
 * from the entity's type name; that writer opens one named object on the element list, writes the
 * geometry as flat values and nested named children, appends the shared colour, material, line
 * weight, visibility and data fields, and closes the object. Composite curves, multi-linear paths
 * and regions hand each child to a fresh writer whose element list is the container's own object,
 * so children nest inside it. All helpers share the current element field, so each entity writer
 * sets it before calling them, and helpers that open a named child restore it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point = devDept.Eyeshot.Entities.Point;
using Region = devDept.Eyeshot.Entities.Region;

namespace LORRAVIA
{
    /// <summary>
    /// Holds per-call state: each WriteElement call replaces the document, list and current element
    /// fields, so one instance writes one entity at a time and child entities get their own
    /// instance.
    /// </summary>
    public class LORRAVIAEntityFactoryWriter : IEntityFactoryWriter // Class to create the XElement List for saving an LORRAVIA compatible mdata file.
    {
        #region properties

        // there is one main document, the element list, which can contain one or more current elements on which to write
        private SerialHierarchicalDocumentWithMetadata _shDoc;
        /// <summary>
        /// Parent on which every entity writer begins and ends its named object; for a nested child
        /// this is the container's open object.
        /// </summary>
        private SerialHierarchicalObjectElement _shElementList;
        /// <summary>
        /// Object currently receiving values. Every entity writer replaces it with the object it
        /// opens, so the value passed into WriteElement is only kept when nothing is written, as
        /// for the null marker type.
        /// </summary>
        private SerialHierarchicalObjectElement _shCurrentElement;
        /// <summary>
        /// When null, EdgyMesh entities are written with full mesh geometry; otherwise only common
        /// data and edge colour are written. It is handed to every nested writer so children follow
        /// the same choice.
        /// </summary>
        private readonly ICAD3DProject _cadProject;

        #endregion

        #region constructors

        /// <summary>
        /// cad_project may be null; that choice only matters for the EdgyMesh case in WriteElement
        /// and is carried into nested writers.
        /// </summary>
        public LORRAVIAEntityFactoryWriter(ICAD3DProject cad_project)
        {
            _cadProject = cad_project;
        }

        #endregion

        #region methods

        /// <summary>
        /// Dispatches on the type name string from EyeshotBinWriter.GetEntityType, so a subclass
        /// whose name is not listed falls to the default case. Several names share one writer; for
        /// example SubSelectableMesh and ColouredMesh are both written as a "Mesh" object. Each
        /// writer appends one object to element_list, with children nested inside it. Nothing is
        /// written for the null marker type or for unlisted types that are neither a
        /// MultiLinearPath nor a Mesh.
        /// </summary>
        public void WriteElement(Entity entity, SerialHierarchicalDocumentWithMetadata doc,
            SerialHierarchicalObjectElement element_list, SerialHierarchicalObjectElement current_element)
        {
            // _shDoc is only forwarded to nested writers; nothing here writes to it directly.
            _shDoc = doc;
            _shElementList = element_list;
            _shCurrentElement = current_element;

            switch (EyeshotBinWriter.GetEntityType(entity))
            {
                // This is the same marker string that AddCommonData writes for a null material or
                // null entity data; an entity reported with it produces no output.
                case "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}":
                    CreateXElementForNull(entity);
                    break;
                case "devDept.Eyeshot.Entities.Point":
                    CreateXElementForPoint(entity);
                    break;
                case "devDept.Eyeshot.Entities.Line":
                    CreateXElementForLine(entity);
                    break;
                case "devDept.Eyeshot.Entities.PointCloud":
                    CreateXElementForPointCloud(entity);
                    break;
                case "devDept.Eyeshot.Entities.FastPointCloud":
                    CreateXElementForFastPointCloud(entity);
                    break;
                case "devDept.Eyeshot.Entities.Arc":
                    CreateXElementForArc(entity);
                    break;
                case "devDept.Eyeshot.Entities.Circle":
                    CreateXElementForCircle(entity);
                    break;
                case "devDept.Eyeshot.Entities.EllipticalArc":
                    CreateXElementForEllipticalArc(entity);
                    break;
                case "devDept.Eyeshot.Entities.Ellipse":
                    CreateXElementForEllipse(entity);
                    break;
                case "devDept.Eyeshot.Entities.Curve":
                    CreateXElementForCurve(entity);
                    break;
                case "devDept.Eyeshot.Entities.CompositeCurve":
                    CreateXElementForCompositeCurve(entity);
                    break;
                case "Eyeshot3DView.MultiLinearPath":
                case "LORRAVIA.MultiLinearPath":
                    CreateXElementForMultiLinearPath(entity);
                    break;
                case "devDept.Eyeshot.Entities.LinearPath":
                case "LORRAVIA.SubSelectableLinearPath":
                    CreateXElementForLinearPath(entity);
                    break;
                case "devDept.Eyeshot.Entities.LinearDim":
                    CreateXElementForLinearDim(entity);
                    break;
                case "devDept.Eyeshot.Entities.Region":
                    CreateXElementForRegion(entity);
                    break;
                case "LORRAVIA.ContourSurfaceMesh":
                case "LORRAVIA.LORRAVIAContourMesh":
                    CreateXElementForContourSurfaceMesh(entity);
                    break;
                case "devDept.Eyeshot.Entities.Mesh":
                case "LORRAVIA.SubSelectableMesh":
                case "CM2Util.ColouredMesh":
                    CreateXElementForMesh(entity);
                    break;
                case "devDept.Eyeshot.Entities.FemMesh":
                    CreateXElementForFemMesh(entity);
                    break;
                case "devDept.Eyeshot.Entities.Solid":
                    CreateXElementForSolid(entity);
                    break;
                case "LORRAVIA.BoreholeEntity":
                    CreateXElementForBoreholeEntity(entity);
                    break;
                // A null project selects the geometry form, written as "EdgyMeshGeometry"; with a
                // project, only an "EdgyMesh" object holding common data and edge colour is
                // written.
                case "LORRAVIA.EdgyMesh":
                    if (_cadProject == null)
                    {
                        CreateXElementForEdgyMeshWithGeometry(entity);
                    }
                    else
                    {
                        CreateXElementForEdgyMeshWithoutGeometry(entity);
                    }

                    break;
                // The never-drawn variant gets its own object name, while the drawn
                // AnnotationPolyline below is written as an ordinary "LinearPath", so the two are
                // told apart only by that name.
                case "LORRAVIA.AnnotationPolylineNeverDrawn":
                    CreateXElementForAnnotationPolyline(entity);
                    break;

                case "LORRAVIA.AnnotationPolyline":
                    CreateXElementForLinearPath(entity);
                    break;

                // Type tests catch subclasses whose names are unlisted. MultiLinearPath is tested
                // first, and anything that is neither a MultiLinearPath nor a Mesh is skipped
                // without output.
                default:
                    if ((object)entity is MultiLinearPath)
                    {
                        CreateXElementForMultiLinearPath(entity);
                        break;
                    }

                    if ((object)entity is Mesh)
                    {
                        CreateXElementForMesh((Entity)entity);
                    }

                    break;
            }

        }

        /// <summary>
        /// Writes nothing and opens no object, so a null marker entity leaves no trace in the
        /// element list.
        /// </summary>
        private void CreateXElementForNull(Entity entity)
        {
        }

        /// <summary>
        /// Appends the fields shared by every entity object in a fixed order: colour method as int,
        /// colour R, G, B, A, material name, line weight, visibility, a literal 0, then entity data
        /// as text. A null material name or null entity data is replaced by the marker string, so
        /// the field count never changes. It writes to _shCurrentElement, which the caller must
        /// already have set to the entity's open object.
        /// </summary>
        private void AddCommonData(Entity entity)
        {
            _shCurrentElement.Write((int)entity.ColorMethod);
            _shCurrentElement.Write(entity.Color.R);
            _shCurrentElement.Write(entity.Color.G);
            _shCurrentElement.Write(entity.Color.B);
            _shCurrentElement.Write(entity.Color.A);

            if (entity.MaterialName == null)
            {
                _shCurrentElement.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shCurrentElement.Write(entity.MaterialName);
            }

            _shCurrentElement.Write(Convert.ToDouble(entity.LineWeight));
            _shCurrentElement.Write(entity.Visible);
            // A fixed 0 fills this slot for every entity.
            _shCurrentElement.Write(0);

            if (entity.EntityData == null)
            {
                _shCurrentElement.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                // Only the ToString form of the entity data is stored.
                _shCurrentElement.Write(entity.EntityData.ToString());
            }
        }

        private void CreateXElementForPoint(Entity entity)
        {
            Point p = entity as Point;

            _shCurrentElement = _shElementList.beginWriteNewObject("Point");

            // The point's colour is written twice: here as a named child with a leading 4 and the
            // bytes in A, R, G, B order, and again in R, G, B, A order inside the common data.
            CreateXElementForByteArray(p.Color, "ColorArray");
            CreateXElementForPoint3D(p.Position, "PointArray");

            // common for all entities
            AddCommonData(p);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Drawing style and nature go first as ints, then the vertex count and a "V" child holding
        /// X, Y, Z for each point.
        /// </summary>
        private void CreateXElementForPointCloud(Entity entity)
        {
            PointCloud pCloud = entity as PointCloud;

            _shCurrentElement = _shElementList.beginWriteNewObject("PointCloud");

            _shCurrentElement.Write((int)pCloud.DrawingStyle);
            _shCurrentElement.Write((int)pCloud.Nature);
            // pointcloud.Vertices is List and each field is Point3D.
            CreateXElementForVertices(pCloud.Vertices);

            // common for all entities
            AddCommonData(pCloud);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// The count written is the number of floats in the flat array, not the number of points.
        /// Each float is written directly on the object rather than inside a child.
        /// </summary>
        private void CreateXElementForFastPointCloud(Entity entity)
        {
            FastPointCloud fpc = entity as FastPointCloud;

            _shCurrentElement = _shElementList.beginWriteNewObject("FastPointCloud");

            // fpc.PointArray is float[];
            _shCurrentElement.Write(fpc.PointArray.Length);

            foreach (float f in fpc.PointArray)
            {
                _shCurrentElement.Write(f);
            }

            // common for all entities
            AddCommonData(fpc);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Start and end points are separate named children, each holding X, Y, Z.
        /// </summary>
        private void CreateXElementForLine(Entity entity)
        {
            Line l = entity as Line;

            _shCurrentElement = _shElementList.beginWriteNewObject("Line");

            CreateXElementForPoint3D(l.StartPoint, "StartPoint");
            CreateXElementForPoint3D(l.EndPoint, "EndPoint");

            // common for all entities
            AddCommonData(l);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Order is fixed for a serial reader: domain interval (t0, t1), centre, plane origin and
        /// X/Y axes, radius, then common data.
        /// </summary>
        private void CreateXElementForArc(Entity entity)
        {
            Arc a = entity as Arc;

            _shCurrentElement = _shElementList.beginWriteNewObject("Arc");

            CreateXElementForInterval(a.Domain, "Domain");
            CreateXElementForPoint3D(a.Center, "Center");
            CreateXElementForPlane(a.Plane);
            _shCurrentElement.Write(a.Radius);

            // common for all entities
            AddCommonData(a);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Same layout as the arc writer, without the domain interval.
        /// </summary>
        private void CreateXElementForCircle(Entity entity)
        {
            Circle c = entity as Circle;

            _shCurrentElement = _shElementList.beginWriteNewObject("Circle");

            CreateXElementForPoint3D(c.Center, "Center");
            CreateXElementForPlane(c.Plane);
            _shCurrentElement.Write(c.Radius);

            // common for all entities
            AddCommonData(c);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Like the arc writer, but with RadiusX then RadiusY in place of a single radius.
        /// </summary>
        private void CreateXElementForEllipticalArc(Entity entity)
        {
            EllipticalArc ea = entity as EllipticalArc;

            _shCurrentElement = _shElementList.beginWriteNewObject("EllipticalArc");

            CreateXElementForInterval(ea.Domain, "Domain");
            CreateXElementForPoint3D(ea.Center, "Center");
            CreateXElementForPlane(ea.Plane);
            _shCurrentElement.Write(ea.RadiusX);
            _shCurrentElement.Write(ea.RadiusY);

            // common for all entities
            AddCommonData(ea);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Like the elliptical arc writer, without the domain interval.
        /// </summary>
        private void CreateXElementForEllipse(Entity entity)
        {
            Ellipse e = entity as Ellipse;

            _shCurrentElement = _shElementList.beginWriteNewObject("Ellipse");

            CreateXElementForPoint3D(e.Center, "Center");
            CreateXElementForPlane(e.Plane);
            _shCurrentElement.Write(e.RadiusX);
            _shCurrentElement.Write(e.RadiusY);

            // common for all entities
            AddCommonData(e);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Writes the degree, the knot count followed by each knot, then the control point count
        /// followed by one "ControlPoints" child per point holding X, Y, Z, W. For example, a
        /// degree-2 curve with 6 knots and 3 control points writes 2, 6, six knot values, 3, then
        /// three children.
        /// </summary>
        private void CreateXElementForCurve(Entity entity)
        {
            Curve c = entity as Curve;

            _shCurrentElement = _shElementList.beginWriteNewObject("Curve");

            _shCurrentElement.Write(c.Degree);

            _shCurrentElement.Write(c.KnotVector.Length);
            for (int i = 0; i < c.KnotVector.Length; ++i)
            {
                _shCurrentElement.Write(c.KnotVector[i]);
            }

            _shCurrentElement.Write(c.ControlPoints.Length);
            for (int i = 0; i < c.ControlPoints.Length; ++i)
            {
                CreateXElementForPoint4D(c.ControlPoints[i], "ControlPoints");
            }
            // common for all entities
            AddCommonData(c);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Writes the curve count, then gives each curve to a new writer whose element list is this
        /// composite's open object, so every sub-curve becomes a nested object before the
        /// composite's own common data. A fresh writer is needed because WriteElement overwrites
        /// the list and current element fields; reusing this instance would leave them pointing at
        /// the child when AddCommonData and endWriteNewObject run.
        /// </summary>
        private void CreateXElementForCompositeCurve(Entity entity)
        {
            CompositeCurve cc = entity as CompositeCurve;

            _shCurrentElement = _shElementList.beginWriteNewObject("CompositeCurve");

            _shCurrentElement.Write(cc.CurveList.Count);

            for (int i = 0; i < cc.CurveList.Count; ++i)
            {
                // Null is enough here because the nested writer opens its own object and sets its
                // current element before writing anything.
                SerialHierarchicalObjectElement localCurrentElement = null;
                // Passes the same project, so nested EdgyMesh children follow the outer writer's
                // geometry choice.
                LORRAVIAEntityFactoryWriter localefw = new LORRAVIAEntityFactoryWriter(_cadProject);
                localefw.WriteElement(cc.CurveList[i] as Entity, _shDoc, _shCurrentElement, localCurrentElement);
            }

            // common for all entities
            AddCommonData(cc);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Same nesting scheme as the composite curve writer, applied to each entry of
        /// Line_segments.
        /// </summary>
        private void CreateXElementForMultiLinearPath(Entity entity)
        {
            MultiLinearPath mlp = entity as MultiLinearPath;

            _shCurrentElement = _shElementList.beginWriteNewObject("MultiLinearPath");

            _shCurrentElement.Write(mlp.Line_segments.Count);

            for (int i = 0; i < mlp.Line_segments.Count; ++i)
            {
                SerialHierarchicalObjectElement localCurrentElement = null;
                LORRAVIAEntityFactoryWriter localefw = new LORRAVIAEntityFactoryWriter(_cadProject);
                localefw.WriteElement(mlp.Line_segments[i], _shDoc, _shCurrentElement, localCurrentElement);
            }

            // common for all entities
            AddCommonData(mlp);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Writes only the vertices and common data, under the name "NeverDrawnLinearPath".
        /// </summary>
        private void CreateXElementForAnnotationPolyline(Entity entity)
        {
            AnnotationPolylineNeverDrawn apnd = entity as AnnotationPolylineNeverDrawn;

            _shCurrentElement = _shElementList.beginWriteNewObject("NeverDrawnLinearPath");

            CreateXElementForVertices(apnd.Vertices);

            // common for all entities
            AddCommonData(apnd);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Vertex count plus a "V" child of X, Y, Z triples. This writer is also used for
        /// SubSelectableLinearPath and for drawn annotation polylines.
        /// </summary>
        private void CreateXElementForLinearPath(Entity entity)
        {
            LinearPath lp = entity as LinearPath;

            _shCurrentElement = _shElementList.beginWriteNewObject("LinearPath");

            CreateXElementForVertices(lp.Vertices);

            // common for all entities
            AddCommonData(lp);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Plane first, then the two extension line points, the dimension line position and Height,
        /// then common data.
        /// </summary>
        private void CreateXElementForLinearDim(Entity entity)
        {
            LinearDim dim = entity as LinearDim;

            _shCurrentElement = _shElementList.beginWriteNewObject("LinearDim");

            CreateXElementForPlane(dim.Plane);
            CreateXElementForPoint3D(dim.ExtLine1, "ExtLine1");
            CreateXElementForPoint3D(dim.ExtLine2, "ExtLine2");
            CreateXElementForPoint3D(dim.DimLinePosition, "DimLinePosition");

            _shCurrentElement.Write(dim.Height);

            // common for all entities
            AddCommonData(dim);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Contours are nested like composite curve children, but the plane comes after them,
        /// between the contours and the common data.
        /// </summary>
        private void CreateXElementForRegion(Entity entity)
        {
            Region region = entity as Region;

            _shCurrentElement = _shElementList.beginWriteNewObject("Region");

            _shCurrentElement.Write(region.ContourList.Count);

            for (int i = 0; i < region.ContourList.Count; ++i)
            {
                var localCurrentElement = (SerialHierarchicalObjectElement)null;
                var localefw = new LORRAVIAEntityFactoryWriter(_cadProject);
                localefw.WriteElement((Entity)region.ContourList[i], _shDoc, _shCurrentElement, localCurrentElement);
            }

            CreateXElementForPlane(region.Plane);

            // common for all entities
            AddCommonData(region);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Nature and edge style are written as ints before the triangles, because the triangle
        /// layout that follows depends on the nature. A mesh without texture coordinates writes a 0
        /// count in place of the coordinate list, so the layout keeps the same shape.
        /// </summary>
        private void CreateXElementForMesh(Entity entity)
        {
            Mesh m = entity as Mesh;

            _shCurrentElement = _shElementList.beginWriteNewObject("Mesh");
            _shCurrentElement.Write((int)m.MeshNature);
            _shCurrentElement.Write((int)m.EdgeStyle);
            CreateXElementForVertices(m.Vertices);
            CreateXElementForTriangles(m.Triangles, m.MeshNature);

            if (m.TextureCoords != null)
            {
                CreateXElementForTextureCoords(m.TextureCoords);
            }
            else
            {
                _shCurrentElement.Write(0);
            }

            // common for all entities
            AddCommonData(m);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Only vertices and tetrahedral elements are written, with no nature or edge style before
        /// them.
        /// </summary>
        private void CreateXElementForFemMesh(Entity entity)
        {
            FemMesh m = entity as FemMesh;

            _shCurrentElement = _shElementList.beginWriteNewObject("FemMesh");
            CreateXElementForVertices(m.Vertices);
            CreateXElementForFElements(m.Elements);

            // common for all entities
            AddCommonData(m);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Writes the count, then one named child per coordinate holding X and Y as doubles.
        /// </summary>
        private void CreateXElementForTextureCoords(PointF[] textureCoordinates)
        {
            _shCurrentElement.Write(textureCoordinates.Length);

            foreach (PointF f in textureCoordinates)
            {
                CreateXElementForPointF(f, "TextureCoordinatePoint");
            }
        }

        /// <summary>
        /// The count written first is the number of triangles, but the triplet list that follows
        /// holds one to three entries per triangle depending on nature. Vertex indices always come
        /// first, then colour for colour natures, texture indices for rich natures and normals for
        /// smooth natures. For example, two ColorSmooth triangles write 2, then a list of 6
        /// triplets: V, RGB, N for the first and the same for the second. Each cast needs the
        /// triangle's runtime type to match the nature, otherwise it throws InvalidCastException.
        /// </summary>
        private void CreateXElementForTriangles(IndexTriangle[] triangles, Mesh.natureType nature)
        {
            _shCurrentElement.Write(triangles.Length);

            List<(int, int, int)> triList = new List<(int, int, int)>();

            foreach (IndexTriangle t in triangles)
            {
                triList.Add((t.V1, t.V2, t.V3));

                if (nature == Mesh.natureType.Plain)
                {
                    continue;
                }
                if (nature == Mesh.natureType.ColorPlain || nature == Mesh.natureType.MulticolorPlain)
                {
                    ColorTriangle ct = (ColorTriangle)t;
                    // Colour bytes are widened to int so they fit the int triplet list.
                    triList.Add(((int)ct.R, (int)ct.G, (int)ct.B));
                    continue;
                }
                if (nature == Mesh.natureType.RichPlain)
                {
                    RichTriangle rt = (RichTriangle)t;
                    triList.Add((rt.T1, rt.T2, rt.T3));
                    continue;
                }
                if (nature == Mesh.natureType.Smooth || nature == Mesh.natureType.MulticolorSmooth)
                {
                    SmoothTriangle st = (SmoothTriangle)t;
                    triList.Add((st.N1, st.N2, st.N3));
                    continue;
                }
                if (nature == Mesh.natureType.ColorSmooth)
                {
                    ColorSmoothTriangle cst = (ColorSmoothTriangle)t;
                    triList.Add(((int)cst.R, (int)cst.G, (int)cst.B));
                    triList.Add((cst.N1, cst.N2, cst.N3));
                }
                else
                {
                    // Any nature not matched above adds nothing after the vertex indices.
                    if (nature != Mesh.natureType.RichSmooth)
                        continue;
                    RichSmoothTriangle rst = (RichSmoothTriangle)t;
                    triList.Add((rst.T1, rst.T2, rst.T3));
                    triList.Add((rst.N1, rst.N2, rst.N3));
                }
            }

            CreateXElementForIntTriplets(triList);
        }

        /// <summary>
        /// The try block first reads each value the write step will use. If any read throws, the
        /// solid is regenerated with Regen(0) before writing goes on. The write step then records
        /// an open/closed flag, the texture mapping or the marker string, the portion count, and
        /// for each portion its id, edge data, faces, cycles and vertices, followed by common data.
        /// </summary>
        private void CreateXElementForSolid(Entity entity)
        {
            Solid solid = entity as Solid;

            try
            {
                bool isClosed = solid.IsClosed;

                if (solid.TextureMapping != null)
                {
                    var mappingMode = solid.TextureMapping.MappingMode;
                    var scaleX = solid.TextureMapping.ScaleX;
                    var scaleY = solid.TextureMapping.ScaleY;
                    var max = solid.TextureMapping.Max;
                    var xMax = max.X;
                    var yMax = max.Y;
                    var zMax = max.Z;
                    var min = solid.TextureMapping.Min;
                    var xMin = min.X;
                    var yMin = min.Y;
                    var zMin = min.Z;
                }

                int numPortions = solid.Portions.Count;

                for (int solidPort = 0; solidPort < solid.Portions.Count; solidPort++)
                {
                    var solidPortion = solid.Portions[solidPort];
                    var solidId = solidPortion.Id;

                    int edgeDats = solidPortion.EdgeDatas.Length;
                    Solid.EdgeData[] edgeData = solidPortion.EdgeDatas;
                    for (int idx = 0; idx < edgeData.Length; idx++)
                    {
                        double angle = Convert.ToDouble(edgeData[idx].Angle);
                    }

                    int faces = solidPortion.Faces.Length;
                    foreach (Solid.Face face in solidPortion.Faces)
                    {
                        var faceLabel = face;
                    }

                    int cycles = solidPortion.Cycles.Length;
                    foreach (Solid.Cycle cycle in solidPortion.Cycles)
                    {
                        var firstEdge = cycle;
                    }

                    var vertices = solidPortion.Vertices;
                    var numVertices = vertices.Length;
                    foreach (Point3D p in solidPortion.Vertices)
                    {
                        var xp = p.X;
                        var yp = p.Y;
                        var zp = p.Z;
                    }
                }

                var colorMethod = solid.ColorMethod;
                var red = solid.Color.R;
                var blue = solid.Color.G;
                var green = solid.Color.B;
                var alpha = solid.Color.A;

                if (solid.MaterialName != null)
                {
                    var materialName = solid.MaterialName;
                }

                var lineWeight = Convert.ToDouble(solid.LineWeight);

                var visible = solid.Visible;

                if (solid.EntityData != null)
                {
                    var edData = solid.EntityData.ToString();
                }
            }
            catch (Exception)
            {
                // Regeneration runs only after a failed read; an exception thrown by the later
                // writes is not caught here.
                solid.Regen(0);
            }

            _shCurrentElement = _shElementList.beginWriteNewObject("Solid");

            // Writes 1 for an open solid and 0 for a closed one.
            _shCurrentElement.Write(!solid.IsClosed ? 1 : 0);

            // The literal "Mapping" or the marker string tells a reader whether the mapping mode,
            // scales and the Max and Min points follow.
            if (solid.TextureMapping != null)
            {
                _shCurrentElement.Write("Mapping");
                _shCurrentElement.Write((int)solid.TextureMapping.MappingMode);
                _shCurrentElement.Write(solid.TextureMapping.ScaleX);
                _shCurrentElement.Write(solid.TextureMapping.ScaleY);
                CreateXElementForPoint3D(solid.TextureMapping.Max, "Max");
                CreateXElementForPoint3D(solid.TextureMapping.Min, "Min");
            }
            else
            {
                _shCurrentElement.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }

            // Each portion's id and four lists follow in a fixed order; the edge data list is the
            // only one that puts its values in a child object.
            _shCurrentElement.Write(solid.Portions.Count);

            for (int sldport = 0; sldport < solid.Portions.Count; sldport++)
            {
                Solid.Portion solidPort = solid.Portions[sldport];
                _shCurrentElement.Write(solidPort.Id);
                CreateXElementForEdgeData(solidPort.EdgeDatas);
                CreateXElementForFaces(solidPort.Faces);
                CreateXElementForCycles(solidPort.Cycles);
                CreateXElementForVertices(solidPort.Vertices);
            }

            // remaining data (not depending on the type of entity) must be common for all entities
            AddCommonData(solid);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Only the common data is written; the object holds no geometry.
        /// </summary>
        private void CreateXElementForBoreholeEntity(Entity entity)
        {
            BoreholeEntity be = entity as BoreholeEntity;

            this._shCurrentElement = this._shElementList.beginWriteNewObject("BoreholeEntity");

            // common for all entities
            AddCommonData(be);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Writes a fixed 2 and the edge style, then two vertex and triangle sets: ColPoints with
        /// ColTris, then YieldPoints with YieldTris. Each triangle set is written as ColorPlain, so
        /// every triangle contributes vertex indices and an RGB triplet. For example, three colour
        /// triangles write 3 and then a list of 6 triplets.
        /// </summary>
        private void CreateXElementForContourSurfaceMesh(Entity entity)
        {
            ContourSurfaceMesh csm = entity as ContourSurfaceMesh;
            _shCurrentElement = _shElementList.beginWriteNewObject("ContourSurfaceMesh");
            _shCurrentElement.Write(2);
            _shCurrentElement.Write((int)csm.EdgeStyle);
            Point3D[] array = csm.ColPoints.ToArray();
            CreateXElementForVertices(array);
            ColorTriangle[] triangles = csm.ColTris.ToArray();
            CreateXElementForTriangles(triangles, Mesh.natureType.ColorPlain);

            array = csm.YieldPoints.ToArray();
            CreateXElementForVertices(array);
            triangles = csm.YieldTris.ToArray();
            CreateXElementForTriangles(triangles, Mesh.natureType.ColorPlain);

            // common for all entities
            AddCommonData(csm);

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Common data comes before the edge colour here, unlike most entities, where common data
        /// ends the object. The edge colour is a named child holding R, G, B, A.
        /// </summary>
        private void CreateXElementForEdgyMeshWithoutGeometry(Entity entity)
        {
            EdgyMesh em = entity as EdgyMesh;

            _shCurrentElement = _shElementList.beginWriteNewObject("EdgyMesh");

            // common for all entities
            AddCommonData(em);

            CreateXElementForColour(em.EdgeColour, "EdgeColour");

            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Unlike the plain mesh writer, null vertices or null triangles write -1 in place of the
        /// count, so a reader can tell a missing array from an empty one, which writes 0. As in the
        /// form without geometry, the edge colour follows the common data.
        /// </summary>
        private void CreateXElementForEdgyMeshWithGeometry(Entity entity)
        {
            EdgyMesh m = entity as EdgyMesh;

            _shCurrentElement = _shElementList.beginWriteNewObject("EdgyMeshGeometry");
            _shCurrentElement.Write((int)m.MeshNature);
            _shCurrentElement.Write((int)m.EdgeStyle);

            if (m.Vertices == null)
            {
                _shCurrentElement.Write(-1);
            }
            else
            {
                CreateXElementForVertices(m.Vertices);
            }

            if (m.Triangles == null)
            {
                _shCurrentElement.Write(-1);
            }
            else
            {
                CreateXElementForTriangles(m.Triangles, m.MeshNature);
            }

            if (m.TextureCoords != null)
            {
                CreateXElementForTextureCoords(m.TextureCoords);
            }
            else
            {
                _shCurrentElement.Write(0);
            }

            // common for all entities
            AddCommonData(m);

            CreateXElementForColour(m.EdgeColour, "EdgeColour");
            _shElementList.endWriteNewObject();
        }

        /// <summary>
        /// Opens a named child under the current element, writes R, G, B, A, closes it through the
        /// parent and restores the current element, so later writes land on the parent again.
        /// </summary>
        private void CreateXElementForSolidColorBrush(System.Windows.Media.SolidColorBrush brush, string header)
        {
            // keep track of the current element, which will become the parent after adding a new one
            SerialHierarchicalObjectElement parentElement = _shCurrentElement;

            System.Windows.Media.Color c = brush.Color;

            _shCurrentElement = parentElement.beginWriteNewObject(header);
            _shCurrentElement.Write(c.R);
            _shCurrentElement.Write(c.G);
            _shCurrentElement.Write(c.B);
            _shCurrentElement.Write(c.A);

            // set the current element back to the parent, in order to add the next child
            parentElement.endWriteNewObject();
            _shCurrentElement = parentElement;
        }

        /// <summary>
        /// Same save-and-restore pattern as the brush writer, storing the font name and size.
        /// </summary>
        private void CreateXElementForFont(Font font, string header)
        {
            // keep track of the current element, which will become the parent after adding a new one
            SerialHierarchicalObjectElement parentElement = _shCurrentElement;

            _shCurrentElement = parentElement.beginWriteNewObject(header);
            _shCurrentElement.Write(font.Name);
            _shCurrentElement.Write(font.Size);

            // set the current element back to the parent, in order to add the next child
            parentElement.endWriteNewObject();
            _shCurrentElement = parentElement;
        }

        /// <summary>
        /// Same save-and-restore pattern, for a System.Drawing colour in R, G, B, A order.
        /// </summary>
        private void CreateXElementForColour(Color colour, string header)
        {
            // keep track of the current element, which will become the parent after adding a new one
            SerialHierarchicalObjectElement parentElement = _shCurrentElement;

            _shCurrentElement = parentElement.beginWriteNewObject(header);
            _shCurrentElement.Write(colour.R);
            _shCurrentElement.Write(colour.G);
            _shCurrentElement.Write(colour.B);
            _shCurrentElement.Write(colour.A);

            // set the current element back to the parent, in order to add the next child
            parentElement.endWriteNewObject();
            _shCurrentElement = parentElement;
        }

        /// <summary>
        /// Same save-and-restore pattern, writing X and Y.
        /// </summary>
        private void CreateXElementForVector2D(Vector2D v, string header)
        {
            // keep track of the current element, which will become the parent after adding a new one
            SerialHierarchicalObjectElement parentElement = _shCurrentElement;

            _shCurrentElement = parentElement.beginWriteNewObject(header);
            _shCurrentElement.Write(v.X);
            _shCurrentElement.Write(v.Y);

            // set the current element back to the parent, in order to add the next child
            parentElement.endWriteNewObject();
            _shCurrentElement = parentElement;
        }

        /// <summary>
        /// Writes the count, then FirstEdge and NextContour for each cycle, flat on the current
        /// element with no child objects.
        /// </summary>
        private void CreateXElementForCycles(Solid.Cycle[] cycles)
        {
            _shCurrentElement.Write(cycles.Length);

            foreach (Solid.Cycle cy in cycles)
            {
                _shCurrentElement.Write(cy.FirstEdge);
                _shCurrentElement.Write(cy.NextContour);
            }
        }

        /// <summary>
        /// Writes the count, then FaceLabel and FirstContour pairs, flat on the current element.
        /// </summary>
        private void CreateXElementForFaces(Solid.Face[] faces)
        {
            _shCurrentElement.Write(faces.Length);

            foreach (Solid.Face fa in faces)
            {
                _shCurrentElement.Write(fa.FaceLabel);
                _shCurrentElement.Write(fa.FirstContour);
            }
        }

        /// <summary>
        /// The count goes on the current element, then a single "EdgeData" child holds eight values
        /// per edge in a fixed order, so three edges give 24 values. Angle is converted to double.
        /// </summary>
        private void CreateXElementForEdgeData(Solid.EdgeData[] edgeData)
        {
            _shCurrentElement.Write(edgeData.Length);

            SerialHierarchicalObjectElement localEL = _shCurrentElement.beginWriteNewObject("EdgeData");
            foreach (Solid.EdgeData ed in edgeData)
            {
                localEL.Write(ed.Type);
                localEL.Write(ed.BeginVertex);
                localEL.Write(ed.EndVertex);
                localEL.Write(ed.PreviousEdge);
                localEL.Write(ed.NextEdge);
                localEL.Write(ed.PreviousFace);
                localEL.Write(ed.NextFace);
                localEL.Write(Convert.ToDouble(ed.Angle));
            }
            // The child is closed through the element that began it, matching the begin/end
            // pairing used throughout.
            _shCurrentElement.endWriteNewObject();
        }

        // Use this for compatibility with existing code
        private void CreateXElementForVertices(IReadOnlyList<Point3D> vertices)
        {
            CreateXElementForVertices(vertices, _shCurrentElement);
        }

        // Use this from other places
        public static void CreateXElementForVertices(IReadOnlyList<Point3D> vertices, SerialHierarchicalObjectElement current_element)
        {
            current_element.Write(vertices.Count);
            SerialHierarchicalObjectElement shV = current_element.beginWriteNewObject("V");
            foreach (Point3D p in vertices)
            {
                CreateXElementListForPoint3D(p, shV);
            }
            current_element.endWriteNewObject();
        }

        // Use this for compatibility with existing code
        private void CreateXElementForIntTriplets(IReadOnlyList<(int, int, int)> tuples)
        {
            CreateXElementForIntTriplets(tuples, _shCurrentElement);
        }

        // Use this from other places
        public static void CreateXElementForIntTriplets(IReadOnlyList<(int, int, int)> tuples, SerialHierarchicalObjectElement current_element)
        {
            current_element.Write(tuples.Count);
            SerialHierarchicalObjectElement shTT = current_element.beginWriteNewObject("T");
            foreach ((int,int,int) tuple in tuples)
            {
                CreateXElementListForIntTriplet(tuple, shTT);
            }
            current_element.endWriteNewObject();
        }

        /// <summary>
        /// Writes a named child holding the value 4 followed by the colour's A, R, G and B bytes.
        /// </summary>
        private void CreateXElementForByteArray(System.Drawing.Color color, string name)
        {
            SerialHierarchicalObjectElement shL = _shCurrentElement.beginWriteNewObject(name);
            shL.Write(4);
            shL.Write(color.A);
            shL.Write(color.R);
            shL.Write(color.G);
            shL.Write(color.B);
            _shCurrentElement.endWriteNewObject();
        }

        /// <summary>
        /// Each Tetra4 or Tetra10 becomes its own named child holding 4 or 10 node indices, taken
        /// from Connection in order.
        /// </summary>
        private void CreateXElementForFElements(devDept.Eyeshot.Fem.Element[] tets)
        {
            // The count includes only Tetra4 and Tetra10 elements, since only those write an
            // object; other element types are skipped.
            _shCurrentElement.Write(tets.Count(e => e is devDept.Eyeshot.Fem.Tetra4 || e is devDept.Eyeshot.Fem.Tetra10));

            SerialHierarchicalObjectElement shL;
            foreach (devDept.Eyeshot.Fem.Element t in tets)
            {
                if (t is devDept.Eyeshot.Fem.Tetra4)
                {
                    shL = _shCurrentElement.beginWriteNewObject("Tetra4");
                    shL.Write(t.Connection[0]);
                    shL.Write(t.Connection[1]);
                    shL.Write(t.Connection[2]);
                    shL.Write(t.Connection[3]);
                    _shCurrentElement.endWriteNewObject();
                }
                else if (t is devDept.Eyeshot.Fem.Tetra10)
                {
                    shL = _shCurrentElement.beginWriteNewObject("Tetra10");
                    shL.Write(t.Connection[0]);
                    shL.Write(t.Connection[1]);
                    shL.Write(t.Connection[2]);
                    shL.Write(t.Connection[3]);
                    shL.Write(t.Connection[4]);
                    shL.Write(t.Connection[5]);
                    shL.Write(t.Connection[6]);
                    shL.Write(t.Connection[7]);
                    shL.Write(t.Connection[8]);
                    shL.Write(t.Connection[9]);
                    _shCurrentElement.endWriteNewObject();
                }
            }
        }

        // Use this for compatibility with existing code
        private void CreateXElementForPoint3D(Point3D p, string pointName)
        {
            CreateXElementForPoint3D(p, pointName, _shCurrentElement);
        }

        // Use this from other places
        public static void CreateXElementForPoint3D(Point3D p, string pointName, SerialHierarchicalObjectElement current_element)
        {
            SerialHierarchicalObjectElement localEL = current_element.beginWriteNewObject(pointName);
            localEL.Write(p.X);
            localEL.Write(p.Y);
            localEL.Write(p.Z);
            current_element.endWriteNewObject();
        }

        /// <summary>
        /// Writes X, Y, Z directly onto shP without opening a child, which is how the vertices
        /// writer packs all points into one "V" object.
        /// </summary>
        public static void CreateXElementListForPoint3D(Point3D p, SerialHierarchicalObjectElement shP)
        {
            shP.Write(p.X);
            shP.Write(p.Y);
            shP.Write(p.Z);
        }

        /// <summary>
        /// Named child holding X, Y, Z, W, used for curve control points.
        /// </summary>
        private void CreateXElementForPoint4D(Point4D p, string pointName)
        {
            SerialHierarchicalObjectElement localEL = _shCurrentElement.beginWriteNewObject(pointName);
            localEL.Write(p.X);
            localEL.Write(p.Y);
            localEL.Write(p.Z);
            localEL.Write(p.W);
            _shCurrentElement.endWriteNewObject();
        }

        /// <summary>
        /// Named child holding X, Y, Z; unlike the Vector2D writer, it leaves the current element
        /// field unchanged.
        /// </summary>
        private void CreateXElementForVector3D(Vector3D v, string vectorName)
        {
            SerialHierarchicalObjectElement shV = _shCurrentElement.beginWriteNewObject(vectorName);
            shV.Write(v.X);
            shV.Write(v.Y);
            shV.Write(v.Z);
            _shCurrentElement.endWriteNewObject();
        }

        /// <summary>
        /// Float coordinates are converted to double before writing.
        /// </summary>
        private void CreateXElementForPointF(PointF p, string pointName)
        {
            SerialHierarchicalObjectElement shP = _shCurrentElement.beginWriteNewObject(pointName);
            shP.Write(Convert.ToDouble(p.X));
            shP.Write(Convert.ToDouble(p.Y));
            _shCurrentElement.endWriteNewObject();
        }

        /// <summary>
        /// Writes Item1, Item2 and Item3 flat onto shP, the counterpart of the flat point writer
        /// for index triplets.
        /// </summary>
        public static void CreateXElementListForIntTriplet((int,int,int) tuple, SerialHierarchicalObjectElement shP)
        {
            shP.Write(tuple.Item1);
            shP.Write(tuple.Item2);
            shP.Write(tuple.Item3);
        }

        /// <summary>
        /// Named child holding t0 then t1.
        /// </summary>
        private void CreateXElementForInterval(Interval i, string name)
        {
            SerialHierarchicalObjectElement localEL = _shCurrentElement.beginWriteNewObject(name);
            localEL.Write(i.t0);
            localEL.Write(i.t1);
            _shCurrentElement.endWriteNewObject();
        }

        // Use this for compatibility with existing code
        private void CreateXElementForPlane(Plane plane)
        {
            CreateXElementForPlane(plane, _shCurrentElement);
        }

        // Use this from other places
        public static void CreateXElementForPlane(Plane plane, SerialHierarchicalObjectElement current_element)
        {
            CreateXElementForPoint3D(plane.Origin, "Origin", current_element);
            CreateXElementForPoint3D(plane.AxisX.AsPoint, "VectorX", current_element);
            CreateXElementForPoint3D(plane.AxisY.AsPoint, "VectorY", current_element);
        }
        #endregion
    }
}
