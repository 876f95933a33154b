/*
 * Path component whose options are searchable object properties. Properties with the same display
 * label are merged into one option, so the chosen value is the list of all properties behind that
 * label. That choice decides the next step: a selector property leads to a value-choice component,
 * and a collection property leads to an all/any component. Any other non-simple property type
 * leads to another component of this kind, listing that type's searchable properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeneralLib;

namespace LORRAVIA
{
    public class NodePropertyPathPropertyInfoComponentViewModel : NodePropertyPathComponentViewModel
    {
        public List<System.Reflection.PropertyInfo> SelectedPossibleProperties
        {
            get
            {
                // Falls back to an empty list when nothing is chosen or the value is not a
                // property list, so callers can enumerate it without null checks.
                var propsAsList = SelectedComponentValue as List<System.Reflection.PropertyInfo>;
                if (propsAsList != null)
                {
                    return propsAsList;
                }
                return new List<System.Reflection.PropertyInfo>();
            }
        }

        /// <summary>
        /// Grouping by label means two properties on different types that share the label "name"
        /// become one option, "name", keyed by a two-element list.
        /// </summary>
        public NodePropertyPathPropertyInfoComponentViewModel(NodeSearchEngineService searchService, IEnumerable<System.Reflection.PropertyInfo> possibleProperties) :
                                                              base(searchService, possibleProperties.GroupBy(p => searchService.GetHumanReadableStringOf(p))
                                                                                                     .ToDictionary(g => (Object)g.ToList(),
                                                                                                                   g => g.Key))
        {
        }

        public override NodePropertyPathComponentViewModel TryGenerateNextComponent(SearchPath path,
                                                                                    NodePropertySearchTokenViewModelBase searchToken)
        {
            // The selected properties must share one kind: SingleOrDefault throws if their
            // distinct kinds differ, and gives the enum default when nothing is selected.
            SearchablePropertyKind kind = SelectedPossibleProperties.Select(p => _searchService.GetSearchablePropertyAttribute(p).Kind)
                                                                    .Distinct().SingleOrDefault();
            if (kind == SearchablePropertyKind.Selector)
            {
                // Values come from the token for the whole path and are deduplicated before
                // becoming dictionary keys; with none, the path ends.
                List<Object> possibleValues = SelectedPossibleProperties.SelectMany(p => searchToken.GetPossiblePropertyValues(path))
                                                                             .Distinct().ToList();
                if (!possibleValues.Any())
                {
                    return null;
                }
                return new NodePropertyPathSelectorParameterComponentViewModel(_searchService, possibleValues);
            }
            if (kind == SearchablePropertyKind.Collection)
            {
                return new NodePropertyPathCollectionParameterComponentViewModel(_searchService);
            }

            // A simple property type contributes nothing. Every other property contributes the
            // searchable properties of its type, using that property's AllowDerivedTypes, and the
            // results are flattened and deduplicated; an empty result returns null.
            List<System.Reflection.PropertyInfo> nextSearchableProperties = SelectedPossibleProperties.SelectMany(p => p.PropertyType.IsSimpleType() 
                                                                                                               ? new List<System.Reflection.PropertyInfo>() 
                                                                                                               : _searchService.FindNextSearchableProperties(path,
                                                                                                                                                             p.PropertyType,
                                                                                                                                                             _searchService.GetSearchablePropertyAttribute(p).AllowDerivedTypes
                                                                                                                                                             )
                                                                                                        )
                                                                          .ToList().Distinct().ToList();
            if (!nextSearchableProperties.Any())
            {
                return null;
            }
            return new NodePropertyPathPropertyInfoComponentViewModel(_searchService, nextSearchableProperties);
        }
    }
}
