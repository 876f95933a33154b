using devDept.Eyeshot.Labels;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Represents a LORRAVIA Text Only class that takes in a LORRAVIA BCTextLabelModel and uses that label model to render its information.
    /// </summary>
    public class BCTextOnly : TextLabelWithOffset, ILabelView
    {

        /// <summary>
        /// Holds the source model so the view can report its ID.
        /// </summary>
        public BCTextLabelModel LabelModel;

        /// <summary>
        /// Nodal, custom and offset settings are copied from the model after the base builds the
        /// text.
        /// </summary>
        public BCTextOnly(BCTextLabelModel model)
            : base(model.Target, model.TextLabel.Text, model.TextLabel.Font, model.TextLabel.Color, model.TextLabel.OutlineColor)
        {
            is_nodal = model.TextLabel.is_nodal;
            LabelModel = model;
            is_custom = model.TextLabel.is_custom;
            offset_ = model.TextLabel.offset_;
        }

        public string ID
        {
            get { return LabelModel.ID; }
        }

    }

}
