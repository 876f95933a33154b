/*
 * Path component that lets the user pick one concrete value for a selector property, with each
 * value labelled by the search service's human-readable text. The chosen value decides which type
 * the path continues into. That type's searchable properties become the next property component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeneralLib;

namespace LORRAVIA
{
    public class NodePropertyPathSelectorParameterComponentViewModel : NodePropertyPathComponentViewModel
    {
        /// <summary>
        /// Each value is its own key, so duplicate values would make ToDictionary throw; the
        /// property component deduplicates them before building this one.
        /// </summary>
        public NodePropertyPathSelectorParameterComponentViewModel(NodeSearchEngineService searchService, IEnumerable<Object> possibleValues) :
                                                                    base(searchService, possibleValues.ToDictionary(x => x, x => searchService.GetHumanReadableStringOf(x)))
        {
        }

        public override NodePropertyPathComponentViewModel TryGenerateNextComponent(SearchPath path, NodePropertySearchTokenViewModelBase searchToken)
        {
            // Reads the property component second from the end of the token's path. For each of
            // its properties, the service maps the chosen value to a type, and a non-simple type
            // contributes its searchable properties using that property's AllowDerivedTypes. The
            // results are flattened and duplicates removed.
            List<System.Reflection.PropertyInfo> nextSearchableProperties = (searchToken.PropertyPathComponents[searchToken.PropertyPathComponents.Count - 2] as NodePropertyPathPropertyInfoComponentViewModel).SelectedPossibleProperties
                                                      .Select(p => _searchService.SelectorPropertySelectType(p, SelectedComponentValue) is Type t
                                                                   ? (t.IsSimpleType() ? new List<System.Reflection.PropertyInfo>() 
                                                                                       : _searchService.FindNextSearchableProperties(path,
                                                                                                                                     t,
                                                                                                                                     _searchService.GetSearchablePropertyAttribute(p).AllowDerivedTypes
                                                                                                                                     ) 
                                                                   )
                                                                   : new List<System.Reflection.PropertyInfo>()
                                                           )
                                                      .SelectMany(x => x).Distinct().ToList();
            if (!nextSearchableProperties.Any())
            {
                return null;
            }
            return new NodePropertyPathPropertyInfoComponentViewModel(_searchService, nextSearchableProperties);
        }
    }
}
