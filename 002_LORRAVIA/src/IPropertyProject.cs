/*
 * Contracts for a project's property library and for importing properties. IPropertyProject
 * exposes the library as a read-only list, as a read-only view keyed by string, and through a
 * change event. Its add, update, change, remove, flush and reorder calls report success as a bool.
 * Defaults and last selections are set from a PropertyData and looked up by Type.
 * IPropertyForImport reports duplication and offers add, remove, override and restore calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LORRAVIA
{
    public interface IPropertyForImport
    {
        bool AddThisProperty();
        bool RemoveThisProperty();
        bool OverrideExisting();
        bool RestoreToOld();
        bool IsPropertyDuplicated { get; }
        string GetPropertyDisplayNameOfType();
        string GetPropertyID();
        string GetPropertyName();
    }

    public interface IPropertyListItemGroupGenerator
    {
        IList<PropertyListItemGroup> GetPropertyListGroups(IStagedProject proj);
    }

    public interface IPropertyProject
    {
        /// <summary>
        /// Being an ICollectionView, this gives a view over the used properties that can be sorted,
        /// filtered and track a current item.
        /// </summary>
        ICollectionView UsedProperties { get; }
        bool UpdatePropertyData(PropertyData data);
        bool AddPropertyData(PropertyData data);
        void RefreshPropertyData();
        bool ChangePropertyData(PropertyData data);
        bool FlushPropertyData();
        bool RemovePropertyData(PropertyData data);
        bool UpdatePropertyDataViewOrder(IEnumerable<PropertyData> prop_data);
        ReadOnlyCollection<PropertyData> PropertyLibrary { get; }
        event NotifyCollectionChangedEventHandler PropertyLibraryCollectionChanged;
        /// <summary>
        /// Keyed by string; lookups go through ReadOnlyContainsKey and ReadOnlyTryGetValue.
        /// </summary>
        IReadOnlyObservableKeyedCollection<string, PropertyData> KeyedPropertyLibrary { get; }
        /// <summary>
        /// Takes a stage, so use is checked against that one stage.
        /// </summary>
        bool IsMaterialUsed(PropertyData prop, Stage s);
        FunctionLibrary GetFunctionLibrary();
        void SetDefaultProperty(PropertyData newDefault);
        PropertyData GetDefaultProperty(Type propType);
        /// <summary>
        /// Kept apart from the default set by SetDefaultProperty. Both getters look up by Type.
        /// </summary>
        void SetLastSelectedProperty(PropertyData newDefault);
        PropertyData GetLastSelectedProperty(Type propType);
    }
}
