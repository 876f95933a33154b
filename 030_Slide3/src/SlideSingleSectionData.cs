/*
 * Holds the per-section state of a 2D analysis on top of the base section data: the failure
 * direction, the file names of the exported model and its results, the minimum surfaces for each
 * analysis type, two timestamps and a modified flag. copyProperties duplicates these fields from
 * another instance of the same class. fromXML and toXML read and write the direction, the file
 * names, the times and the flag under fixed keys. Each method calls the base version first, so the
 * inherited data is handled before this class's own.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// One section of a slope cut for a 2D analysis: besides the section itself, the direction
    /// the slope fails in, the 2D model it was exported to and the result file read back, the
    /// minimum surfaces of each method, and when it was exported and read.
    /// </summary>
    public class SlideSingleSectionData : SingleSectionData
    {
        /// <summary>
        /// Auto is pinned to 0 and the other members follow as 1 and 2, so inserting a member
        /// before RightToLeft changes its number.
        /// </summary>
        public enum SlopeDirection
        {
            [DescriptionWithFileLabel("Auto", "Auto")]
            Auto = 0,
            [DescriptionWithFileLabel("Left to Right", "LeftToRight")]
            LeftToRight,
            [DescriptionWithFileLabel("Right to Left", "RightToLeft")]
            RightToLeft
        }

        public SlideSingleSectionData() : base()
        {
        }

        public SlideSingleSectionData(string parentID) : base(parentID)
        {
        }

        public SlopeDirection SlopeFailureDirection { get; set; } = SlopeDirection.Auto;
        public string ResultFileName { get; set; } = "";
        public string Slide2FileLocation { get; set; } = "";
        public Dictionary<SlideAnalysisTypes, List<GlobalMinimumSurface>> AnalysisTypeToMinSurfacesDict { get; set; } = new Dictionary<SlideAnalysisTypes, List<GlobalMinimumSurface>>();
        public DateTime ResultReadTime { get; set; } = DateTime.MinValue;
        public DateTime ExportTime { get; set; } = DateTime.MinValue;
        public bool ModifiedInSlide2 { get; set; }

        public override void copyProperties(PropertyData other)
        {
            base.copyProperties(other);
            // Only another instance of this class supplies these fields; for any other
            // PropertyData, just the base properties are copied.
            if (other is SlideSingleSectionData s)
            {
                SlopeFailureDirection = s.SlopeFailureDirection;
                ResultFileName = s.ResultFileName;
                Slide2FileLocation = s.Slide2FileLocation;
                // A new dictionary is built from the source's pairs, so adding or removing
                // analysis types on one instance leaves the other's keys alone, but each list
                // value is the same object in both.
                AnalysisTypeToMinSurfacesDict = new Dictionary<SlideAnalysisTypes, List<GlobalMinimumSurface>>(s.AnalysisTypeToMinSurfacesDict);
                ResultReadTime = s.ResultReadTime;
                ExportTime = s.ExportTime;
                ModifiedInSlide2 = s.ModifiedInSlide2;
            }
        }

        /// <summary>
        /// The times are kept as XML date-time text; text that can't be read gives MinValue.
        /// </summary>
        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            SlopeFailureDirection = x.Item("SlopeFailureDirection", SlopeFailureDirection);
            ResultFileName = x.Item("ResultFileName", ResultFileName);
            Slide2FileLocation = x.Item("Slide2FileLocation", Slide2FileLocation);
            // The empty string passed as the second argument is not valid date-time text, so if it
            // comes back, readTime yields MinValue, the value the property starts with.
            ResultReadTime = readTime(x.Item("ResultReadTime", ""));
            ExportTime = readTime(x.Item("ExportTime", ""));
            ModifiedInSlide2 = x.Item("ModifiedInSlide2", ModifiedInSlide2);
        }

        private static DateTime readTime(string text)
        {
            try
            {
                // Local mode gives the parsed time in the machine's local time, the same mode
                // toXML writes with, so a saved time reads back as local.
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Local);
            }
            catch (FormatException)
            {
                return DateTime.MinValue;
            }
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            x.Item("SlopeFailureDirection", SlopeFailureDirection);
            x.Item("ResultFileName", ResultFileName);
            x.Item("Slide2FileLocation", Slide2FileLocation);
            // Both times are written in Local mode, so fromXML, which parses in that mode, gets
            // them back as local times.
            x.Item("ResultReadTime", XmlConvert.ToString(ResultReadTime, XmlDateTimeSerializationMode.Local));
            x.Item("ExportTime", XmlConvert.ToString(ExportTime, XmlDateTimeSerializationMode.Local));
            x.Item("ModifiedInSlide2", ModifiedInSlide2);
            return x;
        }
    }
}
