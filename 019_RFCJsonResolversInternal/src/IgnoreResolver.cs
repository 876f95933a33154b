namespace RFCJson.Resolvers
{
  using System;
  using System.Collections.Concurrent;
  using System.Linq;
  using RFCJson.Formatters;

  /// <summary>
  /// The formatters of the types set to be left out of the JSON text (each with its strategy, see
  /// IgnoreStrategyType); a type counts as set when it or a base type or interface of it was.
  /// </summary>
  public sealed class IgnoreResolver : IJsonFormatterResolver
  {
    public static readonly IJsonFormatterResolver Instance = new IgnoreResolver();

    private readonly ConcurrentDictionary<Type, IgnoreStrategyType> _ignoredTypes = new ConcurrentDictionary<Type, IgnoreStrategyType>();

    private readonly ConcurrentDictionary<Type, object> _formatters = new ConcurrentDictionary<Type, object>();

    private IgnoreResolver()
    {
    }

    /// <summary>
    /// Leaves values of the type, and of its subtypes, out of the JSON text.
    /// </summary>
    public void Ignore(Type type, IgnoreStrategyType strategy)
    {
      _ignoredTypes[type] = strategy;
      _formatters.Clear();
    }

    private bool _tryGetStrategy(Type type, out IgnoreStrategyType strategy)
    {
      var ignored = _ignoredTypes.Keys.FirstOrDefault(t => t.IsAssignableFrom(type));
      strategy = ignored != null ? _ignoredTypes[ignored] : default;
      return ignored != null;
    }

    public bool WillIgnore(Type type)
    {
      return _tryGetStrategy(type, out _);
    }

    public IJsonFormatter<T> GetFormatter<T>()
    {
      return (IJsonFormatter<T>)_formatters.GetOrAdd(
        typeof(T),
        type => _tryGetStrategy(type, out var strategy) ? new IgnoreFormatter<T>(strategy) : null
      );
    }
  }
}
