namespace RFCJson.Formatters
{
  using System;

  /// <summary>
  /// Writes an enum value by its name, or by its underlying number. Reading takes either form, so
  /// text written one way reads back with the other formatter too. A value with no name (not a
  /// declared member or flags of them) is written as its number.
  /// </summary>
  public sealed class EnumFormatter<T> : IJsonFormatter<T>
  {
    private static readonly Type _underlyingType = Enum.GetUnderlyingType(typeof(T));

    private static readonly bool _isUnsigned = _underlyingType == typeof(ulong) || _underlyingType == typeof(uint) || _underlyingType == typeof(ushort) || _underlyingType == typeof(byte);

    private readonly bool _serializeByName;

    public EnumFormatter(bool serializeByName)
    {
      _serializeByName = serializeByName;
    }

    public void Serialize(ref JsonWriter writer, T value, IJsonFormatterResolver formatterResolver)
    {
      if (_serializeByName)
      {
        var name = value.ToString();
        // Enum.ToString gives the number itself when no name fits.
        if (name.Length != 0 && !char.IsDigit(name[0]) && name[0] != '-')
        {
          writer.WriteString(name);
          return;
        }
      }

      if (_isUnsigned)
        writer.WriteUInt64(Convert.ToUInt64(value));
      else
        writer.WriteInt64(Convert.ToInt64(value));
    }

    public T Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      reader.SkipWhiteSpace();
      var buffer = reader.GetBufferUnsafe();
      var offset = reader.GetCurrentOffsetUnsafe();

      if (offset < buffer.Length && buffer[offset] == (byte)'"')
      {
        var name = reader.ReadString();
        try
        {
          return (T)Enum.Parse(typeof(T), name);
        }
        catch (ArgumentException)
        {
          throw reader.CreateParsingExceptionMessage("'" + name + "' is no " + typeof(T).Name);
        }
      }

      return _isUnsigned
        ? (T)Enum.ToObject(typeof(T), reader.ReadUInt64())
        : (T)Enum.ToObject(typeof(T), reader.ReadInt64());
    }
  }
}
