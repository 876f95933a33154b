namespace RFCJson.Formatters.Internal
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.Serialization;

  /// <summary>
  /// An object as a JSON object of its members marked [Serializable] (RFCJson's), fields and
  /// properties of any visibility, its base types' first, each under its own name. Reading makes
  /// the object with its parameterless constructor (or, lacking one, without running any), sets
  /// the members found and passes over names it does not know.
  /// </summary>
  public sealed class DynamicObjectFormatter<T> : IJsonFormatter<T>
  {
    private abstract class Member
    {
      public string Name;

      public abstract void Serialize(ref JsonWriter writer, object instance, IJsonFormatterResolver formatterResolver);

      public abstract void Deserialize(ref JsonReader reader, object instance, IJsonFormatterResolver formatterResolver);
    }

    private sealed class Member<TMember> : Member
    {
      private readonly FieldInfo _field;
      private readonly PropertyInfo _property;

      public Member(MemberInfo member)
      {
        Name = member.Name;
        _field = member as FieldInfo;
        _property = member as PropertyInfo;
      }

      public override void Serialize(ref JsonWriter writer, object instance, IJsonFormatterResolver formatterResolver)
      {
        var value = (TMember)(_field != null ? _field.GetValue(instance) : _property.GetValue(instance));
        formatterResolver.GetFormatterWithVerify<TMember>().Serialize(ref writer, value, formatterResolver);
      }

      public override void Deserialize(ref JsonReader reader, object instance, IJsonFormatterResolver formatterResolver)
      {
        var value = formatterResolver.GetFormatterWithVerify<TMember>().Deserialize(ref reader, formatterResolver);
        if (_field != null)
          _field.SetValue(instance, value);
        else if (_property.GetSetMethod(true) != null)
          _property.SetValue(instance, value);
      }
    }

    private static readonly Member[] _members = _findMembers();

    private static Member[] _findMembers()
    {
      const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

      // Walked from T down to object so that an overriding property stands for the one it
      // overrides; then turned round so that base members come first.
      var names = new HashSet<string>();
      var levels = new List<List<Member>>();
      for (var type = typeof(T); type != null && type != typeof(object); type = type.BaseType)
      {
        var level = new List<Member>();
        var members = type.GetFields(flags).Cast<MemberInfo>()
          .Concat(type.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0));
        foreach (var member in members)
        {
          if (member.GetCustomAttribute<RFCJson.SerializableAttribute>(true) == null || !names.Add(member.Name))
            continue;

          var memberType = member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;
          level.Add((Member)Activator.CreateInstance(typeof(Member<>).MakeGenericType(typeof(T), memberType), member));
        }
        levels.Add(level);
      }

      levels.Reverse();
      return levels.SelectMany(level => level).ToArray();
    }

    private static readonly ConstructorInfo _constructor =
      typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

    public void Serialize(ref JsonWriter writer, T value, IJsonFormatterResolver formatterResolver)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }

      object instance = value;
      writer.WriteBeginObject();
      for (int i = 0; i < _members.Length; i++)
      {
        if (i != 0)
          writer.WriteValueSeparator();
        writer.WritePropertyName(_members[i].Name);
        _members[i].Serialize(ref writer, instance, formatterResolver);
      }
      writer.WriteEndObject();
    }

    public T Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver)
    {
      if (reader.ReadIsNull())
        return default;

      // A struct is set through one boxed copy, which is unboxed at the end.
      object instance =
        typeof(T).IsValueType ? default(T)
        : _constructor != null ? _constructor.Invoke(null)
        : FormatterServices.GetUninitializedObject(typeof(T));

      int count = 0;
      reader.ReadIsBeginObjectWithVerify();
      while (!reader.ReadIsEndObjectWithSkipValueSeparator(ref count))
      {
        var name = reader.ReadPropertyName();
        var member = Array.Find(_members, m => m.Name == name);
        if (member != null)
          member.Deserialize(ref reader, instance, formatterResolver);
        else
          reader.ReadNextBlock();
      }

      return (T)instance;
    }
  }
}
