/*
 * Lets a WPF WebBrowser's Source be set through data binding by using an attached string property.
 * The change callback converts the string into a Uri.
 */
using System.Windows;
using System;
using System.Windows.Controls;

namespace LORRAVIA
{
    public static class WebBrowserUtility
    {
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserUtility), new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser browser = o as WebBrowser;
            // Targets other than a WebBrowser are ignored.
            if (browser != null)
            {
                string uri = e.NewValue as string;
                // A null or empty string clears Source. A string that is not an absolute URI makes
                // new Uri throw UriFormatException.
                browser.Source = !string.IsNullOrEmpty(uri) ? new Uri(uri) : null;
            }
        }
    }
}
