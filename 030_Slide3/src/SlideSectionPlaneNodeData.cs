using System;
using System.Collections.Generic;
using System.Windows;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The data of a section plane of a slope: besides the plane, the direction the slope fails
    /// in, the 2D model it was exported to and the result file read back, the minimum surfaces
    /// of each method in the section's coordinates, and when it was exported and read.
    /// </summary>
    public class SlideSectionPlaneNodeData : SectionPlaneNodeData
    {
        public enum SlopeDirection
        {
            [DescriptionWithFileLabel("Auto", "Auto")]
            Auto = 0,
            [DescriptionWithFileLabel("Left to Right", "LeftToRight")]
            LeftToRight,
            [DescriptionWithFileLabel("Right to Left", "RightToLeft")]
            RightToLeft
        }

        public SlideSectionPlaneNodeData() : base()
        {
        }

        public string ResultFileName { get; set; } = "";
        public string Slide2FileLocation { get; set; } = "";
        public SlopeDirection SlopeFailureDirection { get; set; } = SlopeDirection.Auto;
        public Dictionary<SlideAnalysisTypes, List<GlobalMinimumSurface>> AnalysisTypeToMinSurfacesDict { get; set; } = new Dictionary<SlideAnalysisTypes, List<GlobalMinimumSurface>>();
        public DateTime ResultReadTime { get; set; } = DateTime.MinValue;
        public DateTime ExportTime { get; set; } = DateTime.MinValue;
        public bool ModifiedInSlide2 { get; set; }

        /// <summary>
        /// Moves every minimum surface (centre, outline, entry and exit points) by offset.
        /// </summary>
        public void TranslateGlobalMinimumSurfaces(Dictionary<SlideAnalysisTypes, List<GlobalMinimumSurface>> surfaces, Point offset)
        {
            if (surfaces == null)
                return;
            Vector v = new Vector(offset.X, offset.Y);
            foreach (List<GlobalMinimumSurface> list in surfaces.Values)
            {
                foreach (GlobalMinimumSurface gms in list)
                {
                    gms.Center += v;
                    gms.EntryPoint += v;
                    gms.ExitPoint += v;
                    for (int i = 0; i < gms.Vertices.Count; i++)
                        gms.Vertices[i] += v;
                }
            }
        }
    }
}
