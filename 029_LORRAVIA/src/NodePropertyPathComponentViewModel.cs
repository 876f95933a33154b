/*
 * Base for one step of a property search path. It holds the options for the step as a map from
 * value object to display label, along with the chosen value and a caret position for editing.
 * Typed text picks the first option whose label starts with it, and each subclass decides from
 * that choice which component, if any, comes next.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public abstract class NodePropertyPathComponentViewModel : PropertyChangedRaiser
    {
        protected NodeSearchEngineService _searchService;

        private Dictionary<object, string> _possibleComponentValues;
        public Dictionary<object, string> PossibleComponentValues
        {
            get { return _possibleComponentValues; }
            protected set { _possibleComponentValues = value; }
        }

        private object _selectedComponentValue;
        /// <summary>
        /// Compares by object reference, so a newly boxed value equal to the current one still
        /// counts as a change and raises the event.
        /// </summary>
        public object SelectedComponentValue
        {
            get { return _selectedComponentValue; }
            set
            {
                if (_selectedComponentValue != value)
                {
                    object oldValue = _selectedComponentValue;
                    _selectedComponentValue = value;
                    RaisePropertyChanged(nameof(SelectedComponentValue), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Label of the chosen value, or empty text when nothing is chosen or the value is not an
        /// option key; keys compare with their own Equals, so list keys match only the same
        /// instance.
        /// </summary>
        public string SelectedComponentValueString
        {
            get
            {
                if (SelectedComponentValue == null)
                {
                    return "";
                }
                if (!PossibleComponentValues.ContainsKey(SelectedComponentValue))
                {
                    return "";
                }
                return PossibleComponentValues[SelectedComponentValue];
            }
        }

        /// <summary>
        /// Yields the component that follows the current choice, or null to end the path.
        /// </summary>
        public abstract NodePropertyPathComponentViewModel TryGenerateNextComponent(SearchPath path,
                                                                                    NodePropertySearchTokenViewModelBase searchToken);

        public int _caretIndex;
        public int CaretIndex
        {
            get { return _caretIndex; }
            set
            {
                if (_caretIndex != value)
                {
                    int oldValue = _caretIndex;
                    _caretIndex = value;
                    RaisePropertyChanged(nameof(CaretIndex), oldValue, value);
                }
            }
        }

        public NodePropertyPathComponentViewModel(NodeSearchEngineService searchService)
        {
            _searchService = searchService;
        }

        public NodePropertyPathComponentViewModel(NodeSearchEngineService searchService,
                                                  Dictionary<object, string> possibleComponentValues)
        {
            _searchService = searchService;
            PossibleComponentValues = possibleComponentValues;
        }

        /// <summary>
        /// A null or empty prefix clears the choice. Otherwise the first entry, in dictionary
        /// enumeration order, whose label starts with the prefix wins; with no match the default
        /// pair's key, null, is chosen. With the all/any options, "an" selects Any and the caret
        /// then moves to 2, the prefix length.
        /// </summary>
        public void SelectValueBeginningWith(string prefix, bool caseSensitive = false)
        {
            if (String.IsNullOrEmpty(prefix))
            {
                SelectedComponentValue = null;
            }
            else
            {
                if (!caseSensitive)
                {
                    SelectedComponentValue = PossibleComponentValues.FirstOrDefault(kvp =>
                                               kvp.Value.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase)).Key;
                }
                else
                {

                    SelectedComponentValue = PossibleComponentValues.FirstOrDefault(kvp =>
                                               kvp.Value.StartsWith(prefix)).Key;
                }
            }
            CaretIndex = prefix?.Length ?? 0;
        }
    }
}
