using System.Collections.ObjectModel;
using System.Collections.Specialized;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// The 3D view of a GarveNix project: its view context shows the geometry graph, and the views of
    /// the graph's nodes go into the viewport once its host is loaded.
    /// </summary>
    public class GarveNixDocumentViewModel : CADDocumentViewModel, IEyeshotContainer
    {
        public GarveNixDocumentViewModel(Workspace workspace, GarveNixProject project)
            : base(workspace, project, new ReadOnlyObservableCollection<ViewModeVisibility>(new ObservableCollection<ViewModeVisibility>()))
        {
            ProjectViewContext = new GarveNixProjectViewContext(project, this);
            CADProjectViewContext.InitializeFromGraphNodes();
            ((INotifyCollectionChanged)CADProjectViewContext.GeometryViews).CollectionChanged += OnGeometryViewsCollectionChanged;
            CADProjectViewContext.GeometryViews.CollectionFinalized += OnGeometryViewsCollectionFinalized;
        }

        public override Units Units => Proj.Units;
    }
}
