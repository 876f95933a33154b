using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Picks the data template of a generated property grid row: coordinate rows of the program's
    /// context get the coordinate template (looked up by its key from the cell), the others the
    /// default template.
    /// </summary>
    public abstract class GeneratingPropertyTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The context of the program's kind (2D or 3D).
        /// </summary>
        protected abstract LORRAVIAPropertyGeneratorContext _context { get; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is DataGridDisplayProperty displayProperty && _context != null && _context.IsDisplayPropertyCoordinate(displayProperty))
            {
                if ((container as FrameworkElement)?.TryFindResource(_context.GetCoordinateTemplateName()) is DataTemplate template)
                {
                    return template;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
