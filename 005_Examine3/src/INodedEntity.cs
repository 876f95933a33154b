/*
 * Exposes display switches for node visibility, overall visibility and edge colour.
 */
using System.Drawing;

namespace Examine3
{
    public interface INodedEntity
    {
        bool ShowNodes { get; set; }

        bool Visible { get; set; }

        Color EdgeColor { get; set; }
    }
}
