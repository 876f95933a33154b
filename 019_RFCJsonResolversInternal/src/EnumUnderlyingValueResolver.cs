/*
 * Supplies enum formatters built with the flag false, wrapping the plain enum formatter for
 * nullable enums, and null for non-enum types.
 */
namespace RFCJson.Resolvers.Internal
{
  using System;
  using System.Reflection;
  using RFCJson.Internal;

  internal sealed class EnumUnderlyingValueResolver : IJsonFormatterResolver
  {
    private EnumUnderlyingValueResolver()
    {
    }

    public IJsonFormatter<T> GetFormatter<T>()
    {
      return FormatterCache<T>.formatter;
    }

    public static readonly IJsonFormatterResolver Instance = new EnumUnderlyingValueResolver();

    private static class FormatterCache<T>
    {
      public static readonly IJsonFormatter<T> formatter;

      /// <summary>
      /// Runs once per T, so the result, null included, holds for that T; a Nullable&lt;E&gt; goes
      /// back through Instance to reach the non-nullable branch for E.
      /// </summary>
      static FormatterCache()
      {
        var ti = typeof(T).GetTypeInfo();
        if (ti.IsNullable())
        {
          ti = ti.GenericTypeArguments[0].GetTypeInfo();
          if (!ti.IsEnum) return;

          object f = EnumUnderlyingValueResolver.Instance.GetFormatterDynamic(ti.AsType());
          if (f == null) return;

          formatter = (IJsonFormatter<T>)Activator.CreateInstance(typeof(Formatters.StaticNullableFormatter<>).MakeGenericType(ti.AsType()), f);
        }
        else
        {
          if (typeof(T).IsEnum)
          {
            formatter = (IJsonFormatter<T>)(object)new Formatters.EnumFormatter<T>(false);
          }
        }
      }
    }
  }
}
