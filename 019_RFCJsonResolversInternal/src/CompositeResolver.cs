/*
 * Combines several resolvers: the first one, in constructor order, that returns a non-null
 * formatter for a type wins, and the answer is stored per type for this instance.
 */
namespace RFCJson.Resolvers
{
  using System;
  using System.Collections.Concurrent;
  using System.Linq;

  /// <summary>
  /// Asks its resolvers in order and takes the first formatter one has.
  /// </summary>
  public sealed class CompositeResolver : ICompositeResolver
  {
    private readonly IJsonFormatterResolver[] _resolvers;

    private readonly ConcurrentDictionary<Type, object> _formatters = new ConcurrentDictionary<Type, object>();

    public CompositeResolver(params IJsonFormatterResolver[] resolvers)
    {
      _resolvers = resolvers;
    }

    public IJsonFormatter<T> GetFormatter<T>()
    {
      // A null result, when no resolver has the type, is cached too, so later calls return null
      // without asking again.
      return (IJsonFormatter<T>)_formatters.GetOrAdd(
        typeof(T),
        _ => _resolvers.Select(resolver => resolver.GetFormatter<T>()).FirstOrDefault(formatter => formatter != null)
      );
    }

    public bool HasResolver<TResolver>() where TResolver : IJsonFormatterResolver
    {
      // Nested composites are searched too, so a TResolver wrapped at any depth counts.
      return _resolvers.Any(resolver => resolver is TResolver || (resolver is ICompositeResolver composite && composite.HasResolver<TResolver>()));
    }
  }
}
