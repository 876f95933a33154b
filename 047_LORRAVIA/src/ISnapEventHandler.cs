
namespace LORRAVIA
{
  /// <summary>
  /// Marks an event handler whose points snap: while such a handler is the current event, the
  /// snap controller draws the snap point and routes snapped positions to it.
  /// </summary>
  public interface ISnapEventHandler
  {
  }
}
