using System.Windows;
using Tooler;

namespace TunnelDesigner
{
    /// <summary>
    /// Edits the advanced options of a tunnel design: the small feature tolerance used when
    /// supports are applied, with a hint on its size taken from the profile.
    /// </summary>
    internal partial class AdvancedOptionsDialog : ToolWindow
    {
        private TunnelViewModel _TunnelVM;

        public AdvancedOptionsDialog(TunnelViewModel tunnelVM)
        {
            _TunnelVM = tunnelVM;
            DataContext = tunnelVM;
            InitializeComponent();
        }

        /// <summary>
        /// True when the dialog was closed with OK and the tolerance was taken over.
        /// </summary>
        public bool DialogCloseResult { get { return ModelessResult; } }

        public override void OKay()
        {
            if (_TunnelVM.SmallFeatureTolCmd.CanExecute(SmallFeatureTolSpinEdit))
            {
                _TunnelVM.SmallFeatureTolCmd.Execute(SmallFeatureTolSpinEdit);
            }
            base.OKay();
        }
    }
}
