using System.Collections.Generic;
using System.Windows;

namespace Slide3
{
    /// <summary>
    /// The minimum slip surface of a 2D section analysis, in the section's plane: its outline,
    /// centre and radius, the entry and exit points, and the factor of safety of each method.
    /// </summary>
    public class GlobalMinimumSurface
    {
        public int ID;
        public int DataMode;
        public Point Center;
        public Dictionary<SlideAnalysisTypes, double> AnalysisTypeToFS = new Dictionary<SlideAnalysisTypes, double>();
        public List<Point> Vertices = new List<Point>();
        public double Radius;
        public double B1;
        public Point EntryPoint;
        public Point ExitPoint;
        public SlideAnalysisTypes AnalysisType;
        public double FOS;
    }
}
