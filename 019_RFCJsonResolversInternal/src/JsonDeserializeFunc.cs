namespace RFCJson
{
  /// <summary>
  /// The shape of IJsonFormatter&lt;T&gt;.Deserialize, for formatters that choose their way of reading once.
  /// </summary>
  public delegate T JsonDeserializeFunc<T>(ref JsonReader reader, IJsonFormatterResolver resolver);
}
