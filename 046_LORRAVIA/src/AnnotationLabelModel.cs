/*
 * Label model that carries the text label it was created with, alongside its id and position.
 */
using devDept.Eyeshot.Labels;
using devDept.Geometry;

namespace LORRAVIA
{
    public class AnnotationLabelModel : LabelModel
    {
        public AnnotationLabelModel() { }
        public AnnotationLabelModel(string id, Point3D p, TextOnly label) : base(id,p)
        {
            Label = label;
        }
        public TextOnly Label { get; set; }
    }
}
