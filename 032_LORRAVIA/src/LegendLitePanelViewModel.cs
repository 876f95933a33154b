/*
 * Holds the contour range shown by a contour legend panel and reports changes to it, so a bound
 * view can redraw when a new range is assigned.
 */
namespace LORRAVIA
{
    using GenericViewModel;

    public class LegendLitePanelViewModel : DialogViewModelBase
    {
        #region Enums & Constants
        #endregion

        #region Member Variables
        private ContourRange _legendContourRange;

        #endregion

        #region Properties

        public override string DefaultTitle
        {
            get
            {
                return "Contour Legend";
            }
        }

        public ContourRange LegendContourRange
        {
            get { return this._legendContourRange; }
            set
            {
                // The change is raised every time the setter runs, even when the same range is
                // assigned again.
                this._legendContourRange = value;
                this.NotifyPropertyChanged("LegendContourRange");
            }
        }

        #endregion

        #region Constructor
        public LegendLitePanelViewModel()
        {

        }
        #endregion
    }
}
