using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// Holds a cutting plane and the ids of the geometry nodes to be sectioned, and it defaults to
    /// a visualization role.
    /// </summary>
    public class SectionCutNode :  GeometryNode
    {
        /// <summary>
        ///  Stores geometry for cutting
        /// </summary>
        protected GuidePlane _cutPlane;

        /// <summary>
        ///  Unique identifier for geometry nodes that will have cross sections cut
        /// </summary>
        protected List<string> _cutGeometryNodeIDS;

        public SectionCutNode(string uid, string name, GuidePlane cutPlane, List<string> cutGeomNodeIDS, LabelModel label, CAD3DGraph graph)
            : base(uid, name, null, null, label, graph, false, false)
        {
            FileLabel = "SectionCutNode";
            _cutPlane = cutPlane;
            // The caller's list is kept by reference, so later changes the caller makes to it show
            // up here.
            _cutGeometryNodeIDS = cutGeomNodeIDS;

            Role = CAD3DGraph.VISUALIZATION_ROLE; // default the role to visualization
        }

        /// <summary>
        ///  Stores geometry for cutting
        /// </summary>
        public GuidePlane CutPlane
        {
            get
            {
                return _cutPlane;
            }
            set
            {
                _cutPlane = value;
                RaisePropertyChanged("CutPlane");
            }
        }

        /// <summary>
        ///  Unique identifier for geometry nodes that will have cross sections cut
        /// </summary>
        public List<string> CutGeometryNodeIDS
        {
            get
            {
                return _cutGeometryNodeIDS;
            }
        }

        /// <summary>
        /// Always exports through the view.
        /// </summary>
        public override bool getShouldUseViewForExport()
        {
            return true;
        }
    }
}
