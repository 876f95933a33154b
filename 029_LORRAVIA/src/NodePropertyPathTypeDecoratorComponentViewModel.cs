/*
 * Path component offering the search service's type decorators by name; the chosen decorator
 * expands into types whose searchable properties form the next property component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GeneralLib;

namespace LORRAVIA
{
    public class NodePropertyPathTypeDecoratorComponentViewModel : NodePropertyPathComponentViewModel
    {
        public TypeDecorator SelectedTypeDecorator
        {
            get
            {
                // Looks the decorator up again by the chosen label, so with duplicate names the
                // first in the service's list wins; no choice or no match gives
                // TypeDecorator.EMPTY.
                List<TypeDecorator> typeDecorators = _searchService.GetSearchableTypeDecorators().Where(t => t.Name == SelectedComponentValueString).ToList();
                if (!typeDecorators.Any())
                {
                    return TypeDecorator.EMPTY;
                }
                return typeDecorators.First();
            }
        }

        public NodePropertyPathTypeDecoratorComponentViewModel(NodeSearchEngineService searchService, IEnumerable<TypeDecorator> possibleTypeDecorators) :
                                                        base(searchService, possibleTypeDecorators.ToDictionary(x => (Object)x, x => x.Name))
        {
        }

        public override NodePropertyPathComponentViewModel TryGenerateNextComponent(SearchPath path,
                                                                                    NodePropertySearchTokenViewModelBase searchToken)
        {
            // Non-simple types contribute their searchable properties, and the results are joined
            // without deduplication. The next component's grouping by label then merges
            // same-labelled entries into one option.
            List<PropertyInfo> nextSearchableProperties = _searchService.GetTypesFromTypeDecorator(SelectedTypeDecorator)
                            .Select(t => t.IsSimpleType() ? new List<PropertyInfo>() : _searchService.FindNextSearchableProperties(path, t))
                            .SelectMany(x => x).ToList();
            if (!nextSearchableProperties.Any())
            {
                return null;
            }
            return new NodePropertyPathPropertyInfoComponentViewModel(_searchService, nextSearchableProperties);
        }
    }
}
