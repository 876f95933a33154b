namespace RFCJson.Formatters
{
  public sealed class StringFormatter : IJsonFormatter<string>
  {
    public void Serialize(ref JsonWriter writer, string value, IJsonFormatterResolver formatterResolver)
    {
      writer.WriteString(value);
    }

    public string Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      return reader.ReadString();
    }
  }
}
