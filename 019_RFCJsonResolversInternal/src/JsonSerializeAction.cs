namespace RFCJson
{
  /// <summary>
  /// The shape of IJsonFormatter&lt;T&gt;.Serialize, for formatters that choose their way of writing once.
  /// </summary>
  public delegate void JsonSerializeAction<T>(ref JsonWriter writer, T value, IJsonFormatterResolver resolver);
}
