/*
 * Modeless window for editing an ArcOptions object, which serves as the window's binding
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ArcOptionsWindow.xaml
    /// </summary>
  public partial class ArcOptionsWindow : ModelessWindow
  {
    public ArcOptionsWindow(Window parent, ArcOptions options_) : base(parent, true)
    {
      this.options = options_;
      // Set before InitializeComponent, so bindings built from the XAML find the options when they
      // are first created.
      this.DataContext = this.options;
      this.InitializeComponent();
    }

    public ArcOptions options { get; set; }
  }
}
