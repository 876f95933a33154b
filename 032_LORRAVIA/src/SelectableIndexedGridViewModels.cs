/*
 * Generic grid view models that list indexed components with selection and visibility check boxes.
 * The grid base class owns a model collection and wraps it in an ObservableCollectionViewModel.
 * That wrapper makes an item view model for each component through the subclass's ViewModelCreator
 * and maps items back with ModelExtractor. Each item mirrors its component's IsSelected and
 * IsExplicitlyVisible in both directions.
 */
using System;
using LORRAVIA.UserInterface;
using System.ComponentModel.DataAnnotations;

namespace LORRAVIA
{
	public abstract class SelectableIndexedBaseGridViewModel<ItemVMType, SelectableIndexedComponentVMType> : SelectableItemsGridUCVM<ItemVMType>
		where ItemVMType : SelectableIndexedGridItemViewModel<SelectableIndexedComponentVMType>
		where SelectableIndexedComponentVMType: IndexedComponentViewModel
	{
		/// <summary>
		/// Read inside the base constructor, before a derived constructor body has run. Its getter
		/// must therefore not depend on fields the derived constructor sets.
		/// </summary>
		protected abstract Func<SelectableIndexedComponentVMType, ItemVMType> ViewModelCreator { get; }
		private Func<ItemVMType, SelectableIndexedComponentVMType> ModelExtractor;

		public SelectableIndexedBaseGridViewModel()
		{
			ModelExtractor = (vm) => { return vm.IndexedComponent; };
            CollectionModel = new SuppressablePreviewableObservableCollection<SelectableIndexedComponentVMType>();
            CollectionViewModel = new ObservableCollectionViewModel<SelectableIndexedComponentVMType, ItemVMType>(CollectionModel, ViewModelCreator, ModelExtractor);
			Items = CollectionViewModel;
		}
		
		public SuppressablePreviewableObservableCollection<SelectableIndexedComponentVMType> CollectionModel { get; }
		private ObservableCollectionViewModel<SelectableIndexedComponentVMType, ItemVMType> CollectionViewModel {  get; }
	}

	public class SelectableIndexedGridItemViewModel<IndexedComponentVMType> : PropertyChangedRaiser, ISelectableItemViewModel
		where IndexedComponentVMType : IndexedComponentViewModel
	{
		public event ValueChangedEventHandler<bool> IsSelectedChangedEvent;
		
		public IndexedComponentVMType IndexedComponent { get; }
		public object GridViewModel { get; }

		public SelectableIndexedGridItemViewModel(IndexedComponentVMType indexedComponent, object gridViewModel)
		{
			IndexedComponent = indexedComponent;
			GridViewModel = gridViewModel;
			_isSelected = IndexedComponent.IsSelected;
			_isVisible = IndexedComponent.IsExplicitlyVisible;
			// The weak event manager holds the handler weakly, so the component's PropertyChanged
			// event does not keep this item alive.
			System.Windows.WeakEventManager<IndexedComponentVMType, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(IndexedComponent, nameof(IndexedComponent.PropertyChanged), IndexedComponent_PropertyChanged);
		}

		private void IndexedComponent_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(IndexedComponent.IsSelected))
			{
				// Going through the setter pushes the value back to the component, but the
				// equality check there stops the round trip.
				IsSelected = IndexedComponent.IsSelected;
			}
			else if(args.PropertyName == nameof(IndexedComponent.IsExplicitlyVisible))
			{
				IsVisible = IndexedComponent.IsExplicitlyVisible;
			}
		}
		
		private bool _isSelected;
		[Editable(true)]
		public bool IsSelected
		{
			get{ return _isSelected; }
			set
			{
				if(_isSelected != value)
				{
					_isSelected = value;
					IndexedComponent.setIsSelected(value, GridViewModel);
					// The old value is taken as the opposite of the new one, which holds because
					// this runs only after an actual change.
					IsSelectedChangedEvent?.Invoke(this, new ValueChangedEventArgs<bool>(!_isSelected, _isSelected));
					RaisePropertyChanged(nameof(IsSelected));
				}
			}
		}

		public virtual int ID
		{
			// The displayed ID is one-based: ComponentIndex 0 shows as 1.
			get{ return 1 + IndexedComponent.ComponentIndex; }
		}

		private bool _isVisible;
		[Editable(true)]
		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				if(_isVisible != value)
				{
					_isVisible = value;
					IndexedComponent.IsExplicitlyVisible = value;
					RaisePropertyChanged(nameof(IsVisible));
				}
			}
		}
	}
}
