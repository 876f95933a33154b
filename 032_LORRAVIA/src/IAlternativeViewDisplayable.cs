/*
 * Describes an alternative view with a display name, an active flag and message, and a way to
 * create its options and their WPF template.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.LayoutControl;

namespace LORRAVIA
{
    public interface IAlternativeViewDisplayable
    {
        string DisplayName { get; }

        bool IsActive { get; set; }
        
        string IsActiveMessage { get; }

        ViewOptionsBase MakeViewOptions();

        System.Windows.DataTemplate GetViewOptionsDataTemplate();

        bool ViewOptionsMakable();
    }
}
