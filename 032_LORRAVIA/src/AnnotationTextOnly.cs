/*
 * Label view that displays an AnnotationLabelModel's Label as TextOnly and reports that model's ID
 * as its own.
 */
using devDept.Eyeshot.Labels;

namespace LORRAVIA
{
	public class AnnotationTextOnly : TextOnly,ILabelView
    {
        public AnnotationLabelModel LabelModel;

        public AnnotationTextOnly(AnnotationLabelModel model)
        : base(model.Label)
        {
            LabelModel = model;
        }

        public string ID
        {
            get { return LabelModel.ID; }
        }
    }
}
