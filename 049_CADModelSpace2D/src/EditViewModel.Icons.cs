/*
 * Holds icon URI strings for binding; Initialize in the main partial fills the edit-tool icons
 * with relative SVG URIs.
 */
using CADModelSpace;
using DevExpress.Xpf.Core;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Windows;

namespace CADModelSpace2D
{
    using WindowsPoint = System.Windows.Point;

    public partial class EditViewModel
    {
        public string ExtendSVG { get; set; }

        public string JoinCurvesSVG { get; set; }

        public string MirrorSVG { get; set; }

        public string MoveSVG { get; set; }

        public string OffsetSVG { get; set; }

        public string RotateSVG { get; set; }

        public string ScaleSVG { get; set; }

        public string TrimSVG { get; set; }

        public string TestSVG { get; set; }

        public string TestSVG2 { get; set; }
    }
}
