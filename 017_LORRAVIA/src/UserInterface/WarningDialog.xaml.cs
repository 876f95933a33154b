/*
 * Code-behind for a modeless warning window whose DataContext is the window itself, so its XAML
 * binds straight to PromptText, Image, ShowImage and DialogIsAQuestion. The two-argument
 * constructor does the setup. The other two constructors chain to it and then may set Image,
 * either directly from an ImageSource or from an Icon converted by IconToImageSourceConverter.
 */
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Interop;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// generic modeless dialog for a window that displays a text-warning.
    /// </summary>
    public partial class WarningDialog : ModelessWindow
    {
        /// <summary>
        /// Raises no change notification, so it is assigned before InitializeComponent.
        /// </summary>
        public string PromptText { get; set; }

        public bool DoNotShowWarningCheck { get; set; }

        private ImageSource _image;
        public ImageSource Image
        {
            get { return _image; }
            private set
            {
                // Equal values raise nothing. A new value also updates ShowImage: non-null sets
                // true and null sets false.
                if (_image != value)
                {
                    _image = value;

                    if (value != null)
                        ShowImage = true;
                    else
                        ShowImage = false;

                    NotifyPropertyChanged("Image");
                }
            }
        }

        private bool _showImage;
        public bool ShowImage
        {
            get { return _showImage; }
            private set
            {
                if (_showImage != value)
                {
                    _showImage = value;
                    NotifyPropertyChanged("ShowImage");
                }
            }
        }

        /// <summary>
        /// Starts as true.
        /// </summary>
        private bool _dialogIsAQuestion = true;
        public bool DialogIsAQuestion
        {
            get { return _dialogIsAQuestion; }
            set
            {
                if (_dialogIsAQuestion != value)
                {
                    _dialogIsAQuestion = value;
                    NotifyPropertyChanged("DialogIsAQuestion");
                }
            }
        }

        /// <summary>
        /// icon
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="prompt"></param>
        /// <param name="imgIcon"></param>
        public WarningDialog(Window parent, string prompt, Icon imgIcon) :
            this(parent, prompt)
        {
            // A null icon leaves Image null, so ShowImage stays false.
            if (imgIcon != null)
            {
                var IS = IconToImageSourceConverter.ConvertIconToImageSource(imgIcon);

                Image = IS;
            }
        }

        /// <param name="parent"></param>
        /// <param name="prompt"></param>
        /// <param name="img"></param>
        public WarningDialog(Window parent, string prompt, ImageSource img) :
            this(parent, prompt)
        {

            if (img != null)
            {
                Image = img;
            }
        }

        /// <param name="parent"></param>
        /// <param name="prompt"></param>
        public WarningDialog(Window parent, string prompt) : base(parent, true)
        {
            // The window is its own binding source; the prompt is set before InitializeComponent,
            // so the first binding pass already reads it.
            DataContext = this;
            DoNotShowWarningCheck = false;
            this.PromptText = prompt;

            InitializeComponent();
        }
    }
}
