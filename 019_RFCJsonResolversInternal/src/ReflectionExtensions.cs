namespace RFCJson.Internal
{
  using System;
  using System.Reflection;

  internal static class ReflectionExtensions
  {
    /// <summary>
    /// True for Nullable&lt;X&gt;.
    /// </summary>
    public static bool IsNullable(this TypeInfo type)
    {
      return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
    }
  }
}
