using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// A GUI window that is used to alert the user with critical information.  If it takes the user's focus, it is like a basic,
    /// single use modal window.  However, it is possible to dial in the behavior heard on smartphones or get oriented with a car
    /// entering a Covid-era drive-thru, where the window temporarily appears anchored to another window (but synchronization is not perfect).
    /// </summary>
    public partial class NotificationWindow : Window
    {
        /// <summary>
        /// Will automatically close after 3 seconds if false
        /// </summary>
        private bool _displayUntilUserClick = false;
        /// <summary>
        /// If user does not click before this time, assume that the user must be interacting with some other window
        /// </summary>
        private TimeSpan _shortTime = new TimeSpan(0, 0, 3);
        /// <summary>
        /// If user does not click before this time, assume that the user must be interacting with some other window
        /// </summary>
        private TimeSpan _longTime = new TimeSpan(0, 0, 15);
        /// <summary>
        /// Set to true when closing process initiated
        /// </summary>
        private bool is_closing = false;

        /// <summary>
        /// Just a constructor
        /// </summary>
        /// <param name="top_left_corner">measured in physical pixels (like set by a screenshot)</param>
        public NotificationWindow(Point top_left_corner, string Message, Window parent, string Header = "Error", bool displayUntilClick = false, bool ShowOKButton = false, bool ShowArrow = true)
        {
            if (parent != null) {
                Owner = parent;
                // The parent must already be shown, or FromVisual returns null. Without a parent,
                // the corner is used unconverted as device-independent units.
                top_left_corner = PresentationSource.FromVisual(parent).CompositionTarget.TransformFromDevice.Transform(top_left_corner);//convert form physical coords to device-independent coords used by WPF
            }

            this.Header = Header;
            this.Message = Message;

            // These plain properties raise no change notification, so DataContext and every bound
            // value must be set before InitializeComponent evaluates the bindings.
            DataContext = this;
            // A click anywhere on the window, or focus moving away, dismisses it, even when
            // displayUntilClick is true.
            LostKeyboardFocus += OnUserClickOrFocusLost;
            MouseUp += OnUserClickOrFocusLost;

            Left = top_left_corner.X;
            Top = top_left_corner.Y;

            // Collapsed, unlike Hidden, takes the button or arrow out of layout, so the window
            // sizes to the remaining content.
            OKIsVisible = ShowOKButton ? Visibility.Visible : Visibility.Collapsed;
            ArrowIsVisible = ShowArrow ? Visibility.Visible : Visibility.Collapsed;

            _displayUntilUserClick = displayUntilClick;

            InitializeComponent();

            this.Closing += NotificationWindow_Closing;
        }

        private void NotificationWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.UnregisterName("ArrowPath");
            this.UnregisterName("MainStackPanel");
            this.UnregisterName("MessageGrid");
        }

        private void OnUserClickOrFocusLost(object sender, EventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// This window has been launched with the express purpose of presenting some critical information.  If the user has not
        /// dismissed this by hand, i.e. taken the window focus, close automatically.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnimationCompleted(object sender, EventArgs e) {
            // The storyboard ends 3 s after load. With auto-close, opacity has faded to 0 by then,
            // so the window disappears before it closes. Otherwise it stays at full opacity until
            // clicked or defocused.
            if (!_displayUntilUserClick)
                CloseWindow();
        }

        /// <summary>
        /// Mouse up, focus loss and animation end can each request a close. The flag lets only the
        /// first call reach Close, because calling Close again while the window is closing throws.
        /// </summary>
        private void CloseWindow() {
            if (!is_closing) {
                is_closing = true;
                Close();
            }
        }

        /// <summary>
        /// Why default? Just being opinionated that animation should originate from Left Bottom of screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnContentRendered(object sender, EventArgs e) {
            //PRECONDITION: Must be loaded! (acually want to detect rendered, but that is hard, since data binding to these for display purposes)
            //a hack to put the arrow in between the top of the window, and the bottom of the last column item
            //may get a mismatch if the component is not currently loaded, but the String shifts in the GUI affect this function
            ArrowPath.Margin = new Thickness(7, - 1 * MessageGrid.ActualHeight - 25, 0, 0);

            //a hack to make default animation sound like a Yelp notificatoin
            MainStackPanel.RenderTransformOrigin = new Point(0.0, this.ActualHeight); 
        }

        //next two control what is displayed

        public Visibility OKIsVisible { get; set; }

        public Visibility ArrowIsVisible { get; set; }

        public string Header { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Bound as the last keyframe value at 3 s. 1.0 keeps the notice visible, and 0.0 fades it
        /// out between 2.7 s and 3 s.
        /// </summary>
        public double SetFinalValue
        {
            get
            {
                if (_displayUntilUserClick)
                    return 1.0;
                else
                    return 0.0;
            }
        }

    }
}
