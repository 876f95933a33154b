/*
 * Applies the same role-then-property icon mapping as NodeToIconConverter, but for a
 * multi-binding. Unlike that converter, every branch only stores a path, and all results pass
 * through the bitmap decoder at the end, which returns the narrowest frame. It has no
 * imported-bolt branch of its own. Instead, it exposes the bolt icon path through a static helper
 * that NodeToIconConverter calls. ConvertBack throws.
 */
using LORRAVIA.StageFactors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Multi-value counterpart of <see cref="NodeToIconConverter"/>: converts the
    /// <see cref="GeometryNode"/> given as the first value to an icon, based on its role
    /// or on the property applied to it.
    /// </summary>
    public class NodeToIconMultiValueConverter : IMultiValueConverter
    {
        public virtual object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string fullImagePath = "/ScientificComputing;component/Icons/null.ico";

            // Only values[0] is read, so the array must hold at least one entry. Further bound
            // values only make the binding re-run the conversion when they change.
            GeometryNode node = values[0] as GeometryNode;
  
            if (node != null)
            {
                #region CAD3DNode Icon

                if (node.Role == CAD3DGraph.CONSTRUCTION_ROLE)
                {
                    // The dictionary result is stored as a path and decoded at the end, so it has
                    // to be a path the bitmap decoder can open.
                    fullImagePath = Workspace.iconControl.GetIconFromDictionary("Construction");
                }

                else if(node.Role == CAD3DGraph.EXCAVATION_ROLE)
                {
                    fullImagePath = Workspace.iconControl.GetIconFromDictionary("Shovel");
                }

                else if(node.Role == CAD3DGraph.GEOLOGY_ROLE)
                {
                    fullImagePath = Workspace.iconControl.GetIconFromDictionary("Terrain");
                }
                
                else if (node.Role == CAD3DGraph.PREVIEW_ROLE || node.Role == CAD3DGraph.PREVIEW_ROLE_SELECTABLE )
                {
                    fullImagePath = "/ScientificComputing;component/Icons/geometry/geometry.ico";
                }

                else if (node.Role == CAD3DGraph.PROBLEM_ROLE)
                {
                    fullImagePath = "/ScientificComputing;component/Icons/alert.ico";
                }

                else if (node.Role == CAD3DGraph.ANNOTATION_ROLE)
                {
                    // An annotation-role node that is neither an AnnotationNode nor a
                    // TopographicNode keeps the null icon.
                    AnnotationNode annTxtVal = node as AnnotationNode;
                    if (annTxtVal != null)
                    {
                        fullImagePath = annTxtVal.Params.GetContextIndependentIconPath();
                    }
                    else if (node as TopographicNode != null)
                    {
                        fullImagePath = "/ScientificComputing;component/Icons/Entities/tool_polygon.ico";
                    }

                    
                }
                #endregion
                #region Star Node Icon [once it has been applied]
                
                else
                {
                    PropertyData prop = null;
                    // A property applied by the parent PropertyApplicatorNode is preferred.
                    // Otherwise the property for the project's first stage is used, not the stage
                    // currently viewed.
                    if (node.ParentOperation is PropertyApplicatorNode)
                    {
                        var duration = (node.ParentOperation as PropertyApplicatorNode).Duration;
                        prop = (node.ParentOperation as PropertyApplicatorNode).AppliedProperty;
                    }
                    if (prop != null)
                    {
                        fullImagePath = prop.GetContextIndependentIconPath();
                    }
                    else
                    {
                        Stage current = node.GeomGraph.StagedProject.Stages.First();
                        prop = node.AppliedProperties[current];
                        if (prop != null)
                        {
                            fullImagePath = prop.GetContextIndependentIconPath();
                        }
                    }
                }
                #endregion
            }

            // Ordering by ascending width makes First return the smallest frame of the icon.
            return RFCApp.CurrentRFCApp.getBitmapDecoder(fullImagePath).Frames.OrderBy(f => f.Width).First();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Shared with NodeToIconConverter so both converters use one bolt icon path.
        /// </summary>
        public static string GetImportedBoltDataIconPath()
        {
            return "/ScientificComputing;component/Icons/Entities/imported_bolt.ico";
        }
    }
}
