/*
 * An operation node that turns generated SingleSectionData items into SectionNode children of
 * itself. The parent geometry node is attached at construction. perform builds one child per
 * section; when no list was given, it builds nothing and reports failure.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace LORRAVIA
{
    public class MultiSectionOperationNode : OperationNode
    {
        private IList<SingleSectionData> _lstSingleSectionChildren;

        public MultiSectionOperationNode(string uid, string name, GeometryNode parent, IList<SingleSectionData> lstSingleSectionChildren, CAD3DGraph graph) : base(uid, name, graph)
        {
            FileLabel = "MultiSectionOperationNode";

            //Note lstSingleSectionChildren could be null if updating references to children
            _lstSingleSectionChildren = lstSingleSectionChildren;

            addParent(parent);
        }

        /// <summary>
        /// Returns true even for an empty list; only a null list gives false.
        /// </summary>
        public override bool perform()
        {
            //Could be null if updating references to children
            if (_lstSingleSectionChildren != null)
            {
                foreach (var singleSection in _lstSingleSectionChildren)
                {
                    var sectionNode = InstantiateSectionNode(singleSection);
                    addChild(sectionNode);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each child gets a new GUID, the section's name and data, and the section role. It is
        /// also linked back to this node as its parent, on top of the addChild call in perform.
        /// </summary>
        protected virtual SectionNode InstantiateSectionNode(SingleSectionData singleSection)
        {
            var child = new SectionNode(Guid.NewGuid().ToString(), singleSection.Name, singleSection, GeomGraph) { Role = CAD3DGraph.SECTION_ROLE};
            child.addParent(this);
            return child;
        }

        #region Properties
        public IList<SingleSectionData> LstSingleSectionChildren
        {
            get { return _lstSingleSectionChildren; }
        }
        #endregion
    }
}
