/*
 * Slide variant of the single-section add action, overriding only the factory that builds a
 * section node from the supplied section data.
 */
using LORRAVIA;

namespace Slide3
{
    public class AddSlideSingleSectionNodeAction : AddSingleSectionNodeAction
    {
        public AddSlideSingleSectionNodeAction(CAD3DGraph graph, SlideSingleSectionData singleSectionData) :
            base(graph, singleSectionData)
        {}

        protected override SectionNode InstantiateSectionNode(SingleSectionData singleSection)
        {
            var s = singleSection as SlideSingleSectionData;
            // Fresh GUID id, the section's own name, and the graph's section role.
            return new SlideSectionNode(System.Guid.NewGuid().ToString(), s.Name, s, _graph) { Role = CAD3DGraph.SECTION_ROLE };
        }
    }
}
