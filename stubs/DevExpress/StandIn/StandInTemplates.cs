// Part of the stand-in for the outside library DevExpress WPF (not served by any registry): builds
// the plain WPF control templates the stand-in controls show themselves with.
using System.Windows.Controls;
using System.Windows.Markup;

namespace DevExpress.StandIn
{
    internal static class StandInTemplates
    {
        /// <summary>
        /// Parses a ControlTemplate written in XAML; the default namespace is WPF's, and the
        /// bindings reach the control through RelativeSource TemplatedParent.
        /// </summary>
        public static ControlTemplate Parse(string xaml)
        {
            var context = new ParserContext();
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            return (ControlTemplate)XamlReader.Parse(xaml, context);
        }
    }
}
