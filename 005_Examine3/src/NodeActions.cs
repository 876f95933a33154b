 /*
  * Undoable actions that change the CAD node graph: deleting several nodes, deriving a path or
  * reprofile node from a parent, and adding a tunnel profile's curves as excavation primitives.
  * The path, reprofile and tunnel actions share a pattern. The first Do builds and keeps the new
  * nodes, a later Do re-adds those same objects with addExistingNode, and Undo removes them with
  * removeSubTreeFromGraph. The static tunnel helpers copy a profile curve, stand it upright, turn
  * it from +Y to the requested direction about the start point, then shift it so the start point
  * lands on the translation point.
  */
 using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TunnelProfilerModel;

namespace Examine3
{
    public class DeleteMultipleNodesAction : LORRAVIA.DeleteMultipleNodesAction
    {
        private Examine3Project _proj;
        public DeleteMultipleNodesAction(Examine3Project proj, IReadOnlyList<CAD3DNode> nodes) : base(nodes, proj.GeomGraph, true, false)
        {
            _proj = proj;

            // Deletion is marked as not affecting the mesh. The results and zones flags are taken
            // from getAnySubActionsAffectKey rather than fixed.
            Affects["Mesh"] = false;

            bool affects_re = getAnySubActionsAffectKey(Project.AFFECTS_RESULTS);
            bool affects_zo = getAnySubActionsAffectKey(Project.AFFECTS_ZONES);

            Affects[Project.AFFECTS_RESULTS] = affects_re;
            Affects[Project.AFFECTS_ZONES] = affects_zo;
        }

        public override bool Do()
        {
            bool success = base.Do();
            // The overlay tables are signalled whether or not the base step succeeded; the same
            // holds in Undo.
            updateTables();
            return success;
        }

        public override bool Undo()
        {
            bool success = base.Undo();
            updateTables();
            return success;
        }

        protected void updateTables()
        {
            if(_proj != null)
            {
                // One signal is sent per matching node, so deleting three geometry nodes signals
                // the material table three times. Joint nodes are tested first, so a node matching
                // both types signals only the joint table. Nodes of other types signal nothing.
                foreach(var node in _nodes)
                {
                    if(node is JointNode)
                    {
                        _proj.SignalJointOverlayTableUpdate();
                    }
                    else if(node is GeometryNode)
                    {
                        _proj.SignalMaterialOverlayTableUpdate();
                    }
                }
            }
        }
    }

    public class PathGeomAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private LinearPath _path;
        private PathNode _newNode;
        private GeometryNode _parent;
        private string _name;

        /// <summary>
        /// The action name is built from parent.Name, so parent must not be null. Adding a path is
        /// marked as affecting neither the mesh nor the results.
        /// </summary>
        public PathGeomAction(CAD3DGraph graph, GeometryNode parent, LinearPath path, string name):base("Derive Path from " + parent.Name)
        {
            _graph = graph;
            _path = path;
            _newNode = null;
            _parent = parent;
            _name = name;

            Affects.Add(Project.AFFECTS_MESH, false);
            Affects.Add(Project.AFFECTS_RESULTS, false);
        }

        public override bool Do()
        {
            bool success = false;
            Log = "";
            // A null _newNode means this is the first Do. After a successful first Do, later calls
            // re-add the kept node instead of deriving a new one.
            if (_newNode == null)
            {
                _newNode = _graph.addPath(_parent, _path, _name);

                if (_newNode == null)
                {
                    Log = "Failed to path between\n";
                }
                else
                {
                    success = true;
                }
            }
            else
            {
                success = _graph.addExistingNode(_newNode);
                if (!success)
                {
                    Log += "Failed to add " + _newNode.Name;
                }
            }
            return success;
        }

        public override bool Undo()
        {
            Log = "";
            // Removing the subtree takes the path node and everything below it out of the graph.
            // The node object is kept so the next Do can re-add it.
            bool success = _graph.removeSubTreeFromGraph(_newNode);
            if (!success)
            {
                Log += "Failed to remove " + _newNode.Name;
            }
            return success;
        }
    }

    /// <summary>
    /// Adds a reprofile node built from a solid under a parent geometry node. It follows the same
    /// first-build-then-re-add scheme as PathGeomAction.
    /// </summary>
    public class ReprofileGeomAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private ReprofileNode _newNode;
        private GeometryNode _parent;
        private Solid _reprofile;

        public ReprofileGeomAction(CAD3DGraph graph, GeometryNode parent, Solid reprofile) : base($"Reprofile {parent.Name}")
        {
            _graph = graph;
            _newNode = null;
            _parent = parent;
            _reprofile = reprofile;

            Affects.Add(Project.AFFECTS_MESH, false);
            Affects.Add(Project.AFFECTS_RESULTS, false);
        }

        public override bool Do()
        {
            bool success = false;
            Log = "";
            if (_newNode == null)
            {
                // The graph builds the reprofile node from the parent and the solid. A null result
                // leaves _newNode null, so the next Do tries to build again.
                _newNode = _graph.addReprofile(_parent, _reprofile);

                if (_newNode == null)
                {
                    Log = "Failed to path between\n";
                }
                else
                {
                    success = true;
                }
            }
            else
            {
                success = _graph.addExistingNode(_newNode);
                if (!success)
                {
                    Log += "Failed to add " + _newNode.Name;
                }
            }
            return success;
        }

        public override bool Undo()
        {
            Log = "";
            bool success = _graph.removeSubTreeFromGraph(_newNode);
            if (!success)
            {
                Log += "Failed to remove " + _newNode.Name;
            }
            return success;
        }
    }

    public partial class TunnelProfileAction : UndoableAction
    {

        private CAD3DGraph _graph;
        private PropertyData _appliedProperty;
        private LinearDirection orientation_;
        private Point3D start_point_;
        private Point3D translation_;

        private TunnelProfileModel _profile;
        private IList<PrimitiveGeomNode> _newNodes;

        /// <summary>
        /// Unlike the path and reprofile actions, adding a tunnel profile is marked as affecting
        /// both the mesh and the results.
        /// </summary>
        public TunnelProfileAction(
            CAD3DGraph graph,
            PropertyData appliedProperty,
            TunnelProfileModel profile,
            LinearDirection orientation,
            Point3D start_points,
            Point3D translation)
            : base("Add Tunnel Profile")
        {
            _graph = graph;
            _appliedProperty = appliedProperty;
            this.orientation_ = orientation;
            _profile = profile;
            _newNodes = null;
            this.start_point_ = start_points;
            this.translation_ = translation;

            Affects.Add(Project.AFFECTS_MESH, true);
            Affects.Add(Project.AFFECTS_RESULTS, true);
        }

        /// <summary>
        /// Each oriented curve becomes a polyline through its control points. For example, a curve
        /// with five control points gives a LinearPath through those five points. A profile without
        /// that curve gives null in that slot.
        /// </summary>
        public static Tuple<LinearPath, LinearPath> OrientProfileAsLinearPath(TunnelProfileModel _profile, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            var curve_tuple = TunnelProfileAction.OrientProfileAsCurve(_profile, orientation_, start_point, translation);

            var path1 = (curve_tuple.Item1 == null) ? null : new LinearPath(curve_tuple.Item1.ControlPoints);
            var path2 = (curve_tuple.Item2 == null) ? null : new LinearPath(curve_tuple.Item2.ControlPoints);

            return new Tuple<LinearPath, LinearPath>(path1, path2);
        }

        /// <summary>
        /// Each curve the profile has is copied, stood upright and oriented. Item1 holds the outer
        /// curve and Item2 the top heading. The "as Curve" cast yields null if the oriented entity
        /// is not a Curve.
        /// </summary>
        public static Tuple<Curve, Curve> OrientProfileAsCurve(TunnelProfileModel _profile, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            Curve curve1 = null;
            if (_profile.OuterCurve != null)
            {
                curve1 = TunnelProfileAction.OrientEntity(ConvertCurveEntity(_profile.OuterCurve), orientation_, start_point, translation) as Curve;
            }
            Curve curve2 = null;
            if (_profile.TopHeadingCurve != null)
            {
                curve2 = TunnelProfileAction.OrientEntity(ConvertCurveEntity(_profile.TopHeadingCurve), orientation_, start_point, translation) as Curve;
            }

            return new Tuple<Curve, Curve>(curve1, curve2);
        }

        /// <summary>
        /// Same as OrientProfileAsCurve, but for the profile's composite curves.
        /// </summary>
        public static Tuple<CompositeCurve, CompositeCurve> OrientProfileAsCompositeCurve(TunnelProfileModel _profile, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            CompositeCurve curve1 = null;
            if (_profile.OuterCompositeCurve != null)
            {
                curve1 = TunnelProfileAction.OrientEntity(ConvertCurveEntity(_profile.OuterCompositeCurve), orientation_, start_point, translation) as CompositeCurve;
            }
            CompositeCurve curve2 = null;
            if (_profile.TopHeadingCompositeCurve != null)
            {
                curve2 = TunnelProfileAction.OrientEntity(ConvertCurveEntity(_profile.TopHeadingCompositeCurve), orientation_, start_point, translation) as CompositeCurve;
            }

            return new Tuple<CompositeCurve, CompositeCurve>(curve1, curve2);
        }

        /// <summary>
        /// The profile is drawn in the XY plane with Y up. This returns a copy turned a quarter turn
        /// about the X axis, so the profile stands in the XZ plane facing +Y, as OrientEntity
        /// expects; the profile's own curve is not changed.
        /// </summary>
        public static Entity ConvertCurveEntity(Entity e)
        {
            Entity re_val = (e.Clone() as Entity);
            re_val.Rotate(Math.PI / 2, Vector3D.AxisX, Point3D.Origin);
            return re_val;
        }

        public static Entity OrientEntity(Entity e, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {

            Entity re_val = (e.Clone() as Entity);

            var angle = 0.0;

            orientation_.Vector.Normalize();

            // The angle is measured from +Y, the direction the upright profile faces after
            // ConvertCurveEntity.
            Vector3D ort = new Vector3D(orientation_.Vector.X, orientation_.Vector.Y, orientation_.Vector.Z);
            angle = Vector3D.AngleBetween(ort, new Vector3D(0, 1, 0));

            // The rotation axis is perpendicular to both +Y and the direction. For a direction
            // along the Y axis the cross product is zero, so the vertical Z axis is used instead.
            ort = Vector3D.Cross(new Vector3D(0, 1, 0), ort);
            if (ort.Length < 1e-9)
            {
                ort = new Vector3D(0, 0, 1);
            }
            // Direction (1,0,0) gives an angle of a quarter turn and axis Cross((0,1,0),(1,0,0)) =
            // (0,0,-1), which turns +Y onto +X. Direction (0,-1,0) gives a half turn about the Z
            // fallback axis. The rotation is about start_point, so that point does not move.
            re_val.Rotate(angle, ort, start_point);
            // The shift is translation minus start_point. For example, start (2,0,0) and
            // translation (10,5,0) move the entity by (8,5,0), so the start point ends at the
            // translation point.
            re_val.Translate(translation.X - start_point.X, translation.Y - start_point.Y, translation.Z - start_point.Z);
            re_val.RegenNoChanges(0.01);

            return re_val;
        }

        public override bool Do()
        {
            Log = "";
            bool success = false;

            if (_newNodes == null)
            {
                success = true;

                // The list is set before any node is added, so every later Do takes the re-add
                // branch with whichever nodes were kept.
                _newNodes = new List<PrimitiveGeomNode>();
                var curve_tuple = OrientProfileAsLinearPath(_profile, orientation_, start_point_, translation_);

                var path1 = curve_tuple.Item1;
                // The outer curve is added first. The top heading is tried only if the outer curve
                // succeeded and the profile has one.
                var curveNode1 = _graph.addPrimitive(path1, null, _profile.Parameters.Name + " Tunnel Profile", CAD3DGraph.EXCAVATION_ROLE, _appliedProperty, true, false);

                if (curveNode1 == null)
                {
                    success = false;
                    Log = $"Failed to add outer curve";
                }
                else
                {
                    _newNodes.Add(curveNode1);
                }

                var path2 = curve_tuple.Item2;
                if (path2 != null && success)
                {
                    var curveNode2 = _graph.addPrimitive(path2, null, _profile.Parameters.Name + " Tunnel Top Heading", CAD3DGraph.EXCAVATION_ROLE, _appliedProperty, true, false);

                    if (curveNode2 == null)
                    {
                        success = false;
                        Log = $"Failed to add tunnel top heading";
                    }
                    else
                    {
                        _newNodes.Add(curveNode2);
                    }
                }
            }
            else
            {
                success = true;
                Log = "";

                // Re-adding stops at the first node that fails. Nodes added before it stay in the
                // graph.
                foreach (var node in _newNodes)
                {
                    success &= _graph.addExistingNode(node);

                    if(!success)
                    {
                        Log = "Failed to add " + node.Name;
                        break;
                    }
                }
            }

            return success;
        }

        public override bool Undo()
        {
            bool success = true;
            Log = "";
            // Nodes are removed in the order they were added. Removal stops at the first failure.
            foreach (var node in _newNodes)
            {
                success &= _graph.removeSubTreeFromGraph(node);

                if (!success)
                {
                    Log = "Failed to remove " + node.Name;
                    break;
                }
            }

            return success;
        }
    }
}
