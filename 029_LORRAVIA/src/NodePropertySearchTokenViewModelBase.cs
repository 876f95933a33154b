/*
 * Backs a search token made of a prefix, a property path, a comparison operator and a value, where
 * the path is built one component at a time. The component collection, the path, the operator and
 * the value are each watched through extended change events, and a change to one drives
 * recomputation of the state that depends on it. Selecting a component value removes every later
 * component, resets operator and value, and may append a follow-on component, after which the path
 * is rebuilt. A path change in turn refreshes the offered operators, the offered values, the text
 * and the completeness flag. Offered values also follow the editor's active project and that
 * project's used-property collection.
 */
using DevExpress.Mvvm;
using GeneralLib;
using LORRAVIA.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using TypeDecorator = LORRAVIA.TypeDecorator;

namespace LORRAVIA
{
    /// <summary>
    /// Every derived property here is read-only and refreshed through its protected Update method.
    /// That method raises an extended change event carrying old and new values only when the stored
    /// value changes. Subclasses can override GetText, GetUsedValues and
    /// GetPossiblePropertyOperators.
    /// </summary>
    public abstract class NodePropertySearchTokenViewModelBase : NodeSearchTokenViewModelBase
    {
        /// <summary>
        /// Placed before the path in the token text by GetText.
        /// </summary>
        public readonly string PREFIX = "$";

        public ObservableCollection<NodePropertyPathComponentViewModel> PropertyPathComponents { get; } =
            new ObservableCollection<NodePropertyPathComponentViewModel>();
        /// <summary>
        /// Moves the selection listener from removed components to added ones, so only components
        /// in the collection can drive the path. It then rebuilds the path after any add, remove or
        /// replace.
        /// </summary>
        private void OnPropertyPathComponentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var npc in e.OldItems.Cast<NodePropertyPathComponentViewModel>())
                    npc.PropertyChangedExtended -= OnPropertyPathComponentSelectedValueChanged;

            if (e.NewItems != null)
                foreach (var npc in e.NewItems.Cast<NodePropertyPathComponentViewModel>())
                    npc.PropertyChangedExtended += OnPropertyPathComponentSelectedValueChanged;

            UpdatePropertyPath();
        }

        private SearchPath _propertyPath = null;
        public SearchPath PropertyPath
        {
            get { return _propertyPath; }
        }

        /// <summary>
        /// Runs for this object's own change events, and refreshes the dependents only when the
        /// path object actually differs.
        /// </summary>
        private void OnPropertyPathChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName != nameof(PropertyPath))
                return;

            var oldPath = e.OldValue as SearchPath;
            var newPath = e.NewValue as SearchPath;
            if (oldPath == newPath)
                return;

            UpdatePossiblePropertyOperators();
            UpdatePossiblePropertyValues();
            UpdateText();
            UpdateIsPropertyPathComplete();
        }

        /// <summary>
        /// Rebuilds the path from the current components on every call. The field is written even
        /// while notification is suppressed; only the event is withheld, and with it the refresh of
        /// operators, values, text and completeness.
        /// </summary>
        protected void UpdatePropertyPath()
        {
            var oldPath = _propertyPath;

            _propertyPath = GetSearchPath(PropertyPathComponents);

            if (_propertyPath != oldPath && !IsSuppressPropertyPathNotifyOnUpdate)
                RaisePropertyChanged(nameof(PropertyPath), oldPath, _propertyPath);
        }

        private bool _isPropertyPathComplete = false;
        public bool IsPropertyPathComplete
        {
            get { return _isPropertyPathComplete; }
        }

        protected void UpdateIsPropertyPathComplete()
        {
            var oldVal = _isPropertyPathComplete;

            _isPropertyPathComplete = GetIsPropertyPathComplete(PropertyPathComponents);

            if (_isPropertyPathComplete != oldVal)
                RaisePropertyChanged(nameof(IsPropertyPathComplete), oldVal, _isPropertyPathComplete);
        }

        /// <summary>
        /// Set by ClearBeyond around its removals, so that each RemoveAt does not raise a path
        /// change of its own. Each RemoveAt rebuilds the path through the collection handler.
        /// </summary>
        public bool IsSuppressPropertyPathNotifyOnUpdate { get; private set; } = false;

        public void BeginSuppressPropertyPathNotifyOnUpdate()
        {
            IsSuppressPropertyPathNotifyOnUpdate = true;
        }

        public void EndSuppressPropertyPathNotifyOnUpdate()
        {
            IsSuppressPropertyPathNotifyOnUpdate = false;
        }

        private PropertyComparisonOperator? _propertyOperator = null;
        public PropertyComparisonOperator? PropertyOperator
        {
            get { return _propertyOperator; }

            set
            {
                if (_propertyOperator != value)
                {
                    PropertyComparisonOperator? oldVal = _propertyOperator;

                    _propertyOperator = value;

                    RaisePropertyChanged(nameof(PropertyOperator), oldVal, value);
                }
            }
        }
        /// <summary>
        /// Refreshes only the selected flag and the text, because the offered operators depend on
        /// the path, not on the chosen operator.
        /// </summary>
        private void OnPropertyOperatorChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName != nameof(PropertyOperator))
                return;

            if (e.OldValue == e.NewValue)
                return;

            UpdateIsPropertyOperatorSelected();
            UpdateText();
        }

        private bool _isPropertyOperatorSelected = false;

        public bool IsPropertyOperatorSelected
        {
            get { return _isPropertyOperatorSelected; }
        }

        protected void UpdateIsPropertyOperatorSelected()
        {
            var oldVal = _isPropertyOperatorSelected;

            _isPropertyOperatorSelected = PropertyOperator != null;

            if (_isPropertyOperatorSelected != oldVal)
                RaisePropertyChanged(nameof(IsPropertyOperatorSelected), oldVal, _isPropertyOperatorSelected);
        }

        private Dictionary<PropertyComparisonOperator, string> _possiblePropertyOperators = null;


        public Dictionary<PropertyComparisonOperator, string> PossiblePropertyOperators
        {
            get { return _possiblePropertyOperators; }
        }

        protected void UpdatePossiblePropertyOperators()
        {
            // The leaf is the last property-info component, even if type-decorator or parameter
            // components follow it. With no property-info component the leaf is null and every
            // operator is offered.
            var leafComponent = PropertyPathComponents.OfType<NodePropertyPathPropertyInfoComponentViewModel>().Any() ? PropertyPathComponents.OfType<NodePropertyPathPropertyInfoComponentViewModel>().Last() : null;
            var oldDict = _possiblePropertyOperators;

            _possiblePropertyOperators = GetPossiblePropertyOperators(PropertyPath, leafComponent);

            if (_possiblePropertyOperators != oldDict)
                RaisePropertyChanged(nameof(PossiblePropertyOperators), oldDict, _possiblePropertyOperators);
        }

        private object _propertyValue = null;
        public object PropertyValue
        {
            get
            {
                return _propertyValue;
            }
            set
            {
                // A null assignment is stored as an empty string, so the handlers that run after a
                // set always read a non-null value.
                object newVal = value;
                if (value == null)
                    newVal = "";

                if (_propertyValue != newVal)
                {
                    object oldVal = _propertyValue;

                    _propertyValue = newVal;

                    RaisePropertyChanged(nameof(PropertyValue), oldVal, newVal);
                }
            }
        }
        /// <summary>
        /// Runs for this object's own change events and recomputes the three value flags before the
        /// text.
        /// </summary>
        private void OnPropertyValueChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName != nameof(PropertyValue))
                return;

            if (e.OldValue == e.NewValue)
                return;

            UpdateIsPropertyValueTextEditable();
            UpdateIsPropertyValueCustomTemplate();
            UpdateIsPropertyValueSelected();
            UpdateText();
        }

        private bool _isPropertyValueTextEditable = false;
        public bool IsPropertyValueTextEditable
        {
            get { return _isPropertyValueTextEditable; }
        }

        protected void UpdateIsPropertyValueTextEditable()
        {
            var oldVal = _isPropertyValueTextEditable;

            // True only for a non-null value whose runtime type passes IsStringEditableType.
            _isPropertyValueTextEditable = PropertyValue != null && PropertyValue.GetType().IsStringEditableType();

            if (_isPropertyValueTextEditable != oldVal)
                RaisePropertyChanged(nameof(IsPropertyValueTextEditable), oldVal, _isPropertyValueTextEditable);
        }

        private bool _isPropertyValueCustomTemplate = false;
        public bool IsPropertyValueCustomTemplate
        {
            get { return _isPropertyValueCustomTemplate; }
        }

        protected void UpdateIsPropertyValueCustomTemplate()
        {
            var oldVal = _isPropertyValueCustomTemplate;

            var type = PropertyValue.GetType();
            // True for a value whose type is neither string-editable nor an enum.
            _isPropertyValueCustomTemplate = PropertyValue != null && !type.IsStringEditableType() && !type.IsEnum;

            if (_isPropertyValueCustomTemplate != oldVal)
                RaisePropertyChanged(nameof(IsPropertyValueCustomTemplate), oldVal, _isPropertyValueCustomTemplate);
        }

        private bool _isPropertyValueSelected = false;

        public bool IsPropertyValueSelected
        {
            get { return _isPropertyValueSelected; }
        }

        protected void UpdateIsPropertyValueSelected()
        {
            var oldVal = _isPropertyValueSelected;

            _isPropertyValueSelected = PropertyValue != null;

            if (_isPropertyValueSelected != oldVal)
                RaisePropertyChanged(nameof(IsPropertyValueSelected), oldVal, _isPropertyValueSelected);
        }

        private IList _possiblePropertyValues = null;
        public IList PossiblePropertyValues
        {
            get { return _possiblePropertyValues; }
        }

        /// <summary>
        /// Raises whenever the list object differs. With no active project
        /// GetPossiblePropertyValues builds a new empty list on each call, so that case raises on
        /// every refresh.
        /// </summary>
        protected void UpdatePossiblePropertyValues()
        {
            var oldList = _possiblePropertyValues;

            _possiblePropertyValues = GetPossiblePropertyValues(PropertyPath);

            if (_possiblePropertyValues != oldList)
                RaisePropertyChanged(nameof(PossiblePropertyValues), oldList, _possiblePropertyValues);
        }

        private string _text = null;
        public override string Text
        {
            get { return _text; }
        }

        /// <summary>
        /// Text is only ever written here, and every handler that reacts to a change of path,
        /// operator or value ends by calling this.
        /// </summary>
        protected void UpdateText()
        {
            var oldVal = _text;

            _text = GetText();

            if (_text != oldVal)
                RaisePropertyChanged(nameof(Text), oldVal, _text);
        }

        /// <summary>
        /// Handlers are attached before the first component is added, so that Add already
        /// subscribes to the component and computes the initial path through the collection
        /// handler. The first component offers the service's searchable type decorators.
        /// </summary>
        public NodePropertySearchTokenViewModelBase(NodeSearchEditorViewModel searchEditor, NodeSearchEngineService searchService)
            : base(searchEditor, searchService)
        {
            PropertyPathComponents.CollectionChanged += OnPropertyPathComponentsCollectionChanged;
            this.PropertyChangedExtended += OnPropertyOperatorChanged;
            this.PropertyChangedExtended += OnPropertyValueChanged;
            this.PropertyChangedExtended += OnPropertyPathChanged;
            SearchEditor.PropertyChangedExtended += OnActiveProjectViewContextChanged;

            PropertyPathComponents.Add(new NodePropertyPathTypeDecoratorComponentViewModel(SearchService,
                SearchService.GetSearchableTypeDecorators()));
        }

        /// <summary>
        /// Chooses the staged token class when the first dot-separated segment is,
        /// case-insensitively, the start of a staged type decorator's name. The first decorator
        /// whose name matches wins; no match gives TypeDecorator.EMPTY and a plain token.
        /// </summary>
        public static NodePropertySearchTokenViewModelBase FromText(string text, NodeSearchEditorViewModel searchEditor, NodeSearchEngineService searchService)
        {
            var componentStrs = text.Split('.');

            if (componentStrs.Length == 0)
                return new NodePropertySearchTokenViewModel(searchEditor, searchService);

            NodePropertySearchTokenViewModelBase vm;

            var firstComponent = searchService.GetSearchableTypeDecorators().FirstOrElse(td => td.Name.StartsWith(componentStrs[0], StringComparison.InvariantCultureIgnoreCase),
                TypeDecorator.EMPTY);

            if(firstComponent.Kind == TypeDecoratorKind.STAGED)
            {
                vm = new NodeStagedPropertySearchTokenViewModel(searchEditor, searchService);
            }
            else
            {
                vm = new NodePropertySearchTokenViewModel(searchEditor, searchService);
            }

            // Each segment is applied to the component at the same index, and a selection can
            // append the component for the next segment. For text "a.b.c", if selecting "a"
            // produces no follow-on component, the loop stops after the first segment and "b" and
            // "c" are ignored.
            for (int i = 0; i < componentStrs.Length; i++)
            {
                if (vm.PropertyPathComponents.Count <= i)
                    break;

                vm.PropertyPathComponents[i].SelectValueBeginningWith(componentStrs[i], false);
            }
            return vm;
        }

        /// <summary>
        /// Cuts the path back to the changed component, then asks that component for a successor
        /// based on the truncated path and appends it if one is produced. The Add also rebuilds the
        /// path through the collection handler; the closing UpdatePropertyPath covers the case
        /// where nothing was added.
        /// </summary>
        private void OnPropertyPathComponentSelectedValueChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (!(sender is NodePropertyPathComponentViewModel component))
                return;

            if (args.PropertyName != nameof(NodePropertyPathComponentViewModel.SelectedComponentValue))
                return;

            if (args.OldValue == args.NewValue)
                return;

            var index = PropertyPathComponents.IndexOf(component);
            ClearBeyond(index);

            var newComponent = component.TryGenerateNextComponent(PropertyPath, this);

            if (newComponent != null)
                PropertyPathComponents.Add(newComponent);

            UpdatePropertyPath();
        }

        /// <summary>
        /// Moves the used-properties subscription from the old project to the new one, so only the
        /// active project's changes refresh the offered values.
        /// </summary>
        private void OnActiveProjectViewContextChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName != nameof(NodeSearchEditorViewModel.ActiveProjectViewContext))
                return;

            if (args.OldValue is CADProjectViewContext oldContext)
                oldContext.CADProject.UsedProperties.CollectionChanged -= OnUsedPropertiesCollectionChanged;

            if (args.NewValue is CADProjectViewContext newContext)
                newContext.CADProject.UsedProperties.CollectionChanged += OnUsedPropertiesCollectionChanged;

            UpdatePossiblePropertyValues();
        }

        private bool _isSuppressHandleUsedPropertiesCollectionChanged = false;

        private void BeginSuppressHandleUsedPropertiesCollectionChanged()
        {
            _isSuppressHandleUsedPropertiesCollectionChanged = true;
        }

        private void EndSuppressHandleUsedPropertiesCollectionChanged()
        {
            _isSuppressHandleUsedPropertiesCollectionChanged = false;
        }

        /// <summary>
        /// The flag makes a nested call return at once, so a refresh that itself changes
        /// UsedProperties does not recurse.
        /// </summary>
        private void OnUsedPropertiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_isSuppressHandleUsedPropertiesCollectionChanged)
                return;

            BeginSuppressHandleUsedPropertiesCollectionChanged();
            UpdatePossiblePropertyValues();
            EndSuppressHandleUsedPropertiesCollectionChanged();
        }

        /// <summary>
        /// Removes every component after index, re-checking Count after each removal; for example,
        /// index 1 in a list of four removes the items at 2 and 3. Operator and value are reset
        /// because they were chosen for the old path. Path notification is withheld during the
        /// removals and left to the closing UpdatePropertyPath, which compares against the path
        /// already stored during them.
        /// </summary>
        private void ClearBeyond(int index)
        {
            BeginSuppressPropertyPathNotifyOnUpdate();
            while(index + 1 < PropertyPathComponents.Count)
            {
                PropertyPathComponents.RemoveAt(index + 1);
            }

            PropertyOperator = null;
            PropertyValue = null;

            EndSuppressPropertyPathNotifyOnUpdate();

            UpdatePropertyPath();
        }

        /// <summary>
        /// Maps each component to a path element: a type decorator component gives its selected
        /// decorator, and a property-info component gives its selected possible properties. A
        /// selector parameter gives its selected value, and a collection parameter counts only when
        /// its value is a BooleanCombininatorType. TakeWhile keeps the leading run of mapped
        /// elements, so decorator, property-info, collection-parameter-without-combinator,
        /// property-info yields a path of just the first two.
        /// </summary>
        private SearchPath GetSearchPath(IList<NodePropertyPathComponentViewModel> propertyPathComponents)
        {

            return SearchPath.ParseList(propertyPathComponents.Select(vm =>
            {
                if (vm is NodePropertyPathTypeDecoratorComponentViewModel tv)
                {
                    return (object)tv.SelectedTypeDecorator;
                }
                if (vm is NodePropertyPathPropertyInfoComponentViewModel vm2)
                {
                    return new SearchPathPropertyInfoComponent(vm2.SelectedPossibleProperties);
                }
                if (vm is NodePropertyPathSelectorParameterComponentViewModel vm3)
                {
                    return new SearchPathSelectorParameterComponent(vm3.SelectedComponentValue);
                }
                if (vm is NodePropertyPathCollectionParameterComponentViewModel vm4)
                {
                    if (vm4.SelectedComponentValue is BooleanCombininatorType bct)
                    {
                        return new SearchPathCollectionParameterComponent(bct);
                    }
                }
                return null;
            }).TakeWhile(s => s != null).ToList());
        }

        /// <summary>
        /// All returns true for an empty list; otherwise a single component without a selection
        /// string makes the path incomplete.
        /// </summary>
        private bool GetIsPropertyPathComplete(IList<NodePropertyPathComponentViewModel> propertyPathComponents)
        {
            return propertyPathComponents.All(vm => !string.IsNullOrEmpty(vm.SelectedComponentValueString));
        }

        protected virtual string GetText()
        {
            // Concatenates with no separators, and a null operator or value adds nothing to the
            // string.
            return PREFIX + PropertyPath.ToString() + PropertyOperator + PropertyValue;
        }

        /// <summary>
        /// Needs an active project view context; with none the list is empty.
        /// </summary>
        public List<object> GetPossiblePropertyValues(SearchPath path)
        {
            var context = SearchEditor.ActiveProjectViewContext;
            if (context == null)
                return new List<object>();
            return GetUsedValues(path, context.CADProject);
        }

        protected virtual List<object> GetUsedValues(SearchPath path, ICAD3DProject cadProj)
        {
            // By default the values are those the service reads for the path's property from the
            // project's leaf geometry nodes.
            return SearchService.GetUsedValuesOfPropertyFromLeafGeomNodes(path, cadProj);
        }

        protected virtual Dictionary<PropertyComparisonOperator, string> GetPossiblePropertyOperators(SearchPath path, NodePropertyPathPropertyInfoComponentViewModel component)
        {
            // The service's operators are deduplicated before ToDictionary, which throws on a
            // repeated key. With a leaf, the operators valid for any of its selected properties
            // are merged the same way, giving their union keyed by operator with its description
            // as value.
            if (component == null)
                return SearchService.AllPropertyComparisonOperators.Distinct().Select(x => Tuple.Create(x, x.GetDescription())).ToDictionary(kvp => kvp.Item1, kvp => kvp.Item2);

            var properties = component.SelectedPossibleProperties;
            var operators = properties.SelectMany(p => SearchService.GetValidComparisonOperators(path, p)).Distinct().Select(x => Tuple.Create(x, x.GetDescription())).ToDictionary(kvp => kvp.Item1, kvp => kvp.Item2);
            return operators;
        }
    }
}
