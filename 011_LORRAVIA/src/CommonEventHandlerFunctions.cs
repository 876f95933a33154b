/*
 * Static handlers that the polyline drawing key commands call. Each receives the active event
 * handler and the triggering action, checks that the handler has the needed interface, and opens a
 * modal dialog owned by the main window. When the dialog is accepted, it records the change under
 * the action's ID, which is the key the handler later uses for undo and redo lookups. Each returns
 * true only when the handler matched and the dialog was accepted, so false means nothing changed.
 */
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public static class CommonEventHandlerFunctions
    {
        /// <summary>
        /// Replaces the vertices entered so far with the ones edited in the coordinate table.
        /// old_pts is null when the handler has no constructing polyline, and that null is still
        /// passed on to the dialog and the log.
        /// </summary>
        public static bool editPolylineCoordinates(UIEventHandler event_handler, UIEventAction event_action)
        {
            IConstructingPolylineEventHandler polyHolder = event_handler as IConstructingPolylineEventHandler;
            if (polyHolder != null)
            {
                List<LORRAVIA2DPoint> old_pts = polyHolder.GetConstructingPolyline()?.GetEnteredVertices();

                Polyline2DEditWindow pew = new Polyline2DEditWindow(Application.Current.MainWindow, old_pts, null, null);
                pew.ShowDialog();
                if (pew.ModelessResult)
                {
                    List<LORRAVIA2DPoint> new_pts = pew.Points;
                    // Both lists are logged before the polyline changes. Undo of this action can
                    // then restore old_pts, and redo can reapply new_pts, by looking up the event
                    // ID.
                    polyHolder.LogPolylineCoordinates(old_pts, new_pts, event_action.GetID());


                    polyHolder.GetConstructingPolyline()?.SetNewPolyline(new_pts);
                    return true;
                }
            }
            return false;
        }
        public static bool drawCircleOptions(UIEventHandler event_handler, UIEventAction event_action)
        {
            IArcCircleEventHandler polyHolder = event_handler as IArcCircleEventHandler;
            if (polyHolder != null)
            {
                // A helper already logged under this action's ID is reused, so running the same
                // action again works on the same options object. Otherwise a fresh helper is
                // created.
                CircleHelper helper = (CircleHelper)polyHolder.LookupArcCircleHelper(event_action.GetID());
                if (helper == null) { helper = new CircleHelper(); }

                CircleOptionsWindow pew = new CircleOptionsWindow(Application.Current.MainWindow, helper.options);
                pew.ShowDialog();
                if (pew.ModelessResult)
                {
                    // In DrawPolylineEventHandler, logging the start also hands the helper to the
                    // constructing polyline and turns it into a polygon, because a circle is
                    // closed.
                    polyHolder.LogArcCircleStart(helper, event_action.GetID());

                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same flow as drawCircleOptions, using an ArcHelper and the arc options dialog. For an
        /// arc, LogArcCircleStart leaves the polygon setting unchanged.
        /// </summary>
        public static bool drawArcOptions(UIEventHandler event_handler, UIEventAction event_action)
        {
            IArcCircleEventHandler polyHolder = event_handler as IArcCircleEventHandler;
            if (polyHolder != null)
            {
                ArcHelper helper = (ArcHelper)polyHolder.LookupArcCircleHelper(event_action.GetID());
                if (helper == null) { helper = new ArcHelper(); }

                ArcOptionsWindow pew = new ArcOptionsWindow(Application.Current.MainWindow, helper.options);
                pew.ShowDialog();
                if (pew.ModelessResult)
                {
                    polyHolder.LogArcCircleStart(helper, event_action.GetID());

                    return true;
                }
            }
            return false;
        }
    }
}
