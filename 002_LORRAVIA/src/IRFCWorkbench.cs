/*
 * Contracts for workbench parts: active operation text, property list grouping, and a project's
 * property library with its edits, defaults and selections.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Read-only form; IActiveOperationContainer adds a setter under the same property name.
    /// </summary>
    public interface IActiveOperationStringProvider
    {
        string ActiveOperation
        {
            get;
        }
    }

    public interface IActiveOperationContainer
    {
        string ActiveOperation
        {
            get;
            set;
        }
    }

    public interface IPropertyListItemGroupGenerator
    {
        System.Collections.Generic.IList<PropertyListItemGroup> GetPropertyListGroups(IStagedProject proj);
    }

    /// <summary>
    /// The library is exposed both as a read-only collection with a change event and as a read-only
    /// keyed collection with string keys.
    /// </summary>
    public interface IPropertyProject
    {
        ICollectionView UsedProperties
        {
            get;
        }
        bool UpdatePropertyData(PropertyData data);
        bool AddPropertyData(PropertyData data);
        void RefreshPropertyData();

        bool ChangePropertyData(PropertyData data);
        bool FlushPropertyData();
        bool RemovePropertyData(PropertyData data);

        bool UpdatePropertyDataViewOrder(System.Collections.Generic.IEnumerable<PropertyData> prop_data);

        System.Collections.ObjectModel.ReadOnlyCollection<PropertyData> PropertyLibrary
        {
            get;
        }

        event NotifyCollectionChangedEventHandler PropertyLibraryCollectionChanged;

        IReadOnlyObservableKeyedCollection<string, PropertyData> KeyedPropertyLibrary
        {
            get;
        }

        bool IsMaterialUsed(PropertyData prop, Stage s);
        FunctionLibrary GetFunctionLibrary();
        /// <summary>
        /// Defaults and last selections are set with a property and read back by property type.
        /// </summary>
        void SetDefaultProperty(PropertyData newDefault);
        PropertyData GetDefaultProperty(System.Type propType);
        void SetLastSelectedProperty(PropertyData newDefault);
        PropertyData GetLastSelectedProperty(System.Type propType);
    }
}
