/*
 * Abstract base for boundary applications attached to a staged project; it passes its name,
 * project and property type to PropertyData with black as the colour. Subclasses must supply a
 * per-stage text summary. The stage-change handlers do nothing unless overridden, and the display
 * members default to no label text, no icon and a red arrow. is_normal, is_nodal and has_text are
 * plain overridable auto-properties.
 */
using System.Drawing;
using System.Windows.Media;
using System.Windows.Forms;
using System.Collections.Specialized;
namespace LORRAVIA
{
    /// <summary>
    /// Support Application (RFortis) / Target Flux Application / Force Boundary Application (Eyeshot)
    /// </summary>
    public abstract class BoundaryApplicationData : PropertyData
    {
        public abstract string getAllValuesAtStageAsString(Stage s);

        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        public virtual void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        public BoundaryApplicationData(IStagedProject project, string name, string property_type) : base(name, System.Windows.Media.Colors.Black, property_type, project)
        {
            //nothing
        }

        public virtual bool show_label_text
        {
            get { return false;}
        }

        public virtual bool show_icon
        {
            get { return false; }
        }

        public virtual bool is_normal { get; set;}

        public virtual bool is_nodal { get; set; }

        public virtual bool has_text { get; set; }
        public virtual System.Drawing.Color arrow_default_color
        {
            get { return System.Drawing.Color.Red; }
        }
    }
}
