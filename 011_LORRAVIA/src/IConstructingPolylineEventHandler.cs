/*
 * Exposes the polyline being built and logs its old and new point lists under an event id.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public interface IConstructingPolylineEventHandler
    {
        ConstructingPolyline GetConstructingPolyline();

        void LogPolylineCoordinates(List<LORRAVIA2DPoint> old_pts, List<LORRAVIA2DPoint> new_pts, string event_id);
    }
}
