// Stand-in for DevExpress.Xpf.Controls.WizardPage (outside library not served by any registry):
// one page of a Wizard; the wizard shows its Finish button on the page only when ShowFinish is set.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Controls
{
    public class WizardPage : ContentControl
    {
        static WizardPage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPage), new FrameworkPropertyMetadata(typeof(ContentControl)));
        }

        public bool ShowFinish { get; set; }
    }
}
