/*
 * Builds a cross-section profile from a triangle mesh. The mesh's boundary curves become a region
 * oriented to a given normal, and an interior point and the area are derived from the mesh. The
 * mesh constructor runs Initialize and then SetDefaultMaterial. The empty constructor is for XML
 * reading: fromXML restores scalar fields from items, and the mesh and region from the document's
 * arbitrary data under keys built from ID. toXML writes those same keys. TransformBy returns a
 * transformed deep copy and only records the transformation on this profile.
 */
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using System.Drawing;
using System;
using devDept.Geometry;
using Region = devDept.Eyeshot.Entities.Region;

namespace TunnelDesigner
{
    public class ProfileSection: IXMLConvertible
    {
        //identification parameters
        public string ID { get; private set; }
        public string Name { get; private set; }
        //region
        public Mesh Msh { get; private set; }
        //polygon
        public Region Polygon { get; private set; }
        //additional insertion points
        public List<Vector3D> InsertionVectors { get; private set; }
        //default material
        public MaterialProperty DefaultMaterial { get; set; }  
        /// <summary>
        /// SetDefaultMaterial keeps this in step with DefaultMaterial. Only this ID, not the
        /// material object, is written by toXML, and an empty string means no material.
        /// </summary>
        public string DefaultMaterialID { get; set; }
        public Point3D InteriorPoint { get; private set; }
        public double Area { get; private set; }
        /// <summary>
        /// SetPolygon reverses the region's contours when needed so that the region's plane axis
        /// agrees with this vector.
        /// </summary>
        public Vector3D Normal { get; private set; }
        //private fields
        private Transformation A;

        //empty constructor for XML deserialization
        public ProfileSection()
        {
            // These defaults matter to fromXML, which reads each component over its current value,
            // so absent items leave +X and the origin. Msh and Polygon stay null unless the
            // document supplies them.
            Normal = new Vector3D(1.0, 0.0, 0.0);
            InteriorPoint = new Point3D(0.0, 0.0, 0.0);
            InsertionVectors = new List<Vector3D>();
            DefaultMaterialID = "";
        }
        //constructors that define a profile based on incoming geometry
        public ProfileSection(string name, Mesh p, MaterialProperty m, Vector3D n)
        {
            ID = System.Guid.NewGuid().ToString();
            DefaultMaterialID = "";
            Name = name;
            Msh = p;
            // Normal must be set before Initialize, because SetPolygon orients the region against
            // it.
            Normal = n; Normal.Normalize();
            Initialize();
            SetDefaultMaterial(m);
        }


        //Copy constructor
        public ProfileSection(ProfileSection p)
        {
            this.ID = p.ID;
            this.Name = p.Name;
            // Mesh, region, vectors, interior point and normal are duplicated, so transforming the
            // copy leaves the source untouched.
            this.Msh = p.Msh.Clone() as Mesh;
            this.Polygon = p.Polygon.Clone() as Region;
            InsertionVectors = new List<Vector3D>();
            foreach (Vector3D v in p.InsertionVectors) { this.InsertionVectors.Add(v.Clone() as Vector3D); }
            // The material object is shared with the source, not cloned.
            this.DefaultMaterial = p.DefaultMaterial;
            this.DefaultMaterialID = p.DefaultMaterialID;
            this.InteriorPoint = p.InteriorPoint.Clone() as Point3D;
            this.Area = p.Area;
            this.Normal = new Vector3D(p.Normal.X, p.Normal.Y, p.Normal.Z);
            this.A = p.A == null ? null : p?
                .A.Clone() as Align3D;
        }

        //External serializaiton
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            //external ID for desearialization of Entity
            ID = xData.Item("ID", ID);
            // Every Item call passes the current value as its default, so a missing item keeps the
            // value this profile already had.
            Name = xData.Item("Name", Name);
            DefaultMaterialID = xData.Item("DefaultMaterialID", DefaultMaterialID);
            Area = xData.Item("Area", Area);
            if (Normal != null)
            {
                Normal.X = xData.Item("Normal_x", Normal.X);
                Normal.Y = xData.Item("Normal_y", Normal.Y);
                Normal.Z = xData.Item("Normal_z", Normal.Z);
            }
            if (InteriorPoint != null)
            {
                InteriorPoint.X = xData.Item("InteriorPoint_x", InteriorPoint.X);
                InteriorPoint.Y = xData.Item("InteriorPoint_y", InteriorPoint.Y);
                InteriorPoint.Z = xData.Item("InteriorPoint_z", InteriorPoint.Z);
            };
            // Vectors read here are appended to whatever InsertionVectors already holds.
            XObjectElement xIP = xData.ObjectElement("InsertionVectors");
            if (xIP != null)
            {
                foreach (XObjectElement xIV in xIP.ObjectElements())
                {
                    // Each vector starts as +X, so a child lacking one component keeps that
                    // component from +X.
                    Vector3D V = new Vector3D(1.0, 0.0, 0.0);
                    V.X = xIV.Item("Insertion_x", V.X);
                    V.Y = xIV.Item("Insertion_y", V.Y);
                    V.Z = xIV.Item("Insertion_z", V.Z);
                    InsertionVectors.Add(V);
                }
            }
            // The mesh and region are found by the same "<!Tunnel>" + ID keys that toXML writes,
            // so ID must already be restored above.
            if (xDoc.ArbitraryData.ContainsKey(@"<!Tunnel>" + ID + "Msh")) Msh = xDoc.ArbitraryData[@"<!Tunnel>" + ID + "Msh"] as Mesh;
            if (xDoc.ArbitraryData.ContainsKey(@"<!Tunnel>" + ID + "Polygon")) Polygon = xDoc.ArbitraryData[@"<!Tunnel>" + ID + "Polygon"] as Region;
        }
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            //external serialization
            //external ID for desearialization of Entity
            xData.Item("ID", ID);
            xData.Item("Name", Name);
            xData.Item("DefaultMaterialID", DefaultMaterialID);
            xData.Item("Area", Area);
            xData.Item("Normal_x", Normal.X);
            xData.Item("Normal_y", Normal.Y);
            xData.Item("Normal_z", Normal.Z);
            xData.Item("InteriorPoint_x", InteriorPoint.X);
            xData.Item("InteriorPoint_y", InteriorPoint.Y);
            xData.Item("InteriorPoint_z", InteriorPoint.Z);
            // Each vector is written as a child element; fromXML reads every child of this element
            // regardless of its name.
            XObjectElement xIP = new XObjectElement("InsertionVectors", InsertionVectors.GetType());
            foreach (Vector3D IV in InsertionVectors)
            {
                XObjectElement item = new XObjectElement("OnePoint", IV.GetType());
                item.Item("Insertion_x", IV.X);
                item.Item("Insertion_y", IV.Y);
                item.Item("Insertion_z", IV.Z);
                xIP.Add(item);
            }
            xData.Add(xIP);
            //internal serialization
            if (Msh != null) xDoc.ArbitraryData[@"<!Tunnel>" + ID + "Msh"] = Msh.Clone();
            if (Polygon != null) xDoc.ArbitraryData[@"<!Tunnel>" + ID + "Polygon"] = Polygon.Clone();
            return xData;
        }

        /// <summary>
        /// Reads m.Colour, so m must not be null. Mesh and region both get the colour from
        /// Aux.DefaultTransparency and are switched to per-entity colouring.
        /// </summary>
        public void SetDefaultMaterial(MaterialProperty m)
        {
            DefaultMaterial = m;
            //default material colour
            var def_c = Aux.DefaultTransparency(m.Colour);
            Msh.Color = def_c;
            Msh.ColorMethod = colorMethodType.byEntity;
            Polygon.Color = def_c;
            Polygon.ColorMethod = colorMethodType.byEntity;
            //material systems depenency
            DefaultMaterialID = DefaultMaterial == null ? "" : DefaultMaterial.ID;
        }

        /// <summary>
        /// Passes the region's contours, the transformation, the vectors, the reference point and
        /// the points to Aux.ICurve2CompositeCurve. It rebuilds the region from the returned curves
        /// and then appends the vectors. Returns true without change when both lists are null or
        /// empty, and false if any step throws.
        /// </summary>
        public bool InsertPoints(IList<Vector3D> v, Point3D ref_point, IList<Vector3D> points, Transformation tre)
        {
            if ((v == null || !v.Any()) && (points == null || !points.Any())) return true;
            try
            {
                //restrict the boundary to the selection
                var contours = Aux.ICurve2CompositeCurve(Polygon.ContourList.ToList(), out var contourLength, tre, v, ref_point, points);
                //resets the regon adding any other provided intersection finding any new specified points
                SetPolygon(contours);
                foreach (Vector3D vi in v) InsertionVectors.Add(vi);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool DeleteInsertionPoints(IList<Vector3D> insertion_pts)
        {
            return false;
        }

        public void TransformBy(Transformation a, out ProfileSection p)
        {
            // The transformation is recorded on this profile before the copy is made.
            A = a;
            p = new ProfileSection(this);
            // Only the copy is transformed; Area is carried over unchanged.
            p.Msh.TransformBy(a);
            p.Polygon.TransformBy(a);
            p.InteriorPoint.TransformBy(a);
            p.Normal.TransformBy(a);
            foreach (var v in p.InsertionVectors) v.TransformBy(a);
        }

        private void Initialize()
        {
            // For a null mesh, or one without triangles or vertices, this returns early. Polygon
            // then stays null, Area zero and InteriorPoint unset.
            if (Msh == null || !Msh.Triangles.Any() || !Msh.Vertices.Any()) return;

            var tmesh = Msh;
            // Centroid and area are taken over the whole triangulated mesh.
            var ap = new AreaProperties(tmesh.Vertices, tmesh.Triangles);
            Point3D IP = ap.Centroid;

            //create polygon
            var boundingContours = Geometer.getBoundingCurvesManifold(tmesh);
            SetPolygon(boundingContours);

            // A centroid can lie outside the region: for a ring-shaped section it falls in the
            // hole. In that case the centroid of the largest triangle is used. The first triangle
            // wins ties, because only a strictly larger area replaces it.
            if (!Polygon.IsPointInside(IP))
            {
                //find point first triangle with max triangle area
                var t = tmesh.Triangles.First();
                var p1 = tmesh.Vertices[t.V1];
                var p2 = tmesh.Vertices[t.V2];
                var p3 = tmesh.Vertices[t.V3];
                IP = (p1 + p2 + p3) / 3.0;
                double maxArea = Utility.TriangleArea(p1, p2, p3);
                foreach (var tri in tmesh.Triangles)
                {
                    p1 = tmesh.Vertices[tri.V1];
                    p2 = tmesh.Vertices[tri.V2];
                    p3 = tmesh.Vertices[tri.V3];
                    double triArea = Utility.TriangleArea(p1, p2, p3);
                    if (triArea > maxArea)
                    {
                        maxArea = triArea;
                        IP = (p1 + p2 + p3) / 3.0;
                    }
                }
            }
            // Any insertion vectors held before are discarded.
            InsertionVectors = new List<Vector3D>();
            InteriorPoint = IP;
            Area = ap.Area;
        }

        /// <summary>
        /// Builds the region and checks its plane's Z axis against Normal. If the dot product is
        /// negative, it reverses every contour in place and rebuilds the region. For example, a
        /// plane axis of -X against Normal +X gives -1 and the contours flip. A perpendicular axis
        /// gives 0 and is kept.
        /// </summary>
        private void SetPolygon(List<ICurve> boundingContours)
        { 
            //sort all contours and compute their orientation after this
            Polygon = new Region(boundingContours);
            Polygon.SortAndOrient();
            //make the region's orientation match the normal's (default is +X)
            if (Vector3D.Dot(Polygon.Plane.AxisZ, this.Normal) < 0)
            {
                foreach (var contour in boundingContours)
                {
                    contour.Reverse();
                }
                Polygon = new Region(boundingContours);
                Polygon.SortAndOrient();
            }
        }


    }
}
