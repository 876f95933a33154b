/*
 * Rebuilds devDept Eyeshot entities from a binary stream of tagged records. Every record and most
 * small values are framed by strings read with BinaryReader.ReadString. LoadElements reads a block
 * header and a count, and LoadElement reads each record's opening tag. LoadEntity picks a
 * type-specific loader from that tag, and LoadElement then consumes the closing tag. Each loader
 * reads its geometry first and calls LoadCommonData last, so the shared attribute block always
 * follows the geometry. All methods advance one shared reader, so the order of reads is the file
 * format, and composite entities recurse through LoadElement.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using devDept.Geometry;
using System.Linq;
using System.Windows.Media;
using System.Drawing;

namespace LORRAVIA
{
    /// <summary>
    /// Using LegacyEyeshotBinReader instead of DeswikRFCBinReader can load a file
    /// saved with legacy code from before the excision of Eyeshot related things.
    /// 
    /// Given a BinaryReader r on enough of a file, the normal use is:
    /// 
    /// var LegacyEyeshotBinReader eyeReader = new LegacyEyeshotBinReader(r);
    /// var entities = eyeReader.LoadElements();
    /// </summary>
    public class LegacyEyeshotBinReader
    {
        /// <summary>
        /// The only state: one stream that every loader advances in turn. Each method must read
        /// exactly the fields that were written, in the same order and with the same widths (double
        /// versus single, Int32 versus byte), or every later read is misaligned.
        /// </summary>
        private BinaryReader reader;

        public LegacyEyeshotBinReader(BinaryReader r)
        {
            // The reader is only stored here. Nothing is read in the constructor, and nothing in
            // this class disposes the reader.
            this.reader = r;
        }

        /// <summary>
        /// Loads the list of entities (elements) from the reader.
        /// </summary>
        public Entity[] LoadElements()
        {
            // The header string is read only to move past it. Its value is never compared, so a
            // stream that does not start with this block is not detected here.
            string xElementsTopTag = reader.ReadString(); // <ELEMENTS> 
            // With a count of zero or a negative count the loop does not run, and an empty array
            // is returned after the closing tag is read.
            int initNum = reader.ReadInt32();

            var entities = new List<Entity>();

            for (int i = 0; i < initNum; i++)
            {
                // An unrecognised entity tag gives a null, which is added to the list as is, so
                // the returned array can contain nulls.
                entities.Add(LoadElement());
            }
            string xElementsBottomTag = reader.ReadString(); // </ELEMENTS> 
            return entities.ToArray();
        }
        /// <summary>
        /// Loads a single entity (element) from the reader.
        /// </summary>
        public Entity LoadElement()
        {
            // Throws InsufficientExecutionStackException when the stack is nearly used up. This
            // guards the recursion: CompositeCurve, MultiLinearPath and Region each call back into
            // LoadElement for their children, so deeply nested data ends in a catchable exception
            // rather than a stack overflow.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            // The opening tag, for example "<Line>", is the only thing that decides which loader
            // reads the body.
            string xEntity = reader.ReadString();
            var entity = LoadEntity(xEntity);
            // Closing tag, read and discarded. If the tag was unrecognised, LoadEntity read no
            // body bytes, so this read starts where the body would be.
            string xEntityBottomTag = reader.ReadString();

            return entity;
        }
        /// <summary>
        /// Loads an Eyeshot entity from a BinaryReader, given the type name (as a string).
        /// </summary>
        public Entity LoadEntity(string xEntity)
        {
            // Stays null for any tag not listed below, and no body bytes are consumed in that
            // case.
            Entity e = null;

            // A string switch compares ordinally and is case-sensitive, and the tags must include
            // the angle brackets, so "<line>" or "Line" matches nothing.
            switch (xEntity)
            {
                case "<Point>":
                    e = this.LoadPoint();
                    break;
                case "<Line>":
                    e = LoadLine();
                    break;
                case "<FastPointCloud>":
                    e = LoadFastPointCloud();
                    break;
                case "<PointCloud>":
                    e = LoadPointCloud();
                    break;
                case "<Arc>":
                    e = LoadArc();
                    break;
                case "<Circle>":
                    e = LoadCircle();
                    break;
                case "<Curve>":
                    e = LoadCurve();
                    break;
                case "<CompositeCurve>":
                    e = LoadCompositeCurve();
                    break;
                case "<MultiLinearPath>":
                    e = LoadMultiLinearPath();
                    break;
                case "<LinearPath>":
                    e = LoadLinearPath();
                    break;
                case "<LinearDim>":
                    e = LoadLinearDim();
                    break;
                case "<Region>":
                    e = LoadRegion();
                    break;
                case "<Mesh>":
                    e = LoadMesh();
                    break;
                case "<FemMesh>":
                    e = LoadFemMesh();
                    break;
                case "<Solid>":
                    e = LoadSolid();
                    break;
                case "<BoreholeEntity>":
                    e = LoadBoreholeEntity();
                    break;
                // "<EdgyMesh>" carries only the common block and an edge colour, while
                // "<EdgyMeshGeometry>" puts the mesh header, vertices, triangles and texture
                // coordinates in front of those.
                case "<EdgyMesh>":
                    e = LoadEdgyMeshWithoutGeometry();
                    break;
                case "<EdgyMeshGeometry>":
                    e = LoadEdgyMeshWithGeometry();
                    break;
                case "<NeverDrawnLinearPath>":
                    e = LoadNeverDrawnLinearPath();
                    break;
            }

            return e;
        }

        //////////////////////////////////////////////
        // Common stuff
        //////////////////////////////////////////////
        /// <summary>
        /// Common stuff in loading common data for entities.
        /// </summary>
        private void LoadCommonData(Entity entity)
        {
            // The fixed layout is: colour method Int32, colour bytes, material name, line weight
            // as a double, visibility Boolean, a counted list of doubles, and an entity data
            // string.
            entity.ColorMethod = (colorMethodType)reader.ReadInt32();
            byte R = reader.ReadByte();
            byte G = reader.ReadByte();
            byte B = reader.ReadByte();
            byte A = reader.ReadByte();
            // The bytes are stored in R, G, B, A order and reordered here into FromArgb's
            // alpha-first arguments. For example, stored bytes 255, 0, 0, 128 give a red with
            // alpha 128.
            entity.Color = System.Drawing.Color.FromArgb(A, R, G, B);
            string materialName = reader.ReadString();
            // This exact string marks "no material". In that case MaterialName keeps whatever
            // value the entity already had.
            if (materialName != "No MaterialName")
                entity.MaterialName = materialName;
            // No field is read for this, so the line weight method is byLayer for every entity
            // loaded here.
            entity.LineWeightMethod = colorMethodType.byLayer;
            // The weight is stored as an 8-byte double and narrowed to float, which can lose
            // precision.
            var lineWeigthTemp = (float)reader.ReadDouble();
            entity.LineWeight = lineWeigthTemp;
            entity.Visible = reader.ReadBoolean();
            // A count followed by that many 8-byte doubles. They have to be read so that the
            // reader ends up at the entity data string.
            int floatCount = reader.ReadInt32();
            if (0 < floatCount)
            {
                List<float> floatList = new List<float>();
                for (int index = 0; index < floatCount; ++index)
                    floatList.Add((float)reader.ReadDouble());
            }
            string entityDat = reader.ReadString();
            // The sentinel is replaced with the entity's ToString() text, so EntityData never ends
            // up holding the sentinel itself.
            if (entityDat == "No EntityData")
                entityDat = entity.ToString();
            entity.EntityData = entityDat;
        }

        //////////////////////////////////////////////
        // Point loading
        //////////////////////////////////////////////
        /// <summary>
        /// Load a Point
        /// </summary>
        Entity LoadPoint()
        {
            // For points only, a byte array comes before the coordinates. LoadByteArray returns
            // null when the stored count is negative.
            byte[] color = LoadByteArray();
            var point3d = LoadPoint3D();
            var point = new devDept.Eyeshot.Entities.Point(point3d.X, point3d.Y, point3d.Z);

            if (color != null)
            {
                point.ColorMethod = colorMethodType.byLayer;
                // Three bytes are taken as R, G, B with full alpha. Four bytes are taken as A, R,
                // G, B, which is the opposite order to the common block. Any other length leaves
                // the colour unchanged.
                if (color.Length == 3)
                    point.Color = System.Drawing.Color.FromArgb(255, color[0], color[1], color[2]);
                else if (color.Length == 4)
                    point.Color = System.Drawing.Color.FromArgb(color[0], color[1], color[2], color[3]);
            }

            // Runs after the byte-array colour and sets ColorMethod and Color again from the
            // common block, so the values from the common block are the ones that remain.
            this.LoadCommonData(point);
            return point;
        }
        
        //////////////////////////////////////////////
        // Line stuff
        //////////////////////////////////////////////
        /// <summary>
        /// Load a Line
        /// </summary>
        Entity LoadLine()
        {
            // The first point read is passed as Line's first constructor argument, and the second
            // point as its second.
            Point3D p2 = this.LoadPoint3D();
            Point3D p1 = this.LoadPoint3D();

            var line = new Line(p2, p1);
            LoadCommonData(line);
            return line;
        }


        //////////////////////////////////////////////
        // Point Cloud stuff
        //////////////////////////////////////////////
        /// <summary>
        /// Load a PointCloud
        /// </summary>
        Entity LoadPointCloud()
        {
            // An Int32 is read and dropped. The cloud is then built as PointCloud(0, 1, nature),
            // so no point coordinates are read for this tag.
            this.reader.ReadInt32();
            PointCloud.natureType nature = (PointCloud.natureType)reader.ReadInt32();
            var cloud = new PointCloud(0, 1, nature);

            this.LoadCommonData(cloud);
            return cloud;
        }
        /// <summary>
        /// Load a FastPointCloud
        /// </summary>
        Entity LoadFastPointCloud()
        {
            // Unlike most values in this format, these are 4-byte singles read with ReadSingle.
            // They are passed to FastPointCloud as one flat array in stored order.
            int initNum = reader.ReadInt32();
            var tmpPointValues = new List<float>();
            for (int i = 0; i < initNum; ++i)
            {
                tmpPointValues.Add(reader.ReadSingle());
            }

            FastPointCloud cloud = new FastPointCloud(tmpPointValues.ToArray());

            this.LoadCommonData(cloud);
            return cloud;
        }

        //////////////////////////////////////////////
        // Arc stuff
        //////////////////////////////////////////////
        /// <summary>
        /// Load an arc
        /// </summary>
        Entity LoadArc()
        {
            //Interval 
            var interval = this.LoadInterval();       
            // Layout is interval, centre, plane, then radius. The interval's t0 and t1 are passed
            // as the last two Arc arguments in that order.
            Point3D center = this.LoadPoint3D();
            Plane plane = this.LoadPlane();
            double radius = this.reader.ReadDouble();
            var arc = new Arc(plane, center, radius, interval.t0, interval.t1);

            LoadCommonData(arc);
            return arc;
        }

        //////////////////////////////////////////////
        // Circle stuff
        //////////////////////////////////////////////
        /// <summary>
        /// Load a Circle
        /// </summary>
        Entity LoadCircle()
        {
            // Same layout as an arc, but without the leading interval.
            Point3D center = this.LoadPoint3D();
            Plane plane = this.LoadPlane();
            double radius = this.reader.ReadDouble();
            var c = new Circle(plane, center, radius);

            LoadCommonData(c);
            return c;
        }

        //////////////////////////////////////////////
        // Curve stuff
        //////////////////////////////////////////////
        /// <summary>
        /// Load an Eyeshot Curve
        /// </summary>
        Entity LoadCurve()
        {
            // The first Int32 is passed straight through as Curve's first constructor argument. It
            // is followed by a counted list of 8-byte knot values and then a counted list of
            // tagged Point4D records.
            int initNum = this.reader.ReadInt32();
            var knotsList = new List<double>();
            int count = reader.ReadInt32();
            for (int index = 0; index < count; ++index) knotsList.Add(this.reader.ReadDouble());
            var controlPointsList = new List<Point4D>();
            count = reader.ReadInt32();

            for (int index = 0; index < count; ++index) controlPointsList.Add(this.LoadPoint4D());
            // The knot and control-point arrays are passed without checking whether their lengths
            // agree with each other or with the first argument.
            var curve = new Curve(initNum, knotsList.ToArray(), controlPointsList.ToArray(), true);
            
            LoadCommonData(curve);
            return curve;
        }
        /// <summary>
        /// Load an Eyeshot CompositeCurve
        /// </summary>
        Entity LoadCompositeCurve()
        {
            // Each sub-curve is a complete tagged element read recursively. `as ICurve` turns a
            // non-curve entity, or the null from an unknown tag, into a null list item.
            int curveCount = this.reader.ReadInt32();
            var entityList = new List<ICurve>();
            for (int index = 0; index < curveCount; ++index)
            {
                var ent = this.LoadElement();
                entityList.Add(ent as ICurve);
            }

            // The composite curve's own common block is read only after all of its children,
            // including their common blocks, have been read.
            CompositeCurve compCurve = new CompositeCurve(entityList);

            LoadCommonData(compCurve);
            return compCurve;
        }
        /// <summary>
        /// Load an eyeshot LinearPath
        /// </summary>
        Entity LoadLinearPath()
        {
            // A vertex count followed by that many tagged Point3D records.
            var vertices = new List<Point3D>();
            this.LoadPointList(vertices);
            var linPath = new LinearPath(vertices);

            LoadCommonData(linPath);
            return linPath;
        }
        /// <summary>
        /// Load an eyeshot field 8 AnnotationPolylineNeverDrawn (only used for a sequence of free-floating points to be drawn in the fieldNote.)
        /// </summary>
        Entity LoadNeverDrawnLinearPath()
        {
            // Same body layout as LinearPath; only the opening tag differs.
            var vertices = new List<Point3D>();
            this.LoadPointList(vertices);
            var annotPolyNeverDrawn = new AnnotationPolylineNeverDrawn(vertices);

            LoadCommonData(annotPolyNeverDrawn);
            return annotPolyNeverDrawn;
        }
        /// <summary>
        /// Load an eyeshot MultiLinearPath
        /// </summary>
        Entity LoadMultiLinearPath()
        {
            int pathCount = this.reader.ReadInt32();
            var entityList = new List<LinearPath>();

            for (int index = 0; index < pathCount; ++index)
            {
                // Each child is a full recursive element. If the child is not a LinearPath, or its
                // tag is unknown, ent is null and ent.Vertices throws NullReferenceException.
                LinearPath ent = this.LoadElement() as LinearPath;
                // Only the child's vertices are carried over into a new LinearPath, so the colour,
                // material and visibility read for the child are not part of the copy.
                var cpy = new LinearPath(ent.Vertices);
                entityList.Add(cpy);
            }

            var multiLinearPath = new MultiLinearPath(entityList);

            LoadCommonData(multiLinearPath);
            return multiLinearPath;
        }


        //////////////////////////////////////////////
        // Dimension stuff
        //////////////////////////////////////////////
        /// <summary>
        /// Load an eyeshot LinearDim
        /// </summary>
        Entity LoadLinearDim()
        {
            // Layout is plane, first and second dimension points, reference point, then an 8-byte
            // overall size.
            Plane plane = this.LoadPlane();
            Point3D pDim1 = this.LoadPoint3D();
            Point3D pDim2 = this.LoadPoint3D();
            Point3D pRef = this.LoadPoint3D();
            double overallSize = reader.ReadDouble();

            LinearDim linearDim = new LinearDim(plane, pDim1, pDim2, pRef, overallSize);

            LoadCommonData(linearDim);

            return linearDim;
        }

        //////////////////////////////////////////////
        // Array loading
        //////////////////////////////////////////////
        /// <summary>
        /// Load a byte array
        /// </summary>
        private byte[] LoadByteArray()
        {
            byte[] byteArray = null;
            reader.ReadString(); // <ByteArray> for debugging purposes
            int initNum = reader.ReadInt32();
            // A negative count yields null, and a count of zero yields an empty array. For
            // example, a stored count of -1 returns null after both tags are read.
            if (0 <= initNum)
            {
                var byteList = new List<byte>();
                for (int i = 0; i < initNum; ++i)
                {
                    byteList.Add(reader.ReadByte());
                }
                byteArray = byteList.ToArray();
            }
            // The closing tag is read whether or not the count was negative, so a null result
            // still leaves the reader correctly placed.
            reader.ReadString(); // </ByteArray> for debugging purposes
            return byteArray;
        }
        /// <summary>
        /// Load a float array
        /// </summary>
        private float[] LoadFloatArray()
        {
            reader.ReadString(); // <FloatArray> for debugging purposes
            // A negative count simply skips the loop, so this never returns null. Values are
            // 4-byte singles.
            int initNum = reader.ReadInt32();
            var floatList = new List<float>();
            for (int i = 0; i < initNum; ++i)
            {
                floatList.Add(reader.ReadSingle());
            }
            reader.ReadString(); // </FloatArray> for debugging purposes
            return floatList.ToArray();
        }

        //////////////////////////////////////////////
        // List of objects loading
        //////////////////////////////////////////////
        /// <summary>
        /// Load a list of Point3Ds
        /// </summary>
        public int LoadPointList(IList<Point3D> verts)
        {
            // Appends to the caller's list without clearing it. The stored count is returned even
            // when it is negative, and in that case nothing is added. LoadEdgyMeshWithGeometry
            // relies on that negative return.
            int count = reader.ReadInt32();
            for (int index = 0; index < count; ++index)
                verts.Add(this.LoadPoint3D());
            return count;
        }

        //////////////////////////////////////////////
        // Specific objects loading
        //////////////////////////////////////////////
        /// <summary>
        /// Load a Point3D
        /// </summary>
        private Point3D LoadPoint3D()
        {
            // Each point costs two tag strings plus three 8-byte doubles.
            reader.ReadString(); // <Point3D> for debugging purposes
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            double z = reader.ReadDouble();
            reader.ReadString(); // </Point3D> for debugging purposes
            return new Point3D(x, y, z);
        }
        /// <summary>
        /// Load a Point4D
        /// </summary>
        private Point4D LoadPoint4D()
        {
            // As LoadPoint3D, but with a fourth double passed as the w component.
            reader.ReadString(); // <Point4D> for debugging purposes
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            double z = reader.ReadDouble();
            double w = reader.ReadDouble();
            reader.ReadString(); // </Point4D> for debugging purposes
            return new Point4D(x, y, z, w);
        }
        /// <summary>
        /// Load a Plane
        /// </summary>
        public Plane LoadPlane()
        {
            // A plane has no tags of its own. It is just three nested tagged records: the origin,
            // then the X axis, then the Y axis.
            Point3D origin = this.LoadPoint3D();
            Vector3D axisX = this.LoadVector3D();
            Vector3D axisY = this.LoadVector3D();
            return new Plane(origin, axisX, axisY);
        }
        /// <summary>
        /// Load an interval
        /// </summary>
        private Interval LoadInterval()
        {
            // Two 8-byte doubles between tags, passed in order as the interval's t0 and t1.
            reader.ReadString(); // <Interval> for debugging purposes
            double tax = reader.ReadDouble();
            double tbx = reader.ReadDouble();
            reader.ReadString(); // </Interval> for debugging purposes
            return new Interval(tax, tbx);
        }
        /// <summary>
        /// Load a vector3D
        /// </summary>
        private Vector3D LoadVector3D()
        {
            // Three 8-byte doubles between tags, in the same shape as a Point3D record.
            reader.ReadString(); // <Vector3D> for debugging purposes
            double dx = reader.ReadDouble();
            double dy = reader.ReadDouble();
            double dz = reader.ReadDouble();
            reader.ReadString(); // </Vector3D> for debugging purposes
            return new Vector3D(dx, dy, dz);
        }
        /// <summary>
        /// Load a Pointf
        /// </summary>
        private PointF LoadPointF()
        {
            reader.ReadString(); // <PointF> for debugging purposes
            // The two coordinates are stored as 8-byte doubles and narrowed to float for PointF.
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            reader.ReadString(); // </PointF> for debugging purposes
            return new PointF((float)x, (float)y);
        }

        //////////////////////////////////////////////
        // region
        //////////////////////////////////////////////
        /// <summary>
        /// Load an eyeshot region
        /// </summary>
        Entity LoadRegion()
        {
            // Layout is a contour count, that many full recursive elements, and then the plane.
            int contourCount = this.reader.ReadInt32();
            var entityList = new List<ICurve>();

            for (int index = 0; index < contourCount; ++index)
            {
                // A direct cast, unlike the `as` used for composite curves: a non-curve entity
                // throws InvalidCastException, while a null from an unknown tag passes through as
                // null.
                entityList.Add((ICurve)this.LoadElement());
            }

            Plane plane = this.LoadPlane();
            // The region is built empty, and its plane and contour list are then set directly.
            var region = new devDept.Eyeshot.Entities.Region(); region.Plane = plane; region.ContourList = entityList;

            LoadCommonData(region);
            return region;
        }
        
        //////////////////////////////////////////////
        // mesh
        //////////////////////////////////////////////
        /// <summary>
        /// Load an eyeshot Mesh
        /// </summary>
        Entity LoadMesh()
        {
            // The nature value decides the record layout of every triangle that follows, through
            // LoadTriangle. The order is nature, edge style, vertices, triangles, then texture
            // coordinates.
            Mesh.natureType nature = (Mesh.natureType)reader.ReadInt32();
            Mesh.edgeStyleType edgeStyle = (Mesh.edgeStyleType)reader.ReadInt32();
            var points = new List<Point3D>();
            this.LoadPointList(points);
            var triangles = new List<IndexTriangle>();
            int initNum = reader.ReadInt32();
            for (int i = 0; i < initNum; ++i)
            {
                triangles.Add(this.LoadTriangle(nature));
            }
            var textureCoords = new List<PointF>();
            // A count of texture coordinates followed by tagged PointF records. A count of zero
            // gives an empty array rather than null.
            initNum = reader.ReadInt32();
            for (int i = 0; i < initNum; ++i)
            {
                textureCoords.Add(LoadPointF());
            }

            Mesh mesh = new Mesh(nature, edgeStyle);
            // All three arrays are assigned after construction and are always non-null here, even
            // when their counts were zero or negative.
            mesh.Triangles = triangles.ToArray();
            mesh.Vertices = points.ToArray();
            mesh.TextureCoords = textureCoords.ToArray();

            LoadCommonData(mesh);
            return mesh;
        }
        /// <summary>
        /// Load an eyeshot FemMesh
        /// </summary>
        Entity LoadFemMesh()
        {
            IList<Point3D> nodes = new List<Point3D>();
            // The nodes are stored as ordinary tagged Point3D records, with no node ids.
            int initNum = reader.ReadInt32();
            for (int i = 0; i < initNum; ++i)
            {
                Point3D a = LoadPoint3D();
                // With this, we load an eyeshot FEM mesh as a RFC FEM mesh, with nodes specified to be eyeshot fem nodes as needed.
                nodes.Add(new devDept.Eyeshot.Fem.Node(a.X, a.Y, a.Z));
            }

            IList<devDept.Eyeshot.Fem.Element> elements = new List<devDept.Eyeshot.Fem.Element>();
            // The element count, with each element read by LoadTet, which picks its layout from
            // its own tag.
            initNum = reader.ReadInt32();
            for (int i = 0; i < initNum; ++i)
            {
                elements.Add(this.LoadTet());
            }
           
            FemMesh femMesh = new FemMesh(nodes, elements);
            // Regen is called with 0 on the finished mesh before the common block is read.
            femMesh.Regen(0);

            LoadCommonData(femMesh);
            return femMesh;
        }
        private devDept.Eyeshot.Fem.Element LoadTet()
        {
            // This tag chooses both the field layout and the material name, because the tag string
            // itself is passed to the Material constructor.
            string elemType = reader.ReadString();
            if (elemType == "<Tetra4>")
            {
                // "<Tetra4>" is followed by an id and three Int32 node fields, then a closing
                // string.
                int Id = reader.ReadInt32();
                int n1 = reader.ReadInt32();
                int n2 = reader.ReadInt32();
                int n3 = reader.ReadInt32();
                reader.ReadString();
                return new devDept.Eyeshot.Fem.Tetra4(Id, n1, n2, n3, new devDept.Graphics.Material(elemType));
            }
            if (elemType == "<Tetra10>")
            {
                // "<Tetra10>" is followed by an id and nine Int32 node fields, then a closing
                // string.
                int Id = reader.ReadInt32();
                int n1 = reader.ReadInt32();
                int n2 = reader.ReadInt32();
                int n3 = reader.ReadInt32();
                int n4 = reader.ReadInt32();
                int n5 = reader.ReadInt32();
                int n6 = reader.ReadInt32();
                int n7 = reader.ReadInt32();
                int n8 = reader.ReadInt32();
                int n9 = reader.ReadInt32();
                reader.ReadString();
                return new devDept.Eyeshot.Fem.Tetra10(Id, n1, n2, n3, n4, n5, n6, n7, n8, n9, new devDept.Graphics.Material(elemType));
            }
            // For any other tag nothing more is read, and an element with all-zero fields is
            // returned. The rest of that element's record stays unread in the stream.
            return new devDept.Eyeshot.Fem.Tetra4(0, 0, 0, 0, new devDept.Graphics.Material("Unhandled FEM Element Type."));
        }

        /// <summary>
        /// Load a triangle
        /// </summary>
        private IndexTriangle LoadTriangle(Mesh.natureType nature)
        {
            IndexTriangle indexTriangle = null;
            // Plain and MulticolorPlain share the vertex-only layout, and Smooth and
            // MulticolorSmooth share the vertex-plus-normal layout. A nature value not listed
            // returns null and reads nothing.
            switch (nature)
            {
                case Mesh.natureType.Plain:
                case Mesh.natureType.MulticolorPlain:
                    indexTriangle = this.LoadIndexTriangle();
                    break;
                case Mesh.natureType.ColorPlain:
                    indexTriangle = this.LoadColorPlainTriangle();
                    break;
                case Mesh.natureType.RichPlain:
                    indexTriangle = this.LoadRichPlainTriangle();
                    break;
                case Mesh.natureType.Smooth:
                case Mesh.natureType.MulticolorSmooth:
                    indexTriangle = this.LoadSmoothTriangle();
                    break;
                case Mesh.natureType.ColorSmooth:
                    indexTriangle = this.LoadColorSmoothTriangle();
                    break;
                case Mesh.natureType.RichSmooth:
                    indexTriangle = this.LoadRichSmoothTriangle();
                    break;
            }
            return indexTriangle;
        }

        /// <summary>
        /// Load a rich smooth triangle
        /// </summary>
        private IndexTriangle LoadRichSmoothTriangle()
        {
            // Three Point3D records are reused as integer triples. The first gives the vertex
            // indices, the second gives T1..T3 and the third gives N1..N3.
            var t = new RichSmoothTriangle();
            Point3D p1 = this.LoadPoint3D();
            Point3D p2 = this.LoadPoint3D();
            Point3D p3 = this.LoadPoint3D();
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 gives 2 and
            // 3.5 gives 4. A value outside the Int32 range throws OverflowException.
            t.V1 = Convert.ToInt32(p1.X);
            t.V2 = Convert.ToInt32(p1.Y);
            t.V3 = Convert.ToInt32(p1.Z);
            t.N1 = Convert.ToInt32(p3.X);
            t.N2 = Convert.ToInt32(p3.Y);
            t.N3 = Convert.ToInt32(p3.Z);
            t.T1 = Convert.ToInt32(p2.X);
            t.T2 = Convert.ToInt32(p2.Y);
            t.T3 = Convert.ToInt32(p2.Z);
            return t;
        }
        /// <summary>
        /// Load a color regular smooth triangle
        /// </summary>
        private IndexTriangle LoadColorSmoothTriangle()
        {
            // The first record gives the vertex indices, the second gives the colour channels, and
            // the third gives N1..N3.
            var t = new ColorSmoothTriangle();
            Point3D p1 = this.LoadPoint3D();
            Point3D p2 = this.LoadPoint3D();
            Point3D p3 = this.LoadPoint3D();
            t.V1 = Convert.ToInt32(p1.X);
            t.V2 = Convert.ToInt32(p1.Y);
            t.V3 = Convert.ToInt32(p1.Z);
            t.N1 = Convert.ToInt32(p3.X);
            t.N2 = Convert.ToInt32(p3.Y);
            t.N3 = Convert.ToInt32(p3.Z);
            // Convert.ToByte rounds the same way as ToInt32 and throws OverflowException for
            // values outside 0 to 255. For example, 255.4 gives 255 and 256 throws.
            t.R = Convert.ToByte(p2.X);
            t.G = Convert.ToByte(p2.Y);
            t.B = Convert.ToByte(p2.Z);
            return t;
        }
        /// <summary>
        /// Load a regular smooth triangle
        /// </summary>
        private IndexTriangle LoadSmoothTriangle()
        {
            // Two records: the first gives the vertex indices and the second gives N1..N3.
            var t = new SmoothTriangle();
            Point3D p1 = this.LoadPoint3D();
            Point3D p2 = this.LoadPoint3D();
            t.V1 = Convert.ToInt32(p1.X);
            t.V2 = Convert.ToInt32(p1.Y);
            t.V3 = Convert.ToInt32(p1.Z);
            t.N1 = Convert.ToInt32(p2.X);
            t.N2 = Convert.ToInt32(p2.Y);
            t.N3 = Convert.ToInt32(p2.Z);
            return t;
        }
        /// <summary>
        /// Load a rich plain triangle
        /// </summary>
        private IndexTriangle LoadRichPlainTriangle()
        {
            // Two records: the first gives the vertex indices and the second gives T1..T3.
            var t = new RichTriangle();
            Point3D p1 = this.LoadPoint3D();
            Point3D p2 = this.LoadPoint3D();
            t.V1 = Convert.ToInt32(p1.X);
            t.V2 = Convert.ToInt32(p1.Y);
            t.V3 = Convert.ToInt32(p1.Z);
            t.T1 = Convert.ToInt32(p2.X);
            t.T2 = Convert.ToInt32(p2.Y);
            t.T3 = Convert.ToInt32(p2.Z);
            return t;
        }
        /// <summary>
        /// Load a plain colored triangle
        /// </summary>
        private IndexTriangle LoadColorPlainTriangle()
        {
            // Two records: the first gives the vertex indices and the second gives the R, G and B
            // channels, each rounded with Convert.ToByte.
            var t = new ColorTriangle();
            Point3D p1 = this.LoadPoint3D();
            Point3D p2 = this.LoadPoint3D();
            t.V1 = Convert.ToInt32(p1.X);
            t.V2 = Convert.ToInt32(p1.Y);
            t.V3 = Convert.ToInt32(p1.Z);
            t.R = Convert.ToByte(p2.X);
            t.G = Convert.ToByte(p2.Y);
            t.B = Convert.ToByte(p2.Z);
            return t;
        }
        /// <summary>
        /// Load a basic triangle
        /// </summary>
        private IndexTriangle LoadIndexTriangle()
        {
            // A single Point3D record whose X, Y and Z hold the three vertex indices.
            var t = new IndexTriangle();
            Point3D p = this.LoadPoint3D();
            t.V1 = Convert.ToInt32(p.X);
            t.V2 = Convert.ToInt32(p.Y);
            t.V3 = Convert.ToInt32(p.Z);
            return t;
        }

        //////////////////////////////////////////////
        // solid
        //////////////////////////////////////////////
        /// <summary>
        /// Load a solid entity
        /// </summary>
        Entity LoadSolid()
        {
            // Only a stored value of zero is taken as true for the Solid constructor's first
            // argument. For example, 0 gives true and 1 gives false.
            int initNum = reader.ReadInt32(); // closedAndManifoldAndWatertight
            // The string "Mapping" means that mapping fields follow. Any other string means that
            // the portion count comes next.
            if (reader.ReadString() == "Mapping")
            {
                // The mapping fields are an Int32 type, two 8-byte doubles and two tagged points,
                // and all of them must be read to stay aligned with the portion data.
                int mappingType = reader.ReadInt32();
                double scale = reader.ReadDouble();
                double angle = reader.ReadDouble();
                var point1 = this.LoadPoint3D();
                var point2 = this.LoadPoint3D();
                new TextureMappingData((textureMappingType)(byte)mappingType, scale, angle, point2, point1);
            }
            var portionList = new List<devDept.Eyeshot.Entities.Solid.Portion>();
            // Each portion is stored as an id, then counted edge data, face and cycle lists, then
            // a counted vertex list, always in that order.
            int portionCount = reader.ReadInt32();
            for (int index = 0; index < portionCount; ++index)
            {
                int portionId = reader.ReadInt32();
                var edgeDataList = new List<devDept.Eyeshot.Entities.Solid.EdgeData>();
                int edgeDataCount = reader.ReadInt32();
                for (int index2 = 0; index2 < edgeDataCount; ++index2)
                    edgeDataList.Add(this.LoadEdgeData());
                var faceList = new List<devDept.Eyeshot.Entities.Solid.Face>();
                int faceCount = reader.ReadInt32();
                for (int index2 = 0; index2 < faceCount; ++index2)
                    faceList.Add(this.LoadFace());
                var cycleList = new List<devDept.Eyeshot.Entities.Solid.Cycle>();
                int cycleCount = reader.ReadInt32();
                for (int index2 = 0; index2 < cycleCount; ++index2)
                    cycleList.Add(this.LoadCycle());
                var verts = new List<Point3D>();
                this.LoadPointList(verts);

                // The portion id read first is passed as the last constructor argument.
                devDept.Eyeshot.Entities.Solid.Portion portion = new devDept.Eyeshot.Entities.Solid.Portion(edgeDataList.ToArray(),
                                                     faceList.ToArray(),
                                                     cycleList.ToArray(),
                                                     verts.ToArray(),
                                                     portionId);
                portionList.Add(portion);
            }

            Solid solid = new Solid(initNum == 0, (devDept.Eyeshot.TextureMappingData)null, portionList.ToArray());

            LoadCommonData(solid);
            return solid;
        }

        //////////////////////////////////////////////
        // BoreholeEntity
        //////////////////////////////////////////////
        Entity LoadBoreholeEntity()
        {
            // No body fields are read for this tag. The entity is built with fixed arguments, and
            // only the common block is read.
            var b = new BoreholeEntity(null, true, false);

            LoadCommonData(b);
            return b;
        }

        //////////////////////////////////////////////
        // EdgyMesh
        //////////////////////////////////////////////
        Entity LoadEdgyMeshWithoutGeometry()
        {
            // Here the common block comes before the edge colour. This is the one place where data
            // follows the common block.
            var edgyMesh = new EdgyMesh();
            LoadCommonData(edgyMesh);
            edgyMesh.EdgeColour = this.LoadColour();
            return edgyMesh;
        }
        Entity LoadEdgyMeshWithGeometry()
        {
            var edgyMesh = new EdgyMesh();

            // Same header as LoadMesh. The edge style must still be read to keep the reader
            // aligned.
            Mesh.natureType nature = (Mesh.natureType)reader.ReadInt32();
            Mesh.edgeStyleType edgeStyle = (Mesh.edgeStyleType)reader.ReadInt32(); // not used
            var points = new List<Point3D>();
            // A negative stored vertex count makes Vertices null, whereas zero gives an empty
            // array.
            if (this.LoadPointList(points) < 0)
                points = null;
            int triangleCount = reader.ReadInt32();
            List<IndexTriangle> indexTriangleList = null;
            // A triangle count of zero or less leaves Triangles null, unlike LoadMesh, which would
            // assign an empty array.
            if (0 < triangleCount)
            {
                indexTriangleList = new List<IndexTriangle>();
                for (int index = 0; index < triangleCount; ++index)
                    indexTriangleList.Add(this.LoadTriangle(nature));
            }
            var pointFList = new List<PointF>();
            int texCoordCount = reader.ReadInt32();
            for (int index = 0; index < texCoordCount; ++index)
                pointFList.Add(this.LoadPointF());
            if (indexTriangleList == null)
                edgyMesh.Triangles = null;
            else
                edgyMesh.Triangles = indexTriangleList.ToArray();
            if (points == null)
                edgyMesh.Vertices = null;
            else
                edgyMesh.Vertices = points.ToArray();
            // Texture coordinates are always a non-null array, even when the count is zero or
            // negative.
            edgyMesh.TextureCoords = pointFList.ToArray();

            LoadCommonData(edgyMesh);
            // As in the geometry-free variant, the tagged edge colour is the last field, after the
            // common block.
            edgyMesh.EdgeColour = this.LoadColour();

            return edgyMesh;
        }

        //////////////////////////////////////////////
        // Solid stuff
        //////////////////////////////////////////////
        /// <summary>
        /// Load a solid edge data structure
        /// </summary>
        private devDept.Eyeshot.Entities.Solid.EdgeData LoadEdgeData()
        {
            // Between tags there are seven Int32 topology fields in fixed order, then the angle
            // stored as an 8-byte double and narrowed to float.
            devDept.Eyeshot.Entities.Solid.EdgeData ed = new devDept.Eyeshot.Entities.Solid.EdgeData();
            reader.ReadString(); // <EdgeData> for debugging purposes
            ed.Type = reader.ReadInt32();
            ed.BeginVertex = reader.ReadInt32();
            ed.EndVertex = reader.ReadInt32();
            ed.PreviousEdge = reader.ReadInt32();
            ed.NextEdge = reader.ReadInt32();
            ed.PreviousFace = reader.ReadInt32();
            ed.NextFace = reader.ReadInt32();
            ed.Angle = (float)reader.ReadDouble();
            reader.ReadString(); // </EdgeData> for debugging purposes
            return ed;
        }
        /// <summary>
        /// Load a solid entity solid face
        /// </summary>
        private devDept.Eyeshot.Entities.Solid.Face LoadFace()
        {
            devDept.Eyeshot.Entities.Solid.Face face = new devDept.Eyeshot.Entities.Solid.Face();
            reader.ReadString(); // <Face> for debugging purposes
            // Between tags: the face label, then the first contour index, both Int32.
            face.FaceLabel = reader.ReadInt32();
            face.FirstContour = reader.ReadInt32();
            reader.ReadString(); // </Face> for debugging purposes
            return face;
        }
        /// <summary>
        /// Load a solid entity solid cycle
        /// </summary>
        private devDept.Eyeshot.Entities.Solid.Cycle LoadCycle()
        {
            devDept.Eyeshot.Entities.Solid.Cycle cylce = new devDept.Eyeshot.Entities.Solid.Cycle();
            reader.ReadString(); // <Cycle> for debugging purposes
            // Between tags: the first edge index, then the next contour index, both Int32.
            cylce.FirstEdge = reader.ReadInt32();
            cylce.NextContour = reader.ReadInt32();
            reader.ReadString(); // </Cycle> for debugging purposes
            return cylce;
        }

        //////////////////////////////////////////////
        // Colours, fonts, vector2D
        //////////////////////////////////////////////
        private System.Windows.Media.SolidColorBrush LoadSolidColorBrush()
        {
            // The bytes are stored in R, G, B, A order and reordered into the alpha-first FromArgb
            // call for a WPF brush.
            reader.ReadString(); // <SolidColorBrush> for debugging purposes
            byte R = reader.ReadByte();
            byte G = reader.ReadByte();
            byte B = reader.ReadByte();
            byte A = reader.ReadByte();
            reader.ReadString(); // </SolidColorBrush> for debugging purposes
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(A, R, G, B));
        }
        private System.Drawing.Font LoadFont()
        {
            reader.ReadString(); // <Font> for debugging purposes
            // The font name is followed by a 4-byte single size, passed to System.Drawing.Font's
            // name-and-size constructor.
            string name = reader.ReadString();
            float size = reader.ReadSingle();
            reader.ReadString(); // </Font> for debugging purposes
            return new System.Drawing.Font(name, size);
        }
        private System.Drawing.Color LoadColour()
        {
            // Same R, G, B, A byte order as the common block, but framed by its own tags.
            reader.ReadString(); // <Color> for debugging purposes
            byte R = reader.ReadByte();
            byte G = reader.ReadByte();
            byte B = reader.ReadByte();
            byte A = reader.ReadByte();
            reader.ReadString(); // </Color> for debugging purposes
            return System.Drawing.Color.FromArgb(A, R, G, B);
        }
        private Vector2D LoadVector2D()
        {
            reader.ReadString(); // <Vector2D> for debugging purposes
            // Two 8-byte doubles between tags, kept at double precision.
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            reader.ReadString(); // </Vector2D> for debugging purposes
            return new Vector2D(x, y);
        }
    }
}
