/*
 * Builds the view model for an import summary dialog. The constructor turns the list of
 * successfully imported names and the name-to-error dictionary into bulleted text blocks. It also
 * wraps each failed material property in an OverrideItem whose Override flag starts false. The
 * user control only loads its markup. The select and deselect commands set every item's flag in
 * one pass, and the copy command puts the issue text on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using LORRAVIA.GenericViewModel;
using System.Collections.ObjectModel;
using LORRAVIA.UserInterface;
using LORRAVIA;
using System.Windows.Controls;

namespace BlockModel
{
    /// <summary>
    /// Interaction logic for MaterialImportInfoOptionsUserControl.xaml
    /// </summary>
    public partial class MaterialImportInfoOptionsUserControl : UserControl
    {
        public MaterialImportInfoOptionsUserControl()
        {
            // Loads the markup-defined content; without this call the control has no visual
            // children.
            InitializeComponent();
        }
    }

    /// <summary>
    /// The OverrideItem will be an individual item in the set of Override Materials 
    /// </summary>
    public class OverrideItem : ViewModelBase
    {
        private LORRAVIA.MaterialProperty _prop;
        private bool _override;

        /// <summary>
        /// The assignments go through the properties, so change notifications fire even during
        /// construction.
        /// </summary>
        public OverrideItem(MaterialProperty property, bool is_override)
        {
            Prop = property;
            Override = is_override;
        }

        public bool Override 
        {
            get { return _override; }
            // Raises a change notice on every assignment, even an unchanged one, so bound check
            // boxes refresh after SelectDeselectAll.
            set
            {
                _override = value;
                NotifyPropertyChanged(nameof(Override));
            }
        }
        
        public LORRAVIA.MaterialProperty Prop 
        {
            get { return _prop; }
            set
            {
                _prop = value;
                NotifyPropertyChanged(nameof(Prop));
            }
        }

    }

    /// <summary>
    /// Class for grabbing specific attributes from the MaterialPropertiesEditViewModel and MaterialPropertiesTableEditViewModel
    /// to use in our implementation when creating our minerals.
    /// </summary>
    public class MaterialImportInfoOptionsVM : DialogViewModelBase, IOkCancelDialogViewModel
    {

        /// <summary>
        /// Each key/value pair becomes one "- name: message" line in IssueDescriptionText; changing
        /// the dictionary after construction does not rebuild that text.
        /// </summary>
        public IReadOnlyDictionary<string,string> Issues { get; set; }

        public List<string> SuccessfulItems { get; set; }

        /// <summary>
        /// Provides a description of any successful element imports.  
        /// </summary>
        public string SuccessfulDescriptionText { get; set; } = string.Empty;
        
        /// <summary>
        /// Provides a description of any import issues.  
        /// </summary>
        public string IssueDescriptionText { get; set; } = string.Empty;

        /// <summary>
        /// Holds the summary of successful imports
        /// </summary>
        private string _successfulMaterialImportText = string.Empty;

        public string SuccessfulMaterialImportText
        {
            get => _successfulMaterialImportText;
            set
            {
                // The equality guard skips notification when the text is unchanged, unlike the
                // OverrideItem setters.
                if (_successfulMaterialImportText != value)
                {
                    _successfulMaterialImportText = value;
                    NotifyPropertyChanged(nameof(SuccessfulMaterialImportText));
                }
            }
        }

        /// <summary>
        /// True only when all three collections are empty. These members read the collections
        /// directly, so they assume the constructor received non-null arguments.
        /// </summary>
        public bool NothingToReport => !SuccessfulItems.Any() && !Issues.Any() && !OverrideItems.Any();

        public bool HasSuccess => SuccessfulItems.Count > 0;
        public bool HasError => Issues.Count > 0;
        public bool HasOverrideMaterials => OverrideItems.Count > 0;

        public ObservableCollection<OverrideItem> OverrideItems { get; set; }

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="issues">A dictionary of override materials with the material name as the key and the error message as the value</param>
        public MaterialImportInfoOptionsVM(IReadOnlyDictionary<string, string> issues, List<MaterialProperty> error_materials, List<string> successful)
        {
            Issues = issues; //Dictionary with material name as key and error string as value
            SuccessfulItems = successful;

            OverrideItems = new ObservableCollection<OverrideItem>(); //Collection of OverrideItem

            // Every failed material starts unchecked, so nothing is marked for override unless the
            // user opts in.
            foreach (MaterialProperty override_prop in error_materials)
            {
                OverrideItems.Add(new OverrideItem(override_prop, false));
            }

            //--------------------SuccessfulMaterials-----------------------------
            StringBuilder successInfo = new StringBuilder();

            // With no successful items, the heading stays empty and SuccessfulDescriptionText ends
            // up as an empty string.
            if (SuccessfulItems.Count > 0)
            {
                SuccessfulMaterialImportText = $"The following {SuccessfulItems.Count} materials have been successfully imported.";

                foreach (string key in SuccessfulItems)
                {
                    // Each name gets its own line; for example, ["Gold","Iron"] yields "- Gold\n-
                    // Iron\n".
                    successInfo.AppendFormat("- {0}\n", key);
                }
            }
            //--------------------FailedMaterials---------------------------------
            StringBuilder errorInfo = new StringBuilder();

            if (Issues.Count > 0)
            {
                

                foreach (var entry in Issues)
                {
                    // Process each key-value pair
                    errorInfo.AppendFormat("- {0}: {1}\n", entry.Key, entry.Value);

                }
            }


            // Both description texts are plain auto-properties set once here, with no change
            // notification, so later edits to the collections never reach them.
            SuccessfulDescriptionText = successInfo.ToString();

            IssueDescriptionText = errorInfo.ToString();
        }

        #endregion

        private RelayCommand _selectAllCommand;

        public RelayCommand SelectAllCommand
        {
            get
            {
                 if(_selectAllCommand == null)
                {
                    // The command is created lazily on first access and then cached; the
                    // always-true predicate keeps it permanently enabled.
                    _selectAllCommand = new RelayCommand(p => { SelectDeselectAll(true); }, p => true);
                }

                return _selectAllCommand;
            }
        }

        private RelayCommand _deselectAllCommand;

        public RelayCommand DeselectAllCommand
        {
            get
            {
                if (_deselectAllCommand == null)
                {
                    _deselectAllCommand = new RelayCommand(p => { SelectDeselectAll(false); }, p => true);
                }

                return _deselectAllCommand;
            }
        }

        /// <summary>
        /// Assigns each item in turn, and every assignment raises its own Override notification.
        /// </summary>
        public void SelectDeselectAll(bool select)
        {
            foreach(OverrideItem oitem in OverrideItems)
            {
                oitem.Override = select;
            }
        }

        private RelayCommand _copyCommand;

        public RelayCommand CopyCommand
        {
            get
            {
                if (_copyCommand == null)
                {
                    _copyCommand = new RelayCommand(p => { Copy(); }, p => true);
                }

                return _copyCommand;
            }
        }

        private void Copy()
        {
            try
            {
                // Only the issue text is copied; the list of successful imports is not included.
                Clipboard.SetText(IssueDescriptionText);
            }
            catch (Exception)
            {
                // Any clipboard exception is swallowed, so a failed copy leaves the clipboard
                // unchanged without telling the user.
                return;
            }
        }

        #region IOkCancelDialogViewModel Implementation

        /// <summary>
        /// Title
        /// </summary>
        public override string DefaultTitle => "Import Information";

        /// <summary>
        /// Gets the OK button command.
        /// </summary>
        ICommand IOkCancelDialogViewModel.OkayCommand => OkayCommand;

        /// <summary>
        /// Gets the Cancel button command.
        /// </summary>
        ICommand IOkCancelDialogViewModel.CancelCommand => CancelCommand;

        #endregion
    }
}
