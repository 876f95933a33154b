/*
 * Creates volumes from selected surface geometry as an undoable action that can carry a background
 * worker. The constructor stores the geometries and option and lets the graph set the Affects
 * flags. On the first call Do builds a CreateVolumeOperationNode through the graph with GeomArgs
 * and Worker; on later calls it re-adds the cached Operation, then hides the operation's parent
 * geometries. Undo removes the Operation subtree and makes those parents visible again only when
 * that removal succeeds.
 */
using static CM2Util.VolumeSkin;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
namespace LORRAVIA
{
    /// <summary>
    /// Action to called to create volume from surface(s) using selected entities by calling VOLUMESKINLIBRARY
    /// </summary>
    public class CreateVolumeAction : UndoableAction, IAsyncAction, ICM2GeomProc
    {
        CreateVolumeOperationNode.Option _option;
        CAD3DGraph _graph;
        System.Collections.Generic.IReadOnlyCollection<GeometryNode> _gns;
        /// <summary>
        /// Constructor for <see cref="CreateVolumeAction"/> 
        /// </summary>
        /// <param name="graph"><see cref="CAD3DGraph"/></param>
        /// <param name="gns">Geometries to create volume</param>
        public CreateVolumeAction(CAD3DGraph graph, System.Collections.Generic.IReadOnlyCollection<GeometryNode> gns, CreateVolumeOperationNode.Option option) : base("Create Volumes")
        {
            _graph = graph;
            _gns = gns;
            _option = option;
            // The graph decides which Affects flags apply to these geometries, before any Do runs.
            graph.SetAffectsFlagsForCommonActions(this, gns);
        }

        /// <inheritdoc/>
        public GeomProcArgs GeomArgs { get; set; } = new GeomProcArgs(PartitionSettings.Quality.Default);

        /// <inheritdoc/>
        public RFCBackgroundWorker Worker { get; set; }

        ///<inheritdoc/>
        public override bool Do()
        {
            Log = "";
            // Callers can clear GeomArgs; with null the action fails at once, leaving Log empty
            // and Operation unchanged.
            if (this.GeomArgs == null)
                return false;

            bool retVal = false;

            if (Operation == null)
            {
                this.Operation = _graph.addCreateVolumeOperationNode(_gns, _option, this.GeomArgs, Worker);
                retVal = Operation != null;
            }
            else
            {
                // Redo path: the node built on the first Do is reinserted rather than rebuilt, so
                // volume creation is not run again.
                retVal = LORRAVIA.RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                 _graph.addExistingNode(Operation), Worker);
            }
            if (retVal == true)
            {
                LORRAVIA.RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                    {
                        // Parents that are not GeometryNode become null through the as-cast and
                        // are skipped.
                        foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
                        {
                            if (gn != null)
                                gn.IsVisibleOverride = false;
                        }
                    }
                , Worker);

            }
            else
            {
                Log = "Failed to create volumes";
            }
            return retVal;
        }

        ///<inheritdoc/>
        public override bool Undo()
        {
            bool isValid = false;
            Log = "";
            isValid = _graph.removeSubTreeFromGraph(Operation);
            if (!isValid)
            {
                Log = "Failed to remove " + this.Operation.Name;
            }
            else
            {
                // Parents are shown again only after a successful removal; on failure they stay
                // hidden and Log names the operation.
                foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
                {
                    if (gn != null)
                        gn.IsVisibleOverride = true;
                }
            }

            return isValid;
        }

        /// <summary>
        /// The operation node added to the graph - Only valid after Do is called
        /// </summary>
        public CreateVolumeOperationNode Operation
        {
            get;
            private set;
        }
    }
}
