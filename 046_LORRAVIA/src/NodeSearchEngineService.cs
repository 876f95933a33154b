/*
 * Filters geometry nodes by keyword and property search terms, and builds the lists of types,
 * properties, operators and distinct values that a search interface can offer.
 * GenerateSearchFilter passes the terms to a parse strategy, which calls back into the three
 * Filter... methods; those forward to the keyword and property strategies created in the
 * constructor. A SearchPath is turned into a SearchQuery by walking its components and adding one
 * retriever step per property, selector or collection. Built queries are cached per path, and
 * callers receive clones. The constructor creates the strategies first, then scans loaded
 * assemblies for the type decorators, then fills the extra-property map that the searchability
 * checks read. Most path and property logic supports only the Attributed search-space mode and
 * throws NotSupportedException otherwise.
 */
using GeneralLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Linq;

namespace LORRAVIA
{
	using we = System.Windows.Media;

	public class NodeSearchEngineService
	{
		#region Fields
		/// <summary>
		/// Filled once by GenerateInitTypeDecorators in the constructor and handed out only through
		/// a read-only wrapper.
		/// </summary>
		protected System.Collections.Generic.List<TypeDecorator> _typeDecorators;
		protected ISearchParseTokensStrategy _parseTokensStrategy;
		protected ISearchByKeywordStrategy _searchByKeywordStrategy;
		protected ISearchByPropertyStrategy _searchByPropertyStrategy;

		/// <summary>
		/// Holds one query per path, added on first request; nothing shown ever removes an entry,
		/// so each distinct path is built once per service.
		/// </summary>
		protected System.Collections.Generic.Dictionary<SearchPath, SearchQuery> _searchQueryCache;
		/// <summary>
		/// The same instance is given to the property strategy, so deduplicating used values and
		/// comparing property values share one notion of nearly equal.
		/// </summary>
		protected INearEqualityComparer<object> _nearlyEqualValueComparer;

		public TypeDecorator GeometryTypeDecorator { get; protected set; }
		public TypeDecorator LoadingTypeDecorator { get; protected set; }
		public TypeDecorator BoreholeTypeDecorator { get; protected set; }

		public ReadOnlyCollection<System.Type> GetTypesFromTypeDecorator(TypeDecorator typeDecorator)
		{
			// Copies the decorator's associated types into a new list, so later changes to the
			// decorator do not show through the returned collection.
			return typeDecorator.AssociatedTypes.ToList().AsReadOnly();
		}

		/// <summary>
		/// Maps a type to property names that count as searchable without a
		/// SearchablePropertyAttribute on the property. It is consulted before the attribute by
		/// GetSearchablePropertyAttribute and IsPropertyPathSearchableForAttributed.
		/// </summary>
		protected Dictionary<System.Type, Dictionary<string, SearchablePropertyAttribute>> ExtraIncludedPropertiesByType { get; set; }

		public ReadOnlyCollection<PropertyComparisonOperator> AllPropertyComparisonOperators
		{
			get
			{
				// Built lazily from every member of the enum, in Enum.GetValues order, and kept.
				// Each call wraps the same list in a new read-only view.
				if (_allPropertyComparisonOperators == null)
				{
					_allPropertyComparisonOperators = System.Enum.GetValues(typeof(PropertyComparisonOperator)).Cast<PropertyComparisonOperator>().ToList();
				}
				return _allPropertyComparisonOperators.AsReadOnly();
			}
		}

		List<PropertyComparisonOperator> _allPropertyComparisonOperators;

		#endregion


		#region Init

		/// <summary>
		/// The order matters. The strategies get this service before the decorators and
		/// extra-property map exist, and the virtual GenerateInit... methods run during base
		/// construction, so overrides execute before any derived constructor body.
		/// </summary>
		public NodeSearchEngineService()
		{
			var nearlyEqualValueComparer = new DefaultSearchComparisonStrategy();
			this._nearlyEqualValueComparer = nearlyEqualValueComparer;
			this._parseTokensStrategy = new SearchParseTokensCombineByAndStrategy(this);
			this._searchByKeywordStrategy = new DefaultSearchByKeywordStrategy(this);
			this._searchByPropertyStrategy = new DefaultSearchByPropertyStrategy(this, nearlyEqualValueComparer);
			this._searchQueryCache = new Dictionary<SearchPath, SearchQuery>();


			// By default this takes the assemblies loaded in the current AppDomain at construction
			// time; types from assemblies loaded later are not found.
			var relevantAssemblies = this.GenerateInitRelevantAssemblies();

			this._typeDecorators = this.GenerateInitTypeDecorators(relevantAssemblies);

			this.ExtraIncludedPropertiesByType = this.GenerateInitExtraIncludedPropertiesByType();
		}

		protected virtual List<Assembly> GenerateInitRelevantAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies().ToList();
		}

		/// <summary>
		/// Sets the three public decorator properties as a side effect and returns them in a list.
		/// Geometry is NOT_STAGED; Load and Borehole are STAGED. Each decorator covers the types
		/// derived from its base class across the given assemblies.
		/// </summary>
		protected virtual List<TypeDecorator> GenerateInitTypeDecorators(IEnumerable<Assembly> relevantAssemblies)
		{
			this.GeometryTypeDecorator = new TypeDecorator
				(
				"Geometry",
				TypeDecoratorKind.NOT_STAGED,
				ReflectionExtension.FindAllDerivedTypes(typeof(GeometryNode), relevantAssemblies, true)
				);
			this.LoadingTypeDecorator = new TypeDecorator
				(
				"Load",
				TypeDecoratorKind.STAGED,
				ReflectionExtension.FindAllDerivedTypes(typeof(LoadConditions), relevantAssemblies, true)
				);
			this.BoreholeTypeDecorator = new TypeDecorator
					(
					"Borehole",
					TypeDecoratorKind.STAGED,
					ReflectionExtension.FindAllDerivedTypes(typeof(BoreholeData), relevantAssemblies, true)
					);
		

			return new List<TypeDecorator>
			{
				this.GeometryTypeDecorator,
				this.LoadingTypeDecorator,
				this.BoreholeTypeDecorator,
			};
		}

		/// <summary>
		/// Marks Z of Point3D and X and Y of Point2D as searchable.
		/// </summary>
		protected virtual Dictionary<System.Type, Dictionary<string, SearchablePropertyAttribute>> GenerateInitExtraIncludedPropertiesByType()
		{
			return new Dictionary<System.Type, Dictionary<string, SearchablePropertyAttribute>>
			{
				{
					typeof(devDept.Geometry.Point3D),
					new Dictionary<string, SearchablePropertyAttribute>
					{
						{ "Z", new SearchablePropertyAttribute(true, true) },
					}
				},
				{
					typeof(devDept.Geometry.Point2D),
					new Dictionary<string, SearchablePropertyAttribute>
					{
						{ "X", new SearchablePropertyAttribute(true, true) },
						{ "Y", new SearchablePropertyAttribute(true, true) },
					}
				},
			};
		}

		#endregion


		#region Property Search Space

		/// <summary>
		/// Paths that, together with CustomExcludedPropertyPaths, decide searchability in the two
		/// Custom modes. A path matches an entry when the entry is a prefix of it.
		/// </summary>
		protected HashSet<SearchPath> CustomIncludedPropertyPaths { get; } = new HashSet<SearchPath>();

		protected HashSet<SearchPath> CustomExcludedPropertyPaths { get; } = new HashSet<SearchPath>();

		/// <summary>
		/// Defaults to Attributed. GetSearchablePropertyAttribute, FindNextSearchableProperties,
		/// BuildSearchQuery and GetSearchablePropertyValue throw in every other mode.
		/// </summary>
		public PropertySearchSpaceMode SearchSpaceMode { get; protected set; }
								= PropertySearchSpaceMode.Attributed;

		#endregion


		#region API

		public ReadOnlyCollection<TypeDecorator> GetSearchableTypeDecorators()
		{
			return this._typeDecorators.AsReadOnly();
		}

		/// <summary>
		/// Generates a predicate which tests if geometry nodes pass all of the given tokens.
		/// </summary>
		/// <param name="searchTokens"></param>
		/// <returns></returns>
		public System.Predicate<GeometryNode> GenerateSearchFilter(IEnumerable<INodeSearchTerm> searchTokens)
		{
			// The predicate is only built here; terms are checked each time it is invoked.
			return this._parseTokensStrategy.ParseTokensToSearchFilter(searchTokens);
		}
		public bool FilterWithKeywordSearchTerm(GeometryNode node, NodeKeywordSearchTerm token)
		{
			return this._searchByKeywordStrategy.Filter(node, token);
		}

		public bool FilterWithStagedPropertySearchTerm(GeometryNode node, NodeStagedPropertySearchTerm token)
		{
			return this._searchByPropertyStrategy.FilterStaged(node, token);
		}

		public bool FilterWithPropertySearchTerm(GeometryNode node, NodePropertySearchTerm token)
		{
			return this._searchByPropertyStrategy.Filter(node, token);
		}

		/// <summary>
		/// Returns a list of all unique values that the property represented this search query has, from
		/// the property library.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="cadProj"></param>
		/// <returns></returns>
		public List<object> GetUsedValuesOfPropertyFromPropertyLibrary(SearchPath path, ICAD3DProject cadProj)
		{
			// The query is fetched, and cached on first use, before the null check, so a null
			// project still leaves a cache entry.
			var searchQuery = this.GetSearchQuery(path);
			if (cadProj == null)
			{
				return new List<object>();
			}
			searchQuery.GenerateRetriever();
			// The `as` cast yields null if the library is not IEnumerable, and
			// GetUsedValuesOfProperty then returns an empty list.
			var rootValues = cadProj.PropertyLibrary as IEnumerable;

			return this.GetUsedValuesOfProperty(searchQuery, rootValues);
		}

		/// <summary>
		/// Returns a list of all unique values that the property represented this search query has, from
		/// the XZ-geometry nodes.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="cadProj"></param>
		/// <returns></returns>
		public List<object> GetUsedValuesOfPropertyFromGeomNodes(SearchPath path, ICAD3DProject cadProj)
		{
			var searchQuery = this.GetSearchQuery(path);
			if (cadProj == null)
			{
				return new List<object>();
			}
			searchQuery.GenerateRetriever();
			var rootValues = cadProj.GeomGraph.GeometryNodeEnumerator as IEnumerable;

			return this.GetUsedValuesOfProperty(searchQuery, rootValues);
		}
		/// <summary>
		/// Returns a list of all unique values that the property represented this search query has, from
		/// the XZ-leaf-geometry nodes.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="cadProj"></param>
		/// <returns></returns>
		public List<object> GetUsedValuesOfPropertyFromLeafGeomNodes(SearchPath path, ICAD3DProject cadProj)
		{
			var searchQuery = this.GetSearchQuery(path);
			if (cadProj == null)
			{
				return new List<object>();
			}
			searchQuery.GenerateRetriever();
			var rootValues = cadProj.GeomGraph.getModelLeaves() as IEnumerable;

			return this.GetUsedValuesOfProperty(searchQuery, rootValues);
		}
		/// <summary>
		/// Returns a list of all unique values that the property represented this search query has, from
		/// the applied properties from the XZ-geometry nodes.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="cadProj"></param>
		/// <returns></returns>
		public List<object> GetUsedValuesOfPropertyFromGeomNodesAppliedProperties(SearchPath path, ICAD3DProject cadProj)
		{
			var searchQuery = this.GetSearchQuery(path);
			if (cadProj == null)
			{
				return new List<object>();
			}
			// Only PropertyData entries are kept, and the list is built now rather than enumerated
			// lazily.
			var rootValues = cadProj.UsedProperties.OfType<PropertyData>().ToList() as IEnumerable;

			return this.GetUsedValuesOfProperty(searchQuery, rootValues);
		}

		/// <summary>
		/// Gets the values of the attribute in question defined by the given search query from the given collection of roots.
		/// </summary>
		/// <param name="searchQuery"></param>
		/// <param name="collectionOfRootObj"></param>
		/// <returns></returns>
		public List<object> GetUsedValuesOfProperty(SearchQuery searchQuery, IEnumerable collectionOfRootObj)
		{
			// A null root collection gives an empty list, not an exception.
			if (collectionOfRootObj==null)
			{
				return new List<object>();
			}
			var retriever = searchQuery.GenerateRetriever();

			// Each root can yield zero or more values. They are flattened, near duplicates are
			// removed with the shared comparer, and FilterBadValues runs last. For example, root
			// values "", "A", null and "A" end as ["A"].
			return collectionOfRootObj.Cast<object>()
				.SelectMany(propData => retriever(propData))
				.DistinctAndNotNear(this._nearlyEqualValueComparer)
				.Where(x => FilterBadValues(x))
				.ToList();
		}

		/// <summary>
		/// Gets all possible enumerated values of the given type, will return an empty list for types that
		/// are not enumerated.
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public List<object> GetAllPossibleEnumeratedValuesOfType(Type t)
		{
			// Enums give all their members and bool gives true then false. Every other type,
			// including Nullable<T> of an enum or bool (IsEnum is false for it), gives an empty
			// list.
			if (t.IsEnum)
			{
				return System.Enum.GetValues(t).Cast<object>().ToList();
			}
			else if (t == typeof(bool))
			{
				return new List<object> { true, false };
			}
			return new List<object>();
		}

		/// <summary>
		/// Drops null, NaN, positive and negative infinity, and empty strings. For example, 0.0 and
		/// " " are kept, while double.NaN and "" are dropped. Only boxed double is checked for NaN,
		/// not float.
		/// </summary>
		protected bool FilterBadValues(object obj)
		{
			if (obj is double)
			{
				var objDouble = (double)obj;
				return !(double.IsNaN(objDouble) || double.IsInfinity(objDouble));
			}
			else if (obj is string)
			{
				return !string.IsNullOrEmpty(obj as string);
			}
			return obj != null;
		}

		/// <summary>
		/// Returns a human-viewable representation of the given object, 
		/// along with the raw object itself if it is a COLOR, which can be human-viewable/colored.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public object GetHumanViewableReprOf(object obj)
		{
			// Enums show their description, Colors are returned unchanged so a caller can render
			// them, and PropertyInfo shows its DisplayName, or its Name when it has none. Anything
			// else goes through ToString, so a null argument throws NullReferenceException.
			if (obj is Enum)
			{
				return (obj as Enum).GetDescription();
			}
			else if (obj is we.Color)
			{
				return obj;
			}
			else if (obj is PropertyInfo)
			{
				var attrs = (obj as PropertyInfo).GetCustomAttributes<System.ComponentModel.DisplayNameAttribute>();
				if (!attrs.Any())
				{
					return (obj as PropertyInfo).Name;
				}
				return attrs.First().DisplayName;
			}
			return obj.ToString();
		}

		public string GetHumanReadableStringOf(Object obj)
		{
			// For a Color this gives Color.ToString(), since the viewable form is the Color
			// itself.
			return GetHumanViewableReprOf(obj).ToString();
		}
		public SearchablePropertyAttribute GetSearchablePropertyAttribute(PropertyInfo pi)
		{
			// The lookup order is the map entry for ReflectedType, then the entry for
			// DeclaringType, then the attribute on the property; the result is null when none
			// applies. For an inherited property read through a derived type, ReflectedType is the
			// derived type and DeclaringType is the base, so a map entry on either one works.
			if (this.SearchSpaceMode == PropertySearchSpaceMode.Attributed)
			{
				if (this.ExtraIncludedPropertiesByType.ContainsKey(pi.ReflectedType)
					&& this.ExtraIncludedPropertiesByType[pi.ReflectedType].ContainsKey(pi.Name))
				{
					return this.ExtraIncludedPropertiesByType[pi.ReflectedType][pi.Name];
				}
				else if (this.ExtraIncludedPropertiesByType.ContainsKey(pi.DeclaringType)
					&& this.ExtraIncludedPropertiesByType[pi.DeclaringType].ContainsKey(pi.Name))
				{
					return this.ExtraIncludedPropertiesByType[pi.DeclaringType][pi.Name];
				}

				return pi.GetCustomAttribute<SearchablePropertyAttribute>();
			}
			else
			{
				throw new System.NotSupportedException();
			}
		}
		public bool IsPropertyPathSearchable(SearchPath path)
		{
			// Attributed and any unlisted mode use attributes only. CustomExcludeFirst lets an
			// exclusion win and otherwise needs an inclusion. CustomOrElseAttributed lets an
			// inclusion win, then an exclusion, then falls back to attributes.
			switch (this.SearchSpaceMode)
			{
				case PropertySearchSpaceMode.Attributed:
					return IsPropertyPathSearchableForAttributed(path);
				case PropertySearchSpaceMode.CustomExcludeFirst:
					if (this.CustomExcludedPropertyPaths.Where(xpp => xpp.IsPrefixOf(path)).Any())
					{
						return false;
					}
					// In this mode a path with no matching include prefix is unsearchable, even if
					// the property carries the attribute.
					return this.CustomIncludedPropertyPaths.Where(ipp => ipp.IsPrefixOf(path)).Any();
				case PropertySearchSpaceMode.CustomOrElseAttributed:
					if (this.CustomIncludedPropertyPaths.Where(ipp => ipp.IsPrefixOf(path)).Any())
					{
						return true;
					}
					if (this.CustomExcludedPropertyPaths.Where(xpp => xpp.IsPrefixOf(path)).Any())
					{
						return false;
					}
					return this.IsPropertyPathSearchableForAttributed(path);
				default:
					return IsPropertyPathSearchableForAttributed(path);
			}
		}
		protected bool IsPropertyPathSearchableForAttributed(SearchPath path)
		{
			// Last() throws on a path with no components. A last component that is not a property
			// component gives false.
			var lastComponent = path.SearchPathComponents.Last() as SearchPathPropertyInfoComponent;

			// A path is searchable if any possible property has a map entry under its
			// DeclaringType, or has at least one SearchablePropertyAttribute. Unlike
			// GetSearchablePropertyAttribute, ReflectedType is not checked here.
			return lastComponent != null
				&& lastComponent.PossibleProperties.Any(pi => this.ExtraIncludedPropertiesByType.ContainsKey(pi.DeclaringType)
					&& this.ExtraIncludedPropertiesByType[pi.DeclaringType].ContainsKey(pi.Name)
					? true
					: pi.GetCustomAttributes<SearchablePropertyAttribute>().Any());
		}

		/// <summary>
		/// Each candidate property is tested by extending the path with it and asking
		/// IsPropertyPathSearchable. Because the result is a deferred Where/SelectMany, those
		/// checks run when the caller enumerates it.
		/// </summary>
		public IEnumerable<PropertyInfo> FindNextSearchableProperties(SearchPath path, Type finalType, bool allowDerivedTypes = false)
		{
			if (this.SearchSpaceMode==PropertySearchSpaceMode.Attributed)
			{
				if (allowDerivedTypes)
				{
					// GetProperties on each derived type includes inherited properties, so a
					// property from a shared ancestor can appear once per derived type.
					return finalType.FindAllDerivedTypes(true).SelectMany(
						(dt) => dt.GetProperties().Where(
							(subp) => this.IsPropertyPathSearchable(path.Extend(subp))
							)
						);
				}
				else
				{
					return finalType.GetProperties().Where(
						(subp) => this.IsPropertyPathSearchable(path.Extend(subp))
					);
				}
			}
			else
			{
				throw new System.NotSupportedException();
			}
		}


		public ReadOnlyCollection<PropertyComparisonOperator> GetValidComparisonOperators(SearchPath path, PropertyInfo finalProperty)
		{
			var propType = finalProperty.PropertyType;
			// The order of these checks matters. String, enums and bool all implement IComparable,
			// so testing them first keeps them out of the ordering branch. Numerics get every
			// operator, other IComparable types get all except StartsWith and EndsWith, and the
			// rest get only equality.
			if ((propType.IsEnum) || (propType==typeof(string)) )
			{
				return new List<PropertyComparisonOperator>
				{
					PropertyComparisonOperator.Equal,
					PropertyComparisonOperator.NotEqual,
					PropertyComparisonOperator.Contains,
					PropertyComparisonOperator.NotContains,
					PropertyComparisonOperator.StartsWith,
					PropertyComparisonOperator.EndsWith,
				}.AsReadOnly();
			}
			else if (propType == typeof(bool))
			{
				return new List<PropertyComparisonOperator>
				{
					PropertyComparisonOperator.Equal,
					PropertyComparisonOperator.NotEqual,
				}.AsReadOnly();
			}
			else if (propType.IsNumericType())
			{
				return AllPropertyComparisonOperators;
			}
			else if (typeof(IComparable).IsAssignableFrom(propType))
			{
				return AllPropertyComparisonOperators.Except(new List<PropertyComparisonOperator>
				{
					PropertyComparisonOperator.StartsWith,
					PropertyComparisonOperator.EndsWith,
				}).ToList().AsReadOnly();
			}
			else
			{
				return new List<PropertyComparisonOperator>
				{
					PropertyComparisonOperator.Equal,
					PropertyComparisonOperator.NotEqual,
				}.AsReadOnly();
			}
		}

		/// <summary>
		/// Returns cached object or builds a search query based on the search path given.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public SearchQuery GetSearchQuery(SearchPath path)
		{
			// Builds on a miss, then returns Clone() of the cached entry rather than the entry
			// itself, so callers are not handed the cached object directly.
			if (!this._searchQueryCache.ContainsKey(path))
			{
				this._searchQueryCache.Add(path, this.BuildSearchQuery(path));
			}
			return (SearchQuery)this._searchQueryCache[path].Clone();
		}
		/// <summary>
		/// Returns cahced object or builds a search query, and add an operator and value and returns it.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="op"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public SearchQuery GetSearchQuery(SearchPath path, PropertyComparisonOperator? op, Object value)
		{
			// The operator and value are applied to the clone from GetSearchQuery.
			return this.GetSearchQuery(path).WithQueryOperator(op).WithQueryValue(value);
		}

		#endregion


		#region SearchQuery Construction

		protected SearchQuery BuildSearchQuery(SearchPath path)
		{
			if (this.SearchSpaceMode==PropertySearchSpaceMode.Attributed)
			{
				return this.BuildAttributedSearchQuery(path);
			}
			else
			{
				throw new System.NotSupportedException();
			}
		}
		protected SearchQuery BuildAttributedSearchQuery(SearchPath path)
		{
			// Each step returns the extended query and the next index to read. A step consumes one
			// or two components, and -1 ends the loop. For example, components [property A,
			// selector s, property B] take step 0 (A with s, next 2), then step 2 (B, next 3), and
			// the loop ends.
			var searchQuery = new SearchQuery(path.TypeDecorator);

			int i = 0;
			while (i>=0 && i < path.SearchPathComponents.Count)
			{
				var result = this.BuildAttributedSearchQueryImpl(searchQuery, path, i);

				searchQuery = result.Item1;
				i = result.Item2;
			}

			return searchQuery;
		}
		/// <summary>
		/// Base attributed search query constructor, meant to be cascaded and wrapped by subclassers using
		/// fallthrough to this class's function first-- instead of actually overriding the base function.
		/// </summary>
		/// <param name="prevQuery"></param>
		/// <param name="path"></param>
		/// <param name="pathIndex"></param>
		/// <returns></returns>
		protected virtual Tuple<SearchQuery, int> BuildAttributedSearchQueryImpl(SearchQuery prevQuery, SearchPath path, int pathIndex)
		{
			// A null, non-property or valueless component stops the build and keeps the query made
			// so far.
			var comp = path.SearchPathComponents[pathIndex];

			if (comp==null)
			{
				return Tuple.Create(prevQuery, -1);
			}

			var propInfoComp = comp as SearchPathPropertyInfoComponent;
			if (propInfoComp == null)
			{
				return Tuple.Create(prevQuery, -1);
			}
			if (!propInfoComp.HasValue)
			{
				return Tuple.Create(prevQuery, -1);
			}

			// Looks ahead one component, so a property followed by a valued selector or collection
			// parameter is consumed as a pair.
			if (pathIndex+1 < path.SearchPathComponents.Count)
			{
				var nextComp = path.SearchPathComponents[pathIndex+1];
				if (nextComp==null)
				{
					// The null component itself is then read on the next step and ends the build.
					return Tuple.Create(this.ExtendSearchQueryWithPropInfo(prevQuery, propInfoComp), pathIndex + 1);
				}

				var selectorComp = nextComp as SearchPathSelectorParameterComponent;
				// A selector is tried before a collection. A parameter component without a value
				// falls through to a plain property step, and the next step then stops on it.
				if (selectorComp != null && selectorComp.HasValue)
				{
					return Tuple.Create(this.ExtendSearchQueryWithSelector(prevQuery, propInfoComp, selectorComp), pathIndex + 2);
				}
				var collectionComp = nextComp as SearchPathCollectionParameterComponent;
				if (collectionComp != null && collectionComp.HasValue)
				{
					return Tuple.Create(this.ExtendSearchQueryWithCollection(prevQuery, propInfoComp, collectionComp), pathIndex + 2);
				}

				return Tuple.Create(this.ExtendSearchQueryWithPropInfo(prevQuery, propInfoComp), pathIndex + 1);
			}
			return Tuple.Create(this.ExtendSearchQueryWithPropInfo(prevQuery, propInfoComp), pathIndex + 1);
		}

		/// <summary>
		/// The retriever resolves the property by name on each instance's runtime type, so one
		/// query works across derived types. It yields a one-element list that can hold null;
		/// GetUsedValuesOfProperty removes nulls later.
		/// </summary>
		private SearchQuery ExtendSearchQueryWithPropInfo(SearchQuery query, SearchPathPropertyInfoComponent propInfoComponent)
		{
			return query.Extend(
				(instance, isFinalComponent) => 
				{
					var propInfo = instance.GetType().GetProperty(propInfoComponent.PropertyName);
					if (propInfo == null)
					{
						return new List<object>();
					}
					// The `!= true` test treats a missing attribute (null) the same as one that
					// forbids use as the final property.
					if (isFinalComponent && this.GetSearchablePropertyAttribute(propInfo)?.IsSearchableAsFinalProperty != true)
					{
						return new List<object>();
					}
					return new List<object>
					{
						propInfo.GetValue(instance),
					};
				}
				);
		}
		/// <summary>
		/// Needs a SearchableSelectorPropertyAttribute on the property and uses the first one. Its
		/// IsSelectedValueSearchableAsFinalProperty decides use at the end of a path. The selected
		/// value, not the property value, is passed on, and a null selection yields nothing.
		/// </summary>
		private SearchQuery ExtendSearchQueryWithSelector(SearchQuery query, SearchPathPropertyInfoComponent propInfoComponent, SearchPathSelectorParameterComponent selectorParamComponent)
		{
			return query.Extend(
				(instance, isFinalComponent) =>
				{
					var propInfo = instance.GetType().GetProperty(propInfoComponent.PropertyName);
					if (propInfo == null)
					{
						return new List<object>();
					}
					var selectorAttributes = propInfo.GetCustomAttributes<SearchableSelectorPropertyAttribute>();
					if (!selectorAttributes.Any())
					{
						return new List<object>();
					}
					var selectorAttribute = selectorAttributes.First();
					if (isFinalComponent && !selectorAttribute.IsSelectedValueSearchableAsFinalProperty)
					{
						return new List<object>();
					}
					var selectedValue = this.SelectorPropertySelectValue(instance, propInfo, selectorParamComponent.SelectorParameter);
					if (selectedValue==null)
					{
						return new List<object>();
					}
					return new List<object>
					{
						selectedValue,
					};
				}
				);
		}
		private SearchQuery ExtendSearchQueryWithCollection(SearchQuery query, SearchPathPropertyInfoComponent propInfoComponent, SearchPathCollectionParameterComponent collectionParamComponent)
		{
			// Needs a SearchableCollectionPropertyAttribute. Each element of the collection
			// becomes a separate value for the next step. The component's BooleanCombinator is
			// handed to Extend with them.
			return query.Extend(
				(instance, isFinalComponent) =>
				{
					var propInfo = instance.GetType().GetProperty(propInfoComponent.PropertyName);
					if (propInfo == null)
					{
						return new List<object>();
					}
					if (!propInfo.GetCustomAttributes<SearchableCollectionPropertyAttribute>().Any())
					{
						return new List<object>();
					}
					// If the getter returns null or a non-enumerable value, val is null and no
					// values are yielded.
					var val = propInfo.GetValue(instance) as IEnumerable;
					if (val == null)
					{
						return new List<object>();
					}
					return
						val
							.Cast<object>()
							.ToList()
							;
				},
				collectionParamComponent.BooleanCombinator);
		}

		#endregion


		#region Accessor Construction

		public Type SelectorPropertySelectType(PropertyInfo selectorProperty, object selectorParameter)
		{
			// If the property lacks SearchableSelectorPropertyAttribute, attr is null and the
			// switch throws NullReferenceException.
			var attr = selectorProperty.GetCustomAttribute<SearchableSelectorPropertyAttribute>();

			switch (attr.TypeSelectorLocation)
			{
				case (SearchableSelectorLocation.InHoldingClass):
					// The type selector is invoked with a null target, so it must be static. On
					// the service it is looked up on the runtime type and must exist.
					var serviceMeth = this.GetType().GetMethod(attr.TypeSelectorName);
					return serviceMeth.Invoke(null, new[] { selectorParameter }) as Type;
				case (SearchableSelectorLocation.InDeclaringClass):
				default:
					// ReflectedType is searched before DeclaringType; if neither has the method,
					// the result is null.
					var instanceMeth = selectorProperty.ReflectedType.GetMethod(attr.TypeSelectorName);
					if (instanceMeth != null)
					{
						return instanceMeth.Invoke(null, new[] { selectorParameter }) as Type;
					}
					else
					{
						return selectorProperty.DeclaringType.GetMethod(attr.TypeSelectorName)?.Invoke(null, new[] { selectorParameter }) as Type;
					}
			}
		}
		public object SelectorPropertySelectValue(object instance, PropertyInfo selectorProperty, object selectorParameter)
		{
			var attr = selectorProperty.GetCustomAttribute<SearchableSelectorPropertyAttribute>();

			// Unlike the type selector, the value selector is an instance method, called on this
			// service or on the node object respectively.
			switch (attr.ValueSelectorLocation)
			{
				case (SearchableSelectorLocation.InHoldingClass):
					var serviceMeth = this.GetType().GetMethod(attr.ValueSelectorName);
					// A service-side value selector is looked up on and invoked on the service.
					return serviceMeth.Invoke(this, new[] { selectorParameter });
				case (SearchableSelectorLocation.InDeclaringClass):
				default:
					// Looked up on the instance's runtime type, so derived classes can supply the
					// selector; a missing method throws NullReferenceException.
					var instanceMeth = instance.GetType().GetMethod(attr.ValueSelectorName);
					return instanceMeth.Invoke(instance, new[] { selectorParameter });
			}
		}

		#endregion


		#region Attributed Construction

		/// <summary>
		/// Marked obsolete with error set to true, so any call to this method fails to compile.
		/// </summary>
		[System.Obsolete("Use Search Queries", true)]
		public object GetSearchablePropertyValue(object root, SearchPath path, out bool isSearchable)
		{
			isSearchable = false;

			// Needs an exact type match with one of the decorator's associated types. A mismatch
			// returns null and leaves isSearchable false.
			if (!this.GetTypesFromTypeDecorator(path.TypeDecorator).Contains(root.GetType()))
			{
				return null;
			}

			if (this.SearchSpaceMode==PropertySearchSpaceMode.Attributed)
			{
				object currObj = root;
				PropertyInfo currProp = null;
				IEnumerable<SearchablePropertyAttribute> currAttrs = null;

				for (int i = 0; i < path.SearchPathComponents.Count; i++)
				{
					// A null value, null component or valueless component ends the walk early. The
					// current object is still returned, with isSearchable true.
					if (currObj == null)
					{
						break;
					}

					var currComp = path.SearchPathComponents[i];
					if (currComp == null)
					{
						break;
					}

					var currPropComp = currComp as SearchPathPropertyInfoComponent;
					if (currPropComp==null || !currPropComp.HasValue)
					{
						break;
					}

					currProp = currObj.GetType().GetProperty(currPropComp.PropertyName);
					if (currProp == null)
					{
						// A missing property or a property without SearchablePropertyAttribute
						// returns null, with isSearchable still false.
						return null;
					}
					currAttrs = currProp.GetCustomAttributes<SearchablePropertyAttribute>();
					if (!currAttrs.Any())
					{
						return null;
					}

					// A selector property followed by a valued selector parameter consumes both
					// components, which is why i is advanced once more before continue.
					if (currAttrs.First() is SearchableSelectorPropertyAttribute && i + 1 < path.SearchPathComponents.Count)
					{
						var nextComp = path.SearchPathComponents[i + 1] as SearchPathSelectorParameterComponent;
						if (nextComp != null && nextComp.HasValue)
						{
							currObj = this.SelectorPropertySelectValue(currObj, currProp, nextComp.SelectorParameter);
							i += 1;
							continue;
						}
					}

					currObj = currProp.GetValue(currObj);
				}
				isSearchable = true;
				return currObj;
			}
			else
			{
				throw new System.NotSupportedException();
			}
		}
		#endregion
	}
}
