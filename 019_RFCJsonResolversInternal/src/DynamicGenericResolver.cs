/*
 * On the first request for each type, builds a formatter by closing a generic formatter class over
 * item types found by reflection. It handles rank-one arrays, two-item Tuples, and concrete
 * classes with a public parameterless constructor that implement IDictionary or ICollection,
 * checked in that order; any other type gets null.
 */
namespace RFCJson.Resolvers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using RFCJson.Formatters;

  /// <summary>
  /// The formatters of generic containers, made for their item types: one-dimensional arrays,
  /// dictionaries and other collections that have a parameterless constructor (List, HashSet,
  /// Dictionary, ...), and pairs (Tuple of two).
  /// </summary>
  public sealed class DynamicGenericResolver : IJsonFormatterResolver
  {
    public static readonly IJsonFormatterResolver Instance = new DynamicGenericResolver();

    private DynamicGenericResolver()
    {
    }

    public IJsonFormatter<T> GetFormatter<T>()
    {
      return FormatterCache<T>.formatter;
    }

    private static class FormatterCache<T>
    {
      public static readonly IJsonFormatter<T> formatter = (IJsonFormatter<T>)_create(typeof(T));
    }

    private static Type _genericInterface(Type type, Type definition)
    {
      return type.GetInterfaces().Concat(new[] { type })
        .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition);
    }

    private static object _create(Type type)
    {
      if (type.IsArray)
      {
        // A jagged int[][] is rank one and gets ArrayFormatter<int[]>, while an int[,] is rank two
        // and gets null.
        return type.GetArrayRank() == 1
          ? Activator.CreateInstance(typeof(ArrayFormatter<>).MakeGenericType(type.GetElementType()))
          : null;
      }

      if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Tuple<,>))
        return Activator.CreateInstance(typeof(TupleFormatter<,>).MakeGenericType(type.GetGenericArguments()));

      // IList<int> and structs stop here with null; the class, new() constraints of
      // DictionaryFormatter and CollectionFormatter need what this check ensures.
      if (type.IsInterface || type.IsAbstract || type.IsValueType || type.GetConstructor(Type.EmptyTypes) == null)
        return null;

      // Dictionary is tried first because Dictionary<string,int> also implements
      // ICollection<KeyValuePair<string,int>>; this way it gets
      // DictionaryFormatter<Dictionary<string,int>,string,int>.
      var dictionary = _genericInterface(type, typeof(IDictionary<,>));
      if (dictionary != null)
      {
        var keyValue = dictionary.GetGenericArguments();
        return Activator.CreateInstance(typeof(DictionaryFormatter<,,>).MakeGenericType(type, keyValue[0], keyValue[1]));
      }

      var collection = _genericInterface(type, typeof(ICollection<>));
      if (collection != null)
        return Activator.CreateInstance(typeof(CollectionFormatter<,>).MakeGenericType(type, collection.GetGenericArguments()[0]));

      return null;
    }
  }
}
