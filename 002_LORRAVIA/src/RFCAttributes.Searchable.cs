using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Indicates that a property of a stat evaluation context
    /// takes on different values for different settings.
    /// <para>This knowledge is useful for creating stats datatypes</para>
    /// </summary>
    public enum SearchablePropertyKind
    {
        /// <summary>
        /// The property has a single value
        /// </summary>
        Final,
        /// <summary>
        /// The property varies depending on setting, but the different
        /// values for the property are stored in a Dictionary,
        /// where the key is some lookup format.
        /// <para>This kind of property is useful for caching evaluation results</para>
        /// </summary>
        Collection,
        /// <summary>
        /// The property varies depending on setting. The different values are 
        /// chosen using a type selector. See the <see cref="SearchableSelectorPropertyAttribute"/> for details
        /// </summary>
        Selector
    }

    /// <summary>
    /// When indicating that a stats evaluation context property varies with setting,
    /// this enumerates the standard settings selectors that can be referenced when
    /// specifying the source location of the data you are looking for
    /// <para>This mainly affects the Caching system.</para>
    /// </summary>
    public enum SearchableSelectorLocation
    {
        /// <summary>
        /// Find the setting selector value in the same class as where the property is declared
        /// </summary>
        InDeclaringClass,
        /// <summary>
        /// Find the setting selector value in a container object that holds the object
        /// with the declared property
        /// </summary>
        InHoldingClass
    }

    /// <summary>
    /// Class used to indicate that a stats evaluation context's property's value depends on
    /// a Setting.
    /// <para>This mainly affects the Caching system.</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SearchablePropertyAttribute : Attribute
    {
        /// <summary>
        /// Different values this property takes on are stored
        /// in separate properties, and selected dynamically from a property.
        /// </summary>
        public virtual SearchablePropertyKind Kind => SearchablePropertyKind.Final;

        /// <summary>
        /// How to match this with a type in a type hierarchy.
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public bool AllowDerivedTypes { get; }

        /// <summary>
        /// This is confusing but the property where you declared this attribute may 
        /// be the final property containing our value.
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public bool IsSearchableAsFinalProperty { get; }

        /// <summary>
        /// Constructs this attribute
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public SearchablePropertyAttribute(bool allowDerivedTypes = true, bool isSearchableAsFinalProperty = true)
        {
            // Both flags default to true, so a bare [SearchableProperty] marks a Final property
            // that derived types may match.
            AllowDerivedTypes = allowDerivedTypes;
            IsSearchableAsFinalProperty = isSearchableAsFinalProperty;
        }
    }

    /// <summary>
    /// This attribute indicates that a property has a "SELECTOR", i.e.
    /// that there will be a number of values for this property, and the settings
    /// determines which one is used.
    /// 
    /// <para/>
    /// 
    /// This attribute should be attached to the getter property, e.g.:
    /// <code>
    /// [SearchableSelectorProperty("DistributionTypeToUse")]
    /// public StatsDistribution UsedDistributionComputed { get { .. } }
    /// </code>
    /// 
    /// <para/>
    /// 
    /// So in the above, DistributionTypeToUse is the name of a property (the selector)
    /// whose return value is an enum - each enum value indicates that a particular
    /// property from each derived class type was the appropriate one to use. And the possible
    /// values of this property match 1-1 with the types of the derived types - they are always
    /// DISTINCT types.
    /// <para>This mainly affects the Caching system.</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SearchableSelectorPropertyAttribute : SearchablePropertyAttribute
    {
        /// <summary>
        /// Indicates the type of property and the common constructor being used
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public override SearchablePropertyKind Kind => SearchablePropertyKind.Selector;

        /// <summary>
        /// Where the value selector can be found
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public SearchableSelectorLocation ValueSelectorLocation { get; }
        
        /// <summary>
        /// Where the type selector can be found
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public SearchableSelectorLocation TypeSelectorLocation { get; }

        /// <summary>
        /// Name of the property that selects the value of this property
        /// 
        /// <para/>In practice this is the enum type property whose
        /// values are Distinct types that derive from the declared type
        /// of the property being queried
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public string ValueSelectorName { get; }

        /// <summary>
        /// Name of the property that selects the type
        /// of this property (discriminates from derived types)
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public string TypeSelectorName { get; }

        /// <summary>
        /// Is the value imported by ValueSelector also the actual property value. This is almost always the case
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public bool IsSelectedValueSearchableAsFinalProperty { get; }

        /// <summary>
        /// Constructor. Go look at the class comment for explanation of the parameters
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public SearchableSelectorPropertyAttribute(string valueSelectorName,
            string typeSelectorName,
            SearchableSelectorLocation valueSelectorLocation = SearchableSelectorLocation.InDeclaringClass,
            SearchableSelectorLocation typeSelectorLocation = SearchableSelectorLocation.InDeclaringClass,
            bool allowDerivedTypes = true,
            bool isSearchableAsFinalProperty = true,
            bool isSelectedValueSearchableAsFinalProperty = true) : base(allowDerivedTypes, isSearchableAsFinalProperty)
        {
            // Property names are kept as plain strings and are not checked here; nameof keeps them
            // in step with renames.
            ValueSelectorName = valueSelectorName;
            TypeSelectorName = typeSelectorName;
            // Both locations default to the declaring class; pass InHoldingClass when the selector
            // lives on the container.
            ValueSelectorLocation = valueSelectorLocation;
            TypeSelectorLocation = typeSelectorLocation;
            IsSelectedValueSearchableAsFinalProperty = isSelectedValueSearchableAsFinalProperty;
        }
    }

    /// <summary>
    /// This attribute indicates that this property is internally a collection.
    /// <para>This mainly affects the Caching system.</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SearchableCollectionPropertyAttribute : SearchablePropertyAttribute
    {
        /// <summary>
        /// Indicates a collection
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public override SearchablePropertyKind Kind => SearchablePropertyKind.Collection;

        /// <summary>
        /// key
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public Type TKey { get; }

        /// <summary>
        /// value
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public Type TValue { get; }

        /// <summary>
        /// Constructor
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public SearchableCollectionPropertyAttribute(Type keyType, Type valueType, bool allowDerivedTypes = true, bool isSearchableAsFinalProperty = true)
            : base(allowDerivedTypes, isSearchableAsFinalProperty)
        {
            TKey = keyType;
            TValue = valueType;
        }

        /// <summary>
        /// Constructor
        /// <para>This mainly affects the Caching system.</para>
        /// </summary>
        public SearchableCollectionPropertyAttribute(Type valueType) : this(typeof(int), valueType) { }
    }
}
