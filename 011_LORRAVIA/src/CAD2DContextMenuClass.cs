/*
 * Picks the name of the context menu for a right click at a view point. When the project is idle,
 * a hit entity is recorded as last clicked and its menu comes from the view context, falling back
 * to the entity itself. Empty space, or a running operation, takes the menu from the current
 * event.
 */
using System.Windows;

namespace LORRAVIA
{
    //  static class for context menu's on the CAD2DDocument, it finds the name of the context menu
    //  to show for a right click at a point
    public static class CAD2DContextMenuClass
    {
        public static string get_current_right_click_menu_name(CAD2DProjectViewContext viewContext, System.Windows.Point pt)
        {
            RFC2DEntity entity = viewContext.Viewport.GetEntityAtPoint(pt);
            if (viewContext.Project.IsIdleOperation)
            {
                if (entity != null)
                {
                    viewContext.viewContext.last_clicked_entity = entity;
                    string context_menu = viewContext.get_context_menu_for_entity(entity);
                    // A blank or whitespace name from the view context counts as no menu, so the
                    // entity's own menu for the point is used.
                    if(string.IsNullOrWhiteSpace(context_menu))
                    {
                        return entity.GetContextMenu(pt);
                    }
                    return context_menu;
                }

                // right click on empty space
                return get_idle_right_click_menu(viewContext);
            }
            else
            {
                // The as cast gives null when the event's component is not a string.
                return viewContext?.getCurrentEvent()?.GetUIComponent(eUIComponent.CONTEXT_MENU) as string;
            }
        }

        static string get_idle_right_click_menu(CAD2DProjectViewContext viewContext)
        {
            return get_idle_NOT_SELECTED_right_click_menu(viewContext);
        }

        static string get_idle_NOT_SELECTED_right_click_menu(CAD2DProjectViewContext viewContext)
        {

            string context_menu_name = viewContext?.getCurrentEvent()?.GetUIComponent(eUIComponent.CONTEXT_MENU) as string;
            return context_menu_name;
        }
    }
}
