namespace RFCJson.Formatters
{
  public sealed class Int32Formatter : IJsonFormatter<int>
  {
    public void Serialize(ref JsonWriter writer, int value, IJsonFormatterResolver formatterResolver)
    {
      writer.WriteInt32(value);
    }

    public int Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      return reader.ReadInt32();
    }
  }
}
