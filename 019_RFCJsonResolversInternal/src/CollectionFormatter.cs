/*
 * Writes an ICollection<T> that has a parameterless constructor as a JSON array, and reads one
 * back into a new collection, calling Add for each item in text order, so what Add does with a
 * duplicate decides what is kept. Items go through the resolver's formatter for T, and null maps
 * to JSON null both ways.
 */
namespace RFCJson.Formatters
{
  using System.Collections.Generic;

  /// <summary>
  /// A collection (a List, a HashSet, ...) as a JSON array of its items; reading makes a new
  /// collection and adds the items in order.
  /// </summary>
  public sealed class CollectionFormatter<TCollection, T> : IJsonFormatter<TCollection>
    where TCollection : class, ICollection<T>, new()
  {
    public void Serialize(ref JsonWriter writer, TCollection value, IJsonFormatterResolver formatterResolver)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }

      var formatter = formatterResolver.GetFormatterWithVerify<T>();
      writer.WriteBeginArray();
      // Enumeration gives no index, so this flag keeps the separator off the first item.
      bool first = true;
      foreach (var item in value)
      {
        if (!first)
          writer.WriteValueSeparator();
        first = false;
        formatter.Serialize(ref writer, item, formatterResolver);
      }
      writer.WriteEndArray();
    }

    public TCollection Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      if (reader.ReadIsNull())
        return null;

      var formatter = formatterResolver.GetFormatterWithVerify<T>();
      var collection = new TCollection();
      int count = 0;
      reader.ReadIsBeginArrayWithVerify();
      while (!reader.ReadIsEndArrayWithSkipValueSeparator(ref count))
        collection.Add(formatter.Deserialize(ref reader, formatterResolver));

      return collection;
    }
  }
}
