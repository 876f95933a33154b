/*
 * A modeless dialog that builds slope search limit records, either one per selected geometry
 * entity (add mode) or as a single edited copy of an existing record (edit mode). The add
 * constructor collects the selected entities and fills in default names, type and colour through
 * init_add. The edit constructor copies the given record and hides entity selection. On OK,
 * customOkayButtonHandler checks the input, consults the optional Validate delegate and fills
 * SlopeLimitsData before calling the base OK handler. The isInitializing flag stops the selection
 * handlers from acting while the add constructor sets up the controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public partial class AddSlopeLimitByEntityWindow : LORRAVIA.UserInterface.ModelessWindow
    {
        /// <summary>
        /// Used only to number default names, so with 2 existing limits the next default name
        /// starts at 3.
        /// </summary>
        private int num_existing_slope_limits;
        /// <summary>
        /// Optional caller check. It receives the candidate record and, in edit mode, the original
        /// record; in add mode the second argument is null. Returning false keeps the window open
        /// and stores nothing.
        /// </summary>
        public Func<SlopeLimitData, SlopeLimitData,bool> Validate;
        /// <summary>
        /// True only while the add constructor runs. It makes both selection handlers return early
        /// so that control setup does not change colours or entity selection.
        /// </summary>
        private bool isInitializing;
        public ObservableCollection<GeometryNode> Entities { get; set; }
        public bool editMode { get; set; }

        //the selected entity from the combobox
        public List<GeometryNode> SelectedEntities { get; protected set; }

        /// <summary>
        /// Holds the output. In edit mode index 0 holds the copy of the original until OK replaces
        /// it; in add mode it is filled on OK.
        /// </summary>
        public List<SlopeLimitData> SlopeLimitsData { get; protected set; }

        public List<SlopeLimitData.SlopeLimitType> slopeLimitsTypeOptions { get; set; }
        public SlopeLimitData.SlopeLimitType SlopeLimitsType { get; set; }

        /// <summary>
        /// Add mode. The entity list comes from entity_geometry, and each entity's current
        /// IsSelected flag decides what the new limits are attached to.
        /// </summary>
        public AddSlopeLimitByEntityWindow(Window parent, IEnumerable<GeometryNode> entity_geometry, int num_slope_limits, List<SlopeLimitData.SlopeLimitType> predefinedTypes =null)
            : base(parent, true)
        {
            // With no predefined list, all three types are offered.
            if (predefinedTypes == null)
                slopeLimitsTypeOptions = new List<SlopeLimitData.SlopeLimitType>() { SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE, SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_OUTSIDE, SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INTERSECTING };
            else
                slopeLimitsTypeOptions = predefinedTypes; 

            this.DataContext = this;
            // Set before InitializeComponent so that selection events raised while the controls
            // are built are ignored.
            isInitializing = true;
            InitializeComponent();
            editMode = false;
            num_existing_slope_limits = num_slope_limits;
            this.Entities = new ObservableCollection<GeometryNode>(entity_geometry);
            this.EntityComboBox.ItemsSource = Entities;

            //Set a default value
            SlopeLimitsData = new List<SlopeLimitData>();
            this.SelectedEntities = new List<GeometryNode>();
            // Set before init_add, which picks the default colour from this type.
            this.SlopeLimitsType = SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE;
            init_add();

            isInitializing = false;
        }

        /// <summary>
        /// Edit mode. The entity cannot be changed, so the entity controls are hidden, and only
        /// name, colour and type are editable.
        /// </summary>
        public AddSlopeLimitByEntityWindow(Window parent, SlopeLimitData property, List<SlopeLimitData.SlopeLimitType> predefinedTypes = null ) : base(parent, true)
        {
             if (predefinedTypes == null)
                slopeLimitsTypeOptions = new List<SlopeLimitData.SlopeLimitType>() { SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE, SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_OUTSIDE, SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INTERSECTING };
            else
                slopeLimitsTypeOptions = predefinedTypes;

            this.DataContext = this;
            SlopeLimitData newLimit = new SlopeLimitData(property);
            SlopeLimitsType = newLimit.LimitType;

            InitializeComponent();

            editMode = true;

            // Left empty because the entity combobox is disabled and collapsed in this mode.
            Entities = new ObservableCollection<GeometryNode>();
            this.EntityComboBox.ItemsSource = Entities;
            this.EntityComboBox.IsEnabled = false;
            this.EntityComboBox.Visibility = Visibility.Collapsed;
            this.EntityText.Visibility = Visibility.Collapsed;

            this.SlopeLimitsData = new List<SlopeLimitData>();
            // The copy kept here is used on OK as the base for the edited record.
            newLimit.copyFrom(property);
            SlopeLimitsData.Add(newLimit);

            SlopeLimitEntityNameTextBox.Text = property.Name;
            this.ColorPicker.Color = property.Colour;
        }

        /// <summary>
        /// Collects selected entities whose role is neither construction nor excavation, then sets
        /// up the combobox and the default name depending on how many were found.
        /// </summary>
        private void init_add()
        {
            //Default our entity to the selected entity.
            var first_selected = -1;

            for (int i = 0; i < Entities.Count(); i++)
            {
                    if (Entities[i].IsSelected && (Entities[i].Role != CAD3DGraph.CONSTRUCTION_ROLE && Entities[i].Role != CAD3DGraph.EXCAVATION_ROLE))
                    {
                        if (first_selected < 0)
                        {
                            first_selected = i;
                        }
                        SelectedEntities.Add(Entities[i]);
                    }
            }

            int num_entities = SelectedEntities.Count;

            // With zero or one entity the name box stays editable and gets a single default name,
            // for example "Search Limits 3" when 2 limits exist.
            if (num_entities <= 1)
            {
                // If nothing usable is selected, the first entity is chosen by default and marked
                // selected. Math.Max turns the -1 "not found" value into index 0.
                if (SelectedEntities.Count == 0)
                {
                    first_selected = Math.Max(first_selected, 0);
                    this.EntityComboBox.SelectedItem = Entities[first_selected];
                    (EntityComboBox.SelectedItem as GeometryNode).IsSelected = true;
                    if (!SelectedEntities.Any())
                        SelectedEntities.Add(Entities[first_selected]);
                }
                else
                {
                    // Exactly one entity was selected: the combobox shows a fixed placeholder and
                    // is disabled, so the selection cannot be changed here.
                    ArrayList item = new ArrayList();
                    item.Insert(0, new DisplayItem<String>("Selected Entities"));
                   this.EntityComboBox.ItemsSource = item;
                    this.EntityComboBox.SelectedItem = item[0];
                    this.EntityComboBox.IsEnabled = false;
                }

                string default_slipsurface_name = "Search Limits " + (num_existing_slope_limits+1).ToString();
                this.SlopeLimitEntityNameTextBox.Text = default_slipsurface_name;
            }
            else
            {
                // For two or more entities the combobox shows a disabled placeholder and the name
                // box is locked, because the names are generated on OK.
                ArrayList item = new ArrayList();
                item.Insert(0, new DisplayItem<String>("MULTIPLE"));
                this.EntityComboBox.ItemsSource = item;
                this.EntityComboBox.SelectedItem = item[0];
                this.EntityComboBox.IsEnabled = false;
                // Lists the range of names created on OK. For 2 existing and 3 entities this shows
                // "3 to 5", matching the "Search Limit 3..5" names built in
                // customOkayButtonHandler.
                this.SlopeLimitEntityNameTextBox.Text = "Search Limits " + (num_existing_slope_limits+1).ToString() + " to " + (num_existing_slope_limits+num_entities).ToString();
                this.SlopeLimitEntityNameTextBox.IsEnabled = false;
            }

            this.ColorPicker.Color = SlopeLimitData.getSlopeLimitColor(SlopeLimitsType);
        }

        private void SlopeLimitTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInitializing)
                return;
            // Changing the type resets the colour to that type's default and discards any colour
            // picked by hand.
            this.ColorPicker.Color = SlopeLimitData.getSlopeLimitColor(SlopeLimitsType);
        }

        private void EntityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInitializing)
                return;

            // Swapping entities only applies in add mode with exactly one entity and a real
            // GeometryNode in the combobox. In practice this is the fallback case, since the other
            // cases replace the items with placeholder text.
            if (editMode || SelectedEntities.Count != 1 || !(EntityComboBox.SelectedItem is GeometryNode))
                return;
            

            // Deselects the entity that was replaced, so that only the entity chosen in the
            // combobox stays marked as selected.
            foreach (var node in e.RemovedItems)
            {
            (node as GeometryNode).IsSelected = false;
        }
        SelectedEntities[0] = EntityComboBox.SelectedItem as GeometryNode;
            (EntityComboBox.SelectedItem as GeometryNode).IsSelected = true;
        }

        private void customOkayButtonHandler(object sender, RoutedEventArgs e)
        {
            if (!ValidateParameters())
                return;

            if (editMode)
            {
                // Starting from the stored copy keeps every field the form does not show, and then
                // overwrites only the name, colour and type.
                SlopeLimitData newLimit = new SlopeLimitData();
                newLimit.copyFrom(SlopeLimitsData.First());//This would be its original copy
                newLimit.Name = SlopeLimitEntityNameTextBox.Text; //Update name/Colour/type from the interface
                newLimit.Colour = ColorPicker.Color;
                newLimit.LimitType = SlopeLimitsType; 

                if (Validate != null && !Validate(newLimit, SlopeLimitsData.First()))
                        return;

                // The edited record replaces the original only after validation passes.
                SlopeLimitsData[0] = newLimit;
                
            }
            else
            {
                // The template record is validated once, even when several records are created
                // from it.
                SlopeLimitData slopeLimit = new SlopeLimitData(this.SlopeLimitEntityNameTextBox.Text, ColorPicker.Color, SlopeLimitsType);

                if (Validate != null && !Validate(slopeLimit, null))
                    return;

                int num_entities = SelectedEntities.Count;

                if (num_entities == 1)
                {
                    // Clearing first makes sure that repeated OK attempts leave exactly one
                    // record.
                    SlopeLimitsData.Clear(); //if 1 entity selected, then add search limit to one entity only
                    SlopeLimitsData.Add(slopeLimit);
                }
                else//do MULTIPLE instead
                {
                    for (int i = 0; i < num_entities; i++)
                    {
                        // Numbering starts one past the existing count. For example, with 2
                        // existing, entities get "Search Limit 3", "Search Limit 4" and so on. The
                        // colour and type are shared by all of them.
                        string default_slipsurface_name = "Search Limit " + (num_existing_slope_limits + i + 1).ToString();
                        SlopeLimitData entityLimit = new SlopeLimitData(default_slipsurface_name, ColorPicker.Color, SlopeLimitsType);
                        SlopeLimitsData.Add(entityLimit);
                    }
                }
            }
            // Runs the base OK handling only after SlopeLimitsData is filled.
            okayButtonHandler(sender, e);
        }
    }
}
