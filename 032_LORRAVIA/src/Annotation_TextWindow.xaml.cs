/*
 * Collects the text and font of an annotation in a dialog. The font name, size and style live in
 * dependency properties that the XAML binds to through DataContext. The constructor seeds them,
 * the font button rewrites them from a Windows Forms font picker, and OK sets the dialog result to
 * true before the base OK handling runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORRAVIA.UserInterface;

using Forms = System.Windows.Forms;
using Drawing = System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Media3D;

namespace LORRAVIA {
    /// <summary>
    /// Interaction logic for annotation_textwindow.xaml
    /// </summary>
    public partial class Annotation_TextWindow : ModelessWindow {

        public Annotation_TextWindow(Window parent) : base(parent, true) {
            // DataContext and the font defaults are set before InitializeComponent, so the XAML
            // bindings resolve against values already in place.
            DataContext = this;
            font_name = "Arial";
            font_size = 12;
            font_style = "Regular";
            InitializeComponent();
        }

        private void FontClick(object sender, RoutedEventArgs args) {
            Forms.FontDialog FD = new Forms.FontDialog();
            FD.ShowColor = false;

            // The stored style string is parsed case-insensitively into System.Drawing.FontStyle.
            // A combined value such as "Bold, Italic" parses as flags, and a string that names no
            // member makes Enum.Parse throw.
            Drawing.FontStyle FreeCAD_font_style = (Drawing.FontStyle)Enum.Parse(typeof(Drawing.FontStyle), font_style, true);
            Drawing.Font curr_font = new Drawing.Font(font_name, font_size, FreeCAD_font_style);
            FD.Font = curr_font;
            // Only a non-cancel result writes back. The int cast truncates the size, so a 10.5
            // point pick is stored as 10.
            if (FD.ShowDialog() != Forms.DialogResult.Cancel) {
                curr_font = FD.Font;
                font_name = curr_font.Name;
                font_size = (int)curr_font.Size;
                font_style = curr_font.Style.ToString();
            }
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs e) {
            // DialogResult is set first so the outcome already reads true when the base OK
            // handling runs.
            this.DialogResult = true;
            base.okayButtonHandler(sender, e);
        }

        /// <summary>
        /// Each registered name matches its CLR wrapper, and the wrappers read and write only
        /// through GetValue and SetValue.
        /// </summary>
        public static DependencyProperty TextBlockProperty = DependencyProperty.Register("text", typeof(string), typeof(Annotation_TextWindow));
        public string text {
            get { return (string)GetValue(TextBlockProperty); }
            set { SetValue(TextBlockProperty, value); }
        }
        
        public static DependencyProperty FontNameProperty = DependencyProperty.Register("font_name", typeof(string), typeof(Annotation_TextWindow));
        public string font_name {
            get { return (string)GetValue(FontNameProperty); }
            set { SetValue(FontNameProperty, value); }
        }

        public static DependencyProperty FontSizeProperty = DependencyProperty.Register("font_size", typeof(int), typeof(Annotation_TextWindow));
        public int font_size {
            get { return (int)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public static DependencyProperty FontStyleProperty = DependencyProperty.Register("font_style", typeof(string), typeof(Annotation_TextWindow));
        public string font_style {
            get { return (string)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public System.Drawing.Color font_color { get; set; }
    }
}
