namespace RFCJson.Resolvers
{
  /// <summary>
  /// A resolver made of other resolvers.
  /// </summary>
  public interface ICompositeResolver : IJsonFormatterResolver
  {
    /// <summary>
    /// True when one of its resolvers, or of the composites among them, is a TResolver.
    /// </summary>
    bool HasResolver<TResolver>() where TResolver : IJsonFormatterResolver;
  }
}
