/*
 * Shared names for reading and writing DXF: an enum of legacy layer labels, and the numeric group
 * codes that tag each value in a DXF file. In DXF text every value follows its group code, so code
 * that reads or writes entities matches on these constants to tell a layer, a coordinate or a flag
 * apart.
 */
using LORRAVIA;
using System.Windows;

namespace SimpleDXF
{
    public static class DxfHelper
    {
        #region Importing / Exporting

        /// <summary>
        /// Members take implicit values from 0 in declaration order, so NONE is the default. Each
        /// attribute pairs a display string with a file string, and for every member except NONE
        /// both equal the member name.
        /// </summary>
        public enum legacyDXFStrings
        {
            /// <summary>
            /// The only member whose strings differ from its name and from each other.
            /// </summary>
            [DescriptionWithFileLabel("No Assignment", "NOASSIGNMENT")]
            NONE,
            [DescriptionWithFileLabel("EXCAVATIONS", "EXCAVATIONS")]
            EXCAVATIONS,
            [DescriptionWithFileLabel("EXTERNAL", "EXTERNAL")]
            EXTERNAL,
            [DescriptionWithFileLabel("STAGES", "STAGES")]
            STAGES,
            [DescriptionWithFileLabel("MATERIALS", "MATERIALS")]
            MATERIALS,
            [DescriptionWithFileLabel("JOINTS", "JOINTS")]
            JOINTS,
            [DescriptionWithFileLabel("AJOINTS", "AJOINTS")]
            AJOINTS,
            [DescriptionWithFileLabel("PINNED_JOINTS", "PINNED_JOINTS")]
            PINNED_JOINTS,
            [DescriptionWithFileLabel("PINNED_AJOINTS", "PINNED_AJOINTS")]
            PINNED_AJOINTS,
            [DescriptionWithFileLabel("JOINT_FREE", "JOINT_FREE")]
            JOINT_FREE,
            [DescriptionWithFileLabel("JOINT_BOTH_CLOSED", "JOINT_BOTH_CLOSED")]
            JOINT_BOTH_CLOSED,
            [DescriptionWithFileLabel("JOINT_FIRST_CLOSED", "JOINT_FIRST_CLOSED")]
            JOINT_FIRST_CLOSED,
            [DescriptionWithFileLabel("JOINT_SECOND_CLOSED", "JOINT_SECOND_CLOSED")]
            JOINT_SECOND_CLOSED,
            [DescriptionWithFileLabel("STRUCTURAL_FREE", "STRUCTURAL_FREE")]
            STRUCTURAL_FREE,
            [DescriptionWithFileLabel("STRUCTURAL_BOTH_CLOSED", "STRUCTURAL_BOTH_CLOSED")]
            STRUCTURAL_BOTH_CLOSED,
            [DescriptionWithFileLabel("STRUCTURAL_FIRST_CLOSED", "STRUCTURAL_FIRST_CLOSED")]
            STRUCTURAL_FIRST_CLOSED,
            [DescriptionWithFileLabel("STRUCTURAL_SECOND_CLOSED", "STRUCTURAL_SECOND_CLOSED")]
            STRUCTURAL_SECOND_CLOSED,
            [DescriptionWithFileLabel("PIEZO", "PIEZO")]
            PIEZO,
            [DescriptionWithFileLabel("BOLTS", "BOLTS")]
            BOLTS,
            [DescriptionWithFileLabel("POLYLINE_TOOLS", "POLYLINE_TOOLS")]
            POLYLINE_TOOLS,
            [DescriptionWithFileLabel("POLYGON_TOOLS", "POLYGON_TOOLS")]
            POLYGON_TOOLS,
            [DescriptionWithFileLabel("GROUNDSURFACE", "GROUNDSURFACE")]
            GROUNDSURFACE,
            [DescriptionWithFileLabel("EXCAVATION", "EXCAVATION")]
            EXCAVATION,
            [DescriptionWithFileLabel("MATERIAL", "MATERIAL")]
            MATERIAL,
            [DescriptionWithFileLabel("SOILPROFILE", "SOILPROFILE")]
            SOILPROFILE,
            [DescriptionWithFileLabel("TENSION_CRACK", "TENSION_CRACK")]
            TENSION_CRACK,
            [DescriptionWithFileLabel("WATER_TABLE", "WATER_TABLE")]
            WATER_TABLE,
            [DescriptionWithFileLabel("DRAWDOWN_LINE", "DRAWDOWN_LINE")]
            DRAWDOWN_LINE,
            [DescriptionWithFileLabel("ANCHOR", "ANCHOR")]
            ANCHOR,
            [DescriptionWithFileLabel("SEARCH", "SEARCH")]
            SEARCH,
            [DescriptionWithFileLabel("NONCIRC_SURFACE", "NONCIRC_SURFACE")]
            NONCIRC_SURFACE,
            [DescriptionWithFileLabel("ANISOTROPIC_SURFACE", "ANISOTROPIC_SURFACE")]
            ANISOTROPIC_SURFACE,
            [DescriptionWithFileLabel("WEAK_LAYER", "WEAK_LAYER")]
            WEAK_LAYER,
        }



        #endregion

        public const int TEXT_CODE = 1;
        /// <summary>
        /// Group code 2 holds a name, such as a table entry's name, while code 8 below names the
        /// layer an entity is drawn on.
        /// </summary>
        public const int LAYER_NAME_CODE = 2;
        public const int LAYER_GROUP_CODE = 8;
        /// <summary>
        /// A vertex's bulge is the tangent of a quarter of the arc's included angle; zero means a
        /// straight segment, and the sign gives the turn direction.
        /// </summary>
        public const int BULGE_CODE = 42;
        public const int COLOR_CODE = 62;
        /// <summary>
        /// Vertex count of a lightweight polyline; code 70 carries its flags, where bit 1 marks it
        /// closed.
        /// </summary>
        public const int LW_NUM_CODE = 90;
        public const int CLOSE_CODE = 70;
        /// <summary>
        /// Coordinates pair by code: 10 with 20 for the first point, 11 with 21 for a second point,
        /// and 30 for z.
        /// </summary>
        public const int X_CODE = 10;
        public const int X2_CODE = 11;
        public const int Y_CODE = 20;
        public const int Y2_CODE = 21;
        public const int Z_CODE = 30;
        public const int RADIUS_CODE = 40;
        /// <summary>
        /// Arc start and end angles, which DXF stores in degrees.
        /// </summary>
        public const int START_ANGLE_CODE = 50;
        public const int END_ANGLE_CODE = 51;
    }


}
