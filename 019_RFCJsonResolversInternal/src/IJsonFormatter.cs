namespace RFCJson
{
  /// <summary>
  /// Any formatter, whatever type it writes. The resolvers hand formatters around under this name
  /// when the type is only known at run time.
  /// </summary>
  public interface IJsonFormatter
  {
  }

  /// <summary>
  /// Writes values of T as JSON text and reads them back. The resolver passed in supplies the
  /// formatters of the values T holds.
  /// </summary>
  public interface IJsonFormatter<T> : IJsonFormatter
  {
    void Serialize(ref JsonWriter writer, T value, IJsonFormatterResolver formatterResolver);

    T Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver);
  }
}
