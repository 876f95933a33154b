using devDept.Eyeshot.Labels;

namespace LORRAVIA
{
    /// <summary>
    /// Represents a LORRAVIA Text and Leader class that takes in a LORRAVIA BCTextLabelWithLeaderModel and uses
    /// that label model to render its information.
    /// Essentially wraps an Eyeshot LeaderAndText class.
    /// </summary>
    public class BCTextAndLeader : LeaderAndText, ILabelView
    {

        /// <summary>
        /// Holds the source model so the view can report its ID.
        /// </summary>
        public BCTextLabelWithLeaderModel LabelModel;

        /// <summary>
        /// Target, text, font, colour and offset come from the model's text label.
        /// </summary>
        public BCTextAndLeader(BCTextLabelWithLeaderModel model)
            : base(model.Target, model.TextLabel.Text, model.TextLabel.Font, model.TextLabel.Color, model.TextLabel.Offset)
        {
            LabelModel = model;
        }

        public string ID
        {
            get { return LabelModel.ID; }
        }

    }

}
