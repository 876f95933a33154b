using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using Eyeshot3DView;
using EntityOperators;
using devDept.Eyeshot;
using System.Drawing;
using Point = System.Drawing.Point;

namespace LORRAVIA
{
    /// <summary>
    /// A helper class that can be used to determine the subentities in a CAD - 2D or 3D - under the cursor.
    /// </summary>
    public class SubentityFinder
    {
        /// <summary>
        /// Check that ve has the value expected_selectable for Entity::Selectable.
        /// </summary>
        /// <param name="ve">An Entity to check and mutate</param>
        /// <param name="expected_selectable">A desired value for Entity::Selectable</param>
        /// <returns>True if Entity::Selectable was changed by the call to check_selectable(), otherwise false.</returns>
        private static bool check_selectable(Entity ve, bool expected_selectable)
        {
            bool selectableIs = ve.Selectable;
            bool selectableShouldBe = expected_selectable;
            // The return value reports only whether this call changed the flag, so callers can
            // skip a selection refresh when nothing moved.
            bool selectableWrong = selectableIs != selectableShouldBe;
            if (selectableWrong)
            {
                ve.Selectable = selectableShouldBe;
            }

            return selectableWrong;
        }

        /// <summary>
        /// Ensures that only the appropriate entities are selectable. This is determined by updating the Entity::Selectable field.
        /// </summary>
        /// <param name="ves">The Devdept Eyeshot Entities to check and possibly modify.</param>
        /// <param name="vl">The viewport of the CAD.</param>
        private static void update_selectable(List<Entity> ves, LORRAVIAViewportLayout vl)
        {
            // Accumulates across all entities so the viewport's visible selection is refreshed at
            // most once per call, not once per entity.
            bool needToUpdate = false;
            for (int i = 0; i < ves.Count; i++)
            {
                Entity ve = ves[i];
                GeometryNode node = (ve.EntityData as IGeometryNodeWrapper)?.GeometryNode;
                // Only assembly-relative editable geometry nodes can be picked; entities without a
                // node wrapper are made unselectable too.
                if (node == null || node.EntityLevel != EntityLevel.ENTITY)
                {
                    needToUpdate |= check_selectable(ve, false);
                    continue;
                }
                CAD3DNode top = node.ViewIndependentNode;
                // A missing top node or a node with no role is treated like preview geometry and
                // cannot be picked.
                if (top?.Role == null)
                {
                    needToUpdate |= check_selectable(ve, false);
                } else if (CAD3DGraph.PREVIEW_ROLE.Equals(top.Role))
                {
                    needToUpdate |= check_selectable(ve, false);
                } else
                {
                    needToUpdate |= check_selectable(ve, true);
                }
            }

            // Skipping the refresh when no flag changed avoids redundant work on every mouse move.
            if (needToUpdate)
            {
                vl.UpdateVisibleSelection();
            }
        }

        /// <summary>
        /// Obtain the <c>SelectableEntityModel</c> that is associated with the mouse cursor
        /// </summary>
        // It is necessary to explicitly type the parameter as Model even though a Model is really an Environment because you
        // cannot cast a a derived generic object to a generic object where the derived type is the generic argument.
        // So, if you try to cast Model<CAD2DNode, CAD2DSelectableEntity> to Model<Node, SelectableEntityModel>
        // the program will crash.
        private static ISelectableEntityModel get_entity_under_mouse_cursor(devDept.Eyeshot.Model vl, Point pt)
        {
            if (vl == null)
            {
                return null;
            }

            int lookingAt = -1;
            // When several entities lie under the cursor, the last valid curve wins; otherwise the
            // first valid entity found is kept.
            foreach (int entityIndex in vl.GetAllEntitiesUnderMouseCursor(pt, true))
            {
                // Indices outside the entity list are skipped rather than dereferenced.
                if (!vl.Entities.IsValidIndex(entityIndex))
                {
                    continue;
                }

                if (lookingAt == -1 || vl.Entities[entityIndex] is ICurve)
                {
                    lookingAt = entityIndex;
                }
            }

            object viewEntityData = null;
            if (lookingAt != -1)
            {
                viewEntityData = vl.Entities[lookingAt].EntityData;
            }

            // Entity data that is itself a selectable model is preferred; otherwise the wrapped
            // geometry node is returned, and null if neither applies or nothing was hit.
            return viewEntityData as ISelectableEntityModel ?? (viewEntityData as IGeometryNodeWrapper)?.GeometryNode;
        }

        /// <summary>
        /// "Clean" here means that rather than returning the entire <c>SelectableEntityModel</c> the function
        /// will return an ISelectableEntityModel that might be one of the subentities of the SelectableEntityModel.
        /// </summary>
        /// <param name="ves">The collection of <c>Entity</c> array that may be holding the one visualisation associated with an entity model member under the mouse cursor.</param>
        /// <param name="pt">The mouse cursor position.</param>
        /// <param name="vl">The viewport layout.</param>
        /// <param name="roles">The CAD role types that are acceptable.</param>
        /// <returns>When the entity under the cursor is a single entity piece such as a Surface or Polyline, the <c>SelectableEntityModel</c> is returned.</returns>
        public static ISelectableEntityModel GetCleanEntityPiece(List<Entity> ves, Point pt, LORRAVIAViewportLayout vl, List<string> roles)
        {
            if(ves == null)
            {
                return null;
            }
            if(vl == null)
            {
                return null;
            }
            // Selectability has to be brought up to date before the hit test, so preview or
            // unrolled entities are not reported as under the cursor.
            update_selectable(ves, vl);
            return get_entity_under_mouse_cursor(vl, pt);
        }
    }
}
