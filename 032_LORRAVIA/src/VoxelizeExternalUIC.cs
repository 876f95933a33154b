/*
 * Asks the user for X, Y and Z partition counts, marks the project busy, and runs the external
 * partition with a VoxelizeExternalAction built from those counts; the project is set back to its
 * saved state when RunPartitionExternal returns false.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public class VoxelizeExternalUIC : GeometryCommands.PartitionExternalUIC, ICommandLineUIC
    {
        protected (int X, int Y, int Z) _partitions;
        public VoxelizeExternalUIC(Workspace context) : base(context, "Condition External Pieces") { }

        protected override bool canDivide() => GeomGraph != null && GeomGraph.IsExternalValidForDivide();

        public override void Execute(object parameter)
        {
            // On a false return nothing runs and the project is never marked busy.
            if (!DeveloperCommands.CreateBlockModelFromGeometriesBaseUIC.GetPartitionsFromUser(out _partitions))
            {
                return;
            }

            var current_project_state = SetProjectToBusy(Proj);
            if (!RunPartitionExternal(ICADProj, action, complete(), CommandName))
            {
                SetProjectToIdle(current_project_state);
            }
        }

        /// <summary>
        /// Both arguments are ignored; the action reads _partitions, so Execute must fill it first.
        /// </summary>
        protected PartitionExternalAction action(IEnumerable<IGraphGeometryNode> inactv_exps = null, IEnumerable<IGraphGeometryNode> inactv_spls = null)
                                                        => new VoxelizeExternalAction(GeomGraph, _partitions);
        
    }
}
