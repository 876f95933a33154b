/*
 * Shows a text message in a flyout control found in the main window, anchored to a given element.
 * Both show methods first call getFlyoutControl, which finds the control by name, attaches it,
 * opens it and sets its font and behavior. They then set the message and either fly-in alignment
 * or outer placement. If no flyout is found, nothing is shown.
 */
using DevExpress.Xpf.Editors.Flyout;
using LORRAVIA;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Flyout for formatting details.
    /// </summary>
    public static class LORRAVIAFlyoutControl
    {

        public static void ShowInnerFlyoutMessage(string message, UIElement controlToAttachTo, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            // The flyout is targeted and opened before its content and settings are assigned; a
            // null result means the lookup failed and this call does nothing.
            getFlyoutControl(controlToAttachTo, out FlyoutControl flyout);
            if (flyout != null)
            {
                flyout.Content = message;
                flyout.HorizontalAlignment = horizontalAlignment;
                flyout.VerticalAlignment = verticalAlignment;
                var settings = new FlyInSettings();
                flyout.Settings = settings;
            }
        }
        public static void ShowOuterFlyoutMessage(string message, UIElement controlToAttachTo, FlyoutPlacement placement)
        {
            getFlyoutControl(controlToAttachTo, out FlyoutControl flyout);
            if (flyout != null)
            {
                flyout.Content = message;
                var settings = new FlyoutSettings();
                settings.Placement = placement;
                flyout.Settings = settings;
            }
        }
        public static void getFlyoutControl(UIElement controlToAttachTo, out FlyoutControl flyout)
        {
            // The control is looked up by name on every call; any element found that is not a
            // FlyoutControl yields null.
            var flyout_ = MainWindow.FindNameInVisualTree(Application.Current.MainWindow, "flyoutControl");
            if (flyout_ is FlyoutControl flyoutControl)
            {
                flyout = flyoutControl;
                flyout.PlacementTarget = controlToAttachTo;
                flyout.IsOpen = true;
                flyout.FontSize = 14;
                flyout.FontFamily = new System.Windows.Media.FontFamily(DrawingOverlay.OverlayFontName);
                (flyout).AllowMoveAnimation = false;
                flyout.StaysOpen = false;
            }
            else
            {
                // C# requires the out parameter to be assigned on every path, so callers can test
                // the result for null.
                flyout = null;
            }
        }
    }
}
