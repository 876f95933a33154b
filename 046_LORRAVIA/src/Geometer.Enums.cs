/*
 * Declares two enumerations nested in the partial Geometer class. One grades a polyline-polygon
 * intersection, and the other tells a line from a line segment.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using CM2Util;
using CM2Interop;
using UnitParsingConverter;
using System.Security.Cryptography;
using Task = System.Threading.Tasks.Task;

namespace LORRAVIA
{
    public static partial class Geometer
    {
        /// <summary>
        /// The three values run from no intersection, through partial, to total.
        /// </summary>
        public enum ePolylinePolygonIntersectionType
        {
            POLYLINE_INTERSECTION_NONE,
            POLYLINE_INTERSECTION_PARTIAL,
            POLYLINE_INTERSECTION_TOTAL,
        };

        public enum LineType
        {
            Line, LineSegment
        }
    }
}
