/*
 * Extends the base orientation window view model, built from the direction, with a rotation input
 * created from the initial rotation and shown through a RotationUserControl.
 */
namespace LORRAVIA
{
    public class RSPileOrientationWindowViewModel : OrientationWindowViewModel
    {
        public readonly RotationUserControlViewModel userControlViewModel;
        public RSPileOrientationWindowViewModel(LinearDirection p, double rotation) : base(p)
        {
            userControlViewModel = new RotationUserControlViewModel(rotation);
            extraParamsUserControl = new RotationUserControl(userControlViewModel,
            "Rotation about longitudinal axis (RSPile)", "Rotation CCW (°):");
        }
        /// <summary>
        /// Does nothing if extraParamsUserControl is not a RotationUserControl.
        /// </summary>
        public override void UnregisterName() =>
            (extraParamsUserControl as RotationUserControl)?.UnregisterName();
    }
}
