namespace RFCJson.Formatters
{
  /// <summary>
  /// A nullable T: null, or the value written by the given formatter of T.
  /// </summary>
  public sealed class StaticNullableFormatter<T> : IJsonFormatter<T?>
    where T : struct
  {
    private readonly IJsonFormatter<T> _underlyingFormatter;

    public StaticNullableFormatter(IJsonFormatter<T> underlyingFormatter)
    {
      _underlyingFormatter = underlyingFormatter;
    }

    public void Serialize(ref JsonWriter writer, T? value, IJsonFormatterResolver formatterResolver)
    {
      if (value == null)
        writer.WriteNull();
      else
        _underlyingFormatter.Serialize(ref writer, value.Value, formatterResolver);
    }

    public T? Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      if (reader.ReadIsNull())
        return null;

      return _underlyingFormatter.Deserialize(ref reader, formatterResolver);
    }
  }
}
