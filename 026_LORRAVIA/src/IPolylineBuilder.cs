using System.Collections.Generic;

namespace LORRAVIA {

    /// <summary>
    /// Poly-line builder interface for snapping on start and first points and angular dimensions
    /// </summary>
    public interface IPolylineBuilder {

        /// <summary>
        /// BasePoints holds points supplied from the existing polyline. BuiltPoints holds points
        /// the user has added while building.
        /// </summary>
        List<LORRAVIA2DPoint> BasePoints { get; }
        List<LORRAVIA2DPoint> BuiltPoints { get; }
        
        /// <summary>
        /// Callers set this to mark whether a build is in progress. The interface does not tie it
        /// to Start.
        /// </summary>
        bool IsBuilding { get; set; }

        /// <summary>
        /// Starts the polyline builder
        /// </summary>
        /// <param name="currentPolyline">The current polyline user is building</param>
        void Start(IList<LORRAVIA2DPoint> currentPolyline);

        /// <summary>
        /// Adds a point to the polyline.
        /// </summary>
        /// <param name="pt">The point to add to the polygon, this will be appended to the end of the list.</param>
        void AddPoint(LORRAVIA2DPoint pt);

        /// <summary>
        /// Modifies the last point so the user can draw a line segment to the point.
        /// </summary>
        /// <param name="pt">The point to draw the line segment to.</param>
        void MoveLastPoint(LORRAVIA2DPoint pt);
    }

}
