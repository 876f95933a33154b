namespace RFCJson
{
  using System;

  /// <summary>
  /// Marks a base type whose values are written with the name of their actual type, so that a
  /// member declared as this type reads back as the subtype that was written. It covers only the
  /// type it is put on, not the subtypes' own members of their own type.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
  public sealed class RuntimeTypeAttribute : Attribute
  {
  }
}
