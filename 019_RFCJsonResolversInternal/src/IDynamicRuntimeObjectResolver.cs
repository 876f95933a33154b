namespace RFCJson.Resolvers
{
  using System.Collections.Concurrent;
  using RFCJson.Resolvers.Internal;

  /// <summary>
  /// A resolver of the types marked [RuntimeType]; it keeps the formatters of the actual types met,
  /// by type.
  /// </summary>
  internal interface IDynamicRuntimeObjectResolver : IJsonFormatterResolver
  {
    ConcurrentDictionary<DynamicRuntimeHelper.TypeUID, IJsonFormatter> RuntimeFormatterCache { get; }
  }
}
