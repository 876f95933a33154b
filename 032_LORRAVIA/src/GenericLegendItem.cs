using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// One entry of a legend panel: a label and the colour it stands for.
    /// </summary>
    public class GenericLegendItem
    {
        public GenericLegendItem(string label, Color colour)
        {
            Label = label;
            Colour = colour;
        }

        public string Label { get; }

        public Color Colour { get; }
    }
}
