/*
 * Builds context-menu descriptions as strings of resource names joined by '+', picking one set per
 * active CAD operation name, and joins whole menus with '++'. Callers can pass several optional
 * menus to append_menu in turn, because it only puts the separator between non-empty menus.
 */
using System.Text;

namespace LORRAVIA
{
    public class CADContextMenuClass : System.Windows.ResourceDictionary
    {
        /// <summary>
        /// Shared by the polyline and plane operations, which differ only in the middle entry.
        /// </summary>
        protected const string DRAW_POLY_CONTEXT_MENU = "DoneContextMenuViewParam+SeperatorContextMenu+DrawPolylineContextMenu+SeperatorContextMenu2+CancelContextMenuViewParam";
        protected const string PLANE_CONTEXT_MENU = "DoneContextMenuViewParam+SeperatorContextMenu+PrimitivePlaneContextMenu+SeperatorContextMenu2+CancelContextMenuViewParam";

        public static void append_menu( StringBuilder sb, string newMenu )
        {
            // Null, empty or whitespace menus are dropped, so no stray '++' appears.
            if ( string.IsNullOrWhiteSpace( newMenu ) )
                return;

            // The separator goes only before the second and later menus: appending "A" and then
            // "B" to an empty builder gives "A++B".
            if ( sb.Length > 0 )
                sb.Append( "++" );
            sb.Append( newMenu );
        }

        public static string get_operation_right_click_menu( CADDocumentViewModel cad_model )
        {
            // Names must match exactly and case-sensitively; a null operation name falls through
            // to default.
            switch ( cad_model.CADProj.ActiveOperation )
            {
                case "Draw Polyline":
                    return DRAW_POLY_CONTEXT_MENU;
                case "Sweep":
                    return "SweepGeomContextMenu+SeperatorContextMenu+CancelContextMenuViewParam";
                // Box primitives and external creation share one menu with reset and 2D-tool
                // toggle entries.
                case "PrimitiveBox":
                case "Create External":
                    return "DoneContextMenuViewParam+ResetContextMenuViewParam+Toggle2DToolContextMenuViewParam+CancelContextMenuViewParam";
                case "PrimitivePlane":
                    return PLANE_CONTEXT_MENU;
                case "PrimitiveSphere":
                    return "DoneContextMenuViewParam+CancelContextMenuViewParam";
                case "PrimitiveEllipsoid":
                    return "DoneContextMenuViewParam+CancelContextMenuViewParam";
                case "InteractiveObjectManipulatorOperation":
                    return "DoneContextMenuViewParam+CancelContextMenuViewParam";
                case "FreeHandObjectManipulation":
                    return "DoneContextMenuViewParam+CancelContextMenuViewParam";
                case "Edit Annotation Geometry":
                    return "DoneContextMenuViewParam+CancelContextMenuViewParam";

                // Unknown operations yield an empty string, which append_menu skips.
                default:
                    return "";
            }
        }
    }
}
