/*
 * A modeless tool window that shows up to three option panels (remesh, intersect, tetra) and
 * streams text from a Messenger into a message box. The constructor chooses which panels are
 * visible and subscribes to the messenger's PropertyChanged, whose property name carries the
 * message text; each one is appended on the window's dispatcher thread. The Run button flushes the
 * messenger, clears the text and raises RunEvent for a subscriber to start the work. On load, the
 * message scroll area is sized to the summed height of the expanded, visible panels.
 */
using System;
using CM2Util;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for CM2ParametersWindow.xaml
    /// </summary>
    public partial class CM2ParametersWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Captured when the window is constructed, so it is the creating thread's dispatcher;
        /// on_msg invokes through it because the messenger may raise events from another thread.
        /// </summary>
        private System.Windows.Threading.Dispatcher _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        public CM2Util.Messenger Messenger;

        public event EventHandler RunEvent;

        public CM2ParametersWindow(Window parent, Vector3D offset, bool remesh, bool intersect, bool tetra) : base(parent, offset)
        {
            InitializeComponent();
            // These setters touch RExp, IExp and TExp, which only exist after InitializeComponent,
            // so they must come after it.
            RemeshUIVisible = remesh;
            IntersectUIVisible = intersect;
            TetraUIVisible = tetra;

            Messenger = new CM2Util.Messenger();
            Messenger.PropertyChanged += new PropertyChangedEventHandler(on_msg);
            Loaded += on_loaded;
        }

        void on_loaded(object sender, RoutedEventArgs e)
        {
            double ht;
            // A panel counts only if it is both expanded and visible; e.g. an expanded remesh
            // panel 200 high plus a collapsed tetra panel gives a height of 200.
            ht = RExp.IsExpanded && RExp.IsVisible ? RExp.ActualHeight : 0;
            ht += IExp.IsExpanded && IExp.IsVisible ? IExp.ActualHeight : 0;
            ht += TExp.IsExpanded && TExp.IsVisible ? TExp.ActualHeight : 0;
            MessageScroll.Height = ht;

            MessageScroll.ScrollToEnd();
        }

        void on_msg(object sender, PropertyChangedEventArgs e)
        {
            var cm = sender as Messenger;
            if (cm == null) { return; }

            _dispatcher.Invoke(() =>
            {
                // Stops the append if the message box or its text is not available.
                if (MessageBox?.Text == null) { return; }

                // The property name is the message itself and is appended with no separator, so
                // any line breaks must be in the sender's text.
                MessageBox.Text += e.PropertyName;
                // Pumps pending window messages so the appended text can be drawn while the UI
                // thread is still busy.
                System.Windows.Forms.Application.DoEvents();
            });

        }

        public void OnRunButtonClicked(object sender, RoutedEventArgs args)
        {
            // Flushed before the box is cleared and the run starts, so output from this run is not
            // mixed with earlier messages.
            Messenger.Flush();
            MessageBox.Text = "";
            // Passes null as the event args, so handlers must not rely on them.
            RunEvent?.Invoke(this, null);
        }

        /// <summary>
        /// The getter is true only for Visible, so a Hidden panel also reads false; the setter uses
        /// Collapsed, so a hidden panel takes no layout space.
        /// </summary>
        public bool RemeshUIVisible
        {
            get
            {
                return RExp.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    RExp.Visibility = Visibility.Visible;
                }
                else
                {
                    RExp.Visibility = Visibility.Collapsed;
                }
            }
        }
        public bool IntersectUIVisible
        {
            get
            {
                return IExp.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    IExp.Visibility = Visibility.Visible;
                }
                else
                {
                    IExp.Visibility = Visibility.Collapsed;
                }
            }
        }
        public bool TetraUIVisible
        {
            get
            {
                return TExp.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    TExp.Visibility = Visibility.Visible;
                }
                else
                {
                    TExp.Visibility = Visibility.Collapsed;
                }
            }
        }
            
    }
}
