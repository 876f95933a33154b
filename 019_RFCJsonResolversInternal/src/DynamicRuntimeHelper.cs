/*
 * Serializes values declared as a base type so that their concrete runtime type survives a round
 * trip. A value whose runtime type differs from the declared base is wrapped as {"<":
 * assembly-qualified type name, ">": inner object}. Values of exactly the base type, and input
 * without that wrapper, go through the base type's ordinary formatter. On reading, the wrapper is
 * peeked without consuming input, its label is resolved and checked against the base, and a
 * per-type formatter then re-reads the whole wrapper from the same position. Reflected
 * Serialize/Deserialize methods and per-type formatters are cached in concurrent dictionaries.
 */
namespace RFCJson.Resolvers.Internal
{
  using System;
  using System.Collections.Concurrent;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using RFCJson.Formatters.Internal;

  internal static class DynamicRuntimeHelper
  {
    /// <summary>
    /// Returns null when T itself carries no RuntimeTypeAttribute. The lookup passes false, so an
    /// attribute declared only on a base class of T does not count.
    /// </summary>
    public static IJsonFormatter<T> BuildRuntimeFormatter<T>(IDynamicRuntimeObjectResolver selfResolver, IDynamicObjectResolver innerResolver)
    {
      var type = typeof(T);

      var runtimeAttribute = type.GetCustomAttribute<RuntimeTypeAttribute>(false);

      if (runtimeAttribute == null)
        return null;
      else
        return new DynamicRuntimeObjectFormatter<T>(selfResolver, innerResolver);
    }

    /// <summary>
    /// Identifies a type by its assembly-qualified name, which is also the label written into JSON.
    /// Equality and hashing use only the name string, so an identity built from a label equals one
    /// built from a Type only if the label is exactly the AssemblyQualifiedName text.
    /// </summary>
    public struct TypeUID : IEquatable<TypeUID>
    {
      private readonly string _typeName;
      /// <summary>
      /// Stays null for label-built identities until ToType resolves it.
      /// </summary>
      private Type _type;

      private TypeUID(string label)
      {
        _typeName = label;
        _type = null;
      }

      private TypeUID(Type type)
      {
        _typeName = type.AssemblyQualifiedName;
        _type = type;
      }

      public string ToFileLabel()
      {
        return _typeName;
      }

      public static TypeUID FromType(Type type)
      {
        return new TypeUID(type);
      }

      public static TypeUID FromFileLabel(string label)
      {
        return new TypeUID(label);
      }

      /// <summary>
      /// Resolves the label with Type.GetType on first use and keeps the result. An unresolvable
      /// label gives null, and because null is not kept the lookup is repeated on the next call.
      /// Since this is a struct, the stored Type stays with the copy the call was made on.
      /// </summary>
      public Type ToType()
      {
        if (_type == null)
          _type = Type.GetType(_typeName);

        return _type;
      }

      public override int GetHashCode()
      {
        return _typeName.GetHashCode();
      }

      public bool Equals(TypeUID other)
      {
        return _typeName.Equals(other._typeName);
      }

      public override bool Equals(object obj)
      {
        if (obj is TypeUID other)
        {
          return Equals(other);
        }

        return false;
      }

      public static bool operator ==(TypeUID left, TypeUID right)
      {
        return left.Equals(right);
      }

      public static bool operator !=(TypeUID left, TypeUID right)
      {
        return !left.Equals(right);
      }

      /// <summary>
      /// The caller must already have written the opening brace and must follow this with the label
      /// string.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static void WritePrefix(
        ref JsonWriter writer
      )
      {
        writer.WritePropertyName("<");
      }

      /// <summary>
      /// Consumes '{', then matches the exact three bytes "&lt;" at the raw buffer position, so an
      /// escaped spelling of the same name is not recognised. On a false return after the brace was
      /// read, the offset is left past the brace; ReadIsPrefix and PeekIsPrefixAndFileLabel rewind
      /// it.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private static bool _tryReadPrefix(ref JsonReader reader)
      {
        if (!reader.ReadIsBeginObject())
          return false;

        reader.SkipWhiteSpace();

        var buffer = reader.GetBufferUnsafe();

        var offset = reader.GetCurrentOffsetUnsafe();

        // Fewer than three bytes left counts as no prefix, so the indexed checks never read past
        // the buffer end.
        if (
          buffer.Length - offset < 3
          || buffer[offset] != (byte)'"'
          || buffer[offset + 1] != (byte)'<'
          || buffer[offset + 2] != (byte)'"'
       )
          return false;

        reader.AdvanceOffset(3);

        reader.ReadIsNameSeparatorWithVerify();

        return true;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private static bool _tryReadPrefixAndFileLabel(ref JsonReader reader, out string fileLabel)
      {
        var prefixFound = _tryReadPrefix(ref reader);

        // The label is read only when the prefix matched; otherwise it is null.
        fileLabel = prefixFound ? reader.ReadString() : null;

        return prefixFound;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static bool PeekIsPrefixAndFileLabel(
        ref JsonReader reader,
        out string fileLabel
      )
      {
        // The offset is restored whether or not the prefix was found, so the caller can hand the
        // untouched wrapper to another formatter that reads it from its opening brace.
        var offset = reader.GetCurrentOffsetUnsafe();

        var result = _tryReadPrefixAndFileLabel(ref reader, out fileLabel);

        reader.SetCurrentOffsetUnsafe(offset);

        return result;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static bool ReadIsPrefix(
        ref JsonReader reader
      )
      {
        // On success the reader stays after the "<": separator; on failure it rewinds to the
        // start, so a miss consumes nothing.
        var offset = reader.GetCurrentOffsetUnsafe();
        var result = _tryReadPrefix(ref reader);

        if (!result)
          reader.SetCurrentOffsetUnsafe(offset);

        return result;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static void ReadPrefix(
        ref JsonReader reader
      )
      {
        if (
          !ReadIsPrefix(ref reader)
        )
          throw reader.CreateParsingExceptionMessage("Type annotation missing");
      }
    }

    /// <summary>
    /// Holds the reflected Serialize and Deserialize methods of one concrete type's formatter,
    /// reused through _methodCache.
    /// </summary>
    private struct FormatterMethodInfo
    {
      public readonly MethodInfo Serialize;
      public readonly MethodInfo Deserialize;

      // The formatter has to be passed as an argument to its own methods,
      // so the methods are looked up here and invoked through reflection.
      public FormatterMethodInfo(Type type)
      {
        Serialize = DynamicObjectTypeBuilder.EmitInfo.Serialize(type);
        Deserialize = DynamicObjectTypeBuilder.EmitInfo.Deserialize(type);
      }
    }

    // This class is used to cache the actual type's formatter
    // together with the reflected Serialize/Deserialize methods
    private sealed class RuntimeFormatter<TBase> : IJsonFormatter<TBase>
    {
      /// <summary>
      /// Formatters implementing IIgnoreFormatter get a wrapper whose strategy decides whether the
      /// type envelope is used; every other formatter is wrapped so the envelope is always written
      /// and read.
      /// </summary>
      public static IJsonFormatter<TBase> Create(
        TypeUID typeID,
        IJsonFormatter target,
        FormatterMethodInfo methodInfo
      )
      {
        if (target is IIgnoreFormatter ignore)
          return new RuntimeIgnoreFormatter(typeID, ignore, methodInfo);
        else
          return new RuntimeFormatter<TBase>(typeID, target, methodInfo);
      }

      private readonly TypeUID _targetTypeID;

      private readonly IJsonFormatter _target;
      private readonly FormatterMethodInfo _methods;

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private static void _innerSerialize(IJsonFormatter target, MethodInfo serialize, ref JsonWriter writer, TBase value, IJsonFormatterResolver userResolver)
      {
        // The writer is boxed into the argument array, so the invoked method's by-ref parameter
        // updates that boxed copy rather than the caller's variable.
        var parameters = new object[3] { writer, value, userResolver };

        serialize.Invoke(target, parameters);

        // Setting the outer parameters, as a mutation happens when invoking the method
        writer = (JsonWriter)parameters[0];
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private static TBase _innerDeserialize(IJsonFormatter target, MethodInfo deserialize, ref JsonReader reader, IJsonFormatterResolver userResolver)
      {
        var parameters = new object[2] { reader, userResolver };
        var result = (TBase)deserialize.Invoke(target, parameters);

        // Setting the outer parameters, as a mutation happens when invoking the method
        reader = (JsonReader)parameters[0];

        return result;
      }

      /// <summary>
      /// Writes the property name "&gt;" that introduces the wrapped object's own JSON, after the
      /// label and a comma.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private static void WriteInnerObjectPrefix(ref JsonWriter writer)
      {
        writer.WritePropertyName(">");
      }

      /// <summary>
      /// Matches the raw bytes "&gt;" the same way as the type prefix check, but throws instead of
      /// returning false, because by this point the envelope has already been entered.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private static void ReadInnerObjectPrefix(ref JsonReader reader)
      {
        reader.SkipWhiteSpace();

        var buffer = reader.GetBufferUnsafe();

        var offset = reader.GetCurrentOffsetUnsafe();

        if (
          buffer.Length - offset < 3
          || buffer[offset] != (byte)'"'
          || buffer[offset + 1] != (byte)'>'
          || buffer[offset + 2] != (byte)'"'
        )
          throw reader.CreateParsingExceptionMessage("Inner object annotation missing");

        reader.AdvanceOffset(3);

        reader.ReadIsNameSeparatorWithVerify();
      }
      
      /// <summary>
      /// For a non-null value the output is {"&lt;":"&lt;assembly-qualified
      /// name&gt;","&gt;":&lt;target's own JSON&gt;}; a null value is written as bare null with no
      /// envelope.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private static void _typedSerialize(
        TypeUID targetTypeID,
        IJsonFormatter target,
        MethodInfo serialize,
        ref JsonWriter writer,
        TBase value,
        IJsonFormatterResolver userResolver
      )
      {
        if (value == null)
        {
          writer.WriteNull();
          return;
        }

        writer.WriteBeginObject();

        TypeUID.WritePrefix(ref writer);

        writer.WriteString(targetTypeID.ToFileLabel());

        writer.WriteValueSeparator();

        WriteInnerObjectPrefix(ref writer);

        _innerSerialize(target, serialize, ref writer, value, userResolver);

        writer.WriteEndObject();
      }

      /// <summary>
      /// Reads the envelope produced by _typedSerialize; a leading null returns default(TBase).
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      private static TBase _typedDeserialize(
        TypeUID targetTypeID,
        IJsonFormatter target,
        MethodInfo deserialize,
        ref JsonReader reader,
        IJsonFormatterResolver userResolver
      )
      {
        if (reader.ReadIsNull())
          return default;

        TypeUID.ReadPrefix(ref reader);

        // The label is read and discarded: the formatter was already chosen from this same label
        // by the caller's peek.
        reader.ReadString();

        reader.ReadIsValueSeparatorWithVerify();

        ReadInnerObjectPrefix(ref reader);

        var result = _innerDeserialize(target, deserialize, ref reader, userResolver);

        // The closing brace must follow the inner object, so an envelope with any extra property
        // fails here.
        reader.ReadIsEndObjectWithVerify();

        return result;
      }

      private RuntimeFormatter(TypeUID targetType, IJsonFormatter target, FormatterMethodInfo methodInfo)
      {
        _target = target;
        _targetTypeID = targetType;
        _methods = methodInfo;
      }

      public void Serialize(ref JsonWriter writer, TBase value, IJsonFormatterResolver userResolver)
      {
        _typedSerialize(
          _targetTypeID,
          _target,
          _methods.Serialize,
          ref writer,
          value,
          userResolver
        );
      }

      public TBase Deserialize(ref JsonReader reader, IJsonFormatterResolver userResolver)
      {
        return _typedDeserialize(
          _targetTypeID,
          _target,
          _methods.Deserialize,
          ref reader,
          userResolver
        );
      }

      /// <summary>
      /// Wraps an IIgnoreFormatter and fixes in the constructor, through the two delegates, whether
      /// the envelope is written and read.
      /// </summary>
      private sealed class RuntimeIgnoreFormatter : IJsonFormatter<TBase>
      {
        private readonly TypeUID _targetTypeID;

        private readonly IIgnoreFormatter _target;

        private readonly FormatterMethodInfo _methods;

        private readonly JsonSerializeAction<TBase> _serialize;
        private readonly JsonDeserializeFunc<TBase> _deserialize;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void _typed(ref JsonWriter writer, TBase value, IJsonFormatterResolver userResolver)
        => _typedSerialize(_targetTypeID, _target, _methods.Serialize, ref writer, value, userResolver);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TBase _typed(ref JsonReader reader, IJsonFormatterResolver userResolver)
        => _typedDeserialize(_targetTypeID, _target, _methods.Deserialize, ref reader, userResolver);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void _untyped(ref JsonWriter writer, TBase value, IJsonFormatterResolver userResolver)
        => _innerSerialize(_target, _methods.Serialize, ref writer, value, userResolver);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TBase _untyped(ref JsonReader reader, IJsonFormatterResolver userResolver)
        => _innerDeserialize(_target, _methods.Deserialize, ref reader, userResolver);

        public RuntimeIgnoreFormatter(
          TypeUID targetTypeID,
          IIgnoreFormatter target,
          FormatterMethodInfo methodInfo
        )
        {
          _target = target;
          _targetTypeID = targetTypeID;
          _methods = methodInfo;

          // Skip: value types keep the envelope, while reference types go straight to the target's
          // methods with no label or envelope. Throw: the target is always called directly.
          // Serialize and Deserialize get the same choice, so data written by one path is read
          // back by the matching path.
          switch (target.Strategy)
          {
            case IgnoreStrategyType.Skip:

              var isValueType = targetTypeID.ToType().IsValueType;

              _serialize =
                isValueType
                ? _typed
                : _untyped;

              _deserialize =
                isValueType
                ? _typed
                : _untyped;

              break;
            case IgnoreStrategyType.Throw:
              _serialize = _untyped;
              _deserialize = _untyped;
              break;
          }
        }

        public void Serialize(ref JsonWriter writer, TBase value, IJsonFormatterResolver userResolver)
        {
          _serialize(ref writer, value, userResolver);
        }

        public TBase Deserialize(ref JsonReader reader, IJsonFormatterResolver userResolver)
        {
          return _deserialize(ref reader, userResolver);
        }
      }
    }

    /// <summary>
    /// Keyed by concrete runtime type and shared across every DynamicRuntimeObjectFormatter
    /// instance and base type, so a type's reflected methods are reused whichever base it is
    /// serialized under.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, FormatterMethodInfo> _methodCache = new ConcurrentDictionary<Type, FormatterMethodInfo>();

    /// <summary>
    /// For values whose runtime type is exactly TBase it uses _baseFormatter without a wrapper; any
    /// other runtime type goes through a RuntimeFormatter keyed by its TypeUID.
    /// </summary>
    public sealed class DynamicRuntimeObjectFormatter<TBase> : IJsonFormatter<TBase>
    {
      private static readonly Type _baseType = typeof(TBase);
      
      private readonly IJsonFormatter<TBase> _baseFormatter;
      private readonly IDynamicObjectResolver _innerResolver;
      private readonly IDynamicRuntimeObjectResolver _selfResolver;
      /// <summary>
      /// Fallback used when the resolver-wide cache already holds, for the same type ID, a
      /// formatter built for a different base type.
      /// </summary>
      private readonly ConcurrentDictionary<TypeUID, IJsonFormatter<TBase>> _ownFormatterCache = new ConcurrentDictionary<TypeUID, IJsonFormatter<TBase>>();

      /// <summary>
      /// Static, so it can be the factory for both caches without capturing the instance; which
      /// resolver supplies the target is decided per type by FormatterFactoryArgs.
      /// </summary>
      private static IJsonFormatter<TBase> _createRuntimeFormatter(TypeUID tid, FormatterFactoryArgs args)
      {
        var target = (IJsonFormatter)args.GetSourceResolver(tid).GetFormatterDynamic(tid.ToType());
        return RuntimeFormatter<TBase>.Create(tid, target, args.Methods);
      }

      /// <summary>
      /// Returns null when no "&lt;" envelope is at the current position, telling Deserialize to
      /// use the base formatter; the peek leaves the offset unchanged either way.
      /// </summary>
      private IJsonFormatter<TBase> GetRuntimeFormatter(ref JsonReader reader, IJsonFormatterResolver userResolver)
      {
        if (
          TypeUID.PeekIsPrefixAndFileLabel(ref reader, out var fileLabel)
        )
        {
          var typeUID = TypeUID.FromFileLabel(fileLabel);

          var runtimeType = typeUID.ToType();

          // Rejects labels that fail to load and types outside TBase's hierarchy, for example a
          // label naming System.String when TBase is an unrelated class, before any formatter is
          // built for them.
          if (runtimeType == null || !_baseType.IsAssignableFrom(runtimeType))
            throw reader.CreateParsingExceptionMessage("Type annotation does not match the expected type");

          return GetRuntimeFormatter(typeUID, userResolver);
        }

        return null;
      }

      /// <summary>
      /// Bundles everything the static factory needs, so the GetOrAdd factories capture nothing.
      /// </summary>
      private struct FormatterFactoryArgs
      {
        public readonly FormatterMethodInfo Methods;

        private readonly IJsonFormatterResolver _userResolver;

        private readonly IJsonFormatterResolver _innerResolver;

        /// <summary>
        /// The user's resolver counts as ignoring only if it is an IgnoreResolver or a composite
        /// that contains one; in those cases the decision is made by the shared
        /// IgnoreResolver.Instance, not the user's own object. Any other resolver yields false.
        /// </summary>
        private bool _userWillIgnore(Type type)
        {
          switch (_userResolver)
          {
            default:
              return false;
            case IgnoreResolver ignore:
              break;
            case ICompositeResolver composite:
              if (!composite.HasResolver<IgnoreResolver>())
                return false;
              break;
          }

          return _ignoreResolver.WillIgnore(type);
        }

        private static readonly IgnoreResolver _ignoreResolver =
          (IgnoreResolver)IgnoreResolver.Instance;

        /// <summary>
        /// Types the user would ignore take their formatter from the ignore resolver; all others
        /// come from the dynamic object resolver.
        /// </summary>
        public IJsonFormatterResolver GetSourceResolver(TypeUID tid)
        => _userWillIgnore(tid.ToType())
        ? _ignoreResolver
        : _innerResolver;

        public FormatterFactoryArgs(
          FormatterMethodInfo m,
          IDynamicObjectResolver i,
          IJsonFormatterResolver u
        )
        {
          Methods = m;
          _innerResolver = i;
          _userResolver = u;
        }
      }

      /// <summary>
      /// Both caches are keyed by type ID alone, so the user resolver passed when a type's
      /// formatter is first created decides which source resolver built the cached entry. As with
      /// any ConcurrentDictionary.GetOrAdd, the factory may run more than once when threads race,
      /// and only one result is kept.
      /// </summary>
      private IJsonFormatter<TBase> GetRuntimeFormatter(TypeUID typeID, IJsonFormatterResolver userResolver)
      {
        var methods =
          _methodCache.GetOrAdd(
            typeID.ToType(),
            (type) => new FormatterMethodInfo(type)
          );

        var factoryArgs = new FormatterFactoryArgs(methods, _innerResolver, userResolver);
        // If the shared entry was built for another base type, the as-cast yields null and the
        // per-instance cache is used instead.
        return _selfResolver.RuntimeFormatterCache.GetOrAdd
        (
          typeID,
          static (tid, args) => _createRuntimeFormatter(tid, args),
          factoryArgs
        ) as IJsonFormatter<TBase>
        ?? _ownFormatterCache.GetOrAdd(typeID, _createRuntimeFormatter, factoryArgs);
      }

      public DynamicRuntimeObjectFormatter(
        IDynamicRuntimeObjectResolver selfResolver, 
        IDynamicObjectResolver innerResolver
      )
      {
        _selfResolver = selfResolver;
        _innerResolver = innerResolver;
        // The base formatter is resolved once, when the formatter is constructed, from the inner
        // resolver.
        _baseFormatter = innerResolver.GetFormatterWithVerify<TBase>();
      }

      public TBase Deserialize(ref JsonReader reader, IJsonFormatterResolver userResolver)
      {
        // The peek restored the offset, so the chosen runtime formatter reads the envelope from
        // its opening brace.
        return
          GetRuntimeFormatter(ref reader, userResolver) is {} formatter
          ? formatter.Deserialize(ref reader, userResolver)
          : _baseFormatter.Deserialize(ref reader, userResolver);
      }

      public void Serialize(ref JsonWriter writer, TBase value, IJsonFormatterResolver userResolver)
      {
        if (value == null)
        {
          writer.WriteNull();
          return;
        }

        // Exact-type values are written without an envelope, matching the no-envelope fallback in
        // Deserialize. Other runtime types get an envelope unless their formatter is an ignore
        // formatter that drops it.
        if (value.GetType() == _baseType)
        {
          _baseFormatter.Serialize(ref writer, value, userResolver);
          return;
        }

        // The key carries the runtime type's assembly-qualified name, which becomes the label in
        // the output.
        var key = TypeUID.FromType(value.GetType());

        var formatter = GetRuntimeFormatter(key, userResolver);

        formatter.Serialize(ref writer, value, userResolver);
      }
    }
  }
}
