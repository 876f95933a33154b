/*
 * Turns a borehole label model into an image label at the model's target; a circle bitmap is drawn
 * only for the circle icon type, and no image is assigned here for other types.
 */
using devDept.Eyeshot.Labels;
using System.Drawing;

namespace LORRAVIA {
    public class LeaderAndBoreholeImage : ImageOnly, ILabelView {
        public LeaderAndBoreholeImageModel LabelModel;

        public LeaderAndBoreholeImage(LeaderAndBoreholeImageModel model) : base(model.Target, null) {
            LabelModel = model;
            CanvasImages x = new CanvasImages(LabelModel.Exterior, LabelModel.Exterior);
            if (LabelModel.IconType == BoreholeIcon.IconType.Circle) {
                this.Image = (Bitmap)x.drawCircle(25);
            }
        }

        public string ID => LabelModel.ID;


    }
}
