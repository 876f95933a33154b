/*
 * A property search token extended with a stage range and a mode for combining matches across
 * those stages. Changes to the mode or either index reach UpdateText through handlers this object
 * attaches to its own PropertyChangedExtended event, and the text comes from the GetText override.
 * Stage names are read from the editor's StageIndexToName, and editor changes to it are re-raised
 * as StageNames. DataModel builds a new NodeStagedPropertySearchTerm from the current fields on
 * every read.
 */
using GeneralLib;
using System;
using System.Collections.Generic;
using System.Linq;
using static LORRAVIA.INodeSearchTerm;

namespace LORRAVIA
{
    public class NodeStagedPropertySearchTokenViewModel : NodePropertySearchTokenViewModelBase
    {
        /// <summary>
        /// Separates the property part of the text from the stage part.
        /// </summary>
        public readonly string STAGE_INDICATOR = "@";

        #region Staged parameter fields

        private BooleanCombininatorType _stageSearchMode = BooleanCombininatorType.Any;
        public BooleanCombininatorType StageSearchMode { get => _stageSearchMode; set { if (_stageSearchMode != value) { var oldValue = _stageSearchMode; _stageSearchMode = value; RaisePropertyChanged(nameof(StageSearchMode), oldValue, value); } } }

        /// <summary>
        /// Attached to this object's own event in the constructor; a change between equal values
        /// does not rebuild the text.
        /// </summary>
        private void OnStageSearchModeChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == nameof(StageSearchMode))
            {
                var oldValue = (BooleanCombininatorType)e.OldValue;
                var newValue = (BooleanCombininatorType)e.NewValue;
                if (oldValue == newValue) return;

                UpdateText();
            }
        }

        /// <summary>
        /// Static, so the lookup is built once and shared by every instance.
        /// </summary>
        private static Dictionary<BooleanCombininatorType, string> _stageSearchModeDescDict = null;
        public Dictionary<BooleanCombininatorType, string> StageSearchModes
        {
            get
            {
                if (_stageSearchModeDescDict == null)
                {
                    // Each enum value is paired with its lowercased description, position by
                    // position, following Enum.GetValues order.
                    var enumVals = Enum.GetValues(typeof(BooleanCombininatorType)).Cast<BooleanCombininatorType>();
                    List<string> descs = enumVals.Select(x => x.GetDescription().ToLower()).ToList();
                    _stageSearchModeDescDict = enumVals.Zip(descs, (k, v) => new { k, v }).ToDictionary(kvp => kvp.k, kvp => kvp.v);
                }
                return _stageSearchModeDescDict;
            }
        }

        /// <summary>
        /// Start and end are both indices into StageNames; with both at 0, the text names the first
        /// stage on each side of the range.
        /// </summary>
        private int _stageStartIndex = 0;
        public int StageStartIndex { get => _stageStartIndex; set { if (_stageStartIndex != value) { var oldValue = _stageStartIndex; _stageStartIndex = value; RaisePropertyChanged(nameof(StageStartIndex), oldValue, value); } } }

        private int _stageEndIndex = 0;
        public int StageEndIndex { get => _stageEndIndex; set { if (_stageEndIndex != value) { var oldValue = _stageEndIndex; _stageEndIndex = value; RaisePropertyChanged(nameof(StageEndIndex), oldValue, value); } } }

        /// <summary>
        /// Either index changing rebuilds the text, and equal old and new values are ignored.
        /// </summary>
        private void OnStageIndicesChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == nameof(StageStartIndex))
            {
                var oldValue = (int)e.OldValue;
                var newValue = (int)e.NewValue;
                if (oldValue == newValue) return;

                UpdateText();
            }
            if (e.PropertyName == nameof(StageEndIndex))
            {
                var oldValue = (int)e.OldValue;
                var newValue = (int)e.NewValue;
                if (oldValue == newValue) return;

                UpdateText();
            }
        }
        /// <summary>
        /// Reads the editor's dictionary on each access rather than keeping its own copy.
        /// </summary>
        public Dictionary<int, string> StageNames => SearchEditor.StageIndexToName;

        #endregion Staged parameter fields

        #region Property, operator and value fields

        /// <summary>
        /// Every read builds a new term object from the current property, operator, value, mode and
        /// stage range.
        /// </summary>
        public override INodeSearchTerm DataModel => new NodeStagedPropertySearchTerm(PropertyPath, PropertyOperator, PropertyValue, StageSearchMode, StageStartIndex, StageEndIndex);

        #endregion Property, operator and value fields

        public NodeStagedPropertySearchTokenViewModel(NodeSearchEditorViewModel searchEditor, NodeSearchEngineService searchService) : base(searchEditor, searchService)
        {
            PropertyChangedExtended += OnStageSearchModeChanged;
            PropertyChangedExtended += OnStageIndicesChanged;

            SearchEditor.PropertyChangedExtended += OnStageIndexToNameChanged;
        }

        /// <summary>
        /// Relays the editor's StageIndexToName change, with old and new dictionaries, as a
        /// StageNames change so bindings to the names refresh.
        /// </summary>
        private void OnStageIndexToNameChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == nameof(SearchEditor.StageIndexToName))
            {
                var previousValue = args.OldValue as Dictionary<int, string>;
                var currentValue = args.NewValue as Dictionary<int, string>;
                RaisePropertyChanged(nameof(StageNames), previousValue, currentValue);
            }
        }

        /// <summary>
        /// Both indices must lie in 0..StageNames.Count-1. With three names, mode Any, start 0 and
        /// end 2, the base text gets " @ Any '&lt;name 0&gt;':'&lt;name 2&gt;'" appended. The mode
        /// is printed by its enum name, not its StageSearchModes description. Any index out of
        /// range appends " @ 'INVALID STAGES'" instead.
        /// </summary>
        protected override string GetText()
        {
            if (0 <= StageStartIndex && StageStartIndex < StageNames.Count && 0 <= StageEndIndex && StageEndIndex < StageNames.Count)
            {
                return base.GetText() + $" {STAGE_INDICATOR} {StageSearchMode} '{StageNames[StageStartIndex]}':'{StageNames[StageEndIndex]}'";
            }
            else
            {
                return base.GetText() + $" {STAGE_INDICATOR} 'INVALID STAGES'";
            }
        }

        /// <summary>
        /// Used values come from the geometry nodes' applied properties, looked up by the search
        /// service for this path and project.
        /// </summary>
        protected override List<object> GetUsedValues(SearchPath path, ICAD3DProject cadProj)
        {
            return SearchService.GetUsedValuesOfPropertyFromGeomNodesAppliedProperties(path, cadProj);
        }
    }
}
