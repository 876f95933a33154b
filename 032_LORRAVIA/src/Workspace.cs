using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Xpf.Docking;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// The open projects with their document views and modeless windows, the tool panes, and the
    /// active document. There is one workspace per program, reached through This.
    /// </summary>
    public abstract class Workspace : PropertyChangedRaiser
    {
        #region Enums

        /// <summary>
        /// Warnings whose dialog the user can ask not to see again; the file label is the key of
        /// the answer in WarningDialogDoNotShowAgainDictionary.
        /// </summary>
        public enum eWarningDialogCaptionAndTitles
        {
            [DescriptionWithFileLabel("The texture is only shown on surfaces whose geometry is visible. Hidden surfaces keep the texture and show it once they are shown again.", "CADImageWizardTexture")]
            CAD_IMAGE_WIZARD_TEXTURE,
        }

        #endregion

        #region Fields

        /// <summary>
        /// The application this workspace belongs to.
        /// </summary>
        protected RFCApp _app;

        /// <summary>
        /// The tool panes of the main window.
        /// </summary>
        protected ObservableCollection<ToolViewModel> _paneViews;

        /// <summary>
        /// Each open project with its document views and modeless windows, by project location.
        /// </summary>
        protected Dictionary<string, Tuple<Project, List<DocumentViewModel>, List<ModelessWindow>>> _projectsViews;

        protected LineDrawViewModel _lineDrawView;                  // model for the line draw view
        protected ChartViewOptionsViewModel _chartOptionsView;      // model for the chart options view
        protected ScenesUCVM scenesUCVM = new ScenesUCVM();         // model for the scenes pane, following the active project

        protected ICommand _defineGroupsCommand;

        #endregion

        #region Construction

        protected Workspace(RFCApp app_)
        {
            _app = app_;
            This = this;

            _paneViews = new ObservableCollection<ToolViewModel>();
            _projectsViews = new Dictionary<string, Tuple<Project, List<DocumentViewModel>, List<ModelessWindow>>>();
            WarningDialogDoNotShowAgainDictionary = new Dictionary<string, bool>();
            project_memory_leak_detector = new ProjectMemoryLeakDetector();
            if (app_ != null)
            {
                TempPersist = new TemporaryPersistence(app_);
            }

            PersistentPropertyChangedExtended += OnActiveDocumentViewChanged;
            CreateToolViewPanes();
        }

        /// <summary>
        /// The workspace of the running program.
        /// </summary>
        public static Workspace This { get; private set; }

        /// <summary>
        /// The icons of the current theme.
        /// </summary>
        public static IconControl iconControl
        {
            get { return UserInterface.ThemeControl.iconControl; }
        }

        /// <summary>
        /// Called once the main window is up.
        /// </summary>
        public virtual void OnStartup()
        {
        }

        #endregion

        #region Projects and document views

        /// <summary>
        /// Raised after a project and all its views have been closed.
        /// </summary>
        public event EventHandler<Project> ProjectRemoved;

        /// <summary>
        /// Each open project with its document views and modeless windows, by project location.
        /// </summary>
        public Dictionary<string, Tuple<Project, List<DocumentViewModel>, List<ModelessWindow>>> ProjectsViews
        {
            get { return _projectsViews; }
        }

        /// <summary>
        /// The document views of every open project.
        /// </summary>
        public IEnumerable<DocumentViewModel> DocumentViews
        {
            get { return _projectsViews.Values.SelectMany(entry => entry.Item2); }
        }

        private DocumentViewModel _activeDocumentView;
        /// <summary>
        /// The document view the user works in; changing it raises the change with the old and
        /// new views, and with them the active project.
        /// </summary>
        public DocumentViewModel ActiveDocumentView
        {
            get { return _activeDocumentView; }
            set
            {
                if (_activeDocumentView != value)
                {
                    DocumentViewModel old = _activeDocumentView;
                    Project oldProject = ActiveProject;
                    _activeDocumentView = value;
                    RaisePropertyChanged(nameof(ActiveDocumentView), old, value);
                    if (oldProject != ActiveProject)
                    {
                        RaisePropertyChanged(nameof(ActiveProject), oldProject, ActiveProject);
                    }
                }
            }
        }

        /// <summary>
        /// The project of the active document view.
        /// </summary>
        public Project ActiveProject
        {
            get { return _activeDocumentView?.Proj; }
        }

        /// <summary>
        /// Reads a project file of this program; null when it can't be read.
        /// </summary>
        protected abstract Project LoadProject(string location);

        /// <summary>
        /// Makes a document view of the project.
        /// </summary>
        protected abstract DocumentViewModel CreateDocumentView(Project project);

        /// <summary>
        /// Opens the project file and shows it; a project already open is made active instead.
        /// </summary>
        public virtual bool OpenProject(string location)
        {
            if (string.IsNullOrEmpty(location) || !File.Exists(location))
            {
                return false;
            }
            if (_projectsViews.TryGetValue(location, out var entry))
            {
                ActiveDocumentView = entry.Item2.FirstOrDefault() ?? ActiveDocumentView;
                return true;
            }

            Project project;
            try
            {
                project = LoadProject(location);
            }
            catch (Exception)
            {
                project = null;
            }
            if (project == null)
            {
                return false;
            }
            if (!AddProject(project))
            {
                return false;
            }
            PostProcessOpenProject(project);
            return true;
        }

        /// <summary>
        /// Called after a project has been opened and shown.
        /// </summary>
        protected virtual void PostProcessOpenProject(Project project)
        {
        }

        /// <summary>
        /// Adds the project with a first document view and makes that view active.
        /// </summary>
        public bool AddProject(Project project)
        {
            if (project == null || _projectsViews.ContainsKey(project.Location ?? ""))
            {
                return false;
            }
            _projectsViews.Add(project.Location ?? "", Tuple.Create(project, new List<DocumentViewModel>(), new List<ModelessWindow>()));
            return NewDocumentView(project);
        }

        /// <summary>
        /// Adds another document view of an open project and makes it active.
        /// </summary>
        public bool NewDocumentView(Project project)
        {
            if (project == null || !_projectsViews.TryGetValue(project.Location ?? "", out var entry))
            {
                return false;
            }
            DocumentViewModel view = CreateDocumentView(project);
            if (view == null)
            {
                return false;
            }
            entry.Item2.Add(view);
            RaisePropertyChanged(nameof(DocumentViews));
            ActiveDocumentView = view;
            return true;
        }

        /// <summary>
        /// Closes one document view. Closing the last view of a project closes its modeless windows
        /// and removes the project.
        /// </summary>
        public virtual void CloseDocumentView(DocumentViewModel view)
        {
            var entry = _projectsViews.FirstOrDefault(pair => pair.Value.Item2.Contains(view));
            if (entry.Value == null)
            {
                return;
            }
            entry.Value.Item2.Remove(view);
            view.DetachListeners();
            if (ActiveDocumentView == view)
            {
                ActiveDocumentView = DocumentViews.FirstOrDefault();
            }
            RaisePropertyChanged(nameof(DocumentViews));

            if (entry.Value.Item2.Count == 0)
            {
                foreach (var window in entry.Value.Item3.ToList())
                {
                    window.Close();
                }
                _projectsViews.Remove(entry.Key);
                project_memory_leak_detector.AddClosedProject(entry.Value.Item1);
                ProjectRemoved?.Invoke(this, entry.Value.Item1);
            }
        }

        /// <summary>
        /// Raises the change of a property of the workspace.
        /// </summary>
        public void RaisePropertyChangedEvent(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Hooked to the workspace's own changes; subclasses follow the active document here.
        /// </summary>
        protected virtual void OnActiveDocumentViewChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
        }

        #endregion

        #region Modeless windows

        /// <summary>
        /// Keeps the modeless window with the project until it closes.
        /// </summary>
        public void AddModelessWindow(Project project, ModelessWindow window)
        {
            if (project == null || window == null || !_projectsViews.TryGetValue(project.Location ?? "", out var entry))
            {
                return;
            }
            entry.Item3.Add(window);
            window.Closed += (sender, args) => entry.Item3.Remove(window);
        }

        /// <summary>
        /// The first open modeless window of the project that is of the type (or derived from it).
        /// </summary>
        public ModelessWindow GetModelessWindowOfTypeForProject(Project project, Type type)
        {
            if (project == null || !_projectsViews.TryGetValue(project.Location ?? "", out var entry))
            {
                return null;
            }
            return entry.Item3.FirstOrDefault(window => type.IsInstanceOfType(window));
        }

        /// <summary>
        /// True while any project has a modeless window open.
        /// </summary>
        public bool AnyModelessWindowsOpen()
        {
            return _projectsViews.Values.Any(entry => entry.Item3.Count > 0);
        }

        #endregion

        #region Tool panes

        public LineDrawViewModel LineDrawView
        {
            get { return _lineDrawView; }
        }

        public ChartViewOptionsViewModel ChartOptionsView
        {
            get { return _chartOptionsView; }
        }

        /// <summary>
        /// Creates the tool panes every program has.
        /// </summary>
        protected virtual void CreateToolViewPanes()
        {
            _lineDrawView = new LineDrawViewModel(this);
            _lineDrawView.CloseEvent += OnViewClosing;
            _chartOptionsView = new ChartViewOptionsViewModel(this);
            _chartOptionsView.CloseEvent += OnViewClosing;
        }

        /// <summary>
        /// A closed tool pane is only hidden, so it keeps its state for when it is shown again.
        /// </summary>
        protected void OnViewClosing(object sender, CancelEventArgs args)
        {
            if (sender is ToolViewModel tool)
            {
                tool.IsVisible = false;
            }
        }

        /// <summary>
        /// Command to define groups based on the selection.
        /// </summary>
        public abstract ICommand DefineGroupsCommand { get; }

        /// <summary>
        /// Toolbars shown whatever the view mode.
        /// </summary>
        public List<string> AlwaysShowToolbars { get; } = new List<string>();

        /// <summary>
        /// Toolbar buttons shown whatever the view mode.
        /// </summary>
        public List<string> AlwaysShowToolbarButtons { get; } = new List<string>();

        #endregion

        #region Context menus

        /// <summary>
        /// True while a context menu opened by show_context_menu is open.
        /// </summary>
        public bool IsPopupMenuOpen { get; private set; }

        /// <summary>
        /// The menu items of the named menus joined with '+', each name being the key of a menu
        /// item list in the application resources. Null when none is found.
        /// </summary>
        public static MenuItemModelList get_menu_item_model_list(string menu_names)
        {
            if (string.IsNullOrWhiteSpace(menu_names) || Application.Current == null)
            {
                return null;
            }
            MenuItemModelList result = null;
            foreach (string name in menu_names.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries))
            {
                object resource = Application.Current.TryFindResource(name.Trim());
                if (resource is MenuItemModelList list)
                {
                    result = result ?? new MenuItemModelList();
                    foreach (MenuItemModel item in list)
                    {
                        result.Add(item);
                    }
                }
                else if (resource is MenuItemModel item)
                {
                    result = result ?? new MenuItemModelList();
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Opens the named menus (see get_menu_item_model_list) as a context menu at the mouse over
        /// the target, its items shown as the main menu's.
        /// </summary>
        public void show_context_menu(UIElement target, string menu_names)
        {
            MenuItemModelList items = get_menu_item_model_list(menu_names);
            if (items == null || items.Count == 0)
            {
                return;
            }
            var menu = new ContextMenu
            {
                ItemsSource = items,
                PlacementTarget = target,
                Placement = PlacementMode.MousePoint,
            };
            MainWindow3D.StyleMenuItems(menu);
            menu.Opened += (sender, args) => IsPopupMenuOpen = true;
            menu.Closed += (sender, args) => IsPopupMenuOpen = false;
            menu.IsOpen = true;
        }

        #endregion

        #region Layout

        /// <summary>
        /// The docking layout the main window started with.
        /// </summary>
        public MemoryStream defaultLayout;

        /// <summary>
        /// Puts the docking layout back to the one the main window started with.
        /// </summary>
        public void RestoreDefaultLayout(DockLayoutManager dockLayoutManager)
        {
            if (defaultLayout == null || dockLayoutManager == null)
            {
                return;
            }
            defaultLayout.Position = 0;
            dockLayoutManager.RestoreLayoutFromStream(defaultLayout);
        }

        /// <summary>
        /// The file the user's docking layout is saved in.
        /// </summary>
        protected string LayoutFileName
        {
            get { return Path.Combine(_app?.get_app_string(eRFC_AppStrings.DEFAULTS_DIRECTORY_NAME) ?? TemporaryPersistence.getTemporaryDirectory(), "Layout.xml"); }
        }

        /// <summary>
        /// Saves the docking layout as the user's layout.
        /// </summary>
        public void SaveLayout(DockLayoutManager dockLayoutManager)
        {
            using (var stream = new FileStream(LayoutFileName, FileMode.Create, FileAccess.Write))
            {
                dockLayoutManager.SaveLayoutToStream(stream);
            }
        }

        /// <summary>
        /// Applies the user's saved docking layout, when there is one.
        /// </summary>
        public void LoadLayout(DockLayoutManager dockLayoutManager)
        {
            if (!File.Exists(LayoutFileName))
            {
                System.Windows.MessageBox.Show("No saved layout was found.");
                return;
            }
            using (var stream = new FileStream(LayoutFileName, FileMode.Open, FileAccess.Read))
            {
                dockLayoutManager.RestoreLayoutFromStream(stream);
            }
        }

        /// <summary>
        /// Puts the docking layout back to the default one.
        /// </summary>
        public void DefaultsLayout(DockLayoutManager dockLayoutManager)
        {
            RestoreDefaultLayout(dockLayoutManager);
        }

        #endregion

        #region Settings kept by the workspace

        /// <summary>
        /// For each warning (by its file label), whether the user asked not to see it again.
        /// </summary>
        public Dictionary<string, bool> WarningDialogDoNotShowAgainDictionary { get; private set; }

        /// <summary>
        /// Temporary files of this run, removed when the program exits.
        /// </summary>
        public TemporaryPersistence TempPersist { get; private set; }

        /// <summary>
        /// The print settings of this run.
        /// </summary>
        public PrintSettings PrintSettings { get; set; } = new PrintSettings();

        /// <summary>
        /// The header and footer title blocks of printed pages, and their images.
        /// </summary>
        public TitleBlockSet TitleBlocks { get; set; } = new TitleBlockSet();

        /// <summary>
        /// The commands that save and open projects.
        /// </summary>
        public PersistenceCommands persistence_commands { get; protected set; }

        /// <summary>
        /// Tells which closed projects are still held in memory.
        /// </summary>
        public ProjectMemoryLeakDetector project_memory_leak_detector { get; private set; }

        #endregion
    }
}
