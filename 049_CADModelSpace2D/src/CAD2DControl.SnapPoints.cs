/*
 * Finds object-snap candidates on the entity under the mouse, draws the screen markers for them,
 * and holds the mode enums and small helper types used by the 2D CAD control. GetSnapPoints picks
 * the nearest, possibly nested, entity with a temporary 10-pixel pick box. For each mode in
 * ActiveSnapModes it adds the points that mode yields for that entity's type, maps them through
 * the nesting transformation and returns them. As a side effect it sets _SnapObjectTol from the
 * entity's size, scaled by ObjectSnapStickyness. The Draw* methods each trace one small fixed-size
 * marker in screen pixels through renderContext.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Translators;
using ListType = System.Collections.Generic.IList<devDept.Eyeshot.Entities.ICurve>;

namespace CADModelSpace2D
{
    public partial class CAD2DControl : CADModelSpace.CADControl
    {
        /// <summary>
        /// Values are pinned to 0, 1 and 2 rather than left to declaration order.
        /// </summary>
        private enum MouseDownMode
        {
            POINT = 0,
            SELECT = 1,
            NONE = 2
        }; 
        #region --------------- Constant Definition ----------------------

        /// <summary>
        /// Each member carries a Description attribute giving a display label, e.g. ARC3 is
        /// labelled "Arc (3 Point)"; NONE stands for no active draw command.
        /// </summary>
        public enum DrawMode
        {
            [System.ComponentModel.Description("Point")]
            POINT,
            [System.ComponentModel.Description("Line")]
            LINE,
            [System.ComponentModel.Description("PolyLine")]
            POLYLINE,
            [System.ComponentModel.Description("Curve")]
            CURVE,
            [System.ComponentModel.Description("Arc")]
            ARC,
            [System.ComponentModel.Description("Arc (3 Point)")]
            ARC3,
            [System.ComponentModel.Description("Circle")]
            CIRCLE,
            [System.ComponentModel.Description("Elliptical Arc")]
            ELLIPTICAL_ARC,
            [System.ComponentModel.Description("Ellipse")]
            ELLIPSE,
            [System.ComponentModel.Description("None")]
            NONE
        }
        public enum EditMode
        {
            [System.ComponentModel.Description("Move")]
            MOVE,
            [System.ComponentModel.Description("Rotate")]
            ROTATE,
            [System.ComponentModel.Description("Scale")]
            SCALE,
            [System.ComponentModel.Description("Offset")]
            OFFSET,
            [System.ComponentModel.Description("Trim")]
            TRIM,
            [System.ComponentModel.Description("Extend")]
            EXTEND,
            [System.ComponentModel.Description("Mirror")]
            MIRROR,
            [System.ComponentModel.Description("Fillet")]
            FILLET,
            [System.ComponentModel.Description("Chamfer")]
            CHAMFER,
            [System.ComponentModel.Description("Tangents")]
            TANGENTS,
            [System.ComponentModel.Description("Group")]
            GROUP,
            [System.ComponentModel.Description("Explode")]
            EXPLODE,
            [System.ComponentModel.Description("None")]
            NONE
        }
        public enum AnnotateMode
        {
            [System.ComponentModel.Description("Linear")]
            LINEAR,
            [System.ComponentModel.Description("Align")]
            ALIGN,
            [System.ComponentModel.Description("Angle")]
            ANGLE,
            [System.ComponentModel.Description("Radial")]
            RADIAL,
            [System.ComponentModel.Description("Diametric")]
            DIAMETRIC,
            [System.ComponentModel.Description("Ordinate Horizontal")]
            OHORIZONTAL,
            [System.ComponentModel.Description("Ordinate Vertical")]
            OVERTICAL,
            [System.ComponentModel.Description("Text")]
            TEXT,
            [System.ComponentModel.Description("Leader")]
            LEADER,
            [System.ComponentModel.Description("None")]
            NONE
        }

        /// <summary>
        /// These are the snap kinds GetSnapPoints switches on, but each entity branch handles only
        /// some of them. Quad yields points only for Circle, a Point snaps only through Vertex, and
        /// a Mesh only through End; a mode a branch doesn't list adds nothing.
        /// </summary>
        public enum objectSnapType
        {
            None,
            Vertex,
            Edge,
            End,
            Mid,
            Center,
            Quad,
        }

        #endregion

        /// <summary>
        /// A Point3D tagged with the snap kind that produced it; the parameterless constructor tags
        /// it None.
        /// </summary>
        private class SnapPoint : Point3D
        {
            public objectSnapType Type;
            public SnapPoint()
            {
                Type = objectSnapType.None;
            }
            public SnapPoint(Point3D point3D, objectSnapType objectSnapType) : base(point3D.X, point3D.Y, point3D.Z)
            {
                Type = objectSnapType;
            }
            /// <summary>
            /// Appends the kind after the coordinates, e.g. the base text followed by " | Mid".
            /// </summary>
            public override string ToString()
            {
                return base.ToString() + " | " + Type.ToString();
            }
        }

        /// <summary>returns the closest object snaps to the mouseLocation </summary>
        private SnapPoint[] GetSnapPoints(System.Drawing.Point mouseLocation)
        {
            // The pick box is widened to 10 only for this lookup and restored right after, so
            // other picking code keeps its own size.
            int oldPB = PickBoxSize;
            PickBoxSize = 10;
            // Starts as identity; GetNestedEntity can update it through ref, and the result is
            // applied to every collected point before returning.
            Transformation t = new Identity();
            Entity ee = GetNestedEntity(mouseLocation, Entities, ref t);
            PickBoxSize = oldPB;

            List<SnapPoint> OSPoints = new List<SnapPoint>();

            // This default is what remains when ActiveSnapModes is empty; the type branches below
            // overwrite it, and the last pass of the loop decides the value.
            _SnapObjectTol = Math.Max(ObjectSnapBaseLength, _SnapGridTol);
            
            // With nothing under the cursor an empty array is returned, and the tolerance stays at
            // the default without the stickyness factor.
            if (ee == null)
                return OSPoints.ToArray();

            // Only a presize hint; the list still grows if more points are added.
            OSPoints.Capacity = ee.Vertices.Length + ee.Vertices.Length + 5;

            devDept.Eyeshot.Entities.Point p; Line l;
            double par;
            LinearPath pl;
            CompositeCurve cs;
            Arc arc;
            Circle circ;
            Ellipse ellipse;
            Point3D Top, Right, Bottom, Left;
            Curve crv;
            EllipticalArc ellips;

            // The outer loop is over modes and the inner choice is over entity type, so one entity
            // can contribute points from several modes. Overlapping modes add duplicates, e.g. End
            // and Vertex on a LinearPath both add its first and last vertex.
            foreach (objectSnapType wp in ActiveSnapModes)
            {
                // The is-tests run top to bottom and the first match wins, so their order decides
                // which branch takes an entity whose class derives from a type tested later.
                if (ee is devDept.Eyeshot.Entities.Point)
                {
                    p = (devDept.Eyeshot.Entities.Point)ee;
                    if (wp == objectSnapType.Vertex)
                    {
                        Point3D pu = p.Vertices[0];
                        OSPoints.AddRange(new[] { new SnapPoint(pu, objectSnapType.Vertex) });
                    }
                    // Same default as before the loop, since a point has no extent to size the
                    // tolerance from.
                    _SnapObjectTol = Math.Max(ObjectSnapBaseLength, _SnapGridTol);

                }
                else if (ee is Line)
                {
                    l = (Line)ee;
                    switch (wp)
                    {
                        case objectSnapType.End:
                            OSPoints.AddRange(new[] { new SnapPoint(l.StartPoint, objectSnapType.End), new SnapPoint(l.EndPoint, objectSnapType.End) });
                            break;
                        case objectSnapType.Mid:
                            OSPoints.Add(new SnapPoint(l.MidPoint, objectSnapType.Mid));
                            break;
                        case objectSnapType.Edge:
                            // Edge snapping projects _CurrentPosition, not the mouseLocation
                            // argument, onto the entity to get a curve parameter, then evaluates
                            // the point there; _CurrentPosition must already be current when this
                            // runs.
                            l.ClosestPointTo(_CurrentPosition, out par);
                            OSPoints.Add(new SnapPoint(l.PointAt(par), objectSnapType.Edge));
                            break;
                    }
                    // The tolerance follows the entity's size: a line of length 40 gives 40 before
                    // the stickyness factor.
                    _SnapObjectTol = l.Length();
                }
                else if (ee is LinearPath)
                {
                    pl = (LinearPath)ee;

                    switch (wp)
                    {
                        case objectSnapType.End:
                            OSPoints.AddRange(new[] { new SnapPoint(pl.StartPoint, objectSnapType.End), new SnapPoint(pl.EndPoint, objectSnapType.End) });
                            break;
                        case objectSnapType.Vertex:
                            foreach (var v in pl.Vertices)
                                OSPoints.Add(new SnapPoint(v, objectSnapType.Vertex));
                            break;
                        case objectSnapType.Edge:
                            pl.ClosestPointTo(_CurrentPosition, out par);
                            OSPoints.Add(new SnapPoint(pl.PointAt(par), objectSnapType.Edge));
                            break;
                    }
                    // Polylines, composite curves and free curves use their bounding-box diagonal,
                    // e.g. a 30 by 40 box gives 50.
                    _SnapObjectTol = pl.BoxSize.Diagonal;
                }
                else if (ee is CompositeCurve)
                {
                    cs = (CompositeCurve)ee;

                    switch (wp)
                    {
                        case objectSnapType.End:
                            // Adding each sub-curve's end point plus the first sub-curve's start
                            // covers every joint once: three sub-curves give four points. On a
                            // closed composite the first start coincides with the last end.
                            foreach (var cv in cs.CurveList)
                                OSPoints.Add(new SnapPoint(cv.EndPoint, objectSnapType.End));
                            OSPoints.Add(new SnapPoint(cs.CurveList[0].StartPoint, objectSnapType.End));
                            break;
                        case objectSnapType.Vertex:
                            foreach (var cv in cs.CurveList)
                                OSPoints.Add(new SnapPoint(cv.EndPoint, objectSnapType.Vertex));
                            OSPoints.Add(new SnapPoint(cs.CurveList[0].StartPoint, objectSnapType.Vertex));
                            break;
                        case objectSnapType.Edge:
                            cs.ClosestPointTo(_CurrentPosition, out par);
                            OSPoints.Add(new SnapPoint(cs.PointAt(par), objectSnapType.Edge));
                            break;
                    }
                    _SnapObjectTol = cs.BoxSize.Diagonal;
                }
                else if (ee is Arc)
                {
                    arc = (Arc)ee;
                    switch (wp)
                    {
                        case objectSnapType.End:
                            OSPoints.AddRange(new[] { new SnapPoint(arc.StartPoint, objectSnapType.End), new SnapPoint(arc.EndPoint, objectSnapType.End) });
                            break;
                        case objectSnapType.Mid:
                            OSPoints.Add(new SnapPoint(arc.MidPoint, objectSnapType.Mid));
                            break;
                        case objectSnapType.Center:
                            OSPoints.Add(new SnapPoint(arc.Center, objectSnapType.Center));
                            break;
                        case objectSnapType.Vertex:
                            foreach (var v in arc.Vertices)
                                OSPoints.Add(new SnapPoint(v, objectSnapType.Vertex));
                            break;
                        case objectSnapType.Edge:
                            arc.ClosestPointTo(_CurrentPosition, out par);
                            OSPoints.Add(new SnapPoint(arc.PointAt(par), objectSnapType.Edge));
                            break;
                    }
                    _SnapObjectTol = arc.Length();
                }
                else if (ee is Circle)
                {
                    circ = (Circle)ee;
                    switch (wp)
                    {
                        case objectSnapType.End:
                            OSPoints.Add(new SnapPoint(circ.EndPoint, objectSnapType.End));
                            break;
                        case objectSnapType.Mid:
                            // Mid evaluates the point at the middle of the parameter Domain.
                            OSPoints.Add(new SnapPoint(circ.PointAt(circ.Domain.Mid), objectSnapType.Mid));
                            break;
                        case objectSnapType.Center:
                            OSPoints.Add(new SnapPoint(circ.Center, objectSnapType.Center));
                            break;
                        case objectSnapType.Quad:
                            //can be more robust, such as if circle is drawn in certain positions.
                            Top = new Point3D(circ.Center.X, circ.Center.Y + circ.Radius);
                            Right = new Point3D(circ.Center.X + circ.Radius, circ.Center.Y);
                            Bottom = new Point3D(circ.Center.X, circ.Center.Y - circ.Radius);
                            Left = new Point3D(circ.Center.X - circ.Radius, circ.Center.Y);
                            OSPoints.AddRange(new[]
                
                                                    {
                                                        new SnapPoint(Top, objectSnapType.Quad),
                                                        new SnapPoint(Right, objectSnapType.Quad),
                                                        new SnapPoint(Bottom, objectSnapType.Quad),
                                                        new SnapPoint(Left, objectSnapType.Quad)
                
                                                    });
                            break;
                        case objectSnapType.Vertex:
                            foreach (var v in circ.Vertices)
                                OSPoints.Add(new SnapPoint(v, objectSnapType.Vertex));
                            break;
                        case objectSnapType.Edge:
                            circ.ClosestPointTo(_CurrentPosition, out par);
                            OSPoints.Add(new SnapPoint(circ.PointAt(par), objectSnapType.Edge));
                            break;
                    }
                    // The tolerance is the diameter, e.g. radius 5 gives 10.
                    _SnapObjectTol = circ.Diameter;
                }
                else if (ee is Curve)
                {
                    crv = (Curve)ee;
                    switch (wp)
                    {
                        case objectSnapType.End:
                            OSPoints.AddRange(new[] { new SnapPoint(crv.StartPoint, objectSnapType.End), new SnapPoint(crv.EndPoint, objectSnapType.End) });
                            break;
                        case objectSnapType.Mid:
                            // Mid evaluates at the fixed parameter 0.5, not at Domain.Mid as the
                            // circle and ellipse branches do.
                            OSPoints.Add(new SnapPoint(crv.PointAt(0.5), objectSnapType.Mid));
                            break;
                        case objectSnapType.Vertex:
                            foreach (var v in crv.Vertices)
                                OSPoints.Add(new SnapPoint(v, objectSnapType.Vertex));
                            break;
                        case objectSnapType.Edge:
                            crv.ClosestPointTo(_CurrentPosition, out par);
                            OSPoints.Add(new SnapPoint(crv.PointAt(par), objectSnapType.Edge));
                            break;
                    }
                    _SnapObjectTol = crv.BoxSize.Diagonal;
                }
                else if (ee is EllipticalArc)
                {
                    ellips = (EllipticalArc)ee;
                    switch (wp)
                    {
                        case objectSnapType.End:
                            OSPoints.AddRange(new[] { new SnapPoint(ellips.StartPoint, objectSnapType.End), new SnapPoint(ellips.EndPoint, objectSnapType.End) });
                            break;
                        case objectSnapType.Center:
                            OSPoints.Add(new SnapPoint(ellips.Center, objectSnapType.Center));
                            break;
                        case objectSnapType.Vertex:
                            foreach (var v in ellips.Vertices)
                                OSPoints.Add(new SnapPoint(v, objectSnapType.Vertex));
                            break;
                        case objectSnapType.Edge:
                            ellips.ClosestPointTo(_CurrentPosition, out par);
                            OSPoints.Add(new SnapPoint(ellips.PointAt(par), objectSnapType.Edge));
                            break;
                    }
                    _SnapObjectTol = ellips.Length();
                }
                else if (ee is Ellipse)
                {
                    ellipse = (Ellipse)ee;
                    switch (wp)
                    {
                        case objectSnapType.End:
                            OSPoints.Add(new SnapPoint(ellipse.EndPoint, objectSnapType.End));
                            break;
                        case objectSnapType.Mid:
                            OSPoints.Add(new SnapPoint(ellipse.PointAt(ellipse.Domain.Mid), objectSnapType.Mid));
                            break;
                        case objectSnapType.Center:
                            OSPoints.Add(new SnapPoint(ellipse.Center, objectSnapType.Center));
                            break;
                        case objectSnapType.Vertex:
                            foreach (var v in ellipse.Vertices)
                                OSPoints.Add(new SnapPoint(v, objectSnapType.Vertex));
                            break;
                        case objectSnapType.Edge:
                            ellipse.ClosestPointTo(_CurrentPosition, out par);
                            OSPoints.Add(new SnapPoint(ellipse.PointAt(par), objectSnapType.Edge));
                            break;
                    }
                    // The tolerance is the sum of both radii, e.g. RadiusX 4 and RadiusY 2 give 6.
                    _SnapObjectTol = ellipse.RadiusX + ellipse.RadiusY;
                }
                else if (ee is Mesh)
                {
                    Mesh m = (Mesh)ee;
                    // Meshes snap only through End, which offers every mesh vertex.
                    if (wp == objectSnapType.End)
                    {
                        OSPoints.Capacity = m.Vertices.Length;
                        for (int i = 0; i < m.Vertices.Length; i++)
                        {
                            Point3D v = m.Vertices[i];
                            OSPoints.Add(new SnapPoint(v, objectSnapType.End));
                        }
                    }
                    // A mesh gets the same default tolerance as a point.
                    _SnapObjectTol = Math.Max(ObjectSnapBaseLength, _SnapGridTol);
                }
            }

            //transform points back to curve's local coordinates
            if (t != new Identity())
            {
                Point3D osPtT;
                foreach (SnapPoint snapPoint in OSPoints)
                {
                    // Each point is overwritten in place with its transformed coordinates and
                    // keeps its snap kind.
                    osPtT = t * (Point3D)snapPoint;
                    snapPoint.X = osPtT.X;
                    snapPoint.Y = osPtT.Y;
                    snapPoint.Z = osPtT.Z;
                }
            }

            // Scaling happens once after the loop, so the stored tolerance is size times
            // ObjectSnapStickyness, e.g. a diagonal of 50 with a factor of 0.5 gives 25.
            _SnapObjectTol *= ObjectSnapStickyness;

            return OSPoints.ToArray();
        }

        #region --------------- Drawing Routines -------------------------
        /// <summary>Draw a cross made of 4 points </summary>
        private void DrawCross(System.Drawing.Point onScreen)
        {
            // Each diagonal's ends sit 6 pixels from the center on both axes. DrawLines takes the
            // array as segment pairs, so p4-p2 and p1-p3 form an X.
            double myX = (double)onScreen.X + 6, myXm = (double)onScreen.X - 6;
            double myY = (double)onScreen.Y + 6, myYm = (double)onScreen.Y - 6;
            Point3D p1 = new Point3D(myXm, myY);
            Point3D p2 = new Point3D(myX, myY);
            Point3D p3 = new Point3D(myX, myYm);
            Point3D p4 = new Point3D(myXm, myYm);
            renderContext.DrawLines(new[] {
                p4,p2,    p1,p3
                });
        }
        /// <summary>Draw a circle made of 36 points </summary>
        private void DrawCircle(System.Drawing.Point onScreen)
        {
            double radius = 6;
            double Y = 0;
            List<Point3D> points = new List<Point3D>();
            // Samples every 10 degrees from 0 to 350, giving 36 points on a 6-pixel radius;
            // DrawLineLoop closes the last point back to the first.
            for (int angle = 0; angle < 360; angle += 10)
            {
                double radians = devDept.Geometry.Utility.DegToRad(angle);
                double X = (onScreen.X + radius * Math.Cos(radians));
                Y = (onScreen.Y + radius * Math.Sin(radians));
                Point3D pt = new Point3D(X, Y);
                points.Add(pt);
            }
            renderContext.DrawLineLoop(points.ToArray());
        }
        /// <summary>Draw a quad made of 4 points </summary>
        private void DrawQuad(System.Drawing.Point onScreen)
        {
            double myX = (double)onScreen.X + 6, myXm = (double)onScreen.X - 6;
            double myY = (double)onScreen.Y + 6, myYm = (double)onScreen.Y - 6;
            Point3D p1 = new Point3D(myXm, myY);
            Point3D p2 = new Point3D(myX, myY);
            Point3D p3 = new Point3D(myX, myYm);
            Point3D p4 = new Point3D(myXm, myYm);
            // The corners go lower-left, lower-right, upper-right, upper-left by Y value and trace
            // a 12-pixel square.
            renderContext.DrawLineLoop(new[] { p4, p3, p2, p1 });
        }
        /// <summary> Draws a triangle made of 3 points </summary>
        private void DrawTriangle(System.Drawing.Point onScreen)
        {
            double myX = (double)onScreen.X + 6, myXm = (double)onScreen.X - 6;
            double myY = (double)onScreen.Y + 6, myYm = (double)onScreen.Y - 6;
            // The apex sits in the center column 6 pixels along +Y; the base corners sit 6 pixels
            // along -Y on either side.
            Point3D p1 = new Point3D(onScreen.X, myY);
            Point3D p2 = new Point3D(myX, myYm);
            Point3D p4 = new Point3D(myXm, myYm);
            renderContext.DrawLineLoop(new[] { p4, p2, p1 });
        }
        /// <summary> Draws a rhombus made of 4 points </summary>
        private void DrawRhombus(System.Drawing.Point onScreen)
        {
            // The half-diagonal is 8 rather than 6, so this marker reaches further than the
            // others.
            double myX = (double)onScreen.X + 8, myXm = (double)onScreen.X - 8;
            double myY = (double)onScreen.Y + 8, myYm = (double)onScreen.Y - 8;
            Point3D p1 = new Point3D(onScreen.X, myY);
            Point3D p2 = new Point3D(onScreen.X, myYm);
            Point3D p3 = new Point3D(myX, onScreen.Y);
            Point3D p4 = new Point3D(myXm, onScreen.Y);
            // The order goes -Y tip, +X tip, +Y tip, -X tip, so the loop traces the outline
            // without crossing itself.
            renderContext.DrawLineLoop(new[] { p2, p3, p1, p4 });
        }
        #endregion


        #region --------------- Command Modes ----------------------------
        public enum OperationMode2D
        {
            NONE,
            DRAW,
            EDIT,
            ANNOTATE,
            SUBCURVESELECTION,
            REGIONSELECTION
        }

        /// <summary>
        /// Collects points picked on one entity, identified by its index in an EntityList: first a
        /// start point, then an auxiliary point, then an end point. AltIdxs holds the indices
        /// passed with the latest point.
        /// </summary>
        class SubICurveS2D
        {
            private List<Point3D> _pts = new List<Point3D>();

            public SubICurveS2D(int idx, Point3D pt, int[] altidxs = null)
            {
                this.EntityIdx = idx;
                this.AltIdxs = altidxs ?? new int[] { };

                // Replaces the field initializer's list, so a new instance always holds exactly
                // the one given point.
                _pts = new List<Point3D>() { pt };
            }

            public int EntityIdx { get; set; }
            public Point3D StartPt
            {
                get
                {
                    if (!_pts.Any()) return null;
                    return _pts.First();
                }
            }

            public Point3D AuxPt
            {
                get
                {
                    if (_pts.Count < 2) return null;
                    return _pts[1];
                }
            }

            /// <summary>
            /// EndPt is reported only once three points exist, and then it is the last point. With
            /// four points EndPt is the fourth, and the third is reachable only via pts.
            /// </summary>
            public Point3D EndPt
            {
                get
                {
                    if (_pts.Count < 3) return null;
                    return _pts.Last();
                }
            }

            public void AddPt(Point3D pt, int[] altidxs = null)
            {
                _pts.Add(pt);
                // AltIdxs is replaced, not merged, and resets to empty when none are passed.
                this.AltIdxs = altidxs ?? new int[] { };
            }

            public void RemovePt(Point3D pt)
            {
                // Removes the first entry equal to pt by Equals; nothing happens if none matches.
                _pts.Remove(pt);
            }

            public void RemoveEndPt()
            {
                // Keeps at least the start and auxiliary points: with two or fewer points nothing
                // is removed.
                if (_pts.Count() > 2)
                {
                    _pts.RemoveAt(_pts.Count() - 1);
                }
            }

            public int[] AltIdxs { get; private set; }

            public bool IsValid(EntityList entities)
            {
                // Requires EntityIdx to be a valid index into entities. The entity must be a curve
                // and all three roles must be filled, which means at least three points.
                return entities[EntityIdx] is ICurve &&
                    StartPt != null && AuxPt != null && EndPt != null;
            }

            /// <summary>
            /// A read-only wrapper over the live list, so it reflects later AddPt and RemovePt
            /// calls.
            /// </summary>
            public IReadOnlyList<Point3D> pts { get { return _pts.AsReadOnly(); } }
        }

        /// <summary>
        /// Equality for pairs that ignores order, so (a, b) matches (b, a).
        /// </summary>
        class Tuple2CombinatorialEqualityComparer<T> : EqualityComparer<Tuple<T, T>>
        {
            public override bool Equals(Tuple<T, T> c1, Tuple<T, T> c2)
            {
                // Any null pair compares unequal, even when both are null.
                if (c1 == null || c2 == null)
                    return false;
                if (c1.Item1.Equals(c2.Item1) && c1.Item2.Equals(c2.Item2))
                    return true;
                if (c1.Item1.Equals(c2.Item2) && c1.Item2.Equals(c2.Item1))
                    return true;
                return false;
            }

            public override int GetHashCode(Tuple<T, T> c)
            {
                // The sum does not depend on order, which matches Equals: for ints, (3, 5) and (5,
                // 3) both hash to 8.
                return c.Item1.GetHashCode() + c.Item2.GetHashCode();
            }
        }
        #endregion
    }
}
