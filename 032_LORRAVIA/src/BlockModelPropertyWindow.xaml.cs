/*
 * Shows one row per block model material and lets the user toggle each material's visibility. The
 * window builds a DisplayedBlockModelMaterial for each (property data, entity) pair and binds to
 * itself. Every row shares the caller's visibility dictionary and the viewport layout. Setting
 * Visible on a row changes the entity, records the value in that dictionary under the material's
 * ID, and redraws the viewport.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using DevExpress.Mvvm.Native;
using LORRAVIA.UserInterface;
using Color = System.Windows.Media.Color;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for BlockModelPropertyWindow.xaml
    /// </summary>
    public partial class BlockModelPropertyWindow : ModelessWindow
    {
        private ObservableCollection<DisplayedBlockModelMaterial> _matListDisplayed;
        /// <summary>
        /// Bound list of rows; its setter raises a change notification so a replaced collection
        /// reaches the bindings.
        /// </summary>
        public ObservableCollection<DisplayedBlockModelMaterial> MaterialListDisplayed
        {
            get
            {
                return _matListDisplayed;
            }
            set 
            {
                _matListDisplayed = value;
                NotifyPropertyChanged("MaterialListDisplayed");
            }
        }

        public BlockModelPropertyWindow(List<System.Tuple<PropertyData, Entity>> materials, CADProjectViewContext viewContext, ref Dictionary<string,bool> matVisibilityDict)
        {
            // Filled before InitializeComponent, so the bindings find the complete list when they
            // first resolve.
            MaterialListDisplayed = new ObservableCollection<DisplayedBlockModelMaterial>();
            foreach (var mat in materials)
            {
                MaterialListDisplayed.Add(
                    new DisplayedBlockModelMaterial(mat.Item1.Name, mat.Item1.ID, mat.Item1.Colour, mat.Item2, viewContext.ViewportLayout, matVisibilityDict));
            }

            // DataContext is set before the markup loads, so bindings to MaterialListDisplayed
            // resolve against this window.
            this.DataContext = this;
            InitializeComponent();
        }

    }

    public class DisplayedBlockModelMaterial : PropertyChangedRaiser
    {
        string MaterialID;
        Entity _matEntity;
        /// <summary>
        /// The same dictionary instance given to the window, so writes here are visible to the code
        /// that created it.
        /// </summary>
        Dictionary<string, bool> MatVisibilityDict;
        Render.BaseViewportLayout ViewportLayout;
        public DisplayedBlockModelMaterial(string name, string id, Color color, Entity ent, Render.BaseViewportLayout viewportLayout, Dictionary<string, bool> matVisibilityDict)
        {
            MaterialName = name;
            MaterialID = id;
            Color = color;
            ViewportLayout = viewportLayout;
            _matEntity = ent;
            MatVisibilityDict = matVisibilityDict;
        }
        public string MaterialName { get; set; }
        public Color Color { get; set; }
        /// <summary>
        /// Reads straight from the entity, so the checkbox reflects the entity's current state
        /// rather than a cached copy.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _matEntity.Visible;
            }
            set
            {
                _matEntity.Visible = value;
                // The indexer adds the ID if it is absent and overwrites it otherwise, so repeated
                // toggles keep one entry per material.
                MatVisibilityDict[MaterialID] = value;
                RaisePropertyChanged("Visible");
                // Without this the viewport would keep showing the old visibility until something
                // else triggered a redraw.
                ViewportLayout.Invalidate();
            }
        }

    }


}
