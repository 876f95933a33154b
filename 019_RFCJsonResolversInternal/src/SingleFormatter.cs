namespace RFCJson.Formatters
{
  public sealed class SingleFormatter : IJsonFormatter<float>
  {
    public void Serialize(ref JsonWriter writer, float value, IJsonFormatterResolver formatterResolver)
    {
      writer.WriteSingle(value);
    }

    public float Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      return reader.ReadSingle();
    }
  }
}
