/*
 * Abstract base for plastic study regions. Each region gets a transparent default colour applied
 * for all stages, the IsExcept flag, drawing settings, and a list of associated node ids. Subtypes
 * set role and appearance and supply GetNewNode to copy themselves.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace RS3
{
    public abstract partial class PlasticRegionNode : GeometryNode, IStudyRegionNode, IPlasticRegion
    {
        private List<string> _associatedNodeIDs;

        /// <summary>
        /// True for a region whose area is left out of the plastic zone; false for one it covers.
        /// </summary>
        public bool IsExcept { get; private set; }

        public PrimitiveParameters Params { get; set; }
        public StipplePattern Pattern { get; set; }
        public float LineWeight { get; set; }
        public Color Colour { get; set; }

        public PlasticRegionNode(string uid, string name, Entity ent, RS3ModelGraph graph, bool isExcept) :
            base(uid, name, null, ent, graph, false, false)
        {
            _associatedNodeIDs = new List<string>();
            ColourPropertyData color = new ColourPropertyData("n/a", Colors.Transparent);
            AppliedProperties.SetDefaultValue(color);
            ApplyPropertyForAllStages(color);
            IsExcept = isExcept;
        }

        /// <summary>
        /// A read-only view over the live list, so later adds and removes show through it.
        /// </summary>
        public IReadOnlyList<string> AssociatedNodeIDs { get { return _associatedNodeIDs; } }

        /// <summary>
        /// Duplicates are allowed. RemoveAssociatedNodeID takes out only the first match and
        /// returns false when the id is absent.
        /// </summary>
        public void AddAssociatedNodeID(string nodeID)
        {
            _associatedNodeIDs.Add(nodeID);
        }

        public bool RemoveAssociatedNodeID(string nodeID)
        {
            return _associatedNodeIDs.Remove(nodeID);
        }

        public abstract IStudyRegionNode GetNewNode();
    }
}
