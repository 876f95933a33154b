using System.Windows.Media;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A weak layer: a thin layer of weaker material along a surface, given by the ID of its
    /// material. A suppressed weak layer is left out of the analysis.
    /// </summary>
    public class WeakLayerSurfaceData : PropertyData
    {
        public const string WEAK_LAYER_SURFACE_STRING = "Weak Layer Surface";

        public WeakLayerSurfaceData()
            : base("", Color.FromArgb(255, 0, 0, 0), WEAK_LAYER_SURFACE_STRING)
        {
            FileLabel = WEAK_LAYER_SURFACE_STRING;
        }

        public string MaterialID { get; set; } = string.Empty;
        public bool Suppress { get; set; }

        public override void copyProperties(PropertyData other)
        {
            if (other is WeakLayerSurfaceData w)
            {
                MaterialID = w.MaterialID;
                Suppress = w.Suppress;
            }
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            MaterialID = x.Item("MaterialID", MaterialID);
            Suppress = x.Item("Suppress", Suppress);
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            x.Item("MaterialID", MaterialID);
            x.Item("Suppress", Suppress);
            return x;
        }
    }
}
