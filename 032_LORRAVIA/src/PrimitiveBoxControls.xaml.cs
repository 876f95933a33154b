/*
 * A WPF user control with three string dependency properties, XString, YString and ZString, whose
 * defaults are "X", "Y" and "Z". These values can be set or bound from hosting XAML. Each CLR
 * wrapper reads and writes through GetValue and SetValue on its registered property.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for PrimitiveBoxControls.xaml
    /// </summary>
    public partial class PrimitiveBoxControls : UserControl
    {
        public PrimitiveBoxControls()
        {
            this.InitializeComponent();
        }

 

        /// <summary>
        /// The PropertyMetadata default "X" is returned until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty XStringProperty = DependencyProperty.Register("XString", typeof(string), typeof(PrimitiveBoxControls), new PropertyMetadata("X"));

        public static readonly DependencyProperty YStringProperty = DependencyProperty.Register("YString", typeof(string), typeof(PrimitiveBoxControls), new PropertyMetadata("Y"));

        public static readonly DependencyProperty ZStringProperty = DependencyProperty.Register("ZString", typeof(string), typeof(PrimitiveBoxControls), new PropertyMetadata("Z"));


        public string XString
        { 
            // Convert.ToString turns a null property value into an empty string, so the getter
            // never returns null.
            get { return Convert.ToString(GetValue(XStringProperty)); }
            set { SetValue(XStringProperty, value);  }
        }
        public string YString
        {
            get { return Convert.ToString(GetValue(YStringProperty)); }
            set { SetValue(YStringProperty, value); }
        }
        public string ZString
        {
            get { return Convert.ToString(GetValue(ZStringProperty)); }
            set { SetValue(ZStringProperty, value); }
        }

    }
}
