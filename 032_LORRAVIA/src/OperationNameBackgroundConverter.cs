using devDept.Geometry;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// A <see cref="IMultiValueConverter"/> class for converting the name 
    /// of a <see cref="GeometryNode"/> to a qualifier color for the grid row.
    /// </summary>
    /// 
    /// <remarks>
    /// When the row has a node, this converter returns a <see cref="SolidColorBrush"/> object 
    /// containing the color that the row should be highlighted when selected in 
    /// the EyeshotViewport.
    /// </remarks>
    /// 
    /// <example>
    /// <code>
    /// <![CDATA[
    /// <grid:TreeListView.RowStyle>
    ///     <Style TargetType="{x:Type grid:RowControl}">
    ///         <Setter Property="IsHighlighted" Value="{Binding IsMouseOver,RelativeSource={RelativeSource Mode=Self},Mode=TwoWay}" />
    ///         <Setter Property="Background">
    ///             <Setter.Value>
    ///                 <MultiBinding Converter="{StaticResource OperationNameBackgroundConverter}">
    ///                     <Binding />
    ///                     <Binding Path="RowData" RelativeSource="{RelativeSource Self}"/>
    ///                 </MultiBinding>
    ///             </Setter.Value>
    ///         </Setter>
    ///     </Style>
    /// </grid:TreeListView.RowStyle>
    /// ]]>
    /// </code>
    /// </example>
    public class OperationNameBackgroundConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects the bound item first and the row's TreeListRowData second; the second value is
        /// cast directly, so any other type or a missing entry throws.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Media.Color outputColor;
            object retVal = Binding.DoNothing;

            TreeListRowData rowData = (TreeListRowData)values[1];
            VisibilityTreeControl visTreeControl = (VisibilityTreeControl)((TreeListView)rowData.View).DataControl;

            // Rows without a node keep Binding.DoNothing, so the row's existing background is left
            // as it is.
            if (rowData.Node != null)
            {
                CAD3DNode node = (CAD3DNode)rowData.Node.Content;
                if (visTreeControl.GetIsCADNodeSelected(node))
                {
                    // Alpha 128 of 255 gives the selection colour at about half opacity, so the
                    // row text stays readable over it.
                    outputColor = System.Windows.Media.Color.FromArgb(128, ColourManagement.SELECTED_COLOUR.R, ColourManagement.SELECTED_COLOUR.G, ColourManagement.SELECTED_COLOUR.B);
                }
                else
                {
                    // Fully transparent black clears any earlier highlight once the node is no
                    // longer selected.
                    outputColor = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
                }
                retVal = new SolidColorBrush(outputColor);
            }

            return retVal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
