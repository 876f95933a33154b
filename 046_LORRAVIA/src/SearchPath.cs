/*
 * Represents a search path as an optional type decorator plus an ordered list of components,
 * compared by value. A path is not changed after construction: Extend returns a new path with one
 * component appended and the same decorator, so paths that share a prefix stay independent.
 * ParseList builds a path from a loosely typed list. IsPrefixOf, Equals and GetHashCode compare
 * paths by decorator and component sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LORRAVIA
{
    public class SearchPath
    {
        #region Fields and properties

        public List<SearchPathComponent> SearchPathComponents { get; }

        public TypeDecorator TypeDecorator { get; } = TypeDecorator.EMPTY;

        #endregion
        public SearchPath(IEnumerable<SearchPathComponent> searchPathComponents)
        {
            // The input is copied into a new list, so later changes to the caller's sequence do
            // not affect this path.
            SearchPathComponents = searchPathComponents.ToList();
        }

        public SearchPath(IEnumerable<SearchPathComponent> searchPathComponents, TypeDecorator typeDecorator)
        {
            TypeDecorator = typeDecorator;
            SearchPathComponents = searchPathComponents.ToList();
        }

        /// <summary>
        /// The first element is always consumed as the decorator slot. For example, [decorator, a,
        /// b] gives the decorator with [a, b], while [a, b] gives no decorator and only [b].
        /// Elements that are not components are dropped.
        /// </summary>
        public static SearchPath ParseList(IList<object> list)
        {
            var count = list.Count();

            if (count > 1)
            {
                if (!(list[0] is TypeDecorator typeDecorator)) return new SearchPath(list.Skip(1).OfType<SearchPathComponent>());
                return new SearchPath(list.Skip(1).OfType<SearchPathComponent>(), typeDecorator);
            }

            if (count == 1)
            {
                if (!(list[0] is TypeDecorator typeDecorator)) return new SearchPath(new List<SearchPathComponent>());
                return new SearchPath(new List<SearchPathComponent>(), typeDecorator);
            }

            return new SearchPath(new List<SearchPathComponent>());
        }

        public bool IsEmpty()
        {
            // A path is empty only when it has no components and no decorator other than EMPTY; a
            // null decorator counts as none.
            return (TypeDecorator == null || TypeDecorator == TypeDecorator.EMPTY) && !SearchPathComponents.Any();
        }

        public SearchPath Extend(SearchPathComponent component)
        {
            return new SearchPath(new List<SearchPathComponent>(SearchPathComponents) { component },
                TypeDecorator);
        }

        public SearchPath Extend(PropertyInfo nextProperty)
        {
            var nextComponent = new SearchPathPropertyInfoComponent(new List<PropertyInfo> { nextProperty });
            return Extend(nextComponent);
        }

        public bool IsPrefixOf(SearchPath that)
        {
            // The decorators must be the same instance. Each component of this path must be the
            // same instance as the component at that index of the other path, which may be longer.
            if (TypeDecorator != that.TypeDecorator) return false;
            if (SearchPathComponents.Count > that.SearchPathComponents.Count) return false;
            for (var i = 0; i < SearchPathComponents.Count; i++)
            {
                if (SearchPathComponents[i] != that.SearchPathComponents[i]) return false;
            }

            return true;
        }

        public override string ToString()
        {
            return $"{TypeDecorator}:{string.Join(".", SearchPathComponents)}";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SearchPath that)) return false;
            var typeDecoratorMatch = TypeDecorator == that.TypeDecorator;
            var sequenceMatch = SearchPathComponents.SequenceEqual(that.SearchPathComponents);
            return typeDecoratorMatch && sequenceMatch;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + TypeDecorator.GetHashCode();
            foreach (var component in SearchPathComponents)
            {
                hash = hash * 23 + component.GetHashCode();
            }

            return hash;

        }
    }
}
