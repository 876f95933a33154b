// Stand-in for DevExpress.Xpf.Controls.WizardPage (outside library not served by any registry):
// one page of a Wizard.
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
    }
}
