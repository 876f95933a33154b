/*
 * Picks the data template for each row of a DevExpress tree list by the type of the row's
 * underlying object. Geometry and operation nodes get templates that are looked up by resource key
 * from the row's container and cached. Group and selection view models get the templates assigned
 * to the two public properties. Any other row type gets null.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public class DXMultipleActiveTreeViewItemTemplateSelector : DataTemplateSelector
    {
        DataTemplate _geometryNodeTemplate;
        DataTemplate _operationNodeTemplate;

        /// <summary>
        /// Calls the container's public FindResource method through reflection with the key. An
        /// exception thrown inside that call is caught and turned into a null result, and a
        /// resource that is not a DataTemplate also gives null.
        /// </summary>
        private static DataTemplate getTemplate(string templateKey, DependencyObject container)
        {
            DataTemplate dataTemplate = null;
            Type containerType = container.GetType();
            MethodInfo findResourceMethodInfo = containerType.GetMethod("FindResource");
            try
            {
                Object[] parameters = new Object[] { templateKey };
                Object template = findResourceMethodInfo.Invoke(container, parameters);
                dataTemplate = template as DataTemplate;
            }
            catch (TargetInvocationException)
            {
                dataTemplate = null;
            }
            return dataTemplate;
        }

        private DataTemplate getGeometryNodeTemplate(DependencyObject container)
        {
            // The lookup is cached per selector instance. A null result is not cached, so a failed
            // lookup is retried on the next call, possibly with a different container.
            if (_geometryNodeTemplate == null)
            {
                _geometryNodeTemplate = getTemplate("DXGeometryNodeTemplate", container);
            }

            return _geometryNodeTemplate;
        }

        private DataTemplate getOperationNodeTemplate(DependencyObject container)
        {
            if (_operationNodeTemplate == null)
            {
                _operationNodeTemplate = getTemplate("DXOperationNodeTemplate", container);
            }

            return _operationNodeTemplate;
        }

        public DataTemplate GroupViewTemplate { get; set; }
        public DataTemplate SelectionViewTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate dataTemplate = null;

            var dataObject = (item as DevExpress.Xpf.Grid.TreeList.TreeListRowData).Row;
            if (dataObject is GeometryNode)
            {
                dataTemplate = getGeometryNodeTemplate(container);
            }
            else if (dataObject is OperationNode)
            {
                dataTemplate = getOperationNodeTemplate(container);
            }
            else if (dataObject is GroupTreeViewModel)
            {
                dataTemplate = GroupViewTemplate;
            }
            else if (dataObject is SelectionTreeViewModel)
            {
                dataTemplate = SelectionViewTemplate;
            }

            return dataTemplate;
        }
    }
}
