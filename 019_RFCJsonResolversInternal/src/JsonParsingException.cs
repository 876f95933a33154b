namespace RFCJson
{
  using System;

  /// <summary>
  /// JSON text that can't be read as the expected value; Offset is the byte where reading stopped.
  /// </summary>
  public class JsonParsingException : Exception
  {
    public int Offset { get; }

    public JsonParsingException(string message, int offset) : base(message + " (at byte " + offset + ")")
    {
      Offset = offset;
    }
  }
}
