namespace RFCJson
{
  /// <summary>
  /// A formatter of a type the ignore resolver leaves out of the JSON text.
  /// </summary>
  public interface IIgnoreFormatter : IJsonFormatter
  {
    IgnoreStrategyType Strategy { get; }
  }
}
