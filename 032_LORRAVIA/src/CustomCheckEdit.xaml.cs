/*
 * Extends the CheckEdit with on and off label strings, starting unchecked with "on" and "off". It
 * sets DataContext to itself before InitializeComponent, so bindings without an explicit source
 * resolve against its own properties.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for CustomCheckEdit.xaml
    /// </summary>
    public partial class CustomCheckEdit : DevExpress.Xpf.Editors.CheckEdit
    {
        public string on_text { get; set; }
        public string off_text { get; set; }
        public CustomCheckEdit()
        {
            this.on_text = "on";
            this.off_text = "off";
            this.IsChecked = false;
            this.DataContext = this;
            InitializeComponent();
        }
    }
}
