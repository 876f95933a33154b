/*
 * Chooses a data grid template from the GeometryType of an AssignLineSegmentPropertyStagingVM
 * item, with one template each for start/end, start/trend/plunge/length and start/vector/length
 * definitions. The templates are settable properties, normally assigned in XAML.
 */
using LORRAVIA.ImportStructuralElementsFromCSV;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.View.ImportStructuralElementsFromCSV
{
    public class LineSegmentDataGridTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate StartEndTemplate { get; set; }
        public DataTemplate StartTrendPlungeLengthTemplate { get; set; }
        public DataTemplate StartVectorLengthTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is AssignLineSegmentPropertyStagingVM assignLSPropertyVM)
            {
                switch (assignLSPropertyVM.GeometryType)
                {
                    case LineSegmentGeometryDefinitionType.StartEnd:
                        return StartEndTemplate;
                    case LineSegmentGeometryDefinitionType.StartTrendPlungeLength:
                        return StartTrendPlungeLengthTemplate;
                    case LineSegmentGeometryDefinitionType.StartVectorLength:
                        return StartVectorLengthTemplate;
                    default:
                        return DefaultTemplate;
                }
            }
            // Items of any other type, including null, also get DefaultTemplate, as does a
            // GeometryType with no matching case.
            return DefaultTemplate;
        }
    }
}
