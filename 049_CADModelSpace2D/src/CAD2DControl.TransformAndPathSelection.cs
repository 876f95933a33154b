/*
 * Interactive edit commands of the 2D CAD control: rubber-band previews for move, scale and
 * rotate, tangent creation between two circles, joining selected curves into a composite,
 * edit-tool hint text, and starting and finishing path selection. The preview methods read shared
 * pick state (_ActiveEntities, _ActivePoints, _CurrentPosition, _MouseLocation) and draw
 * transformed clones through DrawCurveOrBlockRef, so the model entities stay unchanged while the
 * cursor moves. Composite creation and path selection do not edit the model themselves; they
 * report results through EditedEntitiesEvent and OnPathSelectionDone. InitializePathSelection must
 * run before sub curves are gathered, and EndPathSelection groups them, clears the path state and
 * then raises its event.
 */
using CADModelSpace;
using System;
using System.Collections.Generic;
using System.Linq;

// Geometry
using devDept.Geometry;
// Eyeshot
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Windows;
using System.Drawing;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Labels;

using System.IO;
using System.Text.RegularExpressions;
using Environment = System.Environment;

namespace CADModelSpace2D
{
    public partial class CAD2DControl : CADModelSpace.CADControl
    {
        /// <summary>
        /// Raised by EndPathSelection with one SubICurve per group of valid picked pieces, after
        /// the selection state has already been cleared.
        /// </summary>
        public event EventHandler<List<SubICurve>> OnPathSelectionDone;

        /// <summary>
        /// Both flags are derived only from Mode2D, so at most one of them is true at a time.
        /// </summary>
        public bool IsPathSelection => Mode2D == OperationMode2D.SUBCURVESELECTION;
        public bool IsRegionSelection => Mode2D == OperationMode2D.REGIONSELECTION;

        /// <summary>
        /// Runs as a step of the tangent command: the first hovered entity becomes the first pick,
        /// a prompt asks for the second, and once two circles are held the tangent lines or circles
        /// are added to the active layer.
        /// </summary>
        private void CreateTangentEntity()
        {
            // After the first pick is taken, the hover index is reset to -1 so that the
            // second-pick check below does not add the same entity again in this call.
            if (!_ActiveEntities.Any() && _ActiveEntityIndex != -1)
            {
                _ActiveEntities.Add(Entities[_ActiveEntityIndex]);
                _ActiveEntityIndex = -1;
            }
            else if (_ActiveEntities.Count() == 1)
            {
                
                DrawSelectionMark(_MouseLocation);
                // XOR drawing is turned off after the selection mark so that the prompt text that
                // follows is drawn normally.
                renderContext.EnableXOR(false);

                
                // Text coordinates count Y from the bottom, so the mouse Y is flipped; with a
                // 600-pixel-high control and the mouse at Y 100, the prompt sits at 505, five
                // pixels from the cursor.
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "Select entity to circle", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);
            }
           


            // Reached only when one entity is already held and a different one is hovered, which
            // supplies the second pick.
            if (_ActiveEntities.Count() == 1 && _ActiveEntityIndex != -1)
            {
                _ActiveEntities.Add(Entities[_ActiveEntityIndex]);
            }

            // With two picks the command always finishes, even if they are not both circles; in
            // that case nothing is created and the picks are simply cleared.
            if (_ActiveEntities.Count() == 2)
            {


                Entity entity1 = _ActiveEntities[0];
                Entity entity2 = _ActiveEntities[1];

                if(entity1 is Circle && entity2 is Circle)
                {
                    Circle c1 = entity1 as Circle;
                    Circle c2 = entity2 as Circle;

                    // Any exception from the tangent helpers is swallowed, so a pair with no
                    // tangent solution adds nothing and the command still clears.
                    try
                    {
                        if (lineTangents)
                        {
                            foreach (Line line in UtilityEx.GetLinesTangentToTwoCircles(c1, c2))
                            {
                                AddEntity(line, ActiveLayer.Name);
                            }
                        }
                        else if(circleTangents)
                        {

                            foreach (Circle circle in UtilityEx.GetCirclesTangentToTwoCircles(c1, c2, tangentsRadius, trimTangent,flipTangent))
                            {
                                AddEntity(circle, ActiveLayer.Name);
                            }
                        }
                        else
                        {
                            // With neither tangent mode set, this returns before
                            // ClearAllPreviousCommandData, so the two picks stay held.
                            return;
                        }
                    }
                    catch
                    {
                    }


                   
                }

                ClearAllPreviousCommandData();
            }
        }
        /// <summary>
        /// Draws a wireframe preview: curves directly, and other entity types as line segments
        /// joining their vertices. Dimensions, text and leaders read fixed vertex indices, so each
        /// must have at least as many vertices as the highest index used; any other non-curve type
        /// draws nothing.
        /// </summary>
        private void DrawCurveOrBlockRef(Entity tempEntity)
        {
            if (tempEntity is ICurve)
            {
                Draw(tempEntity as ICurve);
                return;
            }
            else if (tempEntity is LinearDim)
            {
                // Vertices 6 to 9 are joined into a closed four-sided outline, and the pairs 0–1,
                // 2–3 and 4–5 are drawn as separate segments.
                var dim = (LinearDim)tempEntity;
                Draw(new Line(dim.Vertices[6], dim.Vertices[7]));
                Draw(new Line(dim.Vertices[7], dim.Vertices[8]));
                Draw(new Line(dim.Vertices[8], dim.Vertices[9]));
                Draw(new Line(dim.Vertices[9], dim.Vertices[6]));
                Draw(new Line(dim.Vertices[0], dim.Vertices[1]));
                Draw(new Line(dim.Vertices[2], dim.Vertices[3]));
                Draw(new Line(dim.Vertices[4], dim.Vertices[5]));
                return;
            }
            else if (tempEntity is RadialDim)
            {
                var dim = (RadialDim)tempEntity;
                Draw(new Line(dim.Vertices[6], dim.Vertices[7]));
                Draw(new Line(dim.Vertices[7], dim.Vertices[8]));
                Draw(new Line(dim.Vertices[8], dim.Vertices[9]));
                Draw(new Line(dim.Vertices[9], dim.Vertices[6]));
                Draw(new Line(dim.Vertices[0], dim.Vertices[5]));
                return;
            }
            else if (tempEntity is AngularDim) 
            {
                var dim = (AngularDim)tempEntity;
                Draw(new Line(dim.Vertices[4], dim.Vertices[5]));
                Draw(new Line(dim.Vertices[5], dim.Vertices[6]));
                Draw(new Line(dim.Vertices[6], dim.Vertices[7]));
                Draw(new Line(dim.Vertices[7], dim.Vertices[4]));
                Draw(new Line(dim.Vertices[0], dim.Vertices[1]));
                Draw(new Line(dim.Vertices[2], dim.Vertices[3]));
                Draw(dim.UnderlyingArc);
                return;
            }
            else if(tempEntity is OrdinateDim) 
            {
                var dim = (OrdinateDim)tempEntity;
                Draw(new Line(dim.Vertices[4], dim.Vertices[5]));
                Draw(new Line(dim.Vertices[5], dim.Vertices[6]));
                Draw(new Line(dim.Vertices[6], dim.Vertices[7]));
                Draw(new Line(dim.Vertices[7], dim.Vertices[4]));
                Draw(new Line(dim.Vertices[0], dim.Vertices[1]));
                Draw(new Line(dim.Vertices[1], dim.Vertices[2]));
                Draw(new Line(dim.Vertices[2], dim.Vertices[3]));
                return;
            }
            else if(tempEntity is Text)
            {
                var txt = (Text)tempEntity;
                // The text is drawn as the closed outline of its four corner vertices, so those
                // vertices must be current, which is why the transform previews regenerate text
                // clones first.
                Draw(new Line(txt.Vertices[0], txt.Vertices[1]));
                Draw(new Line(txt.Vertices[1], txt.Vertices[2]));
                Draw(new Line(txt.Vertices[2], txt.Vertices[3]));
                Draw(new Line(txt.Vertices[3], txt.Vertices[0]));
                return;
            }
            else if(tempEntity is BlockReference)
            {
                // Only the curve parts of the exploded block are drawn; any non-curve content of
                // the block is left out of the preview.
                foreach (var item in ((BlockReference)tempEntity).Explode(Blocks, true))
                {
                    if (item is ICurve)
                    {
                        Draw((ICurve)item);
                    }
                }
                return;
            }
            else if(tempEntity is Leader)
            {
                var lea = (Leader)tempEntity;
                Draw(new Line(lea.Vertices[0], lea.Vertices[1]));
                Draw(new Line(lea.Vertices[1], lea.Vertices[2]));
            }
        }



        /// <summary>
        /// With no point picked it only prompts for a base point. With one point it draws every
        /// active entity moved by the vector from that base point to the cursor. With two or more
        /// points it draws nothing.
        /// </summary>
        private void MoveEntity()
        {
            if (_ActivePoints.Count == 0)
            {               
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "Select base point", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);
            }
            else if (_ActivePoints.Count == 1)
            {
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "Select second point", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);
                foreach (Entity active in _ActiveEntities)
                {
                    // Each preview works on a clone, so the entity in the model keeps its position
                    // while the cursor moves.
                    Entity activeClone = (Entity)active.Clone();
                    Vector3D direction3D = new Vector3D(_ActivePoints[0], _CurrentPosition);

                    activeClone.Translate(direction3D);
                    // A translated Text clone is regenerated so that its corner vertices, which
                    // DrawCurveOrBlockRef reads, match the new position.
                    if(activeClone is Text)
                    {
                        activeClone.Regen(new RegenParams(0, this));
                    }
                    DrawCurveOrBlockRef(activeClone);
                }

            }
        }

        /// <summary>
        /// Picks are collected in order: origin, then first reference point, then the cursor acts
        /// as the second reference. The scale factor is the ratio of the cursor's distance from the
        /// origin to the first reference point's distance from it.
        /// </summary>
        private void ScaleEntity()
        {
            // Nothing is drawn until the origin has been picked.
            if (!_ActivePoints.Any()) return;

            List<Point3D> screenpts = new List<Point3D>();
            for (int i = 0; i < _ActivePoints.Count; i++)
                screenpts.Add(WorldToScreen(_ActivePoints[i]));

            // Picked points are converted to screen space and joined as a polyline, so the origin
            // and reference points stay visible as a guide.
            renderContext.DrawLineStrip(screenpts.ToArray());
            // When no other action is running, a rubber band also runs from the origin to the
            // cursor.
            if (ActionMode == actionType.None)
            {
                if (screenpts.Count() > 0) renderContext.DrawLineStrip(new Point3D[] { WorldToScreen(_ActivePoints.First()), WorldToScreen(_CurrentPosition) });
            }

            if (_ActivePoints.Count == 0)
            {
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "Select origin", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);
            }
            else if (_ActivePoints.Count == 1)
            {
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "Select first reference point", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);
            }
            else if (_ActivePoints.Count == 2)
            {
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "Select second reference point", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);

                // Example: origin (0,0), first reference (2,0) and cursor (5,0) give a reference
                // distance of 2, a scale distance of 5 and a factor of 2.5.
                double refDistance = _ActivePoints[0].DistanceTo(_ActivePoints[1]);
                double scaleDistance = _ActivePoints[0].DistanceTo(_CurrentPosition);
                // A first reference point on the origin is discarded when picked, so refDistance
                // is not 0. The guard below only replaces an exact 0, which happens when the
                // cursor sits on the origin, because a zero scale would collapse the preview.
                double factor = scaleDistance / refDistance;

                foreach (Entity active in _ActiveEntities)
                {
                    // The scaled clone is only drawn; the active entities keep their original
                    // size.
                    Entity activeClone = (Entity)active.Clone();
                    activeClone.Scale(_ActivePoints[0], factor == 0 ? 1 : factor);
                    if (activeClone is Text)
                    {
                        activeClone.Regen(new RegenParams(0, this));
                    }
                    DrawCurveOrBlockRef(activeClone);
                }

            }
        }
        /// <summary>
        /// Picks are collected in order: the center, then a first reference point, then the cursor
        /// sets the angle. The preview rotates clones about the Z axis through the center.
        /// </summary>
        private void RotateEntity()
        {
            DrawInteractiveArc();
            if (_ActivePoints.Count == 0)
            {
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "Select center of rotation", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);
            }
            else if (_ActivePoints.Count == 1)
            {
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "Select first reference point", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);

            }
            else if (_ActivePoints.Count == 2)
            {
                DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "Select second reference point", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);

                // Both directions are normalized, so only their directions matter and the
                // distances of the picks from the center do not change the angle.
                Vector2D refDirection = new Vector2D(_ActivePoints[0], _ActivePoints[1]);
                refDirection.Normalize();
                Vector2D rotationDirection = new Vector2D(_ActivePoints[0], _CurrentPosition);
                rotationDirection.Normalize();
                // The signed angle from the reference direction to the cursor direction becomes
                // the rotation amount; for example, a reference along +X and a cursor along +Y
                // give a quarter turn.
                var cross = Vector2D.SignedAngleBetween(refDirection, rotationDirection);

                foreach (Entity active in _ActiveEntities)
                {
                    Entity activeClone = (Entity)active.Clone();
                    // The rotation is about the Z axis through the center pick, so the preview
                    // stays in the drawing plane.
                    activeClone.Rotate(cross, Vector3D.AxisZ, _ActivePoints[0]);
                    if (activeClone is Text)
                    {
                        activeClone.Regen(new RegenParams(0, this));
                    }
                    DrawCurveOrBlockRef(activeClone);

                }
            }
        }

        /// <summary>
        /// Joins every selected curve into one CompositeCurve on the active layer. It then reports
        /// the new curve together with the entities it replaces through EditedEntitiesEvent,
        /// leaving the actual edit to subscribers.
        /// </summary>
        internal void CreateCompositeCurve()
        {
            try 
            {
                List<ICurve> ents = new List<ICurve>();
                List<Entity> entsToRemove = new List<Entity>();
                // Entities are scanned from last to first; their order does not decide the result,
                // because SortAndOrient reorders the curves afterwards.
                for (int i = Entities.Count - 1; i >= 0; i--)
                {
                    Entity e = Entities[i];

                    if (e.Selected && e is ICurve)
                    {
                        if (e is CompositeCurve)
                        {
                            ents.Add((ICurve)e);
                            // For a selected composite, the composite itself goes into the new
                            // curve, and both it and its member curves are listed for removal.
                            entsToRemove.Add(e);
                            entsToRemove.AddRange(((CompositeCurve)e).CurveList.Cast<Entity>());
                        }
                        else
                        {
                            ents.Add((ICurve)e);
                            entsToRemove.Add(e);
                        }
                    }
                }

                if (ents.Count > 0)
                {
                    // The chaining tolerance is a thousandth of the estimated shortest edge; a
                    // shortest edge of 5 gives a tolerance of 0.005.
                    var tol = Tooler.AuxICurve.MinEdgeLengthEstimate(ents) / 1000;
                    CompositeCurve compositeCrv = new CompositeCurve(ents);
                    compositeCrv.LayerName = ActiveLayer.Name;
                    compositeCrv.LineWeight = 2;
                    // Sorts and flips the member curves so that they chain end to end within the
                    // tolerance.
                    compositeCrv.SortAndOrient(tol);

                    // Event that sends list to subscribers
                    var newEntities = new List<Tuple<Entity, IList<Entity>>>()
                    {
                        Tuple.Create((Entity)compositeCrv, (IList<Entity>)entsToRemove)
                    };

                    // A single tuple pairs the new composite with everything it replaces. If any
                    // step above throws, the exception is swallowed and no event is raised.
                    EditedEntitiesEvent?.Invoke(this, new EditedEntitiesEventArg(newEntities));
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Builds the help panel for the current edit mode; the hint id is the numeric value of the
        /// mode plus 100, so each mode has its own id.
        /// </summary>
        private HintText GetEditHint()
        {
            var hint = new HintText(Convert.ToInt32(_EditMode) + 100);
            hint.Title = GetActiveOperationLabel() + " Tool";

            string body = "";

            switch (_EditMode)
            {
            case EditMode.OFFSET:
                body += "(1) Select entity to offset" + Environment.NewLine;
                body += "(2) Click or enter offset distance." + Environment.NewLine;
                break;
            case EditMode.TRIM:
                body += "(1) Select trimming boundary" + Environment.NewLine;
                body += "(2) Select entity to trim" + Environment.NewLine;
                body += "(3) Pick end of entity to trim." + Environment.NewLine;
                break;
            case EditMode.EXTEND:
                body += "(1) Select boundary to extend to" + Environment.NewLine;
                body += "(2) Select entity to extend" + Environment.NewLine;
                body += "(3) Pick end of entity to extend." + Environment.NewLine;
                break;

            case EditMode.MIRROR:
                body += "(1) Select entity to mirror" + Environment.NewLine;
                body += "(2) Define mirror axis:" + Environment.NewLine;
                body += "    Click or enter start point" + Environment.NewLine;
                body += "    Click or enter end point" + Environment.NewLine;
                break;

            case EditMode.MOVE:
                body += "Click or enter:" + Environment.NewLine;
                body += "  (1) base point" + Environment.NewLine;
                body += "  (2) end point" + Environment.NewLine;
                break;

            case EditMode.ROTATE:
                body += "Click or enter:" + Environment.NewLine;
                body += "  (1) center of rotation" + Environment.NewLine;
                body += "  (2) start point" + Environment.NewLine;
                body += "  (3) rotation: end point/angle (deg)" + Environment.NewLine;
                break;
            case EditMode.SCALE:
                body += "Click or enter:" + Environment.NewLine;
                body += "  (1) center" + Environment.NewLine;
                body += "  (2) start point" + Environment.NewLine;
                body += "  (3) scale: end point/value" + Environment.NewLine;

                break;
            // Fillet, chamfer, tangents and any mode not listed leave the body as an empty string.
            case EditMode.FILLET:
                break;
            case EditMode.CHAMFER:
                break;
            case EditMode.TANGENTS:
                break;
        }

            hint.Body = body;

            return hint;
    }

        /// <summary>
        /// Finishes a path pick. Invalid pieces are dropped, the remaining pieces are grouped by
        /// their source entity index, and each group becomes one SubICurve. The path state is then
        /// cleared and the list is sent to OnPathSelectionDone.
        /// </summary>
        public void EndPathSelection()
        {
            // A null list makes the comparison null, which counts as false, so both null and empty
            // lists return early without raising the event.
            if (!(_SubICurvesS2D?.Count >= 1))
                return;

            // if the last sub curve has only one valid point duplicates that pt to have a sort of VOID path of 0 length at the end
            if (_SubICurvesS2D.Last().pts.Count() == 2)
                _SubICurvesS2D.Last().AddPt(_SubICurvesS2D.Last().pts.Last(), null);

            // efficient to have less iCurves add, with some info the sub curve we send back

            // 1. Useless sub curve (two points close to each other)
            // 2. Group sub curves that belong to the same iCurve
            var subICrvGrp = _SubICurvesS2D
                .Where(c => c.IsValid(Entities))
                .ToList()
                .Select(c => new KeyValuePair<int, SubICurveS2D>(c.EntityIdx, c))
                .ChunkBy(c => c.Key);


            // 3. Create List<SubICurveS2D> to send back
            var subCrvList = new List<SubICurve>(_SubICurvesS2D.Count);
            // The capacity is the count before filtering and grouping, so it is an upper bound on
            // the number of results.
            foreach (var grp in subICrvGrp)
            {
                var firstSubCrv = grp.First().Value;
                var lastSubCrv = grp.Last().Value;

                // A group with pieces A, B and C becomes one SubICurve on A's entity that starts
                // at A.StartPt, uses A.AuxPt and ends at C.EndPt; the inner endpoints are dropped.
                var subIcCurve = new SubICurve(Entities[firstSubCrv.EntityIdx] as ICurve, firstSubCrv.StartPt, firstSubCrv.AuxPt, lastSubCrv.EndPt);
                subCrvList.Add(subIcCurve);
            }

            // reset
            _SubICurvesS2D.Clear();
            _IdxToXPt.Clear();

            // necessary to allow export that checked if to know if to allow export or not by the states (control point count == 0)
            ClearAllPreviousCommandData();

            // invoke that
            OnPathSelectionDone?.Invoke(this, subCrvList);
        }


        /// <summary>
        /// Clears any previous path picks and cached intersection points, and sets the two path
        /// tolerances from the size of the selectable curves before the intersection points are
        /// computed.
        /// </summary>
        void InitializePathSelection()
        {
            _SubICurvesS2D.Clear();
            _IdxToXPt.Clear();

            var bbSize = GetSelectableICurveBoundingBox();
            // The tolerance is the square of one hundredth of the diagonal; a diagonal of 200
            // gives 4, which is 2 squared.
            _tol2D01 = bbSize.Diagonal * bbSize.Diagonal * 0.0001;
            // The smaller tolerance is the square of the diagonal divided by 5000; for a diagonal
            // of 200 it is 0.0016, which is 0.04 squared.
            _tol2D005 = _tol2D01 * 0.0004;

            InitializeIntersectionPoints();
        }
    }
}
