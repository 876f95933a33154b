/*
 * Converts a GeometryNode into the data tip of the property applied to it in the stage currently
 * shown by the active CAD document view. Any other value, an active view without a
 * CADProjectViewContext, or a node with no property for that stage yields null. ConvertBack
 * throws, so bindings must be one-way.
 */
using DevExpress.Xpf.Core.Native;
using System;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Converts a GeometryNode to it's applied DataTip property value
    /// </summary>
    public class GeometryNodeDataTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            GeometryNode node = value as GeometryNode;
            if (node != null)
            {
                CADProjectViewContext docView = Workspace.This.ActiveDocumentView?.ProjectViewContext as CADProjectViewContext;

                // The indexer below is reached only when the node holds at least one property and
                // one exists for the current stage.
                if (docView != null && node.AppliedProperties.Count > 0 && node.AppliedProperties.ProjectContainsStage(docView.CurrentStage))
                {
                    PropertyData prop = node.AppliedProperties[docView.CurrentStage];
                    return LORRAVIA.LORRAVIAPropertyGenerator.GetDataTipFromProperty(
                        prop as IRFCProperty,
                        Workspace.This.ActiveProject as IStagedProject,
                        prop.Name,
                        new LORRAVIA3DPropertyGeneratorContext(),
                        false);

                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
