/*
 * A small ModelessWindow that wraps one combo box. Callers fill it with SetItems, show it, and
 * after it closes read SelectedItem, using ModelessResult to tell whether it was accepted.
 */
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA {
    /// <summary>
    /// Interaction logic for PopupComboBox.xaml
    /// </summary>
    public partial class PopupComboBox : ModelessWindow {
        public PopupComboBox(Window parent) : base(parent) {
            this.DataContext = this;
            this.InitializeComponent();
        }

        /// <summary>
        /// A null list keeps the current items, and a null or empty current value keeps the current
        /// selection, so each part can be updated alone.
        /// </summary>
        public void SetItems(List<string> options, string current) {
            if (options != null) {
                this.Combo.ItemsSource = options;
            }
            if (!string.IsNullOrEmpty(current)) {
                this.Combo.SelectedValue = current;
            }
        }

        public string SelectedItem {
            get {
                // Null if the combo box does not exist yet, if nothing is selected, or if the
                // selected item is not a string.
                return  Combo?.SelectedItem as string;
            }
        }


    }
}
