/*
 * Supplies enum formatters built with the flag true, for plain enums and nullable enums, and
 * yields null for every other type. Each formatter is built once per T in a static generic cache.
 */
namespace RFCJson.Resolvers.Internal
{
  using System;
  using System.Reflection;
  using RFCJson.Internal;



  // Serialize Enum as default value


  internal sealed class EnumDefaultResolver : IJsonFormatterResolver
  {
    private EnumDefaultResolver()
    {
    }

    public IJsonFormatter<T> GetFormatter<T>()
    {
      return FormatterCache<T>.formatter;
    }

    public static readonly IJsonFormatterResolver Instance = new EnumDefaultResolver();

    private static class FormatterCache<T>
    {
      public static readonly IJsonFormatter<T> formatter;

      static FormatterCache()
      {
        var ti = typeof(T).GetTypeInfo();
        var isNullable = ti.IsNullable();

        // A nullable enum reuses this resolver's own formatter for the underlying enum and wraps
        // it in StaticNullableFormatter; a nullable non-enum leaves the formatter null.
        if (isNullable)
        {
          ti = ti.GenericTypeArguments[0].GetTypeInfo();
          if (!ti.IsEnum) return;

          var f = EnumDefaultResolver.Instance.GetFormatterDynamic(ti.AsType());
          if (f == null) return;
          formatter = (IJsonFormatter<T>)Activator.CreateInstance(typeof(RFCJson.Formatters.StaticNullableFormatter<>).MakeGenericType(ti.AsType()), f);
        }
        else
        {
          if (typeof(T).IsEnum)
          {
            formatter = (IJsonFormatter<T>)(object)new Formatters.EnumFormatter<T>(true);
          }
        }
      }
    }
  }
}
