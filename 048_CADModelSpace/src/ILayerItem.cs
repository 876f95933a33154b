/*
 * Contract for a layer: its name, colour, visibility and selection flags, and its entity view
 * models.
 */
using System.Windows.Media;

namespace CADModelSpace
{
    public interface ILayerItem
    {
        string Name { get; set; }
        Color Colour { get; set; }
        bool IsVisible { get; set; }
        bool Selected { get; set; }
        ObservableRangeCollection<LayerEntityViewModel> Items { get; set; }
    }
}
