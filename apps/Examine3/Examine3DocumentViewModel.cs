using System.Collections.ObjectModel;
using System.Collections.Specialized;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// The 3D view of an Examine3 project: its view context shows the geometry graph, and the views of
    /// the graph's nodes go into the viewport once its host is loaded.
    /// </summary>
    public class Examine3DocumentViewModel : CADDocumentViewModel, IEyeshotContainer
    {
        public Examine3DocumentViewModel(Workspace workspace, Examine3Project project)
            : base(workspace, project, new ReadOnlyObservableCollection<ViewModeVisibility>(new ObservableCollection<ViewModeVisibility>()))
        {
            ProjectViewContext = new Examine3ProjectViewContext(project, this);
            CADProjectViewContext.InitializeFromGraphNodes();
            ((INotifyCollectionChanged)CADProjectViewContext.GeometryViews).CollectionChanged += OnGeometryViewsCollectionChanged;
            CADProjectViewContext.GeometryViews.CollectionFinalized += OnGeometryViewsCollectionFinalized;
        }

        public override Units Units => Proj.Units;
    }
}
