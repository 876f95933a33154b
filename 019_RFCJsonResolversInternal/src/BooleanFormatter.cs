/*
 * Writes and reads a bool through the writer's and reader's own boolean calls; a bool has no null
 * case.
 */
namespace RFCJson.Formatters
{
  public sealed class BooleanFormatter : IJsonFormatter<bool>
  {
    public void Serialize(ref JsonWriter writer, bool value, IJsonFormatterResolver formatterResolver)
    {
      writer.WriteBoolean(value);
    }

    public bool Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      return reader.ReadBoolean();
    }
  }
}
