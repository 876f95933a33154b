namespace RFCJson.Resolvers
{
  using RFCJson.Formatters.Internal;

  /// <summary>
  /// Writes any object as a JSON object of its [Serializable] members (see DynamicObjectFormatter).
  /// </summary>
  public sealed class DynamicObjectResolver : IDynamicObjectResolver
  {
    public static readonly IDynamicObjectResolver Default = new DynamicObjectResolver();

    private DynamicObjectResolver()
    {
    }

    public IJsonFormatter<T> GetFormatter<T>()
    {
      return FormatterCache<T>.formatter;
    }

    private static class FormatterCache<T>
    {
      public static readonly IJsonFormatter<T> formatter = new DynamicObjectFormatter<T>();
    }
  }
}
