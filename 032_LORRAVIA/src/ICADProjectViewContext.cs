using System.ComponentModel;
using Eyeshot3DView;
namespace LORRAVIA
{
    /// <summary>
    /// <para>Viewing states of any CAD project.</para>
    /// <para> Holds the details of the graphic representation of the project,
    /// and the CAD view states that control the interactions between user
    /// and the graphics.</para>
    /// </summary>
    public interface ICADProjectViewContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Layout of the graphic viewports.
        /// </summary>
        LORRAVIAViewportLayout ViewportLayout {get;}


        /// <summary>
        /// Type of tool tips, to control, for example, whether the terxt shows a description
        /// or the actual filename for a given button.
        /// </summary>
        ToolTipType tool_tips_type {get;}


        /// <summary>
        /// Project model of this viewing context.
        /// </summary>
        ICAD3DProject CADProject {get;}


        /// <summary>
        /// Viewing states of the 3D CAD model.
        /// </summary>
        CADViewContext CADViewContext {get;}


        /// <summary>
        /// View of the guide, exposed next to the CAD view context it works with.
        /// </summary>
        CADGuideView GuideView {get;}

        #region Project model and view sync


        /// <summary>
        /// Lookup the project view entity of a given project model entity.
        /// </summary>
        System.Collections.Generic.IReadOnlyDictionary<GeometryNode,GeometryNodeView>
            GeometryToViewedGeometry {get;}


        /// <summary>
        /// Lookup the project model entity of a given project view entity.
        /// </summary>
        System.Collections.Generic.IReadOnlyDictionary<GeometryNodeView,GeometryNode>
            ViewedGeometryToGeometry {get;}


        /// <summary>
        /// Read-only to callers, so they can watch views being added or removed but cannot change
        /// the set themselves.
        /// </summary>
        ReadOnlyFinalizableObservableCollection<GeometryNodeView>
            GeometryViews {get;}


        #endregion


        #region Display Settings

        /// <summary>
        /// Display settings this context starts from.
        /// </summary>
        CADDisplaySettings DefaultDisplaySettings {get;}

        #endregion

        /// <summary>
        /// A method rather than a property, so reading it does not tie into PropertyChanged
        /// notification.
        /// </summary>
        bool getHighlightOnMouseOver();
        bool ShowCoordinateLabel {get;}

        /// <summary>
        /// Kept apart from PropertyChanged, so listeners can subscribe to layout changes alone.
        /// </summary>
        event PropertyChangedExtendedEventHandler ViewportLayoutChanged;
        /// <summary>
        /// Raised for view option changes only, separately from general property changes.
        /// </summary>
        event PropertyChangedExtendedEventHandler ViewOptionsChanged;
        /// <summary>
        /// Format string used when coordinates are written as text.
        /// </summary>
        string GET_FORMAT_STRING_COORDINATES {get;}
    }
}
