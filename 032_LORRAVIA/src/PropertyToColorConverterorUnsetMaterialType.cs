/*
 * Returns true only when values[0] is a GeometryNode from the same staged project as the
 * CADProjectViewContext in values[1], and the property applied to it in that context's current
 * stage is a MaterialProperty flagged as derived. Every other case gives false, including an
 * exception thrown while reading the node.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System;
using System.Collections.Concurrent;
using System.Windows.Data;

using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    //Returns whether the property applied to a geometry node in the current stage is a derived material
    public class PropertyToColorConverterorUnsetMaterialType : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isDerivedMaterial = false;
            if (values[0] is GeometryNode)
            {
                GeometryNode node = values[0] as GeometryNode;
                CADProjectViewContext projContext = values[1] as CADProjectViewContext;
                try
                {
                    MaterialProperty prop = null;
                    // A missing context, or a node from a different project, returns false before
                    // any stage lookup.
                    if (projContext == null || node.GeomGraph.StagedProject != projContext.StagedProject)
                    {
                        return false;
                    }

                    if (projContext != null && node.AppliedProperties.Count > 0)
                    {
                        // The as cast yields null for properties that are not materials, so those
                        // count as not derived.
                        prop = node.AppliedProperties[projContext.CurrentStage] as MaterialProperty;
                    }
                    if (prop != null && prop.isDerivedMaterial)
                    {
                        isDerivedMaterial = true;
                    }
                }
                catch (Exception e)
                {
                    string s = e.Message;
                    return false;
                }
            }
            else
            {
                // Values that are not geometry nodes leave the flag false.
                OperationNode op = values[0] as OperationNode;
            }
            return isDerivedMaterial;
        }


        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Cannot convert back");
        }
    }
}
