/*
 * User control that loads its XAML layout, then fills two image elements with the operating
 * system's standard warning and question icons.
 */
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace LORRAVIA.View
{
    /// <summary>
    /// Interaction logic for SysdamWarningUserResponseConfirmationWindow.xaml
    /// </summary>
    public partial class SysdamWarningUserResponseConfirmationWindow : UserControl
    {
        public SysdamWarningUserResponseConfirmationWindow()
        {
            InitializeComponent();

            // CreateBitmapSourceFromHIcon turns the native icon handle into a WPF bitmap.
            // Int32Rect.Empty takes the whole icon, and the empty size options keep its native
            // size.
            WarningIconImg.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle,
                                                                   System.Windows.Int32Rect.Empty,
                                                                   BitmapSizeOptions.FromEmptyOptions());

            QuestionIconImg.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Question.Handle,
                                                                   System.Windows.Int32Rect.Empty,
                                                                   BitmapSizeOptions.FromEmptyOptions());

        }
    }
}
