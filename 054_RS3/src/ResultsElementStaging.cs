using System.Collections.Generic;
using System.Linq;

namespace RS3;

/// <summary>
/// This class allows for comparison of staged elements after mesh creater.  Since a node may 
/// be deconfigured as part of staged excavation, the nodes of an element may change during
/// staging, and so they must be saved in a sorted dictionary keed on stage.  Since, just like
/// at the node level, we are not saving values for stages, but rather for intervals of nodes,
/// we only need to save the last node change index for each node group.  Also, like at the
/// node indexing level, if we have what is effectively inherited indices, i.e. installed in 
/// stage 4 and so all of the values from stage 1 to 4 should actually be the same as the values
/// in stage 4, we need to store that.
/// </summary>
public class ResultsElementStaging<NodeIDsType> where NodeIDsType : class, INodesInStage
{
    /// <summary>
    /// Must be set and non-empty before the members below are used; ordering follows RFC.Stage
    /// comparison.
    /// </summary>
    public SortedDictionary<LORRAVIA.Stage, NodeIDsType> stagedNodeIDs;

    public ResultsElementStaging(LORRAVIA.Stage installStage)
    {
        installationStage = installStage;
    }

    public LORRAVIA.Stage installationStage { get; }

    private NodeIDsType _nodeIDsInInstallStage;

    public NodeIDsType nodeIDsInInstallStage
    {
        get
        {
            // A missing install-stage entry leaves the cache null, so the lookup is repeated on
            // each access.
            if (_nodeIDsInInstallStage is null)
            {
                stagedNodeIDs.TryGetValue(installationStage, out _nodeIDsInInstallStage);
            }

            return _nodeIDsInInstallStage;
        }
    }

    /// <summary>
    /// Returns the entry for the latest stage at or before the given stage, which carries unchanged
    /// node sets forward; null if every stored stage is later.
    /// </summary>
    public NodeIDsType getNodeIDsForStage(LORRAVIA.IStagedProject proj, LORRAVIA.Stage stage)
    {
        NodeIDsType ret_nodes = default(NodeIDsType);
        foreach (var n in stagedNodeIDs.Reverse())
        {
            if (proj.lessThanOrEqual(n.Key, stage))
            {
                ret_nodes = n.Value;
                break;
            }
        }

        return ret_nodes;
    }


    /// <summary>
    /// This method was made for supports, which are the element class usecase,
    /// but doesn't have to be ONLY for supports.  The method determines if a particular node,
    /// in this element and the other element in order to match two supports.  The general workflow
    /// is to immediately check the fixity and node count without this method, then match the supports
    /// completely using some tolerance, then match all of the nodes/fixity with that tolerance,
    /// and finally check node connectivity by comparing nodes.  That is why we require an index number:
    /// so that comparing nodes can be done in principle, in a loop.  
    /// </summary>
    public bool doesNodingMatch(LORRAVIA.IStagedProject proj, int nodeIndexInThisElement, ResultsElementStaging<NodeIDsType> otherElement, int nodeIndexInOtherElement)
    {
        bool ret = false;

        // They don't match at *all* if they weren't installed at the same time.
        if (!(this.installationStage == otherElement.installationStage))
        { return ret; }

        ret = true;

        var start_stage = this.installationStage;
        // Uses the later of the two elements' last node-change stages, so every stage where either
        // element changes is compared.
        var end_stage = proj.lessThan(this.stagedNodeIDs.Last().Key, otherElement.stagedNodeIDs.Last().Key) ? otherElement.stagedNodeIDs.Last().Key : this.stagedNodeIDs.Last().Key;
        for (var stage = start_stage; proj.lessThanOrEqual(stage, end_stage); stage = proj.next(stage))
        {
            NodeIDsType this_nodes = getNodeIDsForStage(proj, stage);
            int this_node_id = -1;
            if (this_nodes is not null)
            {
                this_node_id = this_nodes.getNodeAt(nodeIndexInThisElement);
            }

            NodeIDsType other_nodes = otherElement.getNodeIDsForStage(proj, stage);
            int other_node_id = -1;
            if (other_nodes is not null)
            {
                other_node_id = other_nodes.getNodeAt(nodeIndexInOtherElement);
            }

            // A missing node set (-1) on either side is not a mismatch; only two known, differing
            // node ids fail the match.
            if ((this_node_id != other_node_id) && (this_node_id != -1) && (other_node_id != -1))
            {
                ret = false;
                break;
            }
        }

        return ret;
    }
}
