namespace RFCJson
{
  using System;
  using System.Reflection;

  public static class JsonFormatterResolverExtensions
  {
    private static readonly MethodInfo _getFormatter = typeof(IJsonFormatterResolver).GetMethod(nameof(IJsonFormatterResolver.GetFormatter));

    /// <summary>
    /// The resolver's formatter of T; a resolver with none for T throws.
    /// </summary>
    public static IJsonFormatter<T> GetFormatterWithVerify<T>(this IJsonFormatterResolver resolver)
    {
      var formatter = resolver.GetFormatter<T>();
      if (formatter == null)
        throw new InvalidOperationException(typeof(T).FullName + " has no formatter in " + resolver.GetType().Name);

      return formatter;
    }

    /// <summary>
    /// GetFormatter for a type known only at run time: the IJsonFormatter of that type, or null.
    /// </summary>
    public static object GetFormatterDynamic(this IJsonFormatterResolver resolver, Type type)
    {
      return _getFormatter.MakeGenericMethod(type).Invoke(resolver, null);
    }
  }
}
