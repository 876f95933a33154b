/*
 * Turns section data objects into child section nodes of a multi-section operation. Data of the
 * slide type becomes a SlideSectionNode with the section role, linked back to this node as its
 * parent. Other data goes to the base implementation, and null gives null.
 */
using System.Collections.Generic;
using Slide3;
using LORRAVIA;

namespace Slide3

{

    public class SlideMultiSectionOperationNode : MultiSectionOperationNode
    {
        public SlideMultiSectionOperationNode(string uid, string name, GeometryNode parent, IList<SingleSectionData> lstSingleSectionChildren, CAD3DGraph graph)
            : base(uid, name, parent, lstSingleSectionChildren, graph)
        {
            this.FileLabel = "SlideMultiSectionOperationNode";
        }

        protected override SectionNode InstantiateSectionNode(SingleSectionData singleSection)
        {
            if (singleSection != null)
            {
                SlideSingleSectionData slideSingleSectionData = singleSection as SlideSingleSectionData;
                if (slideSingleSectionData != null) {

                    // Each call makes a new GUID string as the uid, so building a node twice from
                    // the same data gives two different uids.
                    SlideSectionNode ssNode = new SlideSectionNode(System.Guid.NewGuid().ToString(),
                                                               singleSection.Name,
                                                               slideSingleSectionData,
                                                               this.GeomGraph);

                    ssNode.Role = CAD3DGraph.SECTION_ROLE;
                    ssNode.addParent(this);
                    return ssNode;
                }

                // Data that is not the slide type falls back to the base implementation.
                return base.InstantiateSectionNode(singleSection);
            }
            // A null section returns null without reaching the base implementation.
            return null;
        }
    }
}
