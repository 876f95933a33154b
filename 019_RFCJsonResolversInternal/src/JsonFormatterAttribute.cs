namespace RFCJson
{
  using System;

  /// <summary>
  /// Names the formatter of the type it is put on; the attribute formatter resolver creates it with
  /// the given arguments.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
  public sealed class JsonFormatterAttribute : Attribute
  {
    public Type FormatterType { get; }

    public object[] Arguments { get; }

    public JsonFormatterAttribute(Type formatterType, params object[] arguments)
    {
      FormatterType = formatterType;
      Arguments = arguments;
    }
  }
}
