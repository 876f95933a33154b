/*
 * Keeps the set of result data types chosen for display, with one display item bound to that set
 * for each pickable type. Checking or unchecking an item goes through AddResultType or
 * RemoveResultType, which follow the dependency maps that a derived class fills in
 * setupTypeDependencies. Each item listens to the set's change events and raises its own Checked
 * notification when its type is affected. The selection is saved by toXML and read back by fromXML
 * as a count followed by numbered entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using GeneralLib.Collections;
using LORRAVIA;

namespace Rocfall3
{
    /// <summary>
    /// Maintains settings for which result data types to show for the element/nodal results, 
    /// primarily the type of result data, such as stress or strain, as well as what contact sides to show (when relevant)
    /// and whether or not to consider confined/contributed contacts only.
    /// </summary>
    public class ResultsDataTypesSettings : DefaultsContainer
    {
        /// <summary>
        /// Fixed, read-only list: each entry gets exactly one display item, and setOriginalDefaults
        /// selects all of them.
        /// </summary>
        public static readonly IList<RESULT_DATA_TYPES> PICKABLE_DATA_TYPES = new ReadOnlyCollection<RESULT_DATA_TYPES>(new List<RESULT_DATA_TYPES> {
      RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_1,
      RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_2
    });

        public override string DescriptionString { get { return "results to show"; } }

        protected override string defaultFileName { get { return "DataTypesDefaults.xml"; } }

        /// <summary>
        /// Maps a type to the types it needs; _typeToTypeDependents holds the same pairs reversed,
        /// and addTypeDependency writes both so they stay mirrored.
        /// </summary>
        private Dictionary<RESULT_DATA_TYPES, HashSet<RESULT_DATA_TYPES>> _typeToTypeDependencies = new Dictionary<RESULT_DATA_TYPES, HashSet<RESULT_DATA_TYPES>>();

        private Dictionary<RESULT_DATA_TYPES, HashSet<RESULT_DATA_TYPES>> _typeToTypeDependents = new Dictionary<RESULT_DATA_TYPES, HashSet<RESULT_DATA_TYPES>>();

        /// <summary>
        /// Display items subscribe to this instance's CollectionChanged, so their Checked
        /// notifications follow this set object only while it is kept.
        /// </summary>
        public ObservableHashSet<RESULT_DATA_TYPES> TypesToUse = new ObservableHashSet<RESULT_DATA_TYPES>();

        private ObservableCollection<ResultsTypeDisplayItem> _displayList = new ObservableCollection<ResultsTypeDisplayItem>();

        public class ResultsTypeDisplayItem : PropertyChangedRaiser
        {
            private ResultsDataTypesSettings _settings;
            private RESULT_DATA_TYPES _result;

            /// <summary>
            /// Holds no state of its own: the getter reads the shared set live, and the setter
            /// routes through the add/remove methods so that dependencies cascade.
            /// </summary>
            public bool Checked
            {
                get
                {
                    return _settings.TypesToUse.Contains(_result);
                }
                set
                {
                    if(value)
                    {
                        _settings.AddResultType(_result);
                    }
                    else
                    {
                        _settings.RemoveResultType(_result);
                    }
                }
            }

            public string Text { get; protected set; }

            public ResultsTypeDisplayItem(RESULT_DATA_TYPES type, ResultsDataTypesSettings settings)
            {
                _result = type;
                Text = LORRAVIA.EnumExtension.GetDescription(type);
                _settings = settings;
                // The subscription is made per item, so every item hears every change and filters
                // for its own type in OnResultsToUseChanged.
                _settings.TypesToUse.CollectionChanged += OnResultsToUseChanged;
            }

            /// <summary>
            /// Looks for this item's type among the new and old items, and also inside any item
            /// that is itself a collection of types, so a change reported as one nested collection
            /// still counts.
            /// </summary>
            public void OnResultsToUseChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
            {
                bool containsNow = false;
                if(args.NewItems != null)
                {
                    // See if a collection of items has our result in it
                    if(args.NewItems.Contains(_result))
                    {
                        containsNow = true;
                    }
                    // See if the collection of items has our result in one of it's embedded collections
                    else
                    {
                        foreach(var item in args.NewItems)
                        {
                            var enumerableItem = item as IEnumerable<RESULT_DATA_TYPES>;
                            if(enumerableItem != null && enumerableItem.Contains(_result))
                            {
                                containsNow = true;
                                break;
                            }
                        }
                    }
                }

                bool containedBefore = false;
                if(args.OldItems != null)
                {
                    // See if a collection of items has our result in it
                    if(args.OldItems.Contains(_result))
                    {
                        containedBefore = true;
                    }
                    // See if the collection of items has our result in one of it's embedded collections
                    else
                    {
                        foreach(var item in args.OldItems)
                        {
                            var enumerableItem = item as IEnumerable<RESULT_DATA_TYPES>;
                            if(enumerableItem != null && enumerableItem.Contains(_result))
                            {
                                containedBefore = true;
                                break;
                            }
                        }
                    }
                }

                // A Reset event carries no item lists, so every item raises Checked on it
                // regardless of the two flags.
                if(containsNow || containedBefore || args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    RaisePropertyChanged("Checked");
                }
            }
        }

        /// <summary>
        /// Dependencies are set up before the list is built and before initializeDuringConstruction
        /// runs; populateListContents also selects every pickable type.
        /// </summary>
        public ResultsDataTypesSettings() : base()
        {
            setupTypeDependencies();
            populateListContents();
            initializeDuringConstruction();
        }

        /// <summary>
        /// Clears first so the result is exactly the pickable types, not a union with the previous
        /// selection.
        /// </summary>
        protected override void setOriginalDefaults()
        {
            TypesToUse.Clear();
            TypesToUse.AddRange(PICKABLE_DATA_TYPES);
        }

        /// <summary>
        /// Adds to the set that the chained constructor already filled with every pickable type, so
        /// passing {DATA_TYPE_EXAMPLE_1} still leaves both example types selected.
        /// </summary>
        public ResultsDataTypesSettings(IEnumerable<RESULT_DATA_TYPES> defaultTypes) : this()
        {
            TypesToUse.AddRange(defaultTypes);
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Copy source</param>
        public ResultsDataTypesSettings(ResultsDataTypesSettings other) : this()
        {
            // Only the selection is copied; the display list and dependency maps stay this
            // instance's own from the chained constructor.
            Copy(other);
        }

        /// <summary>
        /// Overridden in derived classes for result types and their dependencies, if any exist.
        /// </summary>
        protected virtual void setupTypeDependencies()
        {
            // Child may override to establish result data type dependencies
        }

        /// <summary>
        /// Adds result dependency relationship bi-directionally to both collections
        /// </summary>
        /// <param name="type">Result data type that depends on another</param>
        /// <param name="dependency">Result data type it depends on</param>
        protected void addTypeDependency(RESULT_DATA_TYPES type, RESULT_DATA_TYPES dependency)
        {
            // For example, addTypeDependency(DATA_TYPE_EXAMPLE_2, DATA_TYPE_EXAMPLE_1) gives
            // dependencies[EXAMPLE_2] = {EXAMPLE_1} and dependents[EXAMPLE_1] = {EXAMPLE_2};
            // repeating a pair changes nothing because the values are hash sets.
            HashSet<RESULT_DATA_TYPES> dependencyCollection;
            if(_typeToTypeDependencies.TryGetValue(type, out dependencyCollection))
            {
                dependencyCollection.Add(dependency);
            }
            else
            {
                _typeToTypeDependencies[type] = new HashSet<RESULT_DATA_TYPES> { dependency };
            }

            HashSet<RESULT_DATA_TYPES> dependentCollection;
            if(_typeToTypeDependents.TryGetValue(dependency, out dependentCollection))
            {
                dependentCollection.Add(type);
            }
            else
            {
                _typeToTypeDependents[dependency] = new HashSet<RESULT_DATA_TYPES> { type };
            }
        }



        /// <summary>
        /// Takes the other selection as it stands, without applying the dependency cascade of
        /// AddResultType.
        /// </summary>
        public void Copy(ResultsDataTypesSettings other)
        {
            TypesToUse.Clear();
            TypesToUse.AddRange(other.TypesToUse);
        }

        protected void populateListContents()
        {
            // Selecting every pickable type here makes the initial state all-checked before any
            // defaults or XML are applied.
            TypesToUse.AddRange(PICKABLE_DATA_TYPES);

            foreach(RESULT_DATA_TYPES type in PICKABLE_DATA_TYPES)
            {
                _displayList.Add(new ResultsTypeDisplayItem(type, this));
            }
        }



        public ObservableCollection<ResultsTypeDisplayItem> DisplayList { get { return _displayList; } set { if(_displayList != value) { _displayList = value; RaisePropertyChanged("DisplayList"); } } }

        /// <summary>
        /// A null element leaves the selection untouched; otherwise it is cleared, and a missing
        /// count of 0 leaves it empty.
        /// </summary>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            if(xElement != null)
            {
                TypesToUse.Clear();

                int numResultTypes = xElement.Item("NumResultsTypes", 0);
                XObjectElement xResultsToUseList = xElement.ObjectElement("ResultsToUse");
                for(int i = 0; i < numResultTypes; ++i)
                {
                    // Entries are named result1 to resultN to match toXML; a missing entry falls
                    // back to DATA_TYPE_EXAMPLE_1, and no dependency cascade is applied.
                    var type = xResultsToUseList.Item("result" + (i + 1).ToString(), RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_1);
                    TypesToUse.Add(type);
                }
            }
        }//fromXML()

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // The count is written first so fromXML knows how many numbered entries to read.
            xElement.Item("NumResultsTypes", TypesToUse.Count);
            XObjectElement xResultsToUseList = new XObjectElement("ResultsToUse", typeof(ObservableHashSet<RESULT_DATA_TYPES>));
            int i = 1;
            foreach(var t in TypesToUse)
            {
                // Numbering starts at 1 and follows the set's enumeration order, so three selected
                // types become result1, result2 and result3.
                xResultsToUseList.Item("result" + (i++).ToString(), t);
            }
            xElement.Add(xResultsToUseList);

            return xElement;
        }//toXML()

        public void RemoveResultType(RESULT_DATA_TYPES typeToRemove)
        {
            TypesToUse.Remove(typeToRemove);

            // Remove any dependent results as well
            HashSet<RESULT_DATA_TYPES> dependents;
            // Removing a type also removes, recursively, every type that depends on it: with
            // EXAMPLE_2 depending on EXAMPLE_1, unchecking EXAMPLE_1 also unchecks EXAMPLE_2.
            if(_typeToTypeDependents.TryGetValue(typeToRemove, out dependents))
            {
                foreach(RESULT_DATA_TYPES dependentType in dependents)
                {
                    RemoveResultType(dependentType);
                }
            }
        }

        public void AddResultType(RESULT_DATA_TYPES typeToAdd)
        {
            TypesToUse.Add(typeToAdd);

            // Add any dependent results as well
            HashSet<RESULT_DATA_TYPES> dependencies;
            // Adding a type also adds, recursively, the types it depends on, the reverse direction
            // of RemoveResultType: checking EXAMPLE_2 also checks EXAMPLE_1.
            if(_typeToTypeDependencies.TryGetValue(typeToAdd, out dependencies))
            {
                foreach(RESULT_DATA_TYPES dependentType in dependencies)
                {
                    AddResultType(dependentType);
                }
            }
        }
    }
}
