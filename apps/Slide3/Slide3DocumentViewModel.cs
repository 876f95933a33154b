using System.Collections.ObjectModel;
using System.Collections.Specialized;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The 3D view of a Slide3 project: its view context shows the geometry graph, and the views of
    /// the graph's nodes go into the viewport once its host is loaded.
    /// </summary>
    public class Slide3DocumentViewModel : CADDocumentViewModel, IEyeshotContainer
    {
        public Slide3DocumentViewModel(Workspace workspace, SlideProject project)
            : base(workspace, project, new ReadOnlyObservableCollection<ViewModeVisibility>(new ObservableCollection<ViewModeVisibility>()))
        {
            ProjectViewContext = new SlideProjectViewContext(project, this);
            CADProjectViewContext.InitializeFromGraphNodes();
            ((INotifyCollectionChanged)CADProjectViewContext.GeometryViews).CollectionChanged += OnGeometryViewsCollectionChanged;
            CADProjectViewContext.GeometryViews.CollectionFinalized += OnGeometryViewsCollectionFinalized;
        }

        public override Units Units => Proj.Units;
    }
}
