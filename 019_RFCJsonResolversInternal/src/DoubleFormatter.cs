/*
 * Writes and reads a double through the writer's WriteDouble and the reader's ReadDouble, adding
 * nothing in between.
 */
namespace RFCJson.Formatters
{
  public sealed class DoubleFormatter : IJsonFormatter<double>
  {
    public void Serialize(ref JsonWriter writer, double value, IJsonFormatterResolver formatterResolver)
    {
      writer.WriteDouble(value);
    }

    public double Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      return reader.ReadDouble();
    }
  }
}
