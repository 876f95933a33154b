using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// The colours the programs draw selection, highlight and preview with, the alpha values they
    /// use, and conversions between WPF (System.Windows.Media) and viewport (System.Drawing)
    /// colours.
    /// </summary>
    public static class ColourManagement
    {
        #region Alpha values

        /// <summary>
        /// Alpha of a fully opaque colour.
        /// </summary>
        public const int OPAQUE = 255;

        /// <summary>
        /// Alpha of a colour drawn half see-through.
        /// </summary>
        public const int HALF_TRANSPARENT = 127;

        #endregion

        #region Program colours

        /// <summary>
        /// Colour of selected geometry; the same orange-red as the selected-face material.
        /// </summary>
        public static readonly System.Drawing.Color SELECTED_COLOUR = System.Drawing.Color.FromArgb(255, 62, 0);

        /// <summary>
        /// Colour of selected entities in the viewports and of the viewports' own selection.
        /// </summary>
        public static readonly System.Drawing.Color SELECTED_COLOUR_ENTITY = SELECTED_COLOUR;

        /// <summary>
        /// Colour of geometry under the mouse.
        /// </summary>
        public static readonly System.Drawing.Color HIGHLIGHT_COLOUR = System.Drawing.Color.YellowGreen;

        /// <summary>
        /// Colour of geometry previewed before an operation is applied.
        /// </summary>
        public static readonly System.Drawing.Color PREVIEW_COLOUR = System.Drawing.Color.DarkGray;

        /// <summary>
        /// The colour of the current theme stored under the key (e.g. "ProgramTextColor"); fully
        /// transparent black for an unknown key.
        /// </summary>
        public static System.Drawing.Color GetProgramColor(string key)
        {
            return ThemeControl.GetViewportColor(key);
        }

        /// <summary>
        /// GetProgramColor as a WPF colour.
        /// </summary>
        public static System.Windows.Media.Color GetProgramMediaColor(string key)
        {
            return ConvertColour(GetProgramColor(key));
        }

        #endregion

        #region Conversions

        public static System.Drawing.Color ConvertColour(this System.Windows.Media.Color colour)
        {
            return System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }

        public static System.Windows.Media.Color ConvertColour(this System.Drawing.Color colour)
        {
            return System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }

        /// <summary>
        /// The colour with its alpha replaced (0 transparent to 255 opaque).
        /// </summary>
        public static System.Drawing.Color UpdateAlpha(System.Drawing.Color colour, int alpha)
        {
            return System.Drawing.Color.FromArgb(alpha, colour.R, colour.G, colour.B);
        }

        #endregion

        #region Averages

        /// <summary>
        /// The opaque colour whose red, green and blue are the means of the colours' channels;
        /// black for no colours.
        /// </summary>
        public static System.Drawing.Color GetAverageColor(IEnumerable<System.Drawing.Color> colours)
        {
            var list = colours.ToList();
            if (list.Count == 0)
            {
                return System.Drawing.Color.Black;
            }
            return System.Drawing.Color.FromArgb((int)Math.Round(list.Average(c => (double)c.R)),
                                                 (int)Math.Round(list.Average(c => (double)c.G)),
                                                 (int)Math.Round(list.Average(c => (double)c.B)));
        }

        /// <summary>
        /// The opaque colour whose channels are the root mean squares of the colours' channels,
        /// which keeps bright colours brighter than the plain mean; black for no colours.
        /// </summary>
        public static System.Drawing.Color GetRMSAverageColor(IEnumerable<System.Drawing.Color> colours)
        {
            var list = colours.ToList();
            if (list.Count == 0)
            {
                return System.Drawing.Color.Black;
            }
            return System.Drawing.Color.FromArgb((int)Math.Round(Math.Sqrt(list.Average(c => (double)c.R * c.R))),
                                                 (int)Math.Round(Math.Sqrt(list.Average(c => (double)c.G * c.G))),
                                                 (int)Math.Round(Math.Sqrt(list.Average(c => (double)c.B * c.B))));
        }

        #endregion
    }
}
