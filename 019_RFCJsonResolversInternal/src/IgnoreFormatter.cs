namespace RFCJson.Formatters
{
  using System;

  /// <summary>
  /// The formatter of a type the ignore resolver leaves out: with Skip it writes null and reads
  /// past any value, giving default; with Throw it refuses both.
  /// </summary>
  public sealed class IgnoreFormatter<T> : IJsonFormatter<T>, IIgnoreFormatter
  {
    public IgnoreStrategyType Strategy { get; }

    public IgnoreFormatter(IgnoreStrategyType strategy)
    {
      Strategy = strategy;
    }

    public void Serialize(ref JsonWriter writer, T value, IJsonFormatterResolver formatterResolver)
    {
      if (Strategy == IgnoreStrategyType.Throw)
        throw new InvalidOperationException(typeof(T).FullName + " is not to be written");

      writer.WriteNull();
    }

    public T Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      if (Strategy == IgnoreStrategyType.Throw)
        throw reader.CreateParsingExceptionMessage(typeof(T).FullName + " is not to be read");

      reader.ReadNextBlock();
      return default;
    }
  }
}
