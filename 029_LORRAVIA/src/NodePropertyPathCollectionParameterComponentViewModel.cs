/*
 * Path component that follows a collection property and offers the choice "all" or "any" over its
 * elements. To find the next step, it goes back to the property component just before it in the
 * token's path. It reads each selected property's collection attribute to learn the element type.
 * That type's searchable properties become a new property component, or the path ends with null
 * when there are none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GeneralLib;

namespace LORRAVIA
{
    public class NodePropertyPathCollectionParameterComponentViewModel : NodePropertyPathComponentViewModel
    {
        public NodePropertyPathCollectionParameterComponentViewModel(NodeSearchEngineService searchService) :
                                                                    base(searchService,
                                                                         new Dictionary<Object, string>
                                                                         {
                                                                             { BooleanCombininatorType.All, "all" }, { BooleanCombininatorType.Any, "any" }
                                                                         }
                                                                        )
        {
        }

        public override NodePropertyPathComponentViewModel TryGenerateNextComponent(SearchPath path, NodePropertySearchTokenViewModelBase searchToken)
        {
            // The second-to-last entry of the token's path components is taken as the property
            // component before this one, so this component must be last in that list. For each
            // selected property, a TValue that is a non-simple Type yields its searchable
            // properties, using that property's AllowDerivedTypes. A simple type, or a TValue that
            // is not a Type, yields nothing. The lists are flattened and duplicates removed.
            List<System.Reflection.PropertyInfo> nextSearchableProperties = (searchToken.PropertyPathComponents[searchToken.PropertyPathComponents.Count - 2] as NodePropertyPathPropertyInfoComponentViewModel).SelectedPossibleProperties
                                                      .Select(p => p.GetCustomAttribute<SearchableCollectionPropertyAttribute>().TValue is Type t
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
