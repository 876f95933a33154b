namespace RFCJson.Formatters
{
  public sealed class Int64Formatter : IJsonFormatter<long>
  {
    public void Serialize(ref JsonWriter writer, long value, IJsonFormatterResolver formatterResolver)
    {
      writer.WriteInt64(value);
    }

    public long Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      return reader.ReadInt64();
    }
  }
}
