/*
 * Writes a T[] as a JSON array and reads one back, passing each item to the resolver's formatter
 * for T; a null array and JSON null stand for each other.
 */
namespace RFCJson.Formatters
{
  using System.Collections.Generic;

  /// <summary>
  /// A one-dimensional array as a JSON array; the items go through the resolver's formatter of T.
  /// </summary>
  public sealed class ArrayFormatter<T> : IJsonFormatter<T[]>
  {
    public void Serialize(ref JsonWriter writer, T[] value, IJsonFormatterResolver formatterResolver)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }

      var formatter = formatterResolver.GetFormatterWithVerify<T>();
      writer.WriteBeginArray();
      for (int i = 0; i < value.Length; i++)
      {
        // Separators go only between items: three items get two, and an empty array gets none.
        if (i != 0)
          writer.WriteValueSeparator();
        formatter.Serialize(ref writer, value[i], formatterResolver);
      }
      writer.WriteEndArray();
    }

    public T[] Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      if (reader.ReadIsNull())
        return null;

      var formatter = formatterResolver.GetFormatterWithVerify<T>();
      // The item count is known only once the closing bracket is read, so items gather in a list
      // first.
      var items = new List<T>();
      int count = 0;
      reader.ReadIsBeginArrayWithVerify();
      while (!reader.ReadIsEndArrayWithSkipValueSeparator(ref count))
        items.Add(formatter.Deserialize(ref reader, formatterResolver));

      return items.ToArray();
    }
  }
}
