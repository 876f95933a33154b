/*
 * Runs the external-partition workflow with a ConditionExternalAction: Execute marks the project
 * busy and hands RunPartitionExternal the action factory and the completion handler, and dividing
 * is offered only when the graph reports its external as valid for division.
 */
using System.Collections.Generic;
using CM2Util;
using System.Windows;
namespace LORRAVIA
{
    public class ConditionExternalUIC : GeometryCommands.PartitionExternalUIC, ICommandLineUIC
    {
        public ConditionExternalUIC(Workspace context) : base(context, "Condition External Pieces")
        {

        }
        protected override bool canDivide()
        {
            return GeomGraph != null && GeomGraph.IsExternalValidForDivide();
        }
        public override void Execute(object parameter)
        {
            Project proj = SetProjectToBusy(Proj);
            // A false return puts the project back to Idle at once.
            if (!GeometryCommands.PartitionExternalUIC.RunPartitionExternal(ICADProj, action, complete(), this.CommandName))
            {
                SetProjectToIdle(proj);
            }
        }

        protected PartitionExternalAction action(IEnumerable<IGraphGeometryNode> inactv_exps = null, IEnumerable<IGraphGeometryNode> inactv_spls = null)
        {
            return new ConditionExternalAction(GeomGraph);
        }


    }
}
