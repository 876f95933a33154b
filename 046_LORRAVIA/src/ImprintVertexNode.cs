/*
 * Defines two imprint operations that each turn one source geometry into one new derived geometry.
 * ImprintVertexNode retriangulates the source surface mesh so that given points become mesh
 * vertices. ImprintEdgeNode meshes a polyline into contour patches with component data. Both keep
 * the source in parent slot 0 and replace their children in perform with the single new node,
 * which gets a numbered copy of the source's name plus its role and properties. A failed perform
 * returns false before any children are cleared, so an earlier result stays attached.
 */
using CM2Util;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using GeodesicSearchInterop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class ImprintVertexNode : FidMappedOperationNode, IExternalModifier, ITaggable
    {
        /// <summary>
        /// Points to imprint, stored as an array of cloned points rather than the caller's list;
        /// null when the constructor was given null.
        /// </summary>
        IList<Point3D> _verts;
        public ImprintVertexNode(string uid, string name, GeometryNode src, IList<Point3D> pts, CAD3DGraph graph, bool require_all_points_on_mesh = false)
            : base(uid, name, graph)
        {
            RequireAllPointsOnMesh = require_all_points_on_mesh;
            NodeType += "ImprintVertexNode";
            // Reserves parent slot 0 before ParentVolume writes into it through setParent.
            growParents(1);
            ParentVolume = src;
            _verts = pts != null ? pts.Select(pt => pt.Clone() as Point3D).ToArray() : null;
            FileLabel = "ImprintVertexNode";
        }
        public GeometryNode ParentVolume
        {
            get
            { return Parents[0] as GeometryNode; }
            private set
            { setParent(0, value); }
        }
        public VertexImprintedGeometryNode ImprintedNode
        {
            get
            {
                VertexImprintedGeometryNode ret = null;
                // Yields null unless there is exactly one child and it is a
                // VertexImprintedGeometryNode; zero children, two children or one child of another
                // type all give null.
                if (Children != null && Children.Count == 1 && Children[0] is VertexImprintedGeometryNode)
                {
                    ret = Children[0] as VertexImprintedGeometryNode;
                }
                return ret;
            }
        }
        public bool RequireAllPointsOnMesh { get; private set; }
        public IList<Point3D> Verts { get => _verts; }
        #region Operation
        override public bool perform()
        {
            var sub = ParentVolume?.Sub;
            // Without the source's Sub there is no mesh to retriangulate; a null or empty point
            // set is also treated as failure.
            if (sub == null) { return false; }
            if (_verts == null || _verts.Count == 0)
            {
                return false;
            }
            var patch = new GeodesicPatch(sub.Mesh?.Input, sub.FaceTree);
            // RequireAllPointsOnMesh is passed straight through. A null result means no
            // retriangulation was produced, and the node reports failure with its children
            // untouched.
            var ret = patch.RetriangulateMeshWithPoints(_verts, RequireAllPointsOnMesh);
            if (ret == null) { return false; }
            var new_numbered_name = NameUtility.GetNumberedName(ParentVolume.Name);
            VertexImprintedGeometryNode np_gn = new VertexImprintedGeometryNode(Guid.NewGuid().ToString(), new_numbered_name, null, ret, this, GeomGraph, false);
            np_gn.Role = ParentVolume.Role;
            np_gn.ApplyProperties(ParentVolume);
            // Children are cleared only after a successful retriangulation, and are then replaced
            // by the single new node.
            clearChildren();
            addChild(np_gn);
            return np_gn != null;
        }
        #endregion
    }

    public class ImprintEdgeNode : FidMappedOperationNode, IExternalModifier, ITaggable
    {
        ImprintPolyline _polyline;
        public ImprintEdgeNode(string uid, string name, GeometryNode volume, ImprintPolyline polyline, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            NodeType += "ImprintEdgeNode";
            growParents(1);
            ParentVolume = volume;
            _polyline = polyline;
            FileLabel = "ImprintEdgeNode";
        }
        public GeometryNode ParentVolume
        {
            get
            { return Parents[0] as GeometryNode; }
            private set
            { setParent(0, value); }
        }
        public EdgeImprintedGeometryNode ImprintedNode
        {
            get
            {
                EdgeImprintedGeometryNode ret = null;
                if (Children != null && Children.Count == 1 && Children[0] is EdgeImprintedGeometryNode)
                {
                    ret = Children[0] as EdgeImprintedGeometryNode;
                }
                return ret;
            }
        }
        #region Operation
        override public bool perform()
        {
            // Both the source volume and the polyline are required; if either is missing, the node
            // fails before anything is regenerated.
            if (ParentVolume == null || _polyline == null)
            {
                return false;
            }
            ParentVolume.CleanEntity.Regen(0);
            devDept.Eyeshot.Entities.Mesh patchContours;
            KeyedHashset<int, int> patchContourComponents;
            // MeshComponents supplies the contour mesh that becomes the new node's entity and the
            // component map handed to it. If it fails, the existing children remain in place.
            if (!_polyline.MeshComponents(out patchContours, out patchContourComponents))
            {
                return false;
            }
            clearChildren();

            var new_numbered_name = NameUtility.GetNumberedName(ParentVolume.Name);
            // The polyline's vertices are stored as the single patch contour of the new node's
            // user-defined edges, next to the components from MeshComponents.
            EdgeImprintedGeometryNode np_gn = new EdgeImprintedGeometryNode(Guid.NewGuid().ToString(), new_numbered_name, null, patchContours, this, GeomGraph, false, patchContourComponents,
                udes: new UserDefinedEdges()
                {
                    PatchContours = new List<IList<Point3D>>(1) { _polyline.Vertices },
                });
            np_gn.Role = ParentVolume.Role;
            np_gn.ApplyProperties(ParentVolume);
            addChild(np_gn);
            return true;
        }
        #endregion
    }
}
