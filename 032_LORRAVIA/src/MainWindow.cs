using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Grid;

namespace LORRAVIA
{
    /// <summary>
    /// Base of the programs' main windows. Its data context is the workspace; files dropped on it
    /// are opened as projects.
    /// </summary>
    public abstract class MainWindow : Window
    {
        #region constructor

        protected MainWindow() : base()
        {
            AllowDrop = true;
            Drop += MainWindow_Drop;
        }

        #endregion

        #region Public Fields and Properties

        /// <summary>
        /// The menu model of the main window.
        /// </summary>
        public MenuItemModelList MenuItemList { get; protected set; }

        #endregion

        #region Public Functions

        /// <summary>
        /// Called once the embedded web browser is set up; a main window that shows pages in it
        /// overrides this to fill it.
        /// </summary>
        public virtual void webbrowser_initialized(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Applies the filters of every grid in the window again, so rows whose filtered values
        /// changed (such as with the current stage) are shown or hidden.
        /// </summary>
        public void RefreshGridFilters()
        {
            RefreshGridFilters(this);
        }

        /// <summary>
        /// Finds the element with the given name below root: first in the visual tree, then in
        /// the logical tree (for content that is not shown yet). Null when there is none.
        /// </summary>
        public static object FindNameInVisualTree(DependencyObject root, string name)
        {
            return FindInVisualTree(root, name) ?? FindInLogicalTree(root, name);
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Opens each dropped file as a project and names the ones that failed to open.
        /// </summary>
        protected virtual void MainWindow_Drop(object sender, DragEventArgs e)
        {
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
            foreach (var path in paths)
            {
                if (!Workspace.This.OpenProject(path))
                {
                    failedPaths.AppendLine(path);
                }
            }
            string failed = failedPaths.ToString();
            if (!string.IsNullOrEmpty(failed))
            {
                System.Windows.MessageBox.Show("Failed to open file(s).\n" + failed, "Failed to open", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        #region Private Methods

        private static DependencyObject FindInVisualTree(DependencyObject root, string name)
        {
            if (root == null)
            {
                return null;
            }
            if (root is FrameworkElement element && element.Name == name)
            {
                return root;
            }
            if (!(root is Visual) && !(root is System.Windows.Media.Media3D.Visual3D))
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                DependencyObject found = FindInVisualTree(VisualTreeHelper.GetChild(root, i), name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static DependencyObject FindInLogicalTree(DependencyObject root, string name)
        {
            if (root == null)
            {
                return null;
            }
            if (root is FrameworkElement element && element.Name == name)
            {
                return root;
            }
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                DependencyObject found = FindInLogicalTree(child as DependencyObject, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static void RefreshGridFilters(DependencyObject root)
        {
            if (root is GridControl grid)
            {
                if (grid.FilterCriteria != null)
                {
                    grid.RefreshData();
                }
                return;
            }
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                RefreshGridFilters(VisualTreeHelper.GetChild(root, i));
            }
        }

        #endregion
    }
}
