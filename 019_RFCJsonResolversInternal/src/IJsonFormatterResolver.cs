namespace RFCJson
{
  /// <summary>
  /// Supplies the formatter of a type, or null when it has none for that type.
  /// </summary>
  public interface IJsonFormatterResolver
  {
    IJsonFormatter<T> GetFormatter<T>();
  }
}
