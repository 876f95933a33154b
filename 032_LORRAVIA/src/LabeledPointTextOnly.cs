/*
 * Wraps a text-only point label model as a viewport label, taking its text and ID from the model
 * and its colour from the theme.
 */
using devDept.Eyeshot.Labels;
using LORRAVIA.UserInterface;

namespace LORRAVIA {
    public class LabeledPointTextOnly : TextOnly, ILabelView {
        public TextOnlyPointLabelModel LabelModel;
        public LabeledPointTextOnly(TextOnlyPointLabelModel model) : base(model.Label) {
            LabelModel = model;
            this.Color = ThemeControl.GetViewportColor("NodeTextColor");
        }
        public string ID => LabelModel.ID;
    }
}
