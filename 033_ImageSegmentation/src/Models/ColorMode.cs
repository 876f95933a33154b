using System;

namespace ImageSegmentation.Models
{
    /// <summary>
    /// Pairs the text shown in the mode list with the enum value used to pick the colouring.
    /// </summary>
    public class ColorMode
    {
        public string colorModeName; // String value that describes the color mode
        public colorResultMode colorMode; // Enum with mode name

        public ColorMode(string cModeName, colorResultMode cMode) {
            colorModeName = cModeName;
            colorMode = cMode;
        }
    }
}
