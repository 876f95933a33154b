/*
 * Creates one section node from the given data, once, in the constructor. The action then adds and
 * removes that same node as it is done and undone.
 */
namespace LORRAVIA
{
    public class AddSingleSectionNodeAction : UndoableAction
    {
        #region member variables

        protected CAD3DGraph _graph;
        private GeometryNode _geometryNode;
        private SingleSectionData _singleSectionData;
      #endregion
        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public AddSingleSectionNodeAction(CAD3DGraph graph, SingleSectionData singleSectionData)
           : base("Add Singe Section Node")
        {
            _graph = graph;
           _singleSectionData = singleSectionData;
            _geometryNode = InstantiateSectionNode(singleSectionData);
            // Both Mesh and Results go into Affects, unlike AddNodeAction, which enters only
            // Results.
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }
        #endregion

        #region methods

        public override bool Do()
        {
            _graph.addNode(_geometryNode);
            return true;
        }

        public override bool Undo()
        {
          return  _graph.removeSubTreeFromGraph(_geometryNode);
        }

        /// <summary>
        /// Virtual so a subclass can build another section node type. The base gives each node a
        /// new GUID id, the data's Name and the graph's section role.
        /// </summary>
        protected virtual SectionNode InstantiateSectionNode(SingleSectionData singleSection)
        {
            return new SectionNode(System.Guid.NewGuid().ToString(),
                singleSection.Name, singleSection, _graph) {Role = CAD3DGraph.SECTION_ROLE};
        }

       #endregion
   }
}
