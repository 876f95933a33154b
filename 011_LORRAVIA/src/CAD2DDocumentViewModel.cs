using DevExpress.Xpf.Core;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;

namespace LORRAVIA {
    /// <summary>
    /// Base class for any document displaying visual content. This provides most
    /// CAD content, but some document types may extend this in addition.
    /// </summary>
    public abstract class CAD2DDocumentViewModel : DocumentViewModel {

        /// <summary>
        /// Gets the units that this document is using for model and display interaction.
        /// </summary>
        public abstract Units Units { get; }
        
        public CAD2DDocumentViewModel(
            Workspace workspace,
            Project project,
            CAD2DProjectViewContext projectViewContext,
            ReadOnlyObservableCollection<ViewModeVisibility> viewModeVisibilities)
            : base(workspace, project, "CAD View"){

            ProjectViewContext = projectViewContext;

            // listen for keypresses
            if (projectViewContext?.Viewport?.Control != null) {
                projectViewContext.Viewport.Control.KeyUp += OnCustomKeyUp;
            }
            InitializeDisplaySettings();
        }

        /// <summary>
        /// Gets the project view context for the currently active tab.
        /// </summary>
        public CAD2DProjectViewContext CADProjectViewContext {
            get { return ProjectViewContext as CAD2DProjectViewContext; }
        }

        /// <summary>
        /// Gets the project, cast as a staged 2D project.
        /// </summary>
        public ICAD2DStagedProject CADProj {
            get { return (ICAD2DStagedProject)Proj; }
        }

        public override void DetachListeners()
        {
            base.DetachListeners();

            //detach cadprojectviewcontext so we stop editing things
            CADProjectViewContext?.detach();
        }

        /// <summary>
        /// Returns true if the selected items can be grouped
        /// </summary>
        public virtual bool IsGroupingEnabledForCurrentSelection()
        {
            return false;
        }

        #region Display configuration

        protected virtual void InitializeDisplaySettings()
        {

        }

        #endregion

        /// <summary>
        /// Holding both Shift keys and pressing D toggles the developer menu flag. The message says
        /// the change only takes effect on the next start.
        /// </summary>
        private void OnCustomKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) &&
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift) &&
                e.Key == System.Windows.Input.Key.D) {
                ((RFCApp)System.Windows.Application.Current).ShowDeveloperMenu = !((RFCApp)System.Windows.Application.Current).ShowDeveloperMenu;
                string text = ((RFCApp)System.Windows.Application.Current).ShowDeveloperMenu ? "shown" : "hidden";
                System.Windows.MessageBox.Show("The developer menu will be " + text + " the next time the program starts.");
            }
        }

        public override string OnConsoleEntry(object sender, ConsoleEntryEventArgs args)
        {
            var toReturn = "";
            
            var currentOp = Proj.ActiveOperation;

            return toReturn;
        }

        /// <summary>
        /// Finds a group shared by all selected nodes at the current stage. Any node with no group,
        /// or with a different group than one already found, clears it to null. Nodes with no group
        /// that come before the first grouped node are skipped, though, so they do not clear it.
        /// </summary>
        public void DefineGroups()
        {
            GroupModel? currentGroup = null;
            // CurrentStage is read without a null check, even though the next line tests
            // CADProjectViewContext for null.
            Stage stage = CADProjectViewContext.CurrentStage;
            var selectedNodes = CADProjectViewContext?.Selection.GetSelectedNodes();
            if (selectedNodes != null)
            {
                foreach (CAD2DGeometryNode node in selectedNodes)
                {
                    GroupModel? nodeGroup = node.NodeGrouping[stage];
                    if (currentGroup == null)
                    {
                        if (nodeGroup != null)
                        {
                            currentGroup = nodeGroup;
                            continue;
                        }
                    }
                    else
                    {
                        if (nodeGroup == null || nodeGroup.GUID != currentGroup.GUID)
                        {
                            currentGroup = null;
                            break;
                        }
                    }
                }
            }
            ViewCommands.DefineGroups(this, currentGroup);
        }
    }
}
