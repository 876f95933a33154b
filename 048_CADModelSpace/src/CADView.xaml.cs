using System.Windows.Controls;

namespace CADModelSpace
{
    /// <summary>
    /// Interaction logic for CADView.xaml
    /// </summary>
    public partial class CADView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Builds the controls declared in CADView.xaml.
        /// </summary>
        public CADView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
