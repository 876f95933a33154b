/*
 * Maps a bound value to an icon, chosen from the GeometryNode's role or, for other nodes, from the
 * property applied to it. Construction, excavation, geology, preview and problem roles return at
 * once: the first three with whatever the workspace icon dictionary returns, the last two with a
 * pack path string rather than a decoded image. The remaining cases only set a pack path, which is
 * decoded at the end into the icon's narrowest frame. A non-node value, or a case that finds no
 * icon, keeps the null icon path. ConvertBack throws, so bindings must be one-way.
 */
using LORRAVIA.StageFactors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Converts a node in the model to and icon
    /// </summary>
    public class NodeToIconConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string fullImagePath = "/ScientificComputing;component/Icons/null.ico";

            GeometryNode node = value as GeometryNode;
            if (node != null)
            {
                #region CAD3DNode Icon

                if (node.Role == CAD3DGraph.CONSTRUCTION_ROLE)
                {
                    return Workspace.iconControl.GetIconFromDictionary("Construction");
                }
                else if (node.Role == CAD3DGraph.EXCAVATION_ROLE)
                {
                    return Workspace.iconControl.GetIconFromDictionary("Shovel");
                }
                else if (node.Role == CAD3DGraph.GEOLOGY_ROLE)
                {
                    return Workspace.iconControl.GetIconFromDictionary("Terrain");
                }
                else if (node.Role == CAD3DGraph.PREVIEW_ROLE || node.Role == CAD3DGraph.PREVIEW_ROLE_SELECTABLE)
                {
                    // Returns the path string itself; unlike the cases that fall through, it is
                    // not passed to the bitmap decoder.
                    return "/ScientificComputing;component/Icons/geometry/geometry.ico";
                }
                else if (node.Role == CAD3DGraph.PROBLEM_ROLE)
                {
                    return "/ScientificComputing;component/Icons/alert.ico";
                }
                else if (node.Role == CAD3DGraph.ANNOTATION_ROLE)
                {
                    // Annotation nodes take their icon path from their parameters. An
                    // annotation-role node that is neither an AnnotationNode nor a TopographicNode
                    // keeps the null icon.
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
                else if (node as Bolts.ImportedBoltGeometryNode != null)
                {
                    fullImagePath = NodeToIconMultiValueConverter.GetImportedBoltDataIconPath();
                }
                #endregion
                #region Star Node Icon [once it has been applied]
                
                else
                {
                    PropertyData prop = null;
                    // A property applied by the parent PropertyApplicatorNode takes precedence
                    // over the node's own stage properties.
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
                        // The fallback reads the first stage of the node's project, not the stage
                        // currently being viewed.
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

            // Frames are ordered by ascending width, so First picks the smallest. For an icon
            // holding 16, 32 and 48 pixel frames, the 16-pixel frame is returned.
            return RFCApp.CurrentRFCApp.getBitmapDecoder(fullImagePath).Frames.OrderBy(f => f.Width).First();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
