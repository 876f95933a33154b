/*
 * Base for 2D CAD workspaces. Construction sets up themes and a list of annotation node and entity
 * types, and derived classes fill in the command lists, model tree, properties pane and boundary
 * types through the abstract hooks. A view lock keeps the zoom of every open document view in
 * step: turning it on copies the active view's transform to the rest, and later TransformChanged
 * callbacks copy whichever transform changed. The tile, cascade and reset helpers first collect
 * every document window from the dock layout, docked and floating alike, and then re-dock or float
 * those windows around a given document host. Print preview opens a modal window for the active
 * view.
 */
using DevExpress.Xpf.Docking;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public abstract class CAD2DWorkspace : Workspace, ITransformChangedListener
    {
        /// <summary>
        /// Property initializers such as the one for AnnotationNodesAndEntities run before this
        /// body, so the list already exists when the virtual initializer is called. An override of
        /// that initializer runs before the derived constructor's body.
        /// </summary>
        protected CAD2DWorkspace(RFCApp app_) : base(app_)
        {
            ThemeControl.InitializeThemes();
            LORRAVIADisplaySettings.setup_default_themes(true);
            InitializeAnnotationNodesAndEntitiesList();
        }

        public abstract ICAD2DProject ActiveCADProject { get; }

        public CAD2DDocumentViewModel ActiveCADDocumentViewModel
        {
            get
            {
                return ActiveDocumentView as CAD2DDocumentViewModel;
            }
        }

        bool _ViewLock;
        /// <summary>
        /// Only the switch to true does any syncing: the active view's transform is pushed to all
        /// views. If no CAD document is active, the null-conditional chain passes null and nothing
        /// is synced. Turning the lock off leaves every view as it is.
        /// </summary>
        public bool ViewLock
        {
            get
            {
                return _ViewLock;
            }
            set
            {
                if (_ViewLock != value)
                {
                    _ViewLock = value;
                    RaisePropertyChanged("ViewLock");
                    if(_ViewLock)
                    {
                        viewLockAllTransforms(ActiveCADDocumentViewModel?.CADProjectViewContext?.Viewport?.Transform);
                    }
                }
            }
        }

        /// <summary>
        /// Walks every project's document views (Item2 of each ProjectsViews entry) and zooms each
        /// view whose transform differs from originalTransform to match it, then redraws that view.
        /// The source view fails the comparison with itself, so it is not re-zoomed. Each view is
        /// cast hard to CAD2DDocumentViewModel, so a view of any other type throws
        /// InvalidCastException.
        /// </summary>
        void viewLockAllTransforms(DBTransform originalTransform)
        {
            if(originalTransform is null)
            {
                return;
            }

            foreach(KeyValuePair<string, Tuple<Project, List<DocumentViewModel>, List<ModelessWindow>>> entry in ProjectsViews)
            {
                foreach(DocumentViewModel viewModel in entry.Value.Item2)
                {
                    if(((CAD2DDocumentViewModel)viewModel).CADProjectViewContext.Viewport.Transform != originalTransform)
                    {
                        ((CAD2DDocumentViewModel)viewModel).CADProjectViewContext.Viewport.Transform.zoom_like_this(originalTransform);
                        ((CAD2DDocumentViewModel)viewModel).CADProjectViewContext.Viewport.Invalidate(false);
                    }
                }
            }
        }

        /// <summary>
        /// Listener callback for transform changes. With the lock off it does nothing; a sender
        /// that is not a DBTransform becomes null and is ignored by viewLockAllTransforms.
        /// </summary>
        public void TransformChanged(object sender)
        {
            if (!ViewLock)
            {
                return;
            }
            
            viewLockAllTransforms(sender as DBTransform);
        }

        #region CreateGroupCommand
        /// <summary>
        /// command to define groups based on selection
        /// </summary>
        public override ICommand DefineGroupsCommand
        {
            get
            {
                if (_defineGroupsCommand == null)
                {
                    // Built once and cached; it can execute only when there is an active CAD
                    // document view.
                    _defineGroupsCommand = new RelayCommand(
                    param =>
                    {
                        ActiveCADDocumentViewModel?.DefineGroups();
                    },
                    param =>
                    {
                        return ActiveCADDocumentViewModel != null;
                    }
                    );
                    return _defineGroupsCommand;
                }
                return _defineGroupsCommand;
            }
        }
        #endregion
        /// <summary>
        /// An initialization step for CAD2DWorkspace
        /// </summary>
        protected abstract void InitializeModelTreeGroups();

        /// <summary>
        /// An initialization step for viewport layer settings
        /// </summary>
        protected abstract void InitializeViewportLayerInfo();

        protected abstract void generateAllPossibleBoundaryTypes();
        /// <summary>
        /// Readers get a read-only view of the collection. Only this class and derived classes can
        /// replace it, through the protected setter, and it stays null until one does.
        /// </summary>
        public ReadOnlyCollection<BoundaryTypeHelper> allPossibleBoundaryTypes { get; protected set; }

        /// <summary>
        /// Filled during construction. List does no duplicate check, so calling the initializer a
        /// second time appends a second copy of every type.
        /// </summary>
        protected List<Type> AnnotationNodesAndEntities { get; set; } = new List<Type>();

        public EntityDisplaySettings SavedDisplaySettings { get; set; }

        #region AnnotationNamesAndTypes
        /// <summary>
        /// An initialization step for the AnnotationNodesAndEntities List
        /// </summary>
        public virtual void InitializeAnnotationNodesAndEntitiesList()
        {
            // Adds fifteen entity/node pairs, each with the entity type first; overrides can call
            // the base and then append more types.
            AnnotationNodesAndEntities.Add(typeof(AnnotationArrowEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationArrowNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationRectangleEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationRectangleNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationAxesEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationAxesNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationCircleEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationCircleNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationImageEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationImageNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationTextBoxEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationTextBoxNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationPropertyTableEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationPropertyTableNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationLineEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationLineNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationMeasureEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationMeasureNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationDimLengthEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationDimLengthNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationDimXEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationDimXNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationDimYEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationDimYNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationDimAngleEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationDimAngleNode));
            AnnotationNodesAndEntities.Add(typeof(AnnotationDimRatioEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationDimRatioNode));
            
            AnnotationNodesAndEntities.Add(typeof(AnnotationPolyEntity));
            AnnotationNodesAndEntities.Add(typeof(AnnotationPolylineNode));
        }
        #endregion

        #region Tile, Cascade, Reset Views
        /// <summary>
        /// Traverse through the layout tree recursively see to all the windows
        /// </summary>
        /// <param name="layout_group"> the layout group to traverse through</param>
        /// <param name="windows"> the windows in the layout tree</param>
        void RecursiveSearchThroughLayoutGroups(LayoutGroup layout_group, 
                                                ObservableCollection<BaseLayoutItem> windows)
        {
            // Depth-first walk in layout order. A DocumentGroup's items are taken as windows
            // without searching inside them, other LayoutGroups are searched recursively, and any
            // other item directly under a layout group is ignored.
            foreach (BaseLayoutItem item in layout_group.Items)
            {
                if (item is DocumentGroup)
                {
                    foreach (BaseLayoutItem window in (item as DocumentGroup).Items)
                    {
                        windows.Add(window);
                    }
                }
                else if (item is LayoutGroup)
                {
                    RecursiveSearchThroughLayoutGroups(item as LayoutGroup, windows);
                }
            }
        }

        /// <summary>
        /// helper function to get all the windows in the dockManager tree
        /// </summary>
        /// <param name="windows">the return value of that holds all the windows</param>
        /// <param name="dockManager">the manager</param>
        protected void GetAllWindows(ObservableCollection<BaseLayoutItem> windows, 
                                                DockLayoutManager dockManager)
        {
            // search document area for windows;
            RecursiveSearchThroughLayoutGroups(dockManager.LayoutRoot, windows);

            // Appends to the caller's collection without clearing it: docked windows come first,
            // then the items of each floating group in FloatGroups order.
            foreach (FloatGroup group in dockManager.FloatGroups)
            {
                foreach (BaseLayoutItem window in group.Items)
                {
                    windows.Add(window);
                }
            }
        }
        /// <summary>
        /// Tile all views vertically or horizontally
        /// </summary>
        /// <param name="horizontally">if true horizontal view, else vertical view</param>
        /// <param name="dockManager">the dockmanager that holds all the windows</param>
        /// <param name="documentHost">the document host to restore to if closed while in float mode</param>
        public void TileAllViews(bool horizontally, 
                                               DockLayoutManager dockManager,
                                               DocumentGroup documentHost)
        {
            // The first collected window fills the document host, and each later one is docked to
            // the Right of it (vertical tiling) or at the Bottom (horizontal tiling). For example,
            // three windows tiled vertically get Fill, Right, Right.
            ObservableCollection<BaseLayoutItem> doc_windows = new ObservableCollection<BaseLayoutItem>();

            GetAllWindows(doc_windows, dockManager);

            int windowIndex = 0;

            if (!horizontally)
            {
                foreach (BaseLayoutItem window in doc_windows)
                {
                    DocumentPanel panel = window as DocumentPanel;

                    DockType type = DockType.Right;

                    if (windowIndex == 0)
                    {
                        type = DockType.Fill;
                    }

                    dockManager.DockController.Dock(panel, documentHost, type);
                    ++windowIndex;
                }
            }
            else
            {
                foreach (BaseLayoutItem window in doc_windows)
                {
                    DockType type = DockType.Bottom;

                    if (windowIndex == 0)
                    {
                        type = DockType.Fill;
                    }

                    DocumentPanel panel = window as DocumentPanel;
                    dockManager.DockController.Dock(panel, documentHost, type);
                    ++windowIndex;
                }
            }
        }

        /// <summary>
        /// Cascade all views
        /// </summary>
        /// <param name="dockManager">the dockmanager that holds all the windows</param>
        /// <param name="documentHost">the document host to restore to if closed while in float mode</param>
        public void CascadeAllViews(DockLayoutManager dockManager,
                                                  DocumentGroup documentHost)
        {
            // The x offset is the host's left edge relative to the dock manager, and the y offset
            // is the dock manager's top relative to the main window. Each floated window is sized
            // at 85% of the main window's size minus those offsets. For example, a 1200x800 main
            // window with offsets of 200 and 100 gives 850x595 windows.
            Point hostPoint = documentHost.PointToScreen(new Point(0, 0));
            Point dockPoint = dockManager.PointToScreen(new Point(0, 0));
            Point relativePoint = Application.Current.MainWindow.PointToScreen(new Point(0, 0));

            double documentHost_float_x = hostPoint.X - dockPoint.X;
            double documentHost_float_y = dockPoint.Y - relativePoint.Y;

            double documentHost_w = Application.Current.MainWindow.ActualWidth - documentHost_float_x;
            double documentHost_h = Application.Current.MainWindow.ActualHeight - documentHost_float_y;

            ObservableCollection<BaseLayoutItem> doc_windows = new ObservableCollection<BaseLayoutItem>();

            GetAllWindows(doc_windows, dockManager);

            int windowIndex = 0;

            double offset = 25;

            double hFactor = .85;
            double wFactor = .85;

            foreach (BaseLayoutItem window in doc_windows)
            {
                DocumentPanel panel = window as DocumentPanel;

                if (panel == null)
                {
                    continue;
                }

                FloatGroup group = dockManager.DockController.Float(panel);

                // Window i is placed at (x offset + 25·i, 25·i), so the third window (i = 2) lands
                // 50 to the right of and 50 below the first. Items that are not DocumentPanels are
                // skipped without using up an index.
                group.FloatLocation = new Point(documentHost_float_x + windowIndex * offset, windowIndex * offset);

                group.FloatSize = new Size(documentHost_w * wFactor, documentHost_h * hFactor);

                ++windowIndex;
            }
        }

        /// <summary>
        /// Reset Views to when window was closed
        /// </summary>
        /// <param name="dockManager">the dockmanager that holds all the windows</param>
        /// <param name="documentHost">the document host to restore to if closed while in float mode</param>
        public void ResetAllViews(DockLayoutManager dockManager,
                                                     DocumentGroup documentHost)
        {
            // Unlike tiling, every window, the first included, is docked into documentHost with
            // Fill, so none is placed beside another.
            ObservableCollection<BaseLayoutItem> doc_windows = new ObservableCollection<BaseLayoutItem>();

            GetAllWindows(doc_windows, dockManager);

            foreach (BaseLayoutItem window in doc_windows)
            {
                DocumentPanel panel = window as DocumentPanel;

                DockType type = DockType.Fill;

                dockManager.DockController.Dock(panel, documentHost, type);
            }
        }
        #endregion

        /// <summary>
        /// The model tree, the properties pane and all the command lists below sit in protected
        /// fields that derived classes assign, for example in CreateCommandLists. Each public
        /// getter returns null until its field has been set.
        /// </summary>
        public ModelTreeViewModel ModelTreeView
        {
            get
            {
                return _modelTreeView;
            }
        }
        protected ModelTreeViewModel _modelTreeView;


        public PropertiesPaneViewModel PropertiesPaneView
        {
            get
            {
                return _propertiesPaneView;
            }
        }
        protected PropertiesPaneViewModel _propertiesPaneView;


        public CAD2DAnnotationCommands AnnotationCommandList
        {
            get
            {
                return _annotationCommandList;
            }
        }
        protected CAD2DAnnotationCommands _annotationCommandList;


        public SelectionCommands SelectionCommandList
        {
            get
            {
                return _selectionCommandList;
            }
        }
        protected SelectionCommands _selectionCommandList;


        /// <summary>
        /// CAD2DProjectViewContext.InitStatusBarCommands reads ViewCommandList and
        /// SelectionCommandList, so both must be set before any project view context is
        /// constructed.
        /// </summary>
        public ViewCommands ViewCommandList
        {
            get
            {
                return _viewCommandList;
            }
        }
        protected ViewCommands _viewCommandList;


        public WindowCommands WindowCommandList
        {
            get
            {
                return _windowCommandList;
            }
        }
        protected WindowCommands _windowCommandList;


        public AdminCommands AdminCommandList
        {
            get
            {
                return _adminCommandList;
            }
        }
        protected AdminCommands _adminCommandList;

        public PersistenceCommands PersistenceCommandList
        {
            get { return _persistenceCommandList; }
        }
        protected PersistenceCommands _persistenceCommandList;

        public HelpCommands HelpCommandList
        {
            get
            {
                return _helpCommandList;
            }
        }
        protected HelpCommands _helpCommandList;


        public CAD2DDeveloperCommands DeveloperCommandList
        {
            get
            {
                return _developerCommandList;
            }
        }
        protected CAD2DDeveloperCommands _developerCommandList;


        /// <summary>
        /// An initialization step for CAD2DWorkspace
        /// </summary>
        protected abstract void CreateCommandLists();

        #region Print View

        /// <summary>
        /// Calls PrintPreview on the current active view
        /// </summary>
        public virtual void PrintPreview()
        {
            // print for WPF view only.
            PreviewWindow wind = new PreviewWindow((ActiveDocumentView.Proj as CAD2DProject), System.Windows.Application.Current.MainWindow, ActiveDocumentView, false);
            // ShowDialog blocks until the preview closes. ActiveDocumentView must be set, and its
            // project reaches the window through an `as` cast, so a project that is not a
            // CAD2DProject arrives as null.
            wind.ShowDialog();
        }

        /// <summary>
        /// Calls PrintPreviewBatch on the current active view
        /// </summary>
        public virtual void PrintPreviewBatch()
        {
            // print for WPF view only.
            PreviewWindow wind = new PreviewWindow((ActiveDocumentView.Proj as CAD2DProject), System.Windows.Application.Current.MainWindow, ActiveDocumentView, true);
            // Identical to PrintPreview except that the last PreviewWindow argument is true
            // instead of false.
            wind.ShowDialog();
        }

        #endregion
    }
}
