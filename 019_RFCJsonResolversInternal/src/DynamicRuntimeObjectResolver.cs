namespace RFCJson.Resolvers
{
  using System;
  using System.Collections.Concurrent;
  using RFCJson.Resolvers.Internal;

  /// <summary>
  /// The formatters of the types marked [RuntimeType]: a value of a subtype is written as
  /// {"&lt;":"type name",">":{members}} and reads back as that subtype (see DynamicRuntimeHelper).
  /// The objects themselves are written through the inner resolver.
  /// </summary>
  public sealed class DynamicRuntimeObjectResolver : IDynamicRuntimeObjectResolver
  {
    public static readonly IJsonFormatterResolver Default = new DynamicRuntimeObjectResolver(DynamicObjectResolver.Default);

    private readonly IDynamicObjectResolver _innerResolver;

    private readonly ConcurrentDictionary<Type, object> _formatters = new ConcurrentDictionary<Type, object>();

    private readonly ConcurrentDictionary<DynamicRuntimeHelper.TypeUID, IJsonFormatter> _runtimeFormatterCache = new ConcurrentDictionary<DynamicRuntimeHelper.TypeUID, IJsonFormatter>();

    ConcurrentDictionary<DynamicRuntimeHelper.TypeUID, IJsonFormatter> IDynamicRuntimeObjectResolver.RuntimeFormatterCache => _runtimeFormatterCache;

    public DynamicRuntimeObjectResolver(IDynamicObjectResolver innerResolver)
    {
      _innerResolver = innerResolver;
    }

    public IJsonFormatter<T> GetFormatter<T>()
    {
      return (IJsonFormatter<T>)_formatters.GetOrAdd(
        typeof(T),
        _ => DynamicRuntimeHelper.BuildRuntimeFormatter<T>(this, _innerResolver)
      );
    }
  }
}
