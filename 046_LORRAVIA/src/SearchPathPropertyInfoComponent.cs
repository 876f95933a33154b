using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LORRAVIA
{
    public class SearchPathPropertyInfoComponent : SearchPathComponent
    {
        #region Fields and Properties

        /// <summary>
        /// resolving what property comes after a single realized value can be ambiguous.
        /// We can only resolve the property if the preceding component has the exact type, otherwise we need a superset of the possible types
        /// </summary>
        public List<PropertyInfo> PossibleProperties { get; }
        /// <summary>
        /// Empty when there are no candidate properties. Otherwise it is the first candidate's
        /// name, which is also what ToString shows.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return !HasValue ? "" : PossibleProperties.First().Name;
            }
        }

        public override object Value => PossibleProperties;

        /// <summary>
        /// True only for a non-null, non-empty list.
        /// </summary>
        public override bool HasValue => PossibleProperties != null ? (PossibleProperties.Any() ? true : false) : false;
        #endregion

        public SearchPathPropertyInfoComponent(List<PropertyInfo> possibleProperties)
        {
            PossibleProperties = possibleProperties;
        }

        public override string ToString()
        {
            return PropertyName;
        }
    }
}
