using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Chooses the style of a toolbar button from its command model: a checkable command is shown
    /// as a toggle, any other command as a plain button. The two styles are set where the selector
    /// is declared.
    /// </summary>
    public class ToolbarButtonStyleSelector : StyleSelector
    {
        public Style ButtonStyle { get; set; }

        public Style CheckableButtonStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is CheckableUICommandModel)
                return CheckableButtonStyle ?? ButtonStyle;
            return ButtonStyle ?? base.SelectStyle(item, container);
        }
    }
}
