/*
 * A WPF behavior for a Grid that shows a CAD2DControl's hints in a flyout beside the
 * WindowsFormsHost hosting it. OnAttached puts the flyout into the grid and registers a mouse-move
 * class handler. On each move over such a host, the handler retargets the flyout and merges the
 * control's AuxHint with its ActiveOperationHint through AppendHintText. It then opens the flyout
 * when the merged hint has content and closes it when there is none. _HintID is shared between
 * calls so content is only swapped when the hint changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;

using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors.Flyout;

using CADModelSpace2D;

namespace TDModelSpace2D
{
    public class FlyoutBehaviorT2D : Behavior<Grid>
    {
        public FlyoutControl Flyout { get; private set; }
        public DataTemplate FlyoutContentTemplate
        {
            get { return Flyout.ContentTemplate; }
            set { Flyout.ContentTemplate = value; }
        }
        public FlyoutBehaviorT2D()
        {
            // The flyout starts closed and opens only from the mouse-move handler.
            this.Flyout = new FlyoutControl() { StaysOpen = false, IsOpen = false};
            this.Flyout.Background = Brushes.LightBlue;
            this.Flyout.AllowMoveAnimation = true;
            // A new FlyoutSettings is assigned first, so the as-cast below returns that same
            // object and cannot be null.
            this.Flyout.Settings = new FlyoutSettings();
            var flyoutSettings = this.Flyout.Settings as FlyoutSettings;
            flyoutSettings.Placement = FlyoutPlacement.Left;
            flyoutSettings.ShowIndicator = true;
        }

        /// <summary>
        /// Id of the hint last put into the flyout; -1 before any hint has been shown.
        /// </summary>
        private int _HintID = -1;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Children.Add(Flyout);

            // A class handler sees mouse moves on every FrameworkElement, so the sender is
            // filtered to the host of a CAD2DControl. It cannot be unregistered, so OnDetaching leaves it in
            // place.
            EventManager.RegisterClassHandler(typeof(FrameworkElement),
                                              UIElement.MouseMoveEvent,
                                              new MouseEventHandler((sender, e) =>
                                              {
                                                  // The CAD2DControl is a WinForms control, so the
                                                  // flyout is placed at the host that shows it.
                                                  if(!(sender is WindowsFormsHost host) || !(host.Child is CAD2DControl _34CADControl)) return;

                                                  // The target is reassigned only when the pointer
                                                  // reaches a different host.
                                                  if(Flyout.PlacementTarget != host)
                                                  {
                                                      Flyout.PlacementTarget = host;
                                                  }

                                                  // Prepare and modify Hint
                                                  var hints = AppendHintText(_34CADControl.AuxHint,
                                                                             _34CADControl.ActiveOperationHint());

                                                  // Update Hint
                                                  var isNotEmpty = hints != null && !hints.IsEmpty;
                                                  // Content is replaced only when the flyout is closed
                                                  // or the hint id differs; moving over a host with
                                                  // the same hint id while it is open changes nothing.
                                                  if(isNotEmpty)
                                                  {
                                                      // Update
                                                      if(!Flyout.ActualIsOpen || this._HintID != hints.ID)
                                                      {
                                                          Flyout.IsOpen = true;
                                                          Flyout.Content = hints;
                                                          _HintID = hints.ID;
                                                      }
                                                  }

                                                  // A null or empty merged hint closes an open flyout.
                                                  if(!isNotEmpty && Flyout.ActualIsOpen)
                                                  {
                                                      Flyout.IsOpen = false;
                                                  }
                                              }));
        }

        protected override void OnDetaching()
        {
            // The flyout is removed from the grid; a later attach adds it again.
            AssociatedObject.Children.Remove(Flyout);
            base.OnDetaching();
        }

        /// <summary>
        /// Returns the other argument when either is null, and null when both are.
        /// </summary>
        private HintText AppendHintText(HintText a, HintText b)
        {
            if (a == null)
                return b;
            if (b == null)
                return a;

            // The merged id is the sum of both ids, e.g. 3 and 5 give 8, so a change in either
            // hint normally changes the id that the mouse handler compares. Text from a stays as
            // the main title and body, while b's title gets " Enabled" appended as a second
            // heading.
            return new HintText(a.ID + b.ID)
                   {
                       Title = a.Title,
                       Body = a.Body,
                       Heading1 = b.Title + " Enabled",
                       Body1 = b.Body
                   };
        }
    }
}
