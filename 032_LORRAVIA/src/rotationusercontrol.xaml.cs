/*
 * Shows a rotation control bound to a RotationUserControlViewModel. It has setters for its header
 * and label text and a method that removes both element names from the name scope.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for RotationUserControl.xaml
    /// </summary>
    public partial class RotationUserControl : UserControl
    {
        /// <summary>
        /// Chains to the single-argument constructor first, so InitializeComponent has created
        /// RotationHeader and RotationLabel before their text is set.
        /// </summary>
        public RotationUserControl(RotationUserControlViewModel view_model, string header, string label):this (view_model)
        {
            UpdateRotationHeader(header);
            UpdateRotationLabel(label);
        }

        public RotationUserControl(RotationUserControlViewModel view_model)
        {
            this.DataContext = view_model;
            InitializeComponent();
        }

        public void UnregisterName()
        {
            base.UnregisterName("RotationHeader");
            base.UnregisterName("RotationLabel");
        }

        public void UpdateRotationHeader(string text)
        {
            // The null check makes the update a no-op if the element was not created.
            if (RotationHeader != null)
            {
                RotationHeader.Header = text;
            }
        }

        public void UpdateRotationLabel(string text)
        {
            if (RotationLabel != null)
            {
                RotationLabel.Content = text;
            }
        }
    }
}
