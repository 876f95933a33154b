using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A geosynthetic sheet of a slope: a planar quadrilateral given by its four corners (two
    /// start and two end points), with a flag for each of its four edges telling whether the edge
    /// is anchored. The support property applied to it gives its strength.
    /// </summary>
    public class SlideGeosyntheticNode : GeometryNode
    {
        public const string FILE_LABEL = "SlideGeosyntheticNode";

        public SlideGeosyntheticNode(string uid, string name, Mesh entity, Point3D pt1, Point3D pt2, Point3D pt3, Point3D pt4,
            bool seg1Anchored, bool seg2Anchored, bool seg3Anchored, bool seg4Anchored, OperationNode parent, CAD3DGraph graph)
            : base(uid, name, null, entity, graph, false, true)
        {
            FileLabel = FILE_LABEL;
            Role = CAD3DGraph.BOLT_ROLE;
            Pt1 = pt1;
            Pt2 = pt2;
            Pt3 = pt3;
            Pt4 = pt4;
            Seg1Anchored = seg1Anchored;
            Seg2Anchored = seg2Anchored;
            Seg3Anchored = seg3Anchored;
            Seg4Anchored = seg4Anchored;
            if (parent != null)
                addParent(parent);
        }

        public Point3D Pt1 { get; set; }
        public Point3D Pt2 { get; set; }
        public Point3D Pt3 { get; set; }
        public Point3D Pt4 { get; set; }

        public bool Seg1Anchored { get; set; }
        public bool Seg2Anchored { get; set; }
        public bool Seg3Anchored { get; set; }
        public bool Seg4Anchored { get; set; }

        /// <summary>
        /// The support property of the first (only) stage; null when it is not a slope support.
        /// </summary>
        public SlideBoltData CurrentProperty
        {
            get { return AppliedProperties[GeomGraph.StagedProject.Stages[0]] as SlideBoltData; }
        }
    }
}
