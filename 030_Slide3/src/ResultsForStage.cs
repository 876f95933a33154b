using LORRAVIA;

namespace Slide3
{
  /// <summary>
  /// One of these for each computed stage
  /// </summary>
  public class ResultsForStage
  {
    /// <summary>
    /// Shared results cache this stage's results belong to; set once in the constructor.
    /// </summary>
    public readonly ResultsCache Cache;
    public readonly Stage CurrentStage;

    /// <summary>
    /// Starts unread with a zero node count; both properties have private setters, so only this
    /// class can change them.
    /// </summary>
    public ResultsForStage(ResultsCache cache, Stage stage)
    {
      Cache = cache;
      CurrentStage = stage;

      StageRead = false;
    }

    public bool StageRead { get; private set; }
    public ulong TotalNumNodes { get; private set; }

  }
}
