namespace RFCJson
{
  using System;
  using System.Globalization;
  using System.Text;

  /// <summary>
  /// Writes JSON text as UTF-8 into a buffer of its own that grows as needed. It is a struct that
  /// formatters pass on by ref; a copy taken and written to is a separate writer. new JsonWriter()
  /// starts empty.
  /// </summary>
  public struct JsonWriter
  {
    private byte[] _buffer;
    private int _offset;

    /// <summary>
    /// The text written so far, as UTF-8 bytes.
    /// </summary>
    public byte[] ToUtf8ByteArray()
    {
      var bytes = new byte[_offset];
      if (_offset != 0)
        Buffer.BlockCopy(_buffer, 0, bytes, 0, _offset);
      return bytes;
    }

    /// <summary>
    /// The text written so far.
    /// </summary>
    public override string ToString()
    {
      return _offset == 0 ? string.Empty : Encoding.UTF8.GetString(_buffer, 0, _offset);
    }

    private void _ensureCapacity(int appendLength)
    {
      if (_buffer == null)
      {
        _buffer = new byte[Math.Max(256, appendLength)];
        return;
      }

      if (_buffer.Length - _offset < appendLength)
      {
        var grown = new byte[Math.Max(_buffer.Length * 2, _offset + appendLength)];
        Buffer.BlockCopy(_buffer, 0, grown, 0, _offset);
        _buffer = grown;
      }
    }

    private void _writeByte(byte b)
    {
      _ensureCapacity(1);
      _buffer[_offset++] = b;
    }

    private void _writeAscii(string text)
    {
      _ensureCapacity(text.Length);
      for (int i = 0; i < text.Length; i++)
        _buffer[_offset++] = (byte)text[i];
    }

    /// <summary>
    /// Writes bytes that already are JSON text.
    /// </summary>
    public void WriteRaw(byte[] rawJson)
    {
      _ensureCapacity(rawJson.Length);
      Buffer.BlockCopy(rawJson, 0, _buffer, _offset, rawJson.Length);
      _offset += rawJson.Length;
    }

    public void WriteBeginObject() => _writeByte((byte)'{');

    public void WriteEndObject() => _writeByte((byte)'}');

    public void WriteBeginArray() => _writeByte((byte)'[');

    public void WriteEndArray() => _writeByte((byte)']');

    public void WriteValueSeparator() => _writeByte((byte)',');

    public void WriteNameSeparator() => _writeByte((byte)':');

    public void WriteNull() => _writeAscii("null");

    public void WriteBoolean(bool value) => _writeAscii(value ? "true" : "false");

    public void WriteInt32(int value) => _writeAscii(value.ToString(CultureInfo.InvariantCulture));

    public void WriteInt64(long value) => _writeAscii(value.ToString(CultureInfo.InvariantCulture));

    public void WriteUInt64(ulong value) => _writeAscii(value.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Written so that it reads back to the same double. NaN and the infinities, which JSON has no
    /// number for, are written as the bare words NaN, Infinity and -Infinity; JsonReader reads them.
    /// </summary>
    public void WriteDouble(double value) => _writeAscii(value.ToString("R", CultureInfo.InvariantCulture));

    public void WriteSingle(float value) => _writeAscii(value.ToString("R", CultureInfo.InvariantCulture));

    /// <summary>
    /// The name as a JSON string followed by the colon.
    /// </summary>
    public void WritePropertyName(string propertyName)
    {
      WriteString(propertyName);
      WriteNameSeparator();
    }

    /// <summary>
    /// A JSON string with quotes, backslashes and control characters escaped; null is written as
    /// null.
    /// </summary>
    public void WriteString(string value)
    {
      if (value == null)
      {
        WriteNull();
        return;
      }

      var escaped = new StringBuilder(value.Length + 2);
      escaped.Append('"');
      foreach (char c in value)
      {
        switch (c)
        {
          case '"': escaped.Append("\\\""); break;
          case '\\': escaped.Append("\\\\"); break;
          case '\b': escaped.Append("\\b"); break;
          case '\f': escaped.Append("\\f"); break;
          case '\n': escaped.Append("\\n"); break;
          case '\r': escaped.Append("\\r"); break;
          case '\t': escaped.Append("\\t"); break;
          default:
            if (c < 0x20)
              escaped.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
            else
              escaped.Append(c);
            break;
        }
      }
      escaped.Append('"');

      WriteRaw(Encoding.UTF8.GetBytes(escaped.ToString()));
    }
  }
}
