namespace Scenes
{
    /// <summary>
    /// A document view scenes are kept for, by its ID.
    /// </summary>
    public interface ISceneMapID
    {
        string ID { get; }
    }
}
