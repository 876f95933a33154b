using System;
using System.Windows;
using System.Windows.Forms;
using Action = System.Action;
using devDept.Geometry;

namespace LORRAVIA 
{
    /// <summary>
    /// An enumeration of the different types of axes
    /// </summary>
    public enum AxisTypeEnum
    {
        [System.ComponentModel.Description("X-Axis")]
        X_AXIS,
        [System.ComponentModel.Description("Y-Axis")]
        Y_AXIS,
        [System.ComponentModel.Description("Z-Axis")]
        Z_AXIS,
        [System.ComponentModel.Description("Custom")]
        CUSTOM_AXIS,

        [System.ComponentModel.Description("Pick from Geometry")]
        CHOOSE_AXIS,

        /// <summary>
        /// Last member gives the count of real axis types.
        /// </summary>
        AxisTypeEnumSize
    };

    /// <summary>
    /// This enumeration defines whether a given circle is defined by its center and a point or its center and radius value
    /// </summary>
    /// <param name="CENTER_AND_POINT"> The circle is defines by it's center point and another point, the radius is equal to the distance between these two points</param>
    /// <param name="CENTER_AND_RADIUS"> The circle is defines by it's center point and a raidus value</param>
    public enum CircleDefinitionEnum
    {
        CENTER_AND_POINT,
        CENTER_AND_RADIUS,

        /// <summary>
        /// Count member, not a definition mode.
        /// </summary>
        CircleDefinitionEnumSize
    };

    /// <summary>
    /// The user can select between two choices when defining a custom plane
    /// </summary>
    public enum CustomPlaneOptionsEnum
    {
        [System.ComponentModel.Description("Specify origin, normal")]
        ORIGIN_NORMAL,
        [System.ComponentModel.Description("Specify non-colinear points")]
        POINTS,

        /// <summary>
        /// Count member, not an option.
        /// </summary>
        CustomPlaneOptionsSize
    }

    /// <summary>
    /// This enumeration defines whether an arc is defined by start, end, mid or start, center, end or start, center and angle values
    /// </summary> 
    /// <param name="POINTS_ON_ARC"> The arc is defined by a start, mid point and ending value parameters</param>
    /// <param name="START_CENTER_END"> The arc is defined by a start, center and ending value</param>
    /// <param name="START_CENTER_ANGLE"> The arc is defined by a start, center and angle parameters</param>
    public enum ArcDefinitionEnum
    {
        POINTS_ON_ARC,
        START_CENTER_END,    
        START_CENTER_ANGLE,

        /// <summary>
        /// Count member, not a definition mode.
        /// </summary>
        ArcDefinitionEnumSize
    };

    /// <summary>
    /// This enumeration defines whether to use number of discretizations or a segment length
    /// </summary> 
    /// <param name="NUMBER_SEGMENTS"> The number of segments in which to discretizae is used</param>
    /// <param name="SEGMENT_LENGTH"> The length of the segments to use</param>
    public enum DiscretizationEnum
    {
        NUMBER_SEGMENTS,
        SEGMENT_LENGTH,

        /// <summary>
        /// Count member, not a mode.
        /// </summary>
        DiscretizationEnumSize
    };

    public interface IBlockModelDatabaseRead
    {
        void HandleBlockModelDatabaseRead(CAD3DGraph graph);
    }


    #region Geometry Info
    /// <summary>
    /// A simple structure defining components of a cube used to compute bounds for meshes
    /// </summary>
    /// <param name="x_length"></param> The length in x
    /// <param name="y_length"></param> The length in y
    /// <param name="z_length"></param> The length in z
    /// <param name="ModelCenter"></param> The 3D model center
    /// <param name="light_bounds_min"></param> The starting point for bounds calculations
    public struct GeometryBoundaryInfo
    {
        public double x_length;
        public double y_length;
        public double z_length;
        public Point3D ModelCenter;
        public Point3D light_bounds_min;
    }
    #endregion


    /// <summary>
    /// Values are powers of two, so they can be combined as flags.
    /// </summary>
    public enum DrawWorks
    {
        UNDEFINED = 0,
        POLYGON = 1,
        OUTLINE = 2,
        CONTOUR_OUTLINE = 4
    };


    public delegate void BaseDrawFunction(devDept.Eyeshot.DrawParams data);
    public enum ContourDrawMode
    {
        [DescriptionWithFileLabel("Solid Drawing", "Solid")]
        POLYGONS,
        [DescriptionWithFileLabel("Outline Drawing", "Outline")]
        OUTLINES,
        [DescriptionWithFileLabel("Filled Outline Drawing", "Filled Outline")]
        FILLED_OUTLINES,
    }

    public enum DTMDrawMode
    {
        [DescriptionWithFileLabel("Solid Drawing", "Solid")]
        SOLID,
        [DescriptionWithFileLabel("Outline Drawing", "Outline")]
        OUTLINE,
        [DescriptionWithFileLabel("Points Drawing", "Points")]
        POINTS
    }

    /// <summary>
    /// How selection extends to child nodes.
    /// </summary>
    public enum ChildSelectionMode { None, Child, Hierarchical }
}
