using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    //If a geometry node doesn't have an applied property, we will return the default color transparent; to allow for the user to select the color to apply
    public class PropertyToColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// Values are the node, then the CADProjectViewContext. Returns a Color, not a brush.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is GeometryNode)
            {
                GeometryNode node = values[0] as GeometryNode;
                CADProjectViewContext projContext = values[1] as CADProjectViewContext;
                try
                {
                    PropertyData prop = null;
                    // Red marks a node that belongs to a project other than the one being viewed,
                    // or a missing context.
                    if(projContext == null || node.GeomGraph.StagedProject != projContext?.StagedProject)
                    {
                        return Colors.Red;
                    }

                    if (projContext != null && node.AppliedProperties.Count > 0)
                    {
                        prop = node.AppliedProperties[projContext.CurrentStage];
                    }

                    // If the there are no properties assigned to the node but the other stages might have properties
                    // it will only check for the first available property
                    if (prop == null)
                    {
                        if(node.AppliedProperties.OrderedValues().Any())
                        {
                            foreach (PropertyData pd in node.AppliedProperties.OrderedValues())
                            {
                                if(pd != null)
                                {
                                    prop = pd;
                                    break;
                                }                                
                            }
                        }
                        else
                        {
                            // The default value is used only when no stage has any entry at all.
                            prop = node.AppliedProperties.GetDefaultValue();
                        }                        
                    }
                    // A node with nothing to show gets transparent so the user can still pick a
                    // colour.
                    return prop != null ? prop.Colour : Colors.Transparent;
                }
                catch (Exception e)
                {
                    string s = e.Message;
                    return Colors.Transparent;
                }
            }
            else
            {
                OperationNode op = values[0] as OperationNode;
                // Non-geometry items, such as operations, are always shown red.
                return Colors.Red;
            }

        }


        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Cannot convert back");
        }
    }
}
