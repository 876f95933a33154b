namespace RFCJson.Resolvers
{
  /// <summary>
  /// A resolver that writes any object by its members; the formatters of runtime-typed values
  /// write the object itself through it.
  /// </summary>
  public interface IDynamicObjectResolver : IJsonFormatterResolver
  {
  }
}
