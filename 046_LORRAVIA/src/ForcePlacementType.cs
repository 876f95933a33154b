using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Used to specify the type of force on a boundary
    /// </summary>
    public enum ForcePlacementType
    {
        /// <summary>
        /// The Description text is what a description-driven dropdown shows, so renaming it changes
        /// the UI label but not the stored enum value.
        /// </summary>
        [System.ComponentModel.Description("Top")]
        TOP,
        [System.ComponentModel.Description("Bottom")]
        BOTTOM
    }
}
