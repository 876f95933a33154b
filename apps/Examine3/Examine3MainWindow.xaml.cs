using System.Collections.Generic;
using Eyeshot3DView;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// The main window of Examine3: the menu, the visibility panes and the active document's viewport.
    /// </summary>
    public partial class Examine3MainWindow : MainWindow3D
    {
        /// <summary>
        /// Each document view keeps its own viewport host, so switching documents keeps their
        /// viewports.
        /// </summary>
        private readonly Dictionary<DocumentViewModel, EyeshotWinformsHost> _hosts = new Dictionary<DocumentViewModel, EyeshotWinformsHost>();

        public Examine3MainWindow(Examine3Workspace workspace)
        {
            InitializeComponent();
            ShowMenuItems(MainMenu, workspace.CreateMainWindowMenuItems(this));
            DataContext = workspace;
            workspace.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(Workspace.ActiveDocumentView))
                {
                    ShowDocumentView(workspace.ActiveDocumentView);
                }
            };
        }

        private void ShowDocumentView(DocumentViewModel view)
        {
            if (view != null && !_hosts.ContainsKey(view))
            {
                _hosts.Add(view, new EyeshotWinformsHost { DocViewModel = (IEyeshotContainer)view, Child = new EyeshotUserControl() });
            }
            DocumentArea.Content = view == null ? null : _hosts[view];
        }
    }
}
