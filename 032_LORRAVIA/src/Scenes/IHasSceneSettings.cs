namespace Scenes
{
    /// <summary>
    /// An object whose state is saved with scenes, through its applier.
    /// </summary>
    public interface IHasSceneSettings
    {
        ISceneSettingsApplier Applier { get; }
    }
}
