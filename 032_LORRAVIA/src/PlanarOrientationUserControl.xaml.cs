/*
 * A WPF user control exposing two dependency properties, ShowLocalRotation (false by default) and
 * PlanarDir, so a parent can bind a planar direction and whether local rotation is shown. The
 * constructor sets only MainGrid's data context to the control, so the elements inside bind to
 * these properties while the control keeps its inherited DataContext.
 */
using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for PlanarOrientationUserControl.xaml
    /// </summary>
    public partial class PlanarOrientationUserControl : UserControl
    {
        #region Fields
        public static readonly DependencyProperty ShowLocalRotationProperty = DependencyProperty.Register("ShowLocalRotation", //$NON-NLS-1$
            typeof(Boolean), typeof(PlanarOrientationUserControl), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty PlanarDirProperty = DependencyProperty.Register("PlanarDir", typeof(PlanarDirection), typeof(PlanarOrientationUserControl), new FrameworkPropertyMetadata());
        #endregion
        #region Constructors
        public PlanarOrientationUserControl()
        {
            this.InitializeComponent();
            this.MainGrid.DataContext = this;
        }
        #endregion
        #region Properties
        public Boolean ShowLocalRotation
        {
            // Registered with a default of false, so unboxing here always gets a bool.
            get { return (Boolean)this.GetValue(PlanarOrientationUserControl.ShowLocalRotationProperty); }
            set { this.SetValue(PlanarOrientationUserControl.ShowLocalRotationProperty, value); }
        }
        public PlanarDirection PlanarDir
        {
            // Registered without a default, so this is null until set; "as" also gives null for a
            // value of another type.
            get { return this.GetValue(PlanarOrientationUserControl.PlanarDirProperty) as PlanarDirection; }
            set { this.SetValue(PlanarOrientationUserControl.PlanarDirProperty, value); }
        }
        #endregion
    }
}
