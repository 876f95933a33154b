/*
 * Maps a fixed set of types to shared formatter instances held in one static table, and answers
 * null for any other type, which a CompositeResolver treats as a miss and passes on to its next
 * resolver.
 */
namespace RFCJson.Resolvers
{
  using System;
  using System.Collections.Generic;
  using RFCJson.Formatters;

  /// <summary>
  /// The formatters of the plain values: bool, int, long, float, double, their nullables, and
  /// string.
  /// </summary>
  public sealed class BuiltinResolver : IJsonFormatterResolver
  {
    public static readonly IJsonFormatterResolver Instance = new BuiltinResolver();

    /// <summary>
    /// Each nullable entry wraps its own instance of the plain formatter for the same value type.
    /// </summary>
    private static readonly Dictionary<Type, object> _formatters = new Dictionary<Type, object>
    {
      { typeof(bool), new BooleanFormatter() },
      { typeof(int), new Int32Formatter() },
      { typeof(long), new Int64Formatter() },
      { typeof(float), new SingleFormatter() },
      { typeof(double), new DoubleFormatter() },
      { typeof(bool?), new StaticNullableFormatter<bool>(new BooleanFormatter()) },
      { typeof(int?), new StaticNullableFormatter<int>(new Int32Formatter()) },
      { typeof(long?), new StaticNullableFormatter<long>(new Int64Formatter()) },
      { typeof(float?), new StaticNullableFormatter<float>(new SingleFormatter()) },
      { typeof(double?), new StaticNullableFormatter<double>(new DoubleFormatter()) },
      { typeof(string), new StringFormatter() },
    };

    private BuiltinResolver()
    {
    }

    public IJsonFormatter<T> GetFormatter<T>()
    {
      // Keys are exact types: int? finds the StaticNullableFormatter entry rather than
      // Int32Formatter, and an enum whose underlying type is int finds nothing.
      return _formatters.TryGetValue(typeof(T), out var formatter) ? (IJsonFormatter<T>)formatter : null;
    }
  }
}
