namespace RFCJson.Formatters.Internal
{
  using System;
  using System.Reflection;

  internal static class DynamicObjectTypeBuilder
  {
    /// <summary>
    /// The Serialize and Deserialize methods of IJsonFormatter of a type, for calling a formatter
    /// whose type is known only at run time.
    /// </summary>
    internal static class EmitInfo
    {
      public static MethodInfo Serialize(Type type)
      {
        return typeof(IJsonFormatter<>).MakeGenericType(type).GetMethod(nameof(IJsonFormatter<object>.Serialize));
      }

      public static MethodInfo Deserialize(Type type)
      {
        return typeof(IJsonFormatter<>).MakeGenericType(type).GetMethod(nameof(IJsonFormatter<object>.Deserialize));
      }
    }
  }
}
