/*
 * Presents one DFN of a set as an editable view model. The abstract DFNViewModel wraps a DFNModel,
 * passes each settable value through to the model and raises change notifications. It also offers
 * copy, paste, duplicate and delete commands, which are enabled according to the parent set's
 * state and the item's validation errors. The property grid is a live list of PropertyGridItem
 * rows, and the template selector maps each row to a data template. The four open-at rows appear
 * only while the end condition is OPEN_AT_CONTACTS. Subclasses supply the IDataErrorInfo indexer,
 * which drives HasError and through it the command availability.
 */
using devDept.Eyeshot.Entities;
using Tooler.Utils;
using Tooler;
using DFN3DModel;
using Component = System.ComponentModel.Component;
using CADModelSpace;
using LORRAVIA;
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DFN3D
{
    /// <summary>
    /// Subclasses implement the indexer. Error asks it for the key "Error", so what it returns for
    /// that key decides HasError and with it whether copy, paste and duplicate are enabled.
    /// </summary>
    internal abstract class DFNViewModel : PropertyChangedRaiser, IDataErrorInfo
    {
        /// <summary>
        /// Holds the open-at rows currently in the grid so those same instances can be removed when
        /// the end condition leaves OPEN_AT_CONTACTS; it is empty otherwise.
        /// </summary>
        private List<PropertyGridItem> _EndConditionItems = new List<PropertyGridItem>() {};
        /// <summary>
        /// Each command is created on its first get and reused after that.
        /// </summary>
        private RelayCommand _CopyCmd;
        private RelayCommand _PasteCmd;
        private RelayCommand _DuplicateCmd;
        private RelayCommand _DeleteCmd;

        protected DFNSetViewModel _parentVM;
        protected PropertyData _dfnProperty;
        protected ObservableCollection<PropertyGridItem> _PropertyGridItems;

        private DFNModel _DFNModel;

        /// <summary>
        /// When the property being checked equals this name, HasErrorsInExistingParameters skips
        /// its invalid-parameters pop-up. It starts empty, so it matches only after a name is
        /// assigned.
        /// </summary>
        protected string PropertyInError { get; set; } = "";
        public abstract string this[string property] { get;}

        public DFNViewModel(DFNSetViewModel parentVM, DFNModel d)
        {
            _parentVM = parentVM;
            _DFNModel = d;
            _PropertyGridItems = new ObservableCollection<PropertyGridItem>();

            // The lookup replaces _dfnProperty with the library's entry for the model's property
            // ID. That entry's ID and converted colour are then written back so the model's colour
            // matches its property.
            _parentVM.DFNPropertyLibray.GetProperty(_DFNModel.DFNPropertyID, out _dfnProperty);
            System.Drawing.Color dfnColour = ColourManagement.ConvertColour(_dfnProperty.Colour);

            _DFNModel.SetDFNProperty(_dfnProperty.ID, dfnColour);
            _DFNModel.UpdateProperties(); // updates colour

            // Must run after the model setup, because the rows it adds depend on the model's
            // current end condition.
            InitializePropertyGrid();

            // A read-only wrapper over the live collection, so rows that
            // UpdateEndConditionPropertyItems adds or removes later still reach bound views.
            PropertyGridItems = new ReadOnlyObservableCollection<PropertyGridItem>(_PropertyGridItems);
        }

        public virtual string Name
        {
            get { return _DFNModel.Name; }
            set
            {
                if (_DFNModel.Name != value)
                {
                    string old = _DFNModel.Name;
                    _DFNModel.Name = value;

                    // Raises with both the previous and the new name.
                    RaisePropertyChanged("Name", old, _DFNModel.Name);
                }
            }
        }

        public string DFNID { get { return _parentVM.ID; } }

        public string ID { get { return _DFNModel.ID; } }

        public string CollectionName { get { return _parentVM.Name; } }

        public DFNSetViewModel ParentVM { get { return _parentVM; } }

        public IReadOnlyList<Entity> Geometry { get { return _DFNModel.Geometry; } }

        public virtual ReadOnlyObservableCollection<PropertyGridItem> PropertyGridItems { get; protected set; }


        [Category("General Settings"), DisplayName("Property")]
		public PropertyData DFNProperty 
		{
			get{ return _dfnProperty; }
			set
			{
				if(DFNProperty != value)
				{
					// Stores the library's instance for value.ID rather than value itself, then
					// pushes that ID and its colour to the model as the constructor does.
					_parentVM.DFNPropertyLibray.GetProperty(value.ID, out _dfnProperty);
					System.Drawing.Color dfnColour = ColourManagement.ConvertColour(_dfnProperty.Colour);

					_DFNModel.SetDFNProperty(value.ID, dfnColour);
                    _DFNModel.UpdateProperties(); // updates colour
					RaisePropertyChanged("DFNProperty", value.Name);
				}
			}
		}

        [Category("End Condition"), DisplayName("Boundary Edges are")]
        public EndConditionType EndCondition
        {
            get { return _DFNModel.EndCondition; }
            set
            {
                if (_DFNModel.EndCondition != value)
                {
                    // Runs before the model is updated, with the outgoing value as old_val, so
                    // rows are added or removed according to the actual transition.
                    UpdateEndConditionPropertyItems(_DFNModel.EndCondition, value);
                    _DFNModel.EndCondition = value;
                    RaisePropertyChanged("EndCondition", value);
                }
            }
        }

        [Category("End Condition"), DisplayName("Open At Surface")]
        public bool OpenAtSurfaceContact
        {
            get { return _DFNModel.OpenAtSurfaceContact; }
            set
            {
                if (_DFNModel.OpenAtSurfaceContact != value)
                {
                    _DFNModel.OpenAtSurfaceContact = value;
                    RaisePropertyChanged("OpenAtSurfaceContact", value);
                }
            }
        }

        [Category("End Condition"), DisplayName("Open At External")]
        public bool OpenAtExternalContact
        {
            get { return _DFNModel.OpenAtExternalContact; }
            set
            {
                if (_DFNModel.OpenAtExternalContact != value)
                {
                    _DFNModel.OpenAtExternalContact = value;
                    RaisePropertyChanged("OpenAtExternalContact", value);
                }
            }
        }

        [Category("End Condition"), DisplayName("Open At Excavation")]
        public bool OpenAtExcavationContact
        {
            get { return _DFNModel.OpenAtExcavationContact; }
            set
            {
                if (_DFNModel.OpenAtExcavationContact != value)
                {
                    _DFNModel.OpenAtExcavationContact = value;
                    RaisePropertyChanged("OpenAtExcavationContact", value);
                }
            }
        }

        [Category("End Condition"), DisplayName("Open At Material")]
        public bool OpenAtMaterialContact
        {
            get { return _DFNModel.OpenAtMaterialContact; }
            set
            {
                if (_DFNModel.OpenAtMaterialContact != value)
                {
                    _DFNModel.OpenAtMaterialContact = value;
                    RaisePropertyChanged("OpenAtMaterialContact", value);
                }
            }
        }

        /// <summary>
        /// Adds or removes [OpenAtSurfaceContact, OpenAtExternalContact,...] from the PropertyGridItems list based on the End Condition type.
        /// </summary>
        /// <param name="old_val">The old End Condition type</param>
        /// <param name="new_val"> The new End Condition type</param>
        private void UpdateEndConditionPropertyItems(EndConditionType old_val, EndConditionType new_val)
        {
            // Only moves into or out of OPEN_AT_CONTACTS change the rows. For example, ALL_CLOSED
            // to any other type that is not OPEN_AT_CONTACTS leaves the grid untouched.
            if (old_val == new_val)
                return;

            if (old_val != EndConditionType.OPEN_AT_CONTACTS && new_val == EndConditionType.OPEN_AT_CONTACTS)
            {
                PropertyGridItem OpenAtSurfaceContact = new PropertyGridItem { PropertyName = "OpenAtSurfaceContact" };
                PropertyGridItem OpenAtExternalContact = new PropertyGridItem { PropertyName = "OpenAtExternalContact" };
                PropertyGridItem OpenAtExcavationContact = new PropertyGridItem { PropertyName = "OpenAtExcavationContact" };
                PropertyGridItem OpenAtMaterialContact = new PropertyGridItem { PropertyName = "OpenAtMaterialContact" };

                // These rows set only PropertyName, so the template selector gives them
                // DefaultPropertyTemplate.
                _EndConditionItems.AddRange(new List<PropertyGridItem>() { OpenAtSurfaceContact, OpenAtExternalContact, OpenAtExcavationContact, OpenAtMaterialContact });

                _PropertyGridItems.AddRange(_EndConditionItems);
            }
            else if (old_val == EndConditionType.OPEN_AT_CONTACTS && new_val != EndConditionType.OPEN_AT_CONTACTS)
            {
                // Removes the instances added on entry, then empties the list so the next entry
                // into OPEN_AT_CONTACTS adds exactly four fresh rows.
                _PropertyGridItems.RemoveRange(_EndConditionItems);
                _EndConditionItems.Clear();
            }
        }

        public bool HasError
        {
            // True when the indexer returns a non-empty string for "Error".
            get { return !String.IsNullOrEmpty(Error); }
        }
        
        /// <summary>
        /// Re-reads the colour of the current _dfnProperty and reapplies its ID and colour to the
        /// model, without changing which property is selected.
        /// </summary>
        public virtual void UpdateDFNProperty()
		{
			System.Drawing.Color dfnColour = ColourManagement.ConvertColour(_dfnProperty.Colour);

            _DFNModel.SetDFNProperty(_dfnProperty.ID, dfnColour);
            _DFNModel.UpdateProperties(); // updates colour

			RaisePropertyChanged("DFNProperty", _dfnProperty.Name);
		}

        public string Error { get { return this["Error"]; } }
        /// <summary>
        /// True when p equals q, or when p is "Error". An indexer that tests each field as
        /// IsProperty(property, fieldName) therefore runs every field's check when asked for the
        /// object-level error. For example, IsProperty("Error", "Dip") is true and
        /// IsProperty("Dip", "Strike") is false.
        /// </summary>
        public static bool IsProperty(string p, string q)
        {
            return String.Equals(q, p) || String.Equals(p, "Error");
        }

        protected bool HasErrorsInExistingParameters(string property)
        {
            // For example, if PropertyInError is "Spacing" and property is "Spacing", this returns
            // false without consulting HasError.
            if (PropertyInError == property) // if no change since last operation has error no error needs to be shown
                return false;

            bool has_error = HasError;
            // For any other property, an existing error shows a modal message box and the method
            // returns true.
            if (has_error) // show invalid value error
            {
                DXMessageBox.Show("Please correct invalid parameters before continuing.", "Invalid parameters",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
            return has_error;
        }

        #region context menu

        public RelayCommand CopyCmd
        {
            get
            {
                if (_CopyCmd == null)
                {
                    _CopyCmd = new RelayCommand(
                        (object p) =>
                        {
                            OnCopyCmd(p);
                        },
                        (object p) =>
                        {
                            return CanCopyCmd(p);
                        }
                        );
                }
                return _CopyCmd;
            }
        }

        private bool CanCopyCmd(object parameter)
        {
            // Copy needs the tool passed as the parameter and an item with no validation errors.
            if (!(parameter is DFN3DTool))
                return false;
            return !HasError;
        }

        private void OnCopyCmd(object parameter)
        {
            DFN3DTool dFN3DTool = (parameter as DFN3DTool);
            // Stores a reference to this view model, not a snapshot. The clone is made at paste
            // time, so a paste uses the source's values as they are at that moment.
            dFN3DTool.CopyPasteClipboard = this;
        }

        public RelayCommand PasteCmd
        {
            get
            {
                if (_PasteCmd == null)
                {
                    _PasteCmd = new RelayCommand(
                        (object p) =>
                        {
                            OnPasteCmd(p);
                        },
                        (object p) =>
                        {
                            return CanPasteCmd(p);
                        }
                        );
                }
                return _PasteCmd;
            }
        }
        private bool CanPasteCmd(object parameter)
        {
            // Paste needs a DFN3DTool parameter whose clipboard holds a DFNViewModel.
            if (!(parameter is DFN3DTool dFN3DTool) || !(dFN3DTool.CopyPasteClipboard is DFNViewModel dfn))
                return false;

            // Refuses to paste an item onto itself, to paste from a source with errors, or to
            // paste while the parent's work is in progress.
            return !(this == dfn) && !dfn.HasError && !this._parentVM.IsWork.InProgress;
        }
        private void OnPasteCmd(object parameter)
        {
            if (!(parameter is DFN3DTool dFN3DTool))
                return;

            // The copied model is cloned into this item's own DFNSet. The parent then swaps this
            // item's current model for the clone.
            DFNModel dfn_clone = ((dFN3DTool.CopyPasteClipboard as DFNViewModel)._DFNModel.Clone(_parentVM.DFNSet)) as DFNModel;

            ParentVM.ReplaceDFN(this, _DFNModel, dfn_clone);
            RaisePropertyChanged("PasteCmd");
        }

        public RelayCommand DuplicateCmd
        {
            get
            {
                if (_DuplicateCmd == null)
                {
                    _DuplicateCmd = new RelayCommand(
                        (object p) =>
                        {
                            OnDuplicateCmd(p);
                        },
                        (object p) =>
                        {
                            return CanDuplicateCmd(p);
                        }
                        );
                }
                return _DuplicateCmd;
            }
        }
        private bool CanDuplicateCmd(object parameter)
        {
            // Blocked while the parent set has pending changes, while this item has errors, or
            // while work is in progress; the parameter is ignored.
            return !_parentVM.HasChangesPending && !HasError && !_parentVM.IsWork.InProgress;
        }
        private void OnDuplicateCmd(object parameter)
        {
            // The clone is made in this item's set and passed to the parent's DuplicateDFN.
            DFNModel dfn_clone = (_DFNModel.Clone(_parentVM.DFNSet)) as DFNModel;
            _parentVM.DuplicateDFN(dfn_clone);
        }

        public RelayCommand DeleteCmd
        {
            get
            {
                if (_DeleteCmd == null)
                {
                    _DeleteCmd = new RelayCommand(
                        (object p) =>
                        {
                            OnDeleteCmd(p);
                        },
                        (object p) =>
                        {
                            return CanDeleteCmd(p);
                        }
                        );
                }
                return _DeleteCmd;
            }
        }

        private bool CanDeleteCmd(object parameter)
        {
            // Delete ignores validation errors; only work in progress blocks it.
            return !_parentVM.IsWork.InProgress;
        }

        private void OnDeleteCmd(object parameter)
        {
            // Removes the model first, then takes this view model out of the parent's DFNItems.
            _DFNModel.Remove();
            _parentVM.DFNItems.Remove(this);
            RaisePropertyChanged("DeleteCmd");
        }

        #endregion

        #region Properties grid

        private void InitializePropertyGrid()
        {
            // Relative icon paths bound by the context menu entries for the four commands.
            CopyDFNSVG = AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "copy_settings.svg");
            PasteDFNSVG = AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "paste_settings.svg");
            DuplicateDFNSVG = AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "duplicate.svg");
            DeleteDFNSVG = AuxVisualElements.GetSVGRelativeURI("DFN3D", "Icons", "delete.svg");

            // The two fixed rows come first, and the open-at rows are appended after them when the
            // end condition is OpenAtFracture. Starting from ALL_CLOSED, which has no open-at rows,
            // adds them only in that case.
            _PropertyGridItems.Add(new PropertyGridItem { JointProperty = "DFNProperty" });
            // These two rows set their own fields, which makes the selector choose
            // JointPropertyTemplate and EndConditionTemplate for them.
            _PropertyGridItems.Add(new PropertyGridItem { EndConditionProperty = "EndCondition" });
            UpdateEndConditionPropertyItems(EndConditionType.ALL_CLOSED, _DFNModel.EndCondition);
        }

        public string CopyDFNSVG { get; set; }
        public string PasteDFNSVG { get; set; }
        public string DuplicateDFNSVG { get; set; }
        public string DeleteDFNSVG { get; set; }
        #endregion
    }

    /// <summary>
    /// For properties grid
    /// </summary>
    internal class PropertyGridItem
    {
        /// <summary>
        /// A row fills one of the first three fields to pick a template. PropertyName alone leads
        /// to the default template.
        /// </summary>
        public string JointProperty { get; set; }

        public string EndConditionProperty { get; set; }

        public string EnumProperty { get; set; }
        public string PropertyName { get; set; }
    }

    internal class PropertyGridItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate JointPropertyTemplate { get; set; }
        public DataTemplate EndConditionTemplate { get; set; }
        public DataTemplate DefaultPropertyTemplate { get; set; }
        public DataTemplate EnumPropertyTemplate { get; set; }
        /// <summary>
        /// Checks the fields in priority order: JointProperty, then EndConditionProperty, then
        /// EnumProperty. A row with none of them set, such as an open-at row, gets
        /// DefaultPropertyTemplate. The item is cast directly, so anything other than a
        /// PropertyGridItem throws.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            PropertyGridItem itemAsPropertyGridItem = (PropertyGridItem)item;
            if (!String.IsNullOrEmpty(itemAsPropertyGridItem.JointProperty))
            {
                return JointPropertyTemplate;
            }
            else if (!String.IsNullOrEmpty(itemAsPropertyGridItem.EndConditionProperty))
            {
                return EndConditionTemplate;
            }
            else if (!String.IsNullOrEmpty(itemAsPropertyGridItem.EnumProperty))
            {
                return EnumPropertyTemplate;
            }
            else // DefaultPropertyTemplate
            {
                return DefaultPropertyTemplate;
            }
        }
    }
}
