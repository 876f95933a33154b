/*
 * Keeps the set of result data types chosen for display, the dependencies between derived types
 * and the source types they are computed from, one bindable checkbox item per pickable type, and
 * saving and loading of the selection as XML defaults. The constructor builds both dependency maps
 * and the display items before calling initializeDuringConstruction. AddResultType and
 * RemoveResultType keep the selection closed under the dependencies. Copy, fromXML and the
 * constructors write TypesToUse directly instead. Every display item listens to
 * TypesToUse.CollectionChanged, so any change to the set, by any route, reaches the UI as a change
 * of that item's Checked property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GeneralLib.Collections;
using LORRAVIA;
using System.Collections.Specialized;
using System.Xml.Linq;

namespace Examine3
{
    public class ResultsDataTypesSettings : DefaultsContainer
    {
        /// <summary>
        /// Fixed order of the types offered in the picker: populateListContents makes one display
        /// item per entry in this order, and setOriginalDefaults selects all of them. Every
        /// dependency registered in setupTypeDependencies is itself in this list, so selecting the
        /// whole list already satisfies every dependency.
        /// </summary>
        public static readonly IList<SOLID_DATA_TYPES> PICKABLE_DATA_TYPES =
            new ReadOnlyCollection<SOLID_DATA_TYPES>(new[]
            {
                SOLID_DATA_TYPES.SIGMA_1,
                SOLID_DATA_TYPES.SIGMA_2,
                SOLID_DATA_TYPES.SIGMA_3,
                SOLID_DATA_TYPES.MEAN_STRESS,
                SOLID_DATA_TYPES.DIFFERENTIAL_STRESS,
                SOLID_DATA_TYPES.VON_MISES_STRESS,
                SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO,
                SOLID_DATA_TYPES.SIGMA3_OVER_SIGMA1,
                SOLID_DATA_TYPES.SIGMA_XX,
                SOLID_DATA_TYPES.SIGMA_YY,
                SOLID_DATA_TYPES.SIGMA_ZZ,
                SOLID_DATA_TYPES.SIGMA_XY,
                SOLID_DATA_TYPES.SIGMA_YZ,
                SOLID_DATA_TYPES.SIGMA_XZ,
                SOLID_DATA_TYPES.DISPLACEMENT_X,
                SOLID_DATA_TYPES.DISPLACEMENT_Y,
                SOLID_DATA_TYPES.DISPLACEMENT_Z,
                SOLID_DATA_TYPES.TOTAL_DISPLACEMENT,
                SOLID_DATA_TYPES.STRENGTH_FACTOR,
                SOLID_DATA_TYPES.NORMAL_DISPLACEMENT,
                SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT,
                SOLID_DATA_TYPES.NORMAL_STRESS,
                SOLID_DATA_TYPES.SHEAR_STRESS,
                SOLID_DATA_TYPES.SLIP_TENDENCY,
                SOLID_DATA_TYPES.DILATION_TENDENCY,
            });

        public override string DescriptionString { get { return "results to show"; } }
        protected override string defaultFileName { get { return "DataTypesDefaults.xml"; } }

        #region Dependency static maps
        /// <summary>
        /// Maps a derived type to the source types it needs; AddResultType walks it to pull those
        /// sources in. These are per-instance maps, filled by setupTypeDependencies in every
        /// constructor.
        /// </summary>
        Dictionary<SOLID_DATA_TYPES, HashSet<SOLID_DATA_TYPES>> _typeToTypeDependencies =
            new Dictionary<SOLID_DATA_TYPES, HashSet<SOLID_DATA_TYPES>>();
        /// <summary>
        /// Inverse of the map above: maps a source type to the derived types that use it, which
        /// RemoveResultType walks to drop them. For example, after setup, SIGMA_3 maps to seven
        /// derived types.
        /// </summary>
        Dictionary<SOLID_DATA_TYPES, HashSet<SOLID_DATA_TYPES>> _typeToTypeDependents =
            new Dictionary<SOLID_DATA_TYPES, HashSet<SOLID_DATA_TYPES>>();
        #endregion //Dependency static maps

        /// <summary>
        /// The live selection; as a hash set, a repeated add leaves one entry. Display items
        /// subscribe to its CollectionChanged event, so it must exist before populateListContents
        /// runs.
        /// </summary>
        public ObservableHashSet<SOLID_DATA_TYPES> TypesToUse = new ObservableHashSet<SOLID_DATA_TYPES>();

        /// <summary>
        /// The dependency maps and display items are built before initializeDuringConstruction, so
        /// any change that call makes to TypesToUse is already seen by the display items' handlers.
        /// </summary>
        public ResultsDataTypesSettings()
        {
            setupTypeDependencies();
            populateListContents();

            initializeDuringConstruction();
        }

        /// <summary>
        /// Clears the selection, then selects every pickable type; both steps raise change events
        /// that the display items react to.
        /// </summary>
        protected override void setOriginalDefaults()
        {
            TypesToUse.Clear();
            TypesToUse.AddRange(PICKABLE_DATA_TYPES);
        }

        /// <summary>
        /// The given types are added on top of what the parameterless constructor left in the set.
        /// AddRange writes to the set directly, so the sources these types depend on are not added
        /// for them.
        /// </summary>
        public ResultsDataTypesSettings(IEnumerable<SOLID_DATA_TYPES> defaultTypes) : this()
        {
            TypesToUse.AddRange(defaultTypes);
        }

        /// <summary>
        /// Only the selection is taken from the other instance; the dependency maps and display
        /// items are this instance's own, built by the chained parameterless constructor.
        /// </summary>
        public ResultsDataTypesSettings(ResultsDataTypesSettings other) : this()
        {
            Copy(other);
        }

        /// <summary>
        /// Each call pairs a derived type with one source type. For example, TOTAL_DISPLACEMENT is
        /// paired with the three displacement components it is computed from. No type registered as
        /// a source is also registered as a derived type, so the recursion in AddResultType and
        /// RemoveResultType is at most one level deep.
        /// </summary>
        protected void setupTypeDependencies()
        {
            addTypeDependency(SOLID_DATA_TYPES.STRENGTH_FACTOR, SOLID_DATA_TYPES.SIGMA_1);
            addTypeDependency(SOLID_DATA_TYPES.STRENGTH_FACTOR, SOLID_DATA_TYPES.SIGMA_2);
            addTypeDependency(SOLID_DATA_TYPES.STRENGTH_FACTOR, SOLID_DATA_TYPES.SIGMA_3);
            addTypeDependency(SOLID_DATA_TYPES.TOTAL_DISPLACEMENT, SOLID_DATA_TYPES.DISPLACEMENT_X);
            addTypeDependency(SOLID_DATA_TYPES.TOTAL_DISPLACEMENT, SOLID_DATA_TYPES.DISPLACEMENT_Y);
            addTypeDependency(SOLID_DATA_TYPES.TOTAL_DISPLACEMENT, SOLID_DATA_TYPES.DISPLACEMENT_Z);
            addTypeDependency(SOLID_DATA_TYPES.MEAN_STRESS, SOLID_DATA_TYPES.SIGMA_1);
            addTypeDependency(SOLID_DATA_TYPES.MEAN_STRESS, SOLID_DATA_TYPES.SIGMA_2);
            addTypeDependency(SOLID_DATA_TYPES.MEAN_STRESS, SOLID_DATA_TYPES.SIGMA_3);
            addTypeDependency(SOLID_DATA_TYPES.DIFFERENTIAL_STRESS, SOLID_DATA_TYPES.SIGMA_1);
            addTypeDependency(SOLID_DATA_TYPES.DIFFERENTIAL_STRESS, SOLID_DATA_TYPES.SIGMA_2);
            addTypeDependency(SOLID_DATA_TYPES.DIFFERENTIAL_STRESS, SOLID_DATA_TYPES.SIGMA_3);
            addTypeDependency(SOLID_DATA_TYPES.VON_MISES_STRESS, SOLID_DATA_TYPES.SIGMA_1);
            addTypeDependency(SOLID_DATA_TYPES.VON_MISES_STRESS, SOLID_DATA_TYPES.SIGMA_2);
            addTypeDependency(SOLID_DATA_TYPES.VON_MISES_STRESS, SOLID_DATA_TYPES.SIGMA_3);
            addTypeDependency(SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO, SOLID_DATA_TYPES.SIGMA_1);
            addTypeDependency(SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO, SOLID_DATA_TYPES.SIGMA_2);
            addTypeDependency(SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO, SOLID_DATA_TYPES.SIGMA_3);
            addTypeDependency(SOLID_DATA_TYPES.SIGMA3_OVER_SIGMA1, SOLID_DATA_TYPES.SIGMA_1);
            addTypeDependency(SOLID_DATA_TYPES.SIGMA3_OVER_SIGMA1, SOLID_DATA_TYPES.SIGMA_3);
            addTypeDependency(SOLID_DATA_TYPES.SPALLING, SOLID_DATA_TYPES.SIGMA_1);
            addTypeDependency(SOLID_DATA_TYPES.SPALLING, SOLID_DATA_TYPES.SIGMA_3);
        }

        /// <summary>
        /// Records the pair in both directions, creating the set the first time a key is seen; sets
        /// make a repeated pair harmless. After the three STRENGTH_FACTOR calls,
        /// _typeToTypeDependencies[STRENGTH_FACTOR] holds SIGMA_1, SIGMA_2 and SIGMA_3, and
        /// _typeToTypeDependents[SIGMA_1] contains STRENGTH_FACTOR.
        /// </summary>
        protected void addTypeDependency(SOLID_DATA_TYPES type, SOLID_DATA_TYPES dependency)
        {
            HashSet<SOLID_DATA_TYPES> deps;
            if(_typeToTypeDependencies.TryGetValue(type, out deps))
            {
                deps.Add(dependency);
            }
            else
            {
                _typeToTypeDependencies[type] = new HashSet<SOLID_DATA_TYPES>() {dependency};
            }

            HashSet<SOLID_DATA_TYPES> inverseDeps;
            if (_typeToTypeDependents.TryGetValue(dependency, out inverseDeps))
            {
                inverseDeps.Add(type);
            }
            else
            {
                _typeToTypeDependents[dependency] = new HashSet<SOLID_DATA_TYPES>() {type};
            }
        }

        /// <summary>
        /// Replaces only the selection, not the maps or display list, going through Clear and
        /// AddRange so display items are notified. No dependency closure is applied to the copied
        /// types.
        /// </summary>
        public void Copy(ResultsDataTypesSettings other)
        {
            TypesToUse.Clear();
            TypesToUse.AddRange(other.TypesToUse);
        }


        
        #region UI/Binding Support
        /// <summary>
        /// One picker row bound to a single type: Checked reads and writes that type's membership
        /// in the owning settings' TypesToUse.
        /// </summary>
        public class ResultsTypeDisplayItem : PropertyChangedRaiser
        {
            ResultsDataTypesSettings _settings;
            SOLID_DATA_TYPES _result;

            /// <summary>
            /// The getter reads the live set. The setter routes through AddResultType or
            /// RemoveResultType, so checking a derived row also checks its sources, and unchecking
            /// a source row unchecks every row derived from it. The setter raises nothing itself;
            /// the notification arrives through OnResultsToUseChanged.
            /// </summary>
            public bool Checked
            {
                get { return _settings.TypesToUse.Contains(_result); }
                set
                {
                    if (value)
                    {
                        _settings.AddResultType(_result);
                    }
                    else
                    {
                        _settings.RemoveResultType(_result);
                    }
                }
            }

            //For display - access rarely
            public string Text { get; protected set; }

            /// <summary>
            /// Text comes from the type's description once, at construction. The subscription makes
            /// the item react to every later change of the owning selection.
            /// </summary>
            public ResultsTypeDisplayItem(SOLID_DATA_TYPES type, ResultsDataTypesSettings settings)
            {
                _result = type;
                Text = type.GetDescription();
                _settings = settings;

                _settings.TypesToUse.CollectionChanged += OnResultsToUseChanged;
            }



            /// <summary>
            /// Raises Checked as changed when this item's type appears in the event's new or old
            /// items, either directly or inside an element that is itself an IEnumerable of types
            /// (a range passed as one item), or when the action is Reset. Adding SPALLING through
            /// AddResultType raises events for SPALLING, SIGMA_1 and SIGMA_3, and each row reacts
            /// only to its own type.
            /// </summary>
            public void OnResultsToUseChanged(object sender, NotifyCollectionChangedEventArgs args)
            {
                //If we add or remove this type, or mass change anything, notify that this item has changed

                bool result = false;
                // NewItems and OldItems can be null depending on the action, so each list is
                // checked before it is searched.
                if(args.NewItems != null)
                {
                    if (args.NewItems.Contains(_result))
                        result = true;
                    else
                    {
                        foreach (object t in args.NewItems)
                        {
                            if(t is IEnumerable<SOLID_DATA_TYPES>)
                            {
                                if (((IEnumerable<SOLID_DATA_TYPES>)t).Contains(_result))
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                bool result2 = false;
                if (args.OldItems != null)
                {
                    if (args.OldItems.Contains(_result))
                        result2 = true;
                    else
                    {
                        foreach(object d in args.OldItems)
                        {
                            if(d is IEnumerable<SOLID_DATA_TYPES>)
                            {
                                if (((IEnumerable<SOLID_DATA_TYPES>)d).Contains(_result))
                                {
                                    result2 = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                //If we're cleared, this is also a change
                if(result || result2 || 
                    args.Action == NotifyCollectionChangedAction.Reset)
                {
                    RaisePropertyChanged("Checked");
                }
            }

        }

        /// <summary>
        /// The items the UI binds to, one per pickable type, created once by populateListContents;
        /// assigning a different collection raises DisplayList as changed.
        /// </summary>
        ObservableCollection<ResultsTypeDisplayItem> _displayList = new ObservableCollection<ResultsTypeDisplayItem>();
        protected void populateListContents()
        {
            foreach(SOLID_DATA_TYPES type in PICKABLE_DATA_TYPES)
            {
                _displayList.Add(new ResultsTypeDisplayItem(type, this));
            }
        }
        public ObservableCollection<ResultsTypeDisplayItem> DisplayList
        {
            get { return _displayList; }
            set
            {
                if (_displayList != value)
                {
                    _displayList = value;
                    RaisePropertyChanged("DisplayList");
                }
            }
        }        
        #endregion //UI/Binding Support

        #region Save and Load Defaults
        /// <summary>
        /// Rebuilds the selection from the NumResultsTypes count and the numbered children result1
        /// to resultN under ResultsToUse. A missing count reads as 0 and leaves the selection
        /// empty; a missing child reads as SIGMA_1. For example, a count of 3 with only result1 and
        /// result2 present adds SIGMA_1 for result3. A null element leaves the selection untouched.
        /// Read types go straight into the set, with no dependency closure, and duplicates
        /// collapse.
        /// </summary>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            if (xElement != null)
            {
                //Num results types - also used for reading in version 1.1.5 with num results measures, so we try to check
                TypesToUse.Clear();
                int numToRead = xElement.Item("NumResultsTypes", 0); //0 is an invalid number, but a backup
                
                XObjectElement resultsToUseNode = xElement.ObjectElement("ResultsToUse");
                for (int i = 0; i < numToRead; i++)
                {
                    SOLID_DATA_TYPES readValue = resultsToUseNode.Item("result" + (i+1).ToString(), SOLID_DATA_TYPES.SIGMA_1);
                    TypesToUse.Add(readValue);
                }
            }
        }

        /// <summary>
        /// Writes the same layout that fromXML reads: the count, then one child per selected type
        /// numbered from result1, in the set's enumeration order.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item("NumResultsTypes", TypesToUse.Count);
            XObjectElement resultsEl = new XObjectElement("ResultsToUse", typeof(ObservableHashSet<SOLID_DATA_TYPES>));
            int ctr = 1;
            foreach (SOLID_DATA_TYPES t in TypesToUse)
            {
                resultsEl.Item("result" + (ctr++).ToString(), t);
            }
            xElement.Add(resultsEl);

            return xElement;
        }


        #endregion //Save and Load Defaults


        /// <summary>
        /// Removes the type, then recursively every type registered as depending on it. Removing
        /// SIGMA_3 also removes STRENGTH_FACTOR, MEAN_STRESS, DIFFERENTIAL_STRESS,
        /// VON_MISES_STRESS, ANGELIER_STRESS_RATIO, SIGMA3_OVER_SIGMA1 and SPALLING, and each of
        /// those has no dependents of its own.
        /// </summary>
        public void RemoveResultType(SOLID_DATA_TYPES typeToRemove)
        {
            TypesToUse.Remove(typeToRemove);
            HashSet<SOLID_DATA_TYPES> dependents;
            if (_typeToTypeDependents.TryGetValue(typeToRemove, out dependents))
            {
                foreach (SOLID_DATA_TYPES type in dependents)
                {
                    RemoveResultType(type);
                }
            }
        }

        /// <summary>
        /// Adds the type, then recursively every source it depends on. Adding SPALLING also adds
        /// SIGMA_1 and SIGMA_3, which have no dependencies, so the recursion stops there.
        /// </summary>
        public void AddResultType(SOLID_DATA_TYPES typeToAdd)
        {
            //Forces check to see if dependency changes results
            TypesToUse.Add(typeToAdd);
            HashSet<SOLID_DATA_TYPES> deps;
            if (_typeToTypeDependencies.TryGetValue(typeToAdd, out deps))
            {
                foreach (SOLID_DATA_TYPES type in deps)
                {
                    AddResultType(type);
                }
            }
        }
    }
}
