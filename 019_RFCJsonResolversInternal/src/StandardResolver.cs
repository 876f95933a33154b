namespace RFCJson.Resolvers
{
  using System.Linq;
  using RFCJson.Resolvers.Internal;

  /// <summary>
  /// The resolvers joined in their order: plain values, enums by name, containers, ignored types,
  /// [JsonFormatter] types, [RuntimeType] types, and any other object by its [Serializable]
  /// members.
  /// </summary>
  public static class StandardResolver
  {
    public static readonly IJsonFormatterResolver Default = new CompositeResolver(
      StandardResolverHelper.CompositeResolverBase
        .Concat(new IJsonFormatterResolver[] { DynamicRuntimeObjectResolver.Default, DynamicObjectResolver.Default })
        .ToArray()
    );
  }
}
