/*
 * A section node that passes Slide single-section data to its SectionNode base and sets its
 * FileLabel to SlideSectionNode, adding nothing else.
 */
using devDept.Graphics;
using LORRAVIA;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Slide3
{
    public class SlideSectionNode : SectionNode
    {
        #region constructors
        /// <summary>
        /// Default SingleSectionData
        /// </summary>
        public SlideSectionNode(string uid, string name, SlideSingleSectionData slideSingleSectionData, CAD3DGraph graph) :
            base(uid, name, slideSingleSectionData, graph)
        {
            FileLabel = "SlideSectionNode";
        }
        #endregion
    }
}
