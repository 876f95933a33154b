namespace RFCJson.Formatters
{
  using System;

  /// <summary>
  /// A pair as {"Item1":...,"Item2":...}.
  /// </summary>
  public sealed class TupleFormatter<T1, T2> : IJsonFormatter<Tuple<T1, T2>>
  {
    public void Serialize(ref JsonWriter writer, Tuple<T1, T2> value, IJsonFormatterResolver formatterResolver)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }

      writer.WriteBeginObject();
      writer.WritePropertyName(nameof(value.Item1));
      formatterResolver.GetFormatterWithVerify<T1>().Serialize(ref writer, value.Item1, formatterResolver);
      writer.WriteValueSeparator();
      writer.WritePropertyName(nameof(value.Item2));
      formatterResolver.GetFormatterWithVerify<T2>().Serialize(ref writer, value.Item2, formatterResolver);
      writer.WriteEndObject();
    }

    public Tuple<T1, T2> Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      if (reader.ReadIsNull())
        return null;

      T1 item1 = default;
      T2 item2 = default;
      int count = 0;
      reader.ReadIsBeginObjectWithVerify();
      while (!reader.ReadIsEndObjectWithSkipValueSeparator(ref count))
      {
        switch (reader.ReadPropertyName())
        {
          case nameof(Tuple<T1, T2>.Item1):
            item1 = formatterResolver.GetFormatterWithVerify<T1>().Deserialize(ref reader, formatterResolver);
            break;
          case nameof(Tuple<T1, T2>.Item2):
            item2 = formatterResolver.GetFormatterWithVerify<T2>().Deserialize(ref reader, formatterResolver);
            break;
          default:
            reader.ReadNextBlock();
            break;
        }
      }

      return Tuple.Create(item1, item2);
    }
  }
}
