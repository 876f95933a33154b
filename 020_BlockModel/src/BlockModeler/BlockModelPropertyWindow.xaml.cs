/*
 * Provides a material list window whose rows toggle the visibility of block model material
 * entities in a viewport. The constructor turns each property/entity pair into a
 * DisplayedBlockModelMaterial row. All rows share the same viewport layout and the same visibility
 * dictionary. Changing a row's Visible flag updates the entity, records the new state under the
 * material ID and redraws the viewport.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Render;
using LORRAVIA;
using LORRAVIA.UserInterface;
using System.Collections.ObjectModel;

namespace BlockModeler
{
    public partial class BlockModelPropertyWindow : ModelessWindow
    {
        //First column is Material name, 2nd is whether or not it shows and third is color of that material
        private ObservableCollection<DisplayedBlockModelMaterial> _matListDisplayed;
        /// <summary>
        /// Bound list of rows. Replacing the whole collection raises a change notification, so the
        /// view rebinds to the new list.
        /// </summary>
        public ObservableCollection<DisplayedBlockModelMaterial> MaterialListDisplayed 
        {
            get => _matListDisplayed;
            set
            {
                _matListDisplayed = value;
                NotifyPropertyChanged(nameof(MaterialListDisplayed));
            }
        }


        public BlockModelPropertyWindow(
            List<Tuple<PropertyData, devDept.Eyeshot.Entities.Entity>> materials,
            CADProjectViewContext viewContext,
            ref Dictionary<string, bool> matVisibilityDict)
        {
            MaterialListDisplayed = new ObservableCollection<DisplayedBlockModelMaterial>();

            // Item1 supplies the row's name, ID and colour, and Item2 is the entity whose
            // visibility the row controls.
            foreach (Tuple<PropertyData, devDept.Eyeshot.Entities.Entity> tuple in materials)
                MaterialListDisplayed.Add(new DisplayedBlockModelMaterial(
                    tuple.Item1.Name,
                    tuple.Item1.ID,
                    tuple.Item1.Colour,
                    tuple.Item2,
                    viewContext.ViewportLayout,
                    matVisibilityDict
                    ));

            // DataContext is set before InitializeComponent, so the XAML bindings resolve against
            // this window as soon as it is built.
            DataContext = this;
            InitializeComponent();
        }
    }
    /// <summary>
    /// One row in the material list. It holds the entity, the shared visibility dictionary and the
    /// viewport, so that a checkbox change takes effect at once.
    /// </summary>
    public class DisplayedBlockModelMaterial : PropertyChangedRaiser
    {
        //can be passed in
        public string MaterialName { get; set; }
        public System.Windows.Media.Color Color { get; set; }

        private string MaterialID;
        private devDept.Eyeshot.Entities.Entity _matEntity;
        /// <summary>
        /// This is the caller's dictionary instance, shared by every row, so updates are visible to
        /// whoever created the window.
        /// </summary>
        private Dictionary<string,bool> MatVisibilityDict;
        private BaseViewportLayout ViewportLayout;

        public DisplayedBlockModelMaterial(
            string name,
            string id,
            System.Windows.Media.Color color,
            devDept.Eyeshot.Entities.Entity ent, 
            BaseViewportLayout viewportLayout,
            Dictionary<string, bool> matVisibilityDict)
        {
            MaterialName = name;
            MaterialID = id;
            Color = color;
            ViewportLayout = viewportLayout;
            _matEntity = ent;
            MatVisibilityDict = matVisibilityDict;
        }

        //can be updated through the bound interface
        public bool Visible
        {
            // The getter reads the entity itself, not the dictionary, so the checkbox always shows
            // the entity's real visibility.
            get => _matEntity.Visible;
            set
            {
                _matEntity.Visible = value;
                // Assigning through the indexer adds the key if the material ID is not yet
                // present, so no prior entry is required.
                MatVisibilityDict[MaterialID] = value;
                RaisePropertyChanged(nameof(Visible));
                // Without this, the viewport would keep showing the old visibility until something
                // else triggered a redraw.
                ViewportLayout.Invalidate();
            }

        }
    }
}
