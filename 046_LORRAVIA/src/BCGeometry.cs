/*
 * Declares four enums that name the options for a boundary-condition geometry: how spacing is
 * measured, what it is projected onto, what selects where it applies, and which side it applies
 * from. Each member carries a Description text separate from its identifier, so Box reads as
 * Rectangle and Cylinder as Circle.
 */
using CM2Util;
using EntityOperators;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Entity = devDept.Eyeshot.Entities.Entity;
using Control = System.Windows.Forms.Control;
using devDept.Eyeshot;
using System.ComponentModel;

namespace LORRAVIA
{
    public enum BCGeometrySpacingMode
    {
        [Description("Orthogonal to Drilling Direction")]
        Unprojected,
        [Description("Along the Surface")]
        UVParametrization
    }

    public enum BCGeometryProjectionMode
    {
        [Description("Projected on Terrain")]
        TerrainProjection,
        [Description("Projected on Volume")]
        VollumeProjection,
        /// <summary>
        /// This member and ArbitraryPlane project onto a plane rather than onto terrain or a
        /// volume.
        /// </summary>
        [Description("Horizontal Plane Elevation")]
        HorizontalPlaneElevation,
        [Description("Arbitrary Oriented Plane")]
        ArbitraryPlane
    }

    /// <summary>
    /// The first four members pick the target by a shape; the two apply-to-all members use no
    /// shape.
    /// </summary>
    public enum BCGeometryApplicationMode
    {
        [Description("Rectangle")]
        Box,
        [Description("Circle")]
        Cylinder,
        [Description("Polygon")]
        Polyline,
        [Description("Surface")]
        Surface,
        [Description("Wizard")]
        Wizard,
        /// <summary>
        /// The boundary condition goes on every static (or dynamic) boundary of the model, with no
        /// shape selecting them.
        /// </summary>
        [Description("All Static Boundaries")]
        applyToAllStaticBoundaries,
        [Description("All Dynamic Boundaries")]
        applyToAllDynamicBoundaries
    }
    public enum BCGeometryApplicationDirection
    {
        [Description("Top")]
        Top,
        [Description("Bottom")]
        Bottom,
        [Description("Left")]
        Left,
        [Description("Right")]
        Right,
        [Description("Front")]
        Front,
        [Description("Back")]
        Back,
        [Description("Custom")]
        Custom,
    }
}
