/*
 * Lists the fracture shapes, quadrilateral, circle or ellipse, each using the same text as display
 * name and file label, with a fixed integer value.
 */
namespace DFN3DModel
{
    public enum ShapeType
    {
        [LORRAVIA.DescriptionWithFileLabel("Quadrilateral", "Quadrilateral")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Quadrilateral")]
        QUAD = 0,
        [LORRAVIA.DescriptionWithFileLabel("Circle", "Circle")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Circle")]
        CIRCLE = 1,
        [LORRAVIA.DescriptionWithFileLabel("Ellipse", "Ellipse")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Ellipse")]
        ELLIPSE = 2,
    }
}
