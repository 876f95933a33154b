using System.Collections.ObjectModel;
using Scenes;

namespace LORRAVIA
{
    /// <summary>
    /// View model of the scenes pane: the scenes of the active project and the one selected. The
    /// workspace hooks it to the project's scene events, so it follows the active document.
    /// </summary>
    public class ScenesUCVM : PropertyChangedRaiser
    {
        /// <summary>
        /// The scenes of the active project.
        /// </summary>
        public ObservableCollection<SceneModel> SceneList { get; } = new ObservableCollection<SceneModel>();

        private SceneModel _selectedScene;
        /// <summary>
        /// The project's selected scene; null when it has none.
        /// </summary>
        public SceneModel SelectedScene
        {
            get { return _selectedScene; }
            private set { _set_field_and_notify_if_changed(ref _selectedScene, value); }
        }

        /// <summary>
        /// Takes the scene list of the project (the sender) and its selection.
        /// </summary>
        public void setNewSceneList(object sender)
        {
            SceneList.Clear();
            if (sender is Project project)
            {
                foreach (SceneModel scene in project.GetSceneModelListCopy())
                {
                    SceneList.Add(scene);
                }
            }
            selectedSceneChanged(sender);
        }

        /// <summary>
        /// Takes the scene the project (the sender) has selected.
        /// </summary>
        public void selectedSceneChanged(object sender)
        {
            SelectedScene = (sender as Project)?.GetSceneModel((sender as Project).lastSelectedSceneID);
        }
    }
}
