namespace Scenes
{
    /// <summary>
    /// A holder of a project's scenes and of the selected one; listeners are told through
    /// SceneEventHandler delegates when the list or the selection changes.
    /// </summary>
    public interface ISceneModelList
    {
        delegate void SceneEventHandler(object sender);
    }
}
