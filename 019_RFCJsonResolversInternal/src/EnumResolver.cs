namespace RFCJson.Resolvers
{
  using RFCJson.Resolvers.Internal;

  /// <summary>
  /// The enum resolvers: Default writes enums (and nullable enums) by name, UnderlyingValue by
  /// number.
  /// </summary>
  public static class EnumResolver
  {
    public static readonly IJsonFormatterResolver Default = EnumDefaultResolver.Instance;

    public static readonly IJsonFormatterResolver UnderlyingValue = EnumUnderlyingValueResolver.Instance;
  }
}
