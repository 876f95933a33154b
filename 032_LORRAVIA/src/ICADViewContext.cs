namespace LORRAVIA
{
    /// <summary>
    /// View Context Services
    /// </summary>
    public interface ICADViewContext
    {
        /// <summary>
        /// a reference to the CAD project
        /// </summary>
        ICAD3DProject CADProject { get; }

        /// <summary>
        /// A reference to the guide view
        /// </summary>
        CADGuideView GuideView { get; }

        /// <summary>
        /// the layout of the 3D area
        /// </summary>
        Eyeshot3DView.LORRAVIAViewportLayout ViewportLayout { get; }

        /// <summary>
        /// The type of tool tip to display
        /// </summary>
        ToolTipType tool_tips_type { get; }

        /// <summary>
        /// A reference to the geometry container
        /// </summary>
        System.Collections.Generic.IReadOnlyDictionary<GeometryNode, GeometryNodeView> GeometryToViewedGeometry { get; }

        /// <summary>
        /// A reference to the viewed geometry container
        /// </summary>
        System.Collections.Generic.IReadOnlyDictionary<GeometryNodeView, GeometryNode> ViewedGeometryToGeometry { get; }

        /// <summary>
        /// A collection of the currently displayed geometries
        /// </summary>
        ReadOnlyFinalizableObservableCollection<GeometryNodeView> GeometryViews { get; }

        /// <summary>
        /// These are default settings for displaying geometry
        /// </summary>
        CADDisplaySettings DefaultDisplaySettings { get; }

        /// <summary>
        /// An event to signal when the user has changed viewports
        /// </summary>
        event PropertyChangedExtendedEventHandler ViewportLayoutChanged;

        /// <summary>
        /// An event to signal when the user has changed the view
        /// </summary>
        event PropertyChangedExtendedEventHandler ViewOptionsChanged;

        /// <summary>
        /// Should the 3D area display the coordinate label
        /// </summary>
        bool ShowCoordinateLabel { get; }


        /// <summary>
        /// Should geometry highlight when the mouse is over it
        /// </summary>
        bool getHighlightOnMouseOver();

        /// <summary>
        /// This is how cordinate information will be formated if the label is being shown
        /// </summary>
        string GET_FORMAT_STRING_COORDINATES { get; }
    }
}
