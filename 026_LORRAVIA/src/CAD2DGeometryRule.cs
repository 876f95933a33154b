/*
 * Cleans polyline nodes in a CAD2D database with two fix rules: one removes repeated vertices from
 * each polyline, and the other deletes polylines whose length is at most a tolerance. Each
 * abstract base accepts Polyline2DNode and its subclasses through IsCorrectNodeType and gathers
 * the primary nodes. It then takes one epsilon from CAD2DGeometryRule.GetEpsilon over the whole
 * gathered list, so every node in a run is judged against the same tolerance. The concrete
 * subclasses only register Polyline2DNode as the primary node type, passing true.
 */
using System.Linq;
using System.Reflection;

namespace LORRAVIA
{
    
    /// <summary>
    /// Checks for lines that have duplicate vertices and removes them.
    /// </summary>
    public abstract class RemoveDuplicateVerticesRule : CAD2DGeometryFixRule
    {
        protected RemoveDuplicateVerticesRule() {}

        /// <summary>
        /// Accepts a type only when it is Polyline2DNode or derives from it; every other node type
        /// is rejected.
        /// </summary>
        protected override bool IsCorrectNodeType(System.Reflection.TypeInfo type)
        {
            if (type.IsOrIsSubclassOf(typeof(Polyline2DNode)))
                return true;
            return false;
        }
        public override void Execute(CAD2DProject cadProject)
        {
            var database = cadProject.Database;
            // OfType drops any retrieved node that is not a Polyline2DNode, and ToList fixes the
            // set, so the epsilon and the loop work on the same nodes.
            var primaryNodes = RetrievePrimaryNodes(database).OfType<Polyline2DNode>().ToList();
            var epsilon = CAD2DGeometryRule.GetEpsilon(primaryNodes);
            foreach (var node in primaryNodes)
            {
                // The polyline is edited in place, and the node itself stays in the database.
                CAD2DGeometryRuleHelpers.RemoveDuplicateVertices(node.Polyline, epsilon);
            }
        }
    }
    public class RemoveAllDuplicateVerticesRule : RemoveDuplicateVerticesRule
    {
        public RemoveAllDuplicateVerticesRule()
        {
            AddPrimaryNodeType(typeof(Polyline2DNode).GetTypeInfo(), true);
        }
    }

    public abstract class RemoveZeroLengthRule : CAD2DGeometryFixRule
    {
        protected RemoveZeroLengthRule() {}

        protected override bool IsCorrectNodeType(System.Reflection.TypeInfo type)
        {
            if (type.IsOrIsSubclassOf(typeof(Polyline2DNode)))
                return true;
            return false;
        }
        public override void Execute(CAD2DProject cadProject)
        {
            var database = cadProject.Database;
            // Same gathering and tolerance as the duplicate-vertex rule, so both rules judge a
            // given node list against one epsilon.
            var primaryNodes = RetrievePrimaryNodes(database).OfType<Polyline2DNode>().ToList();
            var intersector = new LORRAVIAPolylineIntersector();

            var epsilon = CAD2DGeometryRule.GetEpsilon(primaryNodes);
            
            var nodesToRemove = new System.Collections.Generic.List<Polyline2DNode>();
            foreach (var node in primaryNodes)
            {
                // A length equal to epsilon also counts as zero; e.g. with epsilon 1e-6, a
                // polyline of length exactly 1e-6 is removed.
                if(node.Polyline.GetLength() <= epsilon)
                {
                    nodesToRemove.Add(node);
                }
            }

            // Removal is batched into a single RemoveNodes call after every length has been
            // checked, and it is skipped when no node qualifies.
            if(nodesToRemove.Count > 0)
            {
                cadProject.Database.RemoveNodes(nodesToRemove, false);
            }
        }
    }
    public class RemoveAllZeroLengthRule : RemoveZeroLengthRule
    {
        public RemoveAllZeroLengthRule()
        {
            AddPrimaryNodeType(typeof(Polyline2DNode).GetTypeInfo(), true);
        }
    }
}
