namespace RFCJson
{
  using System;

  /// <summary>
  /// Marks a field or property, of any visibility, that the object formatter writes under its own
  /// name and reads back. Members without it are left out.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
  public sealed class SerializableAttribute : Attribute
  {
  }
}
