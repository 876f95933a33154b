/*
 * Base resolver list for composite resolvers, in this array order: built-ins, enums, generics,
 * ignore handling, then attribute-chosen formatters.
 */
namespace RFCJson.Resolvers.Internal
{
  internal static class StandardResolverHelper
  {
    internal static readonly IJsonFormatterResolver[] CompositeResolverBase = new IJsonFormatterResolver[]{
      BuiltinResolver.Instance,
      EnumResolver.Default,
      DynamicGenericResolver.Instance,
      IgnoreResolver.Instance,
      AttributeFormatterResolver.Instance,
    };
  }
}
