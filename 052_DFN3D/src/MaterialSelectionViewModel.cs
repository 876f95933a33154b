/*
 * Builds a list of selectable materials from a map of material ID to name and colour, and turns
 * the current selection back into IDs. The constructor creates one Material per dictionary entry,
 * each starting unselected. SelectedMaterials is filled from outside, and GetSelectedMaterialIDs
 * reads it to return the chosen IDs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Colour = System.Windows.Media.Color;


namespace DFN3D
{
    internal class MaterialSelectionViewModel : LORRAVIA.PropertyChangedRaiser
    {
        public ObservableCollection<Material> MaterialVolumes {get; private set; }

        public List<Object> SelectedMaterials { get; set; } = new List<Object>();
        public MaterialSelectionViewModel(IDictionary<string, Tuple<string, Colour>> MaterialID2Name)
        {
            _Materials = MaterialID2Name;
            MaterialVolumes = new ObservableCollection<Material>();
            foreach (var MID2Name in MaterialID2Name)
            {
                // Item1 of each tuple becomes the display name and Item2 the colour, while the
                // dictionary key becomes the ID.
                MaterialVolumes.Add(new Material()
                {
                    Name = MID2Name.Value.Item1,
                    ID = MID2Name.Key,
                    IsSelected = false,
                    Colour = MID2Name.Value.Item2
                });
                
            }
        }

        public IList<string> GetSelectedMaterialIDs()
        {
            List<string> MaterialIDs = new List<string>();
            
            foreach (var item in  SelectedMaterials)
            {
                // Objects of other types are skipped, so the result can be shorter than
                // SelectedMaterials; an empty selection gives an empty list.
                if (item is Material)
                {
                    MaterialIDs.Add((item as Material).ID);
                }
            }
            return MaterialIDs;
        }

        private IDictionary<string, Tuple<string, Colour>> _Materials { get; set; }
    }

    public class Material
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public bool IsSelected { get; set; }
        public Colour Colour { get; set; }
    }
}
