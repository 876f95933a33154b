/*
 * Supplies the window behaviour shared by the 3D main windows: menu styling, expand, collapse and
 * filter actions on named grids, file drops and deletion of selected geometry. Each grid action
 * finds its control by name in the visual tree with FindNameInVisualTree and does nothing when
 * that name is absent. Most actions are also exposed as commands, which are created on first read,
 * then reused, and call their handler with a null sender and null arguments. Drops and deletion
 * work through the shared Workspace.This, which the code casts to CAD3DWorkspace.
 */
using System;
using LORRAVIA.UserInterface;
using System.Text;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using System.Windows.Ink;
using System.Windows.Threading;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Data.Filtering;
using Dallatix.RTree;

namespace LORRAVIA
{
    /// <summary>
    /// Abstract class for determining the main behaviour of the application.
    /// Contains methods relating to the host window, that may be overridden in children classes if required.
    /// </summary>
    public abstract class MainWindow3D : MainWindow, IMainWindow3D
    {
        #region Structs
        #endregion

        #region Public Fields and Properties

        #endregion

        #region Public Functions

        #endregion
        #region constructor

        public MainWindow3D() : base()
        {
            
        }

        #endregion

        #region Protected and Internal Fields and Properties

        #endregion

        #region Protected and Internal Function

        /// <summary>
        /// Shows the menu model in the menu and keeps it as MenuItemList (see StyleMenuItems). The
        /// menu follows the model, so replacing an item (as a theme change does) rebuilds it.
        /// </summary>
        protected void ShowMenuItems(ItemsControl menu, MenuItemModelList items)
        {
            // The container style is set before the items arrive, so the menu items are generated
            // with it; MenuItemList keeps the same model the menu shows.
            StyleMenuItems(menu);
            MenuItemList = items;
            menu.ItemsSource = items;
        }

        /// <summary>
        /// Shows each MenuItemModel of the menu (a main or context menu) as an item with the
        /// caption, icon, command and check of its command model and its own items as a submenu;
        /// a menu with neither command nor items is disabled.
        /// </summary>
        public static void StyleMenuItems(ItemsControl menu)
        {
            var style = new Style(typeof(MenuItem));
            style.Setters.Add(new Setter(HeaderedItemsControl.HeaderProperty, new Binding("ButtonUICommand.Caption")));
            style.Setters.Add(new Setter(MenuItem.IconProperty, new Binding("ButtonUICommand.Glyph")));
            style.Setters.Add(new Setter(MenuItem.CommandProperty, new Binding(nameof(MenuItemModel.Command))));
            // OneWay keeps a click on a checkable item from writing IsChecked back into the
            // command model, since MenuItem.IsChecked binds two-way by default; the model alone
            // decides the check mark.
            style.Setters.Add(new Setter(MenuItem.IsCheckedProperty, new Binding("ButtonUICommand.IsChecked") { Mode = BindingMode.OneWay }));
            style.Setters.Add(new Setter(ItemsControl.ItemsSourceProperty, new Binding(nameof(MenuItemModel.Items))));
            // Both conditions must hold: an item with no command but with child items stays
            // enabled so its submenu can open, and an item with a command stays enabled even
            // without children.
            var empty = new MultiTrigger();
            empty.Conditions.Add(new Condition(MenuItem.CommandProperty, null));
            empty.Conditions.Add(new Condition(ItemsControl.HasItemsProperty, false));
            empty.Setters.Add(new Setter(UIElement.IsEnabledProperty, false));
            style.Triggers.Add(empty);

            // The icons are images: each is shown as an Image of 16 by 16.
            var image = new FrameworkElementFactory(typeof(Image));
            // A Binding with no path binds to the data item itself, here the ImageSource given as
            // the Icon.
            image.SetBinding(Image.SourceProperty, new Binding());
            image.SetValue(FrameworkElement.WidthProperty, 16.0);
            image.SetValue(FrameworkElement.HeightProperty, 16.0);
            // Keyed by the ImageSource type, this implicit template makes an ImageSource shown as
            // menu content render as the 16 by 16 Image instead of as the text of its ToString; it
            // is added to this menu's resources, so it applies within that menu.
            menu.Resources.Add(new DataTemplateKey(typeof(ImageSource)), new DataTemplate(typeof(ImageSource)) { VisualTree = image });

            menu.ItemContainerStyle = style;
        }

        public override void webbrowser_initialized(object sender, EventArgs args)
        {
            // Refreshes the log viewer only when the workspace's active document view is a
            // LogFileView; any other active view is left alone.
            LogFileView view = (DataContext as Workspace).ActiveDocumentView as LogFileView;
            if (view != null)
            {
                view.RefreshLogFileViewer();         
            }
        }
        public void GroupGridCollapseAll(object sender, EventArgs e)
        {
            // The tree is looked up by name on every call, so the action follows whichever
            // VizGroupItemTreeView is currently in the visual tree and is skipped when there is
            // none.
            var grid = FindNameInVisualTree(this, "VizGroupItemTreeView");
            if (grid != null)
            {
                (grid as TreeListView).CollapseAllNodes();
            }
        }

        public void GroupGridExpandAll(object sender, EventArgs e)
        {
            var grid = FindNameInVisualTree(this, "VizGroupItemTreeView");
            if (grid != null)
            {
                (grid as TreeListView).ExpandAllNodes();
            }
        }

        /// <summary>
        /// Built lazily on the first read of RolesGridCollapseAllCommand and then reused, so every
        /// binding gets the same instance; the command parameter is ignored.
        /// </summary>
        RelayCommand _RolesGridCollapseAllCommand;
        public ICommand RolesGridCollapseAllCommand
        {
            get
            {
                if (_RolesGridCollapseAllCommand == null)
                {
                    _RolesGridCollapseAllCommand = new RelayCommand((p) => { RolesGridCollapseAll(null, null); });
                }
                return _RolesGridCollapseAllCommand;
            }
        }

        public void RolesGridCollapseAll(object sender, EventArgs e)
        {
            // RolesGrid is treated as a grouped GridControl: collapsing acts on its groups, not on
            // tree nodes as with the Viz tree views.
            var grid = FindNameInVisualTree(this, "RolesGrid");
            if (grid != null)
            {
                (grid as GridControl).CollapseAllGroups();
            }
        }

        RelayCommand _RolesGridExpandAllCommand;
        public ICommand RolesGridExpandAllCommand
        {
            get
            {
                if (_RolesGridExpandAllCommand == null)
                {
                    _RolesGridExpandAllCommand = new RelayCommand((p) => { RolesGridExpandAll(null, null); });
                }
                return _RolesGridExpandAllCommand;
            }
        }

        public void RolesGridExpandAll(object sender, EventArgs e)
        {
            var grid = FindNameInVisualTree(this, "RolesGrid");
            if (grid != null)
            {
                (grid as GridControl).ExpandAllGroups();
            }
        }

        RelayCommand _VizTreeViewCollapseAllCommand;
        public ICommand VizTreeViewCollapseAllCommand
        {
            get
            {
                if (_VizTreeViewCollapseAllCommand == null)
                {
                    _VizTreeViewCollapseAllCommand = new RelayCommand((p) => { VizTreeViewCollapseAll(null, null); });
                }
                return _VizTreeViewCollapseAllCommand;
            }
        }

        public void VizTreeViewCollapseAll(object sender, EventArgs e)
        {
            var grid = FindNameInVisualTree(this, "VizItemTreeView");
            if (grid != null)
            {
                (grid as TreeListView).CollapseAllNodes();
            }
        }

        RelayCommand _VizTreeViewExpandAllCommand;
        public ICommand VizTreeViewExpandAllCommand
        {
            get
            {
                if (_VizTreeViewExpandAllCommand == null)
                {
                    _VizTreeViewExpandAllCommand = new RelayCommand((p) => { VizTreeViewExpandAll(null, null); });
                }
                return _VizTreeViewExpandAllCommand;
            }
        }

        public void VizTreeViewExpandAll(object sender, EventArgs e)
        {
            var grid = FindNameInVisualTree(this, "VizItemTreeView");
            if (grid != null)
            {
                (grid as TreeListView).ExpandAllNodes();
            }
        }

        /// <summary>
        /// When the visibility tab is selected, refresh the grid
        /// </summary>
        public void visibilityRolesTabItem_Selected(object sender, RoutedEventArgs e)
        {
            // DoWork only waits about 200 ms on a worker thread; RunWorkerCompleted then refreshes
            // the grid, and when the tab is selected on the UI thread, that event is raised back
            // on the UI thread, where the GridControl can be touched.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (workerSender, workerArgs) =>
            {
                System.Threading.Thread.Sleep(200);
            };

            worker.RunWorkerCompleted += (workerSender, workerArgs) =>
            {
                RefreshRoleGrid();
            };
            worker.RunWorkerAsync();
        }
        protected void RefreshRoleGrid()
        {
            var grid = FindNameInVisualTree(this, "RolesGrid") as GridControl;
            if (grid != null)
            {
                grid.RefreshData();
            }
        }

        RelayCommand _RolesGridFilterInstalledCommand;
        public ICommand RolesGridFilterInstalledCommand
        {
            get
            {
                if (_RolesGridFilterInstalledCommand == null)
                {
                    _RolesGridFilterInstalledCommand = new RelayCommand((p) => { RolesGridFilterInstalled(null, null); });
                }
                return _RolesGridFilterInstalledCommand;
            }
        }

        /// <summary>
        /// Toggles the filter: with no filter, the grid keeps only rows whose IsNodeActiveInStage
        /// equals true; with any filter set, including one the user built in the grid, all
        /// filtering is cleared. Two calls in a row return the grid to unfiltered.
        /// </summary>
        public void RolesGridFilterInstalled(object sender, EventArgs e)
        {
            var grid = FindNameInVisualTree(this, "RolesGrid");
            if (grid != null)
            {
                if ((grid as GridControl).FilterCriteria == null)
                {
                    (grid as GridControl).FilterCriteria = new BinaryOperator("IsNodeActiveInStage", true);
                }
                else
                {
                    (grid as GridControl).FilterCriteria = null;
                }
            }
        }
        public void dockManager_DockItemStartDocking(object sender, ItemCancelEventArgs e)
        {
            // Clearing Cancel lets every docking drag proceed.
            e.Cancel = false;
        }

        /// <summary>
        /// Logic when a file is dropped onto the view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void MainWindow_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Drops that carry no file list, such as dragged text, are ignored.
            if (e?.Data == null || !e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }
            var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths == null || !paths.Any())
            {
                return;
            }
            var failedPaths = new StringBuilder();
            // The geometry query is deferred, so IsGeomFile runs again each time geomPaths is
            // enumerated: by Except, by Any and by the import.
            IEnumerable<string> geomPaths = paths?.Where(path => GeomFileDiaglog.IsGeomFile(path));
            // Every path the geometry test rejects is opened as a project, one at a time, and a
            // failed open is recorded while the loop goes on. Except yields distinct paths, so a
            // path dropped twice is opened once.
            foreach (var path in paths.Except(geomPaths))
            {
                // project file
                if (!Workspace.This.OpenProject(path))
                {
                    failedPaths.AppendLine(path);
                }
            }
            // geometry
            if (geomPaths.Any())
            {
                (Workspace.This as CAD3DWorkspace).ImportGeometries(geomPaths);
            }
            // Only project opens that returned false are reported, one path per line; the geometry
            // import adds nothing to this list.
            string failed = failedPaths.ToString();
            if (!string.IsNullOrEmpty(failed))
            {
                MessageBox.Show("Failed to open file(s).\n" + failed, "Failed to open", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Function for the viewport buttons.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void setViewportLayoutSelectionHandler(object sender, RoutedEventArgs e)
        {
           
        }

        #endregion


        #region Private and Protected Fields and Properties
        #endregion


        #region Private Methods and Event Handlers

        RelayCommand _DeleteSelectedNodesCommand;

        public ICommand DeleteSelectedNodesCommand
        {
            get
            {
                if (_DeleteSelectedNodesCommand == null)
                {
                    _DeleteSelectedNodesCommand = new RelayCommand((p) => { OnDeleteSelectedNodes(null, null); });
                }
                return _DeleteSelectedNodesCommand;
            }
        }

        protected void OnDeleteSelectedNodes(object sender, EventArgs e)
        {
            var workspace = Workspace.This as CAD3DWorkspace;
            var active  = workspace?.ActiveProject as ICAD3DProject;
            // Deletion runs only when the active project is an ICAD3DProject with a geometry graph
            // and its ActiveOperation is exactly the string Idle; any other ActiveOperation value
            // skips it.
            if (active != null && active.GeomGraph != null && active.ActiveOperation == "Idle")
            {
                // GeometryNodes is cast to GeometryNode to read IsSelected, then to CAD3DNode for
                // the delete call. ToList fixes the selection into a list before the delete is
                // called, and with no node selected an empty list is still passed.
                var selectedNode = active.GeomGraph.GeometryNodes.Cast<GeometryNode>().Where(n => n.IsSelected).Cast<CAD3DNode>().ToList();
                workspace.GeometryCommandList.UndoableDeleteMultipleGeometries(active, selectedNode);
            }   
        }
        #endregion
    }
}
