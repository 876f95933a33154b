/*
 * A version of the orientation control without a group box that exposes the same LinearDir and
 * AllowedOrientationTypes dependency properties. It sets MainGrid's DataContext to itself so its
 * XAML binds to them. It has no update-trigger property and no text-box rebinding, so its bindings
 * update exactly as written in XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for LinearOrientationUserControlNoGroupbox.xaml
    /// </summary>
    public partial class LinearOrientationUserControlNoGroupbox : UserControl
    {
        /// <summary>
        /// No default value is registered, so LinearDir reads null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty LinearDirProperty
            = DependencyProperty.Register("LinearDir", typeof(LinearDirection), typeof(LinearOrientationUserControlNoGroupbox), new FrameworkPropertyMetadata());

        public LinearDirection LinearDir
        {
            get { return GetValue(LinearDirProperty) as LinearDirection; }
            set { SetValue(LinearDirProperty, value); }
        }

        public static readonly DependencyProperty AllowedOrientationTypesProperty
            = DependencyProperty.Register("AllowedOrientationTypes", typeof(Array), typeof(LinearOrientationUserControlNoGroupbox), new FrameworkPropertyMetadata());

        public Array AllowedOrientationTypes
        {
            get { return GetValue(AllowedOrientationTypesProperty) as Array; }
            set { SetValue(AllowedOrientationTypesProperty, value); }
        }

        public LinearOrientationUserControlNoGroupbox()
        {
            InitializeComponent();
            MainGrid.DataContext = this;//another way to do the same as used in SliderFieldControl
        }

    }
}
