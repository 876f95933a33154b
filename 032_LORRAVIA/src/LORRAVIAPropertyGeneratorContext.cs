using System;
using System.Reflection;

namespace LORRAVIA
{
    /// <summary>
    /// What the property grids need to know of a program's kind (2D or 3D): which value types are
    /// coordinates, the grid row that edits them and the key of the template that shows them.
    /// </summary>
    public abstract class LORRAVIAPropertyGeneratorContext
    {
        /// <summary>
        /// True for the point and vector types of the program.
        /// </summary>
        public abstract bool IsTypeCoordinate(Type propertyType);

        /// <summary>
        /// True when the row is the coordinate row of this context.
        /// </summary>
        public abstract bool IsDisplayPropertyCoordinate(DataGridDisplayProperty displayProperty);

        /// <summary>
        /// The grid row that edits a coordinate property of the object.
        /// </summary>
        public abstract DataGridDisplayProperty GetCoordinateDisplayProperty(IRFCProperty lorraviaProperty, string name, PropertyInfo pi, Action regenerationAction);

        /// <summary>
        /// The key of the data template of coordinate rows.
        /// </summary>
        public abstract string GetCoordinateTemplateName();
    }
}
