namespace Scenes
{
    /// <summary>
    /// Takes an object's state into scene settings and puts it back.
    /// </summary>
    public interface ISceneSettingsApplier
    {
        SceneSettings GetSceneSettings();

        void ApplySettings(SceneSettings sceneSettings);
    }
}
