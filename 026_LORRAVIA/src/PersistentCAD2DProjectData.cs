/*
 * Holds one project setting, annotation text box auto-scaling, which defaults to on.
 */
namespace LORRAVIA
{
    public class PersistentCAD2DProjectData
    {
        public bool annotationTextBoxAutoScale { get; set; } = true;
    }
}
