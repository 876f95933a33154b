/*
 * Gives, for each type T, the formatter named by the JsonFormatterAttribute declared on T itself,
 * not on a base type, or null when T has none.
 */
namespace RFCJson.Resolvers
{
  using System;
  using System.Reflection;

  /// <summary>
  /// The formatter a type names with [JsonFormatter].
  /// </summary>
  public sealed class AttributeFormatterResolver : IJsonFormatterResolver
  {
    public static readonly IJsonFormatterResolver Instance = new AttributeFormatterResolver();

    private AttributeFormatterResolver()
    {
    }

    public IJsonFormatter<T> GetFormatter<T>()
    {
      return FormatterCache<T>.formatter;
    }

    private static class FormatterCache<T>
    {
      /// <summary>
      /// Built once per T on first use and kept for all later calls; the formatter's constructor
      /// receives the attribute's Arguments.
      /// </summary>
      public static readonly IJsonFormatter<T> formatter = _create();

      private static IJsonFormatter<T> _create()
      {
        var attribute = typeof(T).GetCustomAttribute<JsonFormatterAttribute>(false);
        return attribute == null ? null : (IJsonFormatter<T>)Activator.CreateInstance(attribute.FormatterType, attribute.Arguments);
      }
    }
  }
}
