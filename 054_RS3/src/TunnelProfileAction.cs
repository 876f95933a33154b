using System;
using System.Collections.Generic;
using TunnelProfilerModel;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using LORRAVIA.StageFactors;

namespace RS3
{
    /// <summary>
    /// Action which represents the adding of a TunnelProfile to the geometry graph.
    /// This is to be used instead of the standard AddPrimitive Action due to side effects
    /// of the profile's activation on the main window.
    /// </summary>
    public partial class TunnelProfileAction : LORRAVIA.UndoableAction
    {

        LORRAVIA.CAD3DGraph _graph;

        LORRAVIA.PropertyData _appliedProperty;

        LORRAVIA.LinearDirection orientation_;

        Point3D start_point_;

        Point3D translation_;
        TunnelProfilerModel.TunnelProfileModel _profile;

        public TunnelProfileAction(LORRAVIA.CAD3DGraph graph,
            LORRAVIA.PropertyData appliedProperty,
            TunnelProfilerModel.TunnelProfileModel profile,
            LORRAVIA.LinearDirection orientation,
            Point3D start_points, Point3D translation) : base("Add Tunnel Profile")
        {
            _graph = graph;
            _appliedProperty = appliedProperty;
            orientation_ = orientation;
            _profile = profile;
            // Null marks that Do has not run yet; the first Do creates the nodes, and later redos
            // reuse them.
            _newNodes = null;
            start_point_ = start_points;
            translation_ = translation;

            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Orient the profile in its new location and orientation for insertion into graph;
        /// returns the polylines to insert and label
        /// </summary>
        public static Tuple<LinearPath, LinearPath> OrientProfileAsLinearPath(TunnelProfileModel _profile, LORRAVIA.LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            // Item1 is the outer curve and Item2 the top heading; either is null when the profile
            // has no such curve, and the null is carried through to the caller.
            var curves = OrientProfileAsCurve(_profile, orientation_, start_point, translation);

            // A LinearPath is built from the curve's control points, so the result is straight
            // segments between those points rather than the fitted curve.
            LinearPath outerLinearPath = curves.Item1 != null ? new LinearPath(curves.Item1.ControlPoints) : null;
            LinearPath topHeadingLinearPath = curves.Item2 != null ? new LinearPath(curves.Item2.ControlPoints) : null;
            return new Tuple<LinearPath, LinearPath>(outerLinearPath, topHeadingLinearPath);
        }

        /// <summary>
        /// Both curves get the same rotation and translation, so the top heading keeps its place
        /// relative to the outer curve.
        /// </summary>
        public static Tuple<Curve, Curve> OrientProfileAsCurve(TunnelProfileModel _profile, LORRAVIA.LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            Curve outerCurve = null;
            Curve topHeadingCurve = null;

            if (_profile.OuterCurve != null)
            {
                outerCurve = OrientEntity(ConvertCurveEntity(_profile.OuterCurve), orientation_, start_point, translation) as Curve;
            }

            if (_profile.TopHeadingCurve != null)
            {
                topHeadingCurve = OrientEntity(ConvertCurveEntity(_profile.TopHeadingCurve), orientation_, start_point, translation) as Curve;
            }

            return new Tuple<Curve, Curve>(outerCurve, topHeadingCurve);
        }

        public static Tuple<CompositeCurve, CompositeCurve> OrientProfileAsCompositeCurve(TunnelProfileModel _profile, LORRAVIA.LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            return null;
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

        /// <summary>
        /// Works on a clone, so the entity passed in is never changed. The profile is drawn with
        /// its axis along +Y; this turns +Y onto the orientation vector about start_point, then
        /// moves start_point onto translation.
        /// </summary>
        public static Entity OrientEntity(Entity e, LORRAVIA.LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            Entity new_e = e.Clone() as Entity;
            Vector3D cross = new Vector3D(0, 0, 1);
            double angle = 0;

            // This normalizes the orientation's own vector in place, so the caller's orientation
            // object is changed too.
            orientation_.Vector.Normalize();
            cross = new Vector3D(orientation_.Vector.X, orientation_.Vector.Y, orientation_.Vector.Z);

            // The angle from +Y to the direction; for example, direction (1,0,0) gives 90 degrees
            // about axis Y x X = (0,0,-1).
            angle = Vector3D.AngleBetween(cross, new Vector3D(0, 1, 0));
            // When the direction is parallel to the Y axis this cross product is the zero vector,
            // so the vertical Z axis is used instead.
            cross = Vector3D.Cross(new Vector3D(0, 1, 0), cross);
            if (cross.Length < 1e-9)
            {
                cross = new Vector3D(0, 0, 1);
            }

            new_e.Rotate(angle, cross, start_point);

            // The translation is applied after the rotation, so start_point, the rotation pivot,
            // lands exactly on translation.
            new_e.Translate(translation.X - start_point.X,
                translation.Y - start_point.Y,
                translation.Z - start_point.Z);

            // The entity is regenerated after the transforms so it is displayed correctly.
            new_e.RegenNoChanges(0.01);

            return new_e;
        }


        IList<LORRAVIA.PrimitiveGeomNode> _newNodes;
        public override bool Do()
        {
            Log = "";
            // the first time this is called, actually add the new nodes
            // to the geometry graph. Subsequent redos add existing nodes
            // so that any user edits to the nodes are persisted
            if (_newNodes == null)
            {
                _newNodes = new List<LORRAVIA.PrimitiveGeomNode>();

                var polylines = OrientProfileAsLinearPath(_profile, orientation_, start_point_, translation_);

                var polyline = polylines.Item1;

                LORRAVIA.PrimitiveGeomNode pn = _graph.addPrimitive(polyline, null,
                    _profile.Parameters.Name + " Tunnel Profile",
                    LORRAVIA.CAD3DGraph.EXCAVATION_ROLE,
                    _appliedProperty, true, false);

                bool success = true;

                // If the outer curve fails, the top heading is never added, and _newNodes stays
                // empty, not null, so later redos add nothing.
                if (pn == null)
                {
                    success = false;
                    Log = "Failed to add outer curve";
                }
                else
                {
                    _newNodes.Add(pn);
                } // added

                var heading = polylines.Item2; // consider item 2 as the top heading if it isn't null
                if (heading != null && success)
                {
                    pn = _graph.addPrimitive(heading, null,
                        _profile.Parameters.Name + " Tunnel Top Heading",
                        LORRAVIA.CAD3DGraph.EXCAVATION_ROLE,
                        _appliedProperty, true, false);

                    if (pn == null)
                    {
                        success = false;
                        Log = "Failed to add tunnel top heading";
                    }
                    else
                    {
                        _newNodes.Add(pn);
                    } // added
                } // polyline added

                return success;
            }
            else
            {
                bool success = true;
                Log = "";

                foreach (LORRAVIA.PrimitiveGeomNode pn in _newNodes)
                {
                    // Nodes are re-added in their original order and the loop stops at the first
                    // failure, leaving earlier nodes in the graph.
                    success = success && _graph.addExistingNode(pn);
                    if (!success)
                    {
                        Log = "Failed to add " + pn.Name;
                        break;
                    }
                }
                return success;
            }
        }


        public override bool Undo()
        {
            bool success = true;
            Log = "";

            // This fails if Undo runs before any Do, because _newNodes is still null.
            foreach (LORRAVIA.PrimitiveGeomNode pn in _newNodes)
            {
                // Removal also stops at the first failure, so a partial undo can leave later nodes
                // in place.
                success = success && _graph.removeSubTreeFromGraph(pn);
                if (!success)
                {
                    Log = "Failed to remove " + pn.Name;
                    break;
                }
            }

            return success;
        }
    }
}
