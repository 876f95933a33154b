/*
 * Static helpers for a CAD project: they pick the InterfaceData entries out of the project's
 * property library, look one up by ID, and turn its colour into a display colour. They also round
 * numbers and apply a fixed transparency. The colour lookup builds on the ID lookup, which in turn
 * rescans the filtered library on every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LORRAVIA;

namespace DFN3DModel
{
    public class AuxCADProject
    {
        public static double EPSILON_15 = 1e-15;


        public static List<InterfaceData> GetDFNProperties(ICAD3DProject proj)
        {
            return proj.PropertyLibrary.Where(p => p is InterfaceData).Cast<InterfaceData>().ToList();
        }

        /// <summary>
        /// Returns false when no entry matches the ID, but still sets jprop to the first
        /// InterfaceData entry, or to null if there are none. GetDFNPropertyColorFromID ignores the
        /// result, so an unknown ID gets the first property's colour.
        /// </summary>
        public static bool GetDFNPropertyFromID(ICAD3DProject proj, string id, out InterfaceData jprop)
        {
            var jdprops = GetDFNProperties(proj);
            jprop = jdprops.Find(m => m.ID == id);
            if (jprop == null)
            {
                jprop = jdprops.FirstOrDefault();
                return false;
            }
            return true;
        }

        public static Color GetDFNPropertyColorFromID(ICAD3DProject proj, string id)
        {
            InterfaceData prop;
            GetDFNPropertyFromID(proj, id, out prop);
            if (prop == null)
                return Color.Empty;
            return ColourManagement.ConvertColour(prop.Colour);
        }


        public static double RoundToDecimalPlaces(double d, int n)
        {
            var e = Math.Pow(10, n);
            // Adds a tiny offset before scaling, so a value stored just below a midpoint can round
            // up. Math.Round by default sends exact midpoints to the even neighbour, e.g. 2.5
            // becomes 2.
            return Math.Round((d + EPSILON_15) * e) / e;
        }

        public static Color DefaultTransparency(Color c)
        {
            // Sets alpha to 168 of 255 and keeps the original red, green and blue.
            return Color.FromArgb(168, c);
        }

        public static Color DefaultTransparency(System.Windows.Media.Color c)
        {
            return DefaultTransparency(ColourManagement.ConvertColour(c));
        }

    }
}
