using System;
using System.IO;

namespace Tooler.Utils
{
    /// <summary>
    /// Small file and number helpers of the model-space tools.
    /// </summary>
    public static class Misc
    {
        /// <summary>
        /// Whether the file is a CAD drawing the Autodesk reader takes: a .dwg or .dxf file, whatever
        /// the case of its extension.
        /// </summary>
        public static bool IsAutoDeskFile(string fileName)
        {
            string ext = Path.GetExtension(fileName);
            return string.Equals(ext, ".dwg", StringComparison.OrdinalIgnoreCase)
                || string.Equals(ext, ".dxf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// <paramref name="d"/> rounded to <paramref name="n"/> decimal places; the tiny offset makes
        /// a value a hair below a halfway point (2.675 stored as 2.67499...) round up.
        /// </summary>
        public static double RoundToDecimalPlaces(this double d, int n)
        {
            double power_of_10 = Math.Pow(10, n);
            return Math.Round((d + 2.220446049250313E-16) * power_of_10) / power_of_10;
        }

        /// <summary>
        /// <paramref name="d"/> rounded to <paramref name="digits"/> significant figures: 12345 to 2
        /// gives 12000, 0.012345 to 2 gives 0.012.
        /// </summary>
        public static double RoundToSigFig(this double d, int digits)
        {
            return RS3.AuxMisc.RoundToSigFig(d, digits);
        }
    }
}
