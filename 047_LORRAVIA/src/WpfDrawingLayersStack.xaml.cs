using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
  /// <summary>
  /// Interaction logic for WpfDrawingLayersStack.xaml
  /// Conveniently encapsulate multiple layout capable widget with identical
  /// layout into one convenience widget.
  /// </summary>
  public partial class WpfDrawingLayersStack : UserControl
  {
    /// <summary>
    /// Stacks three hosts in one Grid cell, so the rear, middle and front hosts overlap exactly.
    /// </summary>
    public WpfDrawingLayersStack()
    {
      InitializeComponent();
    }
  }
}
