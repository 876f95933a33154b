namespace RFCJson.Formatters
{
  using System.Collections.Generic;
  using System.Text;

  /// <summary>
  /// A dictionary as a JSON object. A key is written by its own formatter: text that formatter
  /// writes as a JSON string is the member name itself, and anything else (a number, true, an
  /// object) is the member name as text, so {"3":...} for the int key 3.
  /// </summary>
  public sealed class DictionaryFormatter<TDictionary, TKey, TValue> : IJsonFormatter<TDictionary>
    where TDictionary : class, IDictionary<TKey, TValue>, new()
  {
    public void Serialize(ref JsonWriter writer, TDictionary value, IJsonFormatterResolver formatterResolver)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }

      var keyFormatter = formatterResolver.GetFormatterWithVerify<TKey>();
      var valueFormatter = formatterResolver.GetFormatterWithVerify<TValue>();
      writer.WriteBeginObject();
      bool first = true;
      foreach (var pair in value)
      {
        if (!first)
          writer.WriteValueSeparator();
        first = false;

        var keyWriter = new JsonWriter();
        keyFormatter.Serialize(ref keyWriter, pair.Key, formatterResolver);
        var keyJson = keyWriter.ToUtf8ByteArray();
        if (keyJson.Length != 0 && keyJson[0] == (byte)'"')
        {
          writer.WriteRaw(keyJson);
          writer.WriteNameSeparator();
        }
        else
        {
          writer.WritePropertyName(Encoding.UTF8.GetString(keyJson));
        }

        valueFormatter.Serialize(ref writer, pair.Value, formatterResolver);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// A name that starts like a number, an object or an array, or is true, false, NaN or
    /// Infinity, is read as that JSON text; any other is read as a JSON string.
    /// </summary>
    private static byte[] _keyJson(string name)
    {
      bool isBareText =
        name.Length != 0 && ("-0123456789{[".IndexOf(name[0]) >= 0 || name == "true" || name == "false" || name == "NaN" || name == "Infinity");
      if (isBareText)
        return Encoding.UTF8.GetBytes(name);

      var keyWriter = new JsonWriter();
      keyWriter.WriteString(name);
      return keyWriter.ToUtf8ByteArray();
    }

    public TDictionary Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      if (reader.ReadIsNull())
        return null;

      var keyFormatter = formatterResolver.GetFormatterWithVerify<TKey>();
      var valueFormatter = formatterResolver.GetFormatterWithVerify<TValue>();
      var dictionary = new TDictionary();
      int count = 0;
      reader.ReadIsBeginObjectWithVerify();
      while (!reader.ReadIsEndObjectWithSkipValueSeparator(ref count))
      {
        var name = reader.ReadPropertyName();
        TKey key;
        if (typeof(TKey) == typeof(string))
        {
          key = (TKey)(object)name;
        }
        else
        {
          var keyReader = new JsonReader(_keyJson(name));
          key = keyFormatter.Deserialize(ref keyReader, formatterResolver);
        }

        dictionary.Add(key, valueFormatter.Deserialize(ref reader, formatterResolver));
      }

      return dictionary;
    }
  }
}
