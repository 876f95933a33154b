/*
 * Path component wrapping any selector object, which may be null. When it is null, HasValue is
 * false and ToString returns an empty string instead of throwing.
 */
namespace LORRAVIA
{
    public class SearchPathSelectorParameterComponent : SearchPathComponent
    {
        #region Fields and Properties

        public object SelectorParameter { get; }

        public override object Value => SelectorParameter;

        #endregion

        public SearchPathSelectorParameterComponent(object selectorParameter)
        {
            SelectorParameter = selectorParameter;
        }

        public override string ToString()
        {
            if (SelectorParameter == null) return "";
            return SelectorParameter.ToString();
        }
    }
}
