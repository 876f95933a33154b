/*
 * Runs the edit tools of the 2D control (move, rotate, scale, offset, trim, extend, mirror,
 * fillet, chamfer, tangents, explode) by splitting each tool into a picking stage and a drawing
 * stage. SetEditMode picks the tool and decides whether clicks select entities or record points.
 * OnMouseDownEditMode turns each left click into an entity pick or a snapped plane point, and
 * hands the point to UpdateEditedEntity. DrawOverlayEditMode runs on every repaint: it redraws the
 * cursor mark and prompt for the current stage and calls the tool's preview method, and for trim,
 * extend and mirror it moves the stage from selecting to point picking. UpdateEditedEntity commits
 * a tool once enough input is held; it raises EditedEntitiesEvent with new/original pairs, clears
 * the command data and raises OnEditActionDone, with _ActiveEntities and _ActivePoints carrying
 * the state between these calls.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

using devDept.Eyeshot;
using MouseButton = System.Windows.Input.MouseButton;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.Environment;

using CADModelSpace;
using Line = devDept.Eyeshot.Entities.Line;

#pragma warning disable 1591 // disables XML Comment Warning

namespace CADModelSpace2D
{
    public partial class CAD2DControl
    {
        #region Edit Mode...

        /// <summary>
        /// Gets a value indicating whether this instance is edit mode.
        /// </summary>
        /// <value><c>true</c> if this instance is edit mode; otherwise, <c>false</c>.</value>
        public bool IsEditMode => _EditMode != EditMode.NONE;

        /// <summary>
        /// Sets the mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void SetEditMode(EditMode mode)
        {
            // The mouse mode chosen below decides what a click does: POINT makes
            // UpdateEditedEntity append a plane point to _ActivePoints, SELECT adds the entity
            // under the cursor to _ActiveEntities, and NONE makes OnMouseDownEditMode ignore
            // clicks.
            _EditMode = mode;

            switch (_EditMode)
            {
                // MOVE, ROTATE and SCALE act on entities given beforehand through
                // SetSelectEntities and take only points: two for move and three for rotate and
                // scale.
                case EditMode.MOVE:

                case EditMode.ROTATE:

                case EditMode.SCALE:
                    _MouseDownMode = MouseDownMode.POINT;
                    break;

                // These tools start by picking entities; trim, extend and mirror later switch to
                // POINT from DrawOverlayEditMode.
                case EditMode.OFFSET:

                case EditMode.TRIM:

                case EditMode.EXTEND:

                case EditMode.MIRROR:

                case EditMode.FILLET:

                case EditMode.CHAMFER:

                case EditMode.TANGENTS:

                case EditMode.EXPLODE:
                    _MouseDownMode = MouseDownMode.SELECT;
                    break;

                // Any other mode, NONE included, turns editing clicks off.
                default:
                    _MouseDownMode = MouseDownMode.NONE;
                    break;
            }
        }

        /// <summary>
        /// Sets the select entities.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// For tool that needs pre-selected entity, use this methods
        public void SetSelectEntities(List<Entity> entities)
        {
            // The old list is emptied and the field then refers to the caller's list itself, so
            // later picks appended in OnMouseDownEditMode go into the caller's list.
            _ActiveEntities.Clear();
            _ActiveEntities = entities;

            // Each entity is flagged selected so the set that MOVE, ROTATE or SCALE will act on
            // shows as selected.
            foreach (var e in _ActiveEntities)
            {
                e.Selected = true;
            }
        }

        /// <summary>
        /// Called when [edit action done].
        /// </summary>
        internal event EventHandler<string> OnEditActionDone;

        #endregion

        #region Edit Mode Draw...

        /// <summary>
        /// Called when [mouse down edit mode].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseDownEditMode(MouseButtonEventArgs e)
        {
            // Clicks are ignored while SetEditMode has left the mouse mode at NONE.
            if (_MouseDownMode == MouseDownMode.NONE) return;

            var mouseLocation = RenderContextUtility.ConvertPoint(GetMousePosition(e));

            // The index is -1 when no entity lies under the cursor.
            _ActiveEntityIndex = GetEntityUnderMouseCursor(mouseLocation);

            // In SELECT mode a hit is appended in click order, and order matters: ExtendEntity
            // uses the first entity as the boundary and the second as the one it changes, matching
            // the prompts.
            if (_MouseDownMode == MouseDownMode.SELECT && _ActiveEntityIndex != -1)
            {
                // The bounds check keeps the index from reading past the end of Entities.
                if (_ActiveEntityIndex < Entities.Count())
                {
                    _ActiveEntities.Add(Entities[_ActiveEntityIndex]);

                    // The entity is flagged selected only when an operation label is set; it is
                    // added to the list either way.
                    if (activeOperationLabel != "")
                        _ActiveEntities.Last().Selected = true;

                    // Resetting to -1 leaves no entity index active once the pick is stored.
                    _ActiveEntityIndex = -1;
                }
            }

            // Clicks on the viewport toolbar go to the base handler and skip point picking; a
            // SELECT pick above has already been stored by then.
            if (ActiveViewport.ToolBar.Contains(mouseLocation))
            {
                // Triggers viewport.ToolBar mouse down
                base.OnMouseDown(e);
                return;
            }

            // Only a left click with no view action running records an edit point.
            if (ActionMode == actionType.None && e.ChangedButton == MouseButton.Left)
            {
                ScreenToPlane(mouseLocation, _ModelPlane, out var startPoint);
                _CurrentPosition = startPoint;
                // Object snap takes priority over grid snap: a held snap point is used as is,
                // otherwise the plane point is rounded to the grid when grid snap is on.
                if (ObjectSnapOn && _SnapPoint != null)
                    _CurrentPosition = _SnapPoint;
                else if (GridSnapOn)
                {
                    var cur = startPoint;
                    SnapToGrid(ref cur);
                    _CurrentPosition = cur;
                }
                UpdateEditedEntity(_CurrentPosition);
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                // A right click only stores the plane position under the cursor; it adds no point
                // and commits nothing.
                ScreenToPlane(mouseLocation, _ModelPlane, out var startPoint);
                _CurrentPosition = startPoint;
            }

            // Triggers viewport.ToolBar mouse down
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Draws the overlay edit mode.
        /// </summary>
        /// <param name="myParams">My parameters.</param>
        private void DrawOverlayEditMode(DrawSceneParams myParams)
        {
            // Every repaint recomputes _CurrentPosition from the cursor and resets the snap flag
            // before object snap is tested again.
            ScreenToPlane(_MouseLocation, _ModelPlane, out var newPoint);

            _CurrentPosition = newPoint;
            _CurrentlySnapping = false;

            if (ObjectSnapOn && _SnapPoints != null && _SnapPoints.Length > 0)
                UpdateCurrentPositionWithObjectSnapPoint();
            
            // Previews are drawn with 2 px lines in XOR mode with depth testing off; XOR is
            // switched off around each text prompt and back on after it.
            renderContext.SetLineSize(2, true, false);
            renderContext.EnableXOR(true);
            renderContext.SetState(depthStencilStateType.DepthTestFalse_DepthWriteFalse_StencilIgnore);

            // Tools in this list get no cross from the general check below; trim and extend draw
            // one themselves once they reach point picking.
            var hasCmd = _EditMode == EditMode.EXTEND || _EditMode == EditMode.TRIM || _EditMode == EditMode.FILLET || _EditMode == EditMode.CHAMFER || _EditMode == EditMode.TANGENTS;

            // The cross is also left out while snapped, while selecting, during a view action,
            // while the object manipulator is shown, and with the cursor outside the view.
            if (!_CurrentlySnapping && _MouseDownMode != MouseDownMode.SELECT && ActionMode == actionType.None && !hasCmd && !ObjectManipulator.Visible && !_CursorOutside)
            {
                DrawPositionMark(_CurrentPosition);
            }

            switch (_EditMode)
            {
                case EditMode.OFFSET:
                    if (_MouseDownMode == MouseDownMode.SELECT)
                    {
                        DrawSelectionMark(_MouseLocation);

                        renderContext.EnableXOR(false);
                        // Text sits 5 px right of the cursor, and Size.Height - Y flips the
                        // cursor's y to the opposite vertical origin; for example, a height of 600
                        // and a cursor y of 100 give 505.
                        DrawText(_MouseLocation.X + 5,
                            (Size.Height - _MouseLocation.Y + 5),
                            "Select entity to offset",
                            new Font("Tahoma", 8.25f),
                            TextColor, ContentAlignment.BottomLeft);

                        renderContext.EnableXOR(true);
                    }

                    // The offset preview is rebuilt on every repaint whatever the stage.
                    CreateOffsetEntity();
                    break;

                case EditMode.TRIM:
                    if (_MouseDownMode == MouseDownMode.SELECT)
                    {
                        if (!_ActiveEntities.Any())
                        {
                            DrawSelectionMark(_MouseLocation);

                            renderContext.EnableXOR(false);
                            DrawText(_MouseLocation.X + 5,
                                (Size.Height - _MouseLocation.Y + 5),
                                "Select trimming entity",
                                new Font("Tahoma", 8.25f),
                                TextColor, ContentAlignment.BottomLeft);

                            renderContext.EnableXOR(true);
                        }
                        else if (_ActiveEntities.Count() == 1)
                        {
                            DrawSelectionMark(_MouseLocation);

                            renderContext.EnableXOR(false);
                            DrawText(_MouseLocation.X + 5, (Size.Height - _MouseLocation.Y + 5), "Select entity to be trimmed", new Font("Tahoma", 8.25f), TextColor, ContentAlignment.BottomLeft);

                            renderContext.EnableXOR(true);
                        }
                        else if (_ActiveEntities.Count == 2)
                        {
                            // With both entities held, the next click records the point that
                            // chooses the section to remove.
                            _MouseDownMode = MouseDownMode.POINT;
                        }
                    }

                    if (_MouseDownMode == MouseDownMode.POINT && !_ActivePoints.Any())
                    {
                        DrawPositionMark(_CurrentPosition);

                        renderContext.EnableXOR(false);
                        DrawText(_MouseLocation.X + 5, (Size.Height - _MouseLocation.Y + 5), "Select section to remove", new Font("Tahoma", 8.25f), TextColor, ContentAlignment.BottomLeft);
                        renderContext.EnableXOR(true);
                    }

                    // TrimEntity is called on every repaint, including before any entity is
                    // picked.
                    TrimEntity();
                    break;

                case EditMode.EXTEND:
                    if (_MouseDownMode == MouseDownMode.SELECT)
                    {
                        if (!_ActiveEntities.Any())
                        {
                            DrawSelectionMark(_MouseLocation);

                            renderContext.EnableXOR(false);
                            DrawText(_MouseLocation.X + 5,
                                (Size.Height - _MouseLocation.Y + 5),
                                "Select boundary entity",
                                new Font("Tahoma", 8.25f),
                                TextColor, ContentAlignment.BottomLeft);

                            renderContext.EnableXOR(true);
                        }
                        else if (_ActiveEntities.Count() == 1)
                        {
                            DrawSelectionMark(_MouseLocation);

                            renderContext.EnableXOR(false);
                            DrawText(_MouseLocation.X + 5, (Size.Height - _MouseLocation.Y + 5), "Select entity to extend", new Font("Tahoma", 8.25f), TextColor, ContentAlignment.BottomLeft);
                        }
                        else if (_ActiveEntities.Count == 2)
                        {
                            // As with trim, the next click records a point, and ExtendEntity
                            // extends the end nearer to it.
                            _MouseDownMode = MouseDownMode.POINT;
                        }
                    }

                    if (_MouseDownMode == MouseDownMode.POINT && !_ActivePoints.Any())
                    {
                        DrawPositionMark(_CurrentPosition);

                        renderContext.EnableXOR(false);
                        DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, "Select end to extend", new Font("Tahoma", 8.25f), TextColor, ContentAlignment.BottomLeft);
                        renderContext.EnableXOR(true);
                    }

                    // ExtendEntity returns early until it holds two curves and a point, so on most
                    // repaints it does nothing.
                    ExtendEntity();
                    break;

                case EditMode.MIRROR:
                    if (_MouseDownMode == MouseDownMode.SELECT)
                    {
                        DrawSelectionMark(_MouseLocation);

                        renderContext.EnableXOR(false);
                        DrawText(_MouseLocation.X + 5,
                            (Size.Height - _MouseLocation.Y + 5),
                            "Select entity to mirror",
                            new Font("Tahoma", 8.25f),
                            TextColor, ContentAlignment.BottomLeft);

                        renderContext.EnableXOR(true);

                        // _ActiveEntity is not set by the clicks in this file; once it holds an
                        // entity, mirror moves on to picking the two points of the mirror line and
                        // drops any older points.
                        if (_ActiveEntity != null)
                        {
                            _MouseDownMode = MouseDownMode.POINT;
                            _ActivePoints.Clear();
                        }
                    }

                    // The first two point clicks give the start and the end of the mirror line.
                    if (_MouseDownMode == MouseDownMode.POINT)
                    {
                        if (_ActivePoints.Count == 0)
                        {
                            DrawText(_MouseLocation.X + 5,
                                (Size.Height - _MouseLocation.Y + 5),
                                "Start of mirror plane",
                                new Font("Tahoma", 8.25f),
                                TextColor, ContentAlignment.BottomLeft);
                        }
                        else if (_ActivePoints.Count == 1)
                        {
                            DrawText(_MouseLocation.X + 5,
                                (Size.Height - _MouseLocation.Y + 5),
                                "End of mirror plane",
                                new Font("Tahoma", 8.25f),
                                TextColor, ContentAlignment.BottomLeft);
                        }

                        DrawInteractiveLines();
                    }

                    CreateMirrorEntity();
                    break;

                // Move, scale and rotate draw only their own previews, with no prompt text.
                case EditMode.MOVE:
                    MoveEntity();
                    break;

                case EditMode.SCALE:
                    ScaleEntity();
                    break;

                case EditMode.ROTATE:
                    RotateEntity();
                    break;

                case EditMode.FILLET:
                    if (_MouseDownMode == MouseDownMode.SELECT)
                    {
                        DrawSelectionMark(_MouseLocation);

                        renderContext.EnableXOR(false);

                        // Fillet chooses its prompt by how many curves are held; chamfer and
                        // tangents below always show their first prompt.
                        if (!_ActiveEntities.Any())
                        {
                            DrawText(_MouseLocation.X + 5,
                                (Size.Height - _MouseLocation.Y + 5),
                                "Select first curve",
                                new Font("Tahoma", 8.25f),
                                TextColor, ContentAlignment.BottomLeft);
                        }
                        else if (_ActiveEntities.Count == 1)
                        {
                            DrawText(_MouseLocation.X + 5,
                                (Size.Height - _MouseLocation.Y + 5),
                                "Select second curve",
                                new Font("Tahoma", 8.25f),
                                TextColor, ContentAlignment.BottomLeft);
                        }

                        renderContext.EnableXOR(true);
                    }

                    CreateFilletEntity();
                    break;

                case EditMode.CHAMFER:
                    if (_MouseDownMode == MouseDownMode.SELECT)
                    {
                        DrawSelectionMark(_MouseLocation);

                        renderContext.EnableXOR(false);

                        DrawText(_MouseLocation.X + 5,
                            (Size.Height - _MouseLocation.Y + 5),
                            "Select first curve",
                            new Font("Tahoma", 8.25f),
                            TextColor, ContentAlignment.BottomLeft);

                        renderContext.EnableXOR(true);
                    }

                    CreateChamferEntity();
                    break;

                case EditMode.TANGENTS:
                    if (_MouseDownMode == MouseDownMode.SELECT)
                    {
                        DrawSelectionMark(_MouseLocation);

                        renderContext.EnableXOR(false);

                        DrawText(_MouseLocation.X + 5,
                            (Size.Height - _MouseLocation.Y + 5),
                            "Select first circle",
                            new Font("Tahoma", 8.25f),
                            TextColor, ContentAlignment.BottomLeft);

                        renderContext.EnableXOR(true);
                    }

                    CreateTangentEntity();
                    break;
            }

            // XOR is turned off before the coordinate readout and the base overlay.
            renderContext.EnableXOR(false);

            // The coordinate readout appears only with no tool or with explode, and not during a
            // view action, once three points are held, or with the cursor outside.
            if (_EditMode == EditMode.NONE || _EditMode == EditMode.EXPLODE)
            {
                if (ActionMode == actionType.None && _ActivePoints.Count < 3 && !_CursorOutside)
                {
                    string text = string.Empty;

                    // Coordinates follow the operation label with two decimals, so an X of 3.14159
                    // shows as "X = 3.14"; text is always empty.
                    DrawText(
                        _MouseLocation.X + 5,
                        (Size.Height - _MouseLocation.Y + 5),
                        activeOperationLabel + "X = " + _CurrentPosition.X.ToString("f2") + ", Y = " + _CurrentPosition.Y.ToString("f2") + text,
                        new Font("Tahoma", 8.25f),
                        TextColor, ContentAlignment.BottomLeft);
                }
            }

            // The base overlay is drawn last, after the edit marks.
            base.DrawOverlay(myParams);
        }

        /// <summary>
        /// Updates the edited entity.
        /// </summary>
        /// <param name="pt">The pt.</param>
        private void UpdateEditedEntity(Point3D pt)
        {
            // Points passed in outside an edit tool are ignored.
            if (!IsEditMode) return;

            // Only tools in POINT mode store the click; the point also becomes the current
            // position.
            if (_MouseDownMode == MouseDownMode.POINT)
            {
                _ActivePoints.Add(pt);
                _CurrentPosition = pt;
            }

            // Each case commits once it has enough input and otherwise waits for more clicks;
            // after a commit, ClearAllPreviousCommandData runs before OnEditActionDone is raised
            // with the tool's display name.
            switch (_EditMode)
            {
                case EditMode.OFFSET:
                    if (_ActivePoints.Count == 1)
                    {
                        CreateOffsetEntity();

                        ClearAllPreviousCommandData();

                        OnEditActionDone?.Invoke(this, EditMode.OFFSET.GetDisplayName());
                    }
                    break;

                case EditMode.TRIM:
                    // Trim and extend commit on the first point after two entities; that point
                    // picks the section or end.
                    if (_ActiveEntities.Count == 2 && _ActivePoints.Count == 1)
                    {
                        TrimEntity();

                        ClearAllPreviousCommandData();

                        OnEditActionDone?.Invoke(this, EditMode.TRIM.GetDisplayName());
                    }
                    break;

                case EditMode.EXTEND:
                    if (_ActiveEntities.Count == 2 && _ActivePoints.Count == 1)
                    {
                        ExtendEntity();

                        ClearAllPreviousCommandData();

                        OnEditActionDone?.Invoke(this, EditMode.EXTEND.GetDisplayName());
                    }
                    break;

                case EditMode.MIRROR:
                    // Mirror needs both ends of the mirror line and an entity in _ActiveEntity.
                    if (_ActivePoints.Count == 2 && _ActiveEntity != null)
                    {
                        CreateMirrorEntity();

                        ClearAllPreviousCommandData();

                        OnEditActionDone?.Invoke(this, EditMode.MIRROR.GetDisplayName());
                    }
                    break;

                case EditMode.FILLET:
                    // Fillet, chamfer and tangents take no points; the click that picks the second
                    // entity commits them, since OnMouseDownEditMode adds the entity before
                    // calling here.
                    if (_ActiveEntities.Count == 2)
                    {
                        CreateFilletEntity();

                        ClearAllPreviousCommandData();

                        OnEditActionDone?.Invoke(this, EditMode.FILLET.GetDisplayName());
                    }
                    break;

                case EditMode.CHAMFER:
                    if (_ActiveEntities.Count == 2)
                    {
                        CreateChamferEntity();

                        ClearAllPreviousCommandData();

                        OnEditActionDone?.Invoke(this, EditMode.CHAMFER.GetDisplayName());
                    }
                    break;

                case EditMode.TANGENTS:
                    if (_ActiveEntities.Count == 2)
                    {
                        CreateTangentEntity();

                        ClearAllPreviousCommandData();

                        OnEditActionDone?.Invoke(this, EditMode.TANGENTS.GetDisplayName());
                    }
                    break;

                case EditMode.MOVE:
                    if (_ActivePoints.Count == 2)
                    {
                        // Edits are (new, original) pairs: each original is cloned, the clone is
                        // transformed and given the original's EntityData, and Entities itself is
                        // not changed here.
                        var edits = new List<Tuple<Entity, Entity>>(_ActiveEntities.Count);

                        foreach (var ent in _ActiveEntities)
                        {
                            Entity e = ent.Clone() as Entity;
                            // The offset runs from the first click to the second; for example,
                            // (1,1) then (4,5) moves every clone by (3,4).
                            var vector = new Vector3D(_ActivePoints[0], _ActivePoints[1]);
                            e.Translate(vector);
                            e.EntityData = ent.EntityData;

                            edits.Add(Tuple.Create(e, ent));
                        }

                        EditedEntitiesEvent?.Invoke(this, new EditedEntitiesEventArg(edits));

                        // Regen runs after EditedEntitiesEvent, once handlers have received the
                        // pairs.
                        Entities.Regen();

                        ClearAllPreviousCommandData();

                        OnEditActionDone?.Invoke(this, EditMode.MOVE.GetDisplayName());
                    }
                    break;

                case EditMode.ROTATE:
                    // Rotate takes a base point, a point setting the reference direction, and a
                    // point setting the new direction.
                    if (_ActivePoints.Count == 3)
                    {
                        var vector = new Vector2D(_ActivePoints[0], _ActivePoints[1]);
                        vector.Normalize();

                        var secondVector = new Vector2D(_ActivePoints[0], _ActivePoints[2]);
                        secondVector.Normalize();

                        // The angle is signed, so the turn follows the order of the picks; base
                        // (0,0), reference (1,0) and target (0,1) give a quarter turn about the Z
                        // axis through the base point.
                        var rotation = Vector2D.SignedAngleBetween(vector, secondVector);

                        var edits = new List<Tuple<Entity, Entity>>(_ActiveEntities.Count);

                        foreach (var ent in _ActiveEntities)
                        {
                            Entity e = ent.Clone() as Entity;
                            e.Rotate(rotation, Vector3D.AxisZ, _ActivePoints[0]);
                            e.EntityData = ent.EntityData;

                            edits.Add(Tuple.Create(e, ent));
                        }

                        EditedEntitiesEvent?.Invoke(this, new EditedEntitiesEventArg(edits));

                        Entities.Regen();

                        ClearAllPreviousCommandData();

                        OnEditActionDone?.Invoke(this, EditMode.ROTATE.GetDisplayName());
                    }
                    break;

                case EditMode.SCALE:
                    // A second pick on the base point is dropped, leaving one point, so the next
                    // click is taken as the second pick again.
                    if (_ActivePoints.Count == 2 && _ActivePoints[0].DistanceTo(_ActivePoints[1]) == 0)
                        _ActivePoints.RemoveAt(1);

                    if (_ActivePoints.Count == 3)
                    {
                        // SCALE uses the ratio of the distance from the base point to the third
                        // pick over the distance to the second pick. Base (0,0), second (2,0) and
                        // third (6,0) give a factor of 3. A second pick equal to the base
                        // point is discarded above, so the divisor is not zero.
                        var scaleFactor = _ActivePoints[0].DistanceTo(_ActivePoints[2]) / _ActivePoints[0].DistanceTo(_ActivePoints[1]);

                        var edits = new List<Tuple<Entity, Entity>>(_ActiveEntities.Count);
                        foreach (var ent in _ActiveEntities)
                        {
                            Entity e = ent.Clone() as Entity;
                            e.Scale(_ActivePoints[0], scaleFactor);
                            e.EntityData = ent.EntityData;

                            edits.Add(Tuple.Create(e, ent));
                        }

                        EditedEntitiesEvent?.Invoke(this, new EditedEntitiesEventArg(edits));

                        Entities.Regen();

                        ClearAllPreviousCommandData();

                        OnEditActionDone?.Invoke(this, EditMode.SCALE.GetDisplayName());
                    }
                    break;
            }

            // The view is repainted whether or not anything was committed, so new points show at
            // once.
            Invalidate();
        }

        /// <summary>
        /// Extends the entity.
        /// </summary>
        private void ExtendEntity()
        {
            // Extend needs the boundary (first entity), the entity to extend (second) and a picked
            // point; until all are present and both are curves it does nothing.
            if (_ActiveEntities.Count() < 2) return;

            var firstEntity = _ActiveEntities[0];
            var secondEntity = _ActiveEntities[1];

            if (!(firstEntity is ICurve) || !(secondEntity is ICurve) || !_ActivePoints.Any()) return;

            var curve = firstEntity as ICurve;
            // The entity to extend is cloned, so the original stays in place and is paired with
            // the result.
            var g = secondEntity.Clone() as ICurve;

            // Only the first point is used, and the end nearer to it is extended; for a line
            // (0,0)-(10,0) and a pick at (2,1), the distances are about 2.24 and 8.06, so true is
            // passed for the start end.
            var selectedPoint = _ActivePoints.First();
            var curveStart = g.StartPoint.DistanceTo(selectedPoint);
            var curveEnd = g.EndPoint.DistanceTo(selectedPoint);
            bool end = false;

            Entity extendedEntity = null;

            // Each curve type has its own extend routine; a type matched by none leaves end false,
            // and nothing is committed.
            if (g is Line)
                end = ExtendLine(g, curve, curveStart < curveEnd, out extendedEntity);

            else if (g is LinearPath)
                end = ExtendPolyLine(g, curve, curveStart < curveEnd, out extendedEntity);

            else if (g is Arc)
                end = ExtendCircularArc(g, curve, curveStart < curveEnd, out extendedEntity);

            else if (g is EllipticalArc)
                end = ExtendEllipticalArc(g, curve, curveStart < curveEnd, out extendedEntity);

            else if (g is Curve)
                end = ExtendSpline(g, curve, curveStart < curveEnd, out extendedEntity);

            // The edit is committed only when the routine succeeded and produced an entity;
            // EntityData is copied so the result keeps the original's data.
            if (end && extendedEntity != null)
            {
                extendedEntity.EntityData = secondEntity.EntityData;

                var edits = new List<Tuple<Entity, Entity>>() { Tuple.Create(extendedEntity, secondEntity) };

                EditedEntitiesEvent?.Invoke(this, new EditedEntitiesEventArg(edits));

                // Command data is cleared before Regen; when called from UpdateEditedEntity it is
                // cleared again there and OnEditActionDone follows.
                ClearAllPreviousCommandData();

                Entities.Regen();
            }
        }

        #endregion
    }
}
