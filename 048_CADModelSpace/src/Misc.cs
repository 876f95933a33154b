using System;
using System.IO;

namespace Tooler.Utils
{
    /// <summary>
    /// Small file helpers of the model-space tools.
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
    }
}
