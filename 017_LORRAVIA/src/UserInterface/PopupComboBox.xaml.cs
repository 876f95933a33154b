/*
 * A modeless popup window holding one combo box: callers fill it with SetItems and read the choice
 * back through SelectedItem.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Interaction logic for PopupComboBox.xaml
    /// </summary>
    public partial class PopupComboBox : ModelessWindow
    {
        public PopupComboBox(Window parent) : base(parent, true)
        {
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Null options keep the previous item source; a null or empty current leaves the selection
        /// as it was.
        /// </summary>
        public void SetItems(List<string> options, string current)
        {
            if (options != null)
            {
                Combo.ItemsSource = options;
            }
            if (!String.IsNullOrEmpty(current))
            {
                Combo.SelectedValue = current;
            }
        }
        public string SelectedItem
        {
            get
            {
                // Null when Combo is not yet created or the selection is not a string.
                return (Combo?.SelectedItem as string);
            }
        }      
    }
}
