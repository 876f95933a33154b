using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    #region Snap2DControllerContext

    public class Snap2DControllerContext
    {
        #region Auto-Properties
        public eSnapType ActiveTypes;
        public LORRAVIA2DPoint TrackPoint;
        public DBTransform Transform;
        public double SnapTolerance;
        public List<RFC2DEntity> ExcludedEntities;
        public LORRAVIA2DDimensions GridSpacing;

        // Used by orthosnaps.
        public LORRAVIA2DPoint OrthoOrigin;

        // Used by OSnap tracking.
        public bool OSnapTrackingLinesAreValid;
        public TrackingLinesEntry OSnapTrackingLines;

        #endregion

        #region Constructors
        
        /// <summary>
        /// Reference fields are stored as given, so the list, points and transform are shared with
        /// the caller.
        /// </summary>
        private void Set(eSnapType activeTypesBitField,
                LORRAVIA2DPoint trackPoint, LORRAVIA2DPoint orthoOrigin,
                double snapTolerance, List<RFC2DEntity> excludedEntities,
                LORRAVIA2DDimensions gridSpacing, DBTransform transform)
        {
            TrackPoint = trackPoint;
            OrthoOrigin = orthoOrigin;
            Transform = transform;
            SnapTolerance = snapTolerance;
            ActiveTypes = activeTypesBitField;
            ExcludedEntities = excludedEntities;
            GridSpacing = gridSpacing;
        }

        /// <summary>
        /// Tracking line fields are not copied, only the seven constructor values.
        /// </summary>
        protected void Set(Snap2DControllerContext source)
        {
            Set(source.ActiveTypes, source.TrackPoint, source.OrthoOrigin,
                source.SnapTolerance, source.ExcludedEntities, source.GridSpacing,
                source.Transform);
        }

        /// <summary>
        /// Copy shares ExcludedEntities and points with the source; OSnapTrackingLines and its
        /// validity flag start at defaults.
        /// </summary>
        protected Snap2DControllerContext(Snap2DControllerContext source)
            : this(source.ActiveTypes, source.TrackPoint, source.OrthoOrigin,
                source.SnapTolerance, source.ExcludedEntities, source.GridSpacing,
                source.Transform)
        {
        }

        /// <summary>
        /// NONE with zero tolerance and null members; callers must fill these before snapping.
        /// </summary>
        public Snap2DControllerContext() : this(eSnapType.NONE, null, null, 0, null, null, null)
        {
        }

        public Snap2DControllerContext(eSnapType activeTypesBitField,
                LORRAVIA2DPoint trackPoint, LORRAVIA2DPoint orthoOrigin,
                double snapTolerance, List<RFC2DEntity> excludedEntities,
                LORRAVIA2DDimensions gridSpacing, DBTransform transform)
        {
            Set(activeTypesBitField, trackPoint, orthoOrigin,
                snapTolerance, excludedEntities, gridSpacing, transform);
        }
        #endregion
    } 

    #endregion

    #region Snap2DControllerViewContext

    // Members that are used by the Snap2DController and contain 
    // some temporary state during user interaction with the view.
    // The main distinction here b/w this class and the Controller is that
    // this class could be considered as per-view-session state.
    public class Snap2DControllerViewContext : Snap2DControllerContext
    {
        #region Auto-Properties

        // Things that deal with sticky snap tracking.
        public bool OSnapTrackingTimerAttached;
        /// <summary>
        /// Dispatcher timers tick on the UI thread, so the tick handler may touch the view
        /// directly.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer OSnapTrackingTimer;
        public EventHandler OSnapTrackingTimerTick;

        // Visualization for tracking.
        public ConstructionLinesEntity ConstructionLinesEntity;
        #endregion

        #region Constructors
        /// <summary>
        /// Takes over the base values of context; timer and construction-line state start empty.
        /// </summary>
        public Snap2DControllerViewContext(Snap2DControllerContext context) : base(context)
        {
        } 
        #endregion

    }

    #endregion

    #region OSnapTracking2DParams

    public class OSnapTracking2DParams
    {
        #region Auto-Properties
        public eSnapType TrackedTypes;

        // The SnapTypes that are going to be passed around during tracking.
        // Each line type has a different type, (B/c of how the line constructor accepts some params.)
        public List<TrackingLinesEntry> TypeEntries; 
        #endregion
    } 

    #endregion

    #region IntersectedOrthoSnap2DParams

    /// <summary>
    /// Currently used to pass in user-selected coordinates out to state and then back in to snap.
    /// </summary>
    public class IntersectedOrthoSnap2DParams
    {
        #region Auto-Properties
        public LORRAVIA2DPoint SnapLineOrigin; 
        public LORRAVIA2DVector SnapLine;
        
        // Flag that said whether the mouse point was along the two orthogonal lines.
        public bool OrthoWasIntersected; 
        #endregion

        #region Public Utilities
        /// <summary>
        /// Sets all three values together so origin, line and flag always describe the same snap.
        /// </summary>
        public void Set(LORRAVIA2DPoint origin, LORRAVIA2DVector line, bool initWasIntersected)
        {
            SnapLineOrigin = origin;
            SnapLine = line;
            OrthoWasIntersected = initWasIntersected; 
        }
        #endregion
    } 

    #endregion

    #region Aggregate OSnap2D Parameter Type

    public class OSnap2DParams
    {
        #region Auto-Properties
        public eSnapType Type;
        public LORRAVIA2DPoint WorldPt;
        public bool InvalidateMousePt;
        public OSnapTracking2DParams TrackingParams;
        public IntersectedOrthoSnap2DParams OrthoParams; 
        #endregion

    } 

    #endregion
}
