/*
 * Finds external volume leaves that are disconnected from the largest connected group and, after
 * confirmation, gives them the construction role and discards them as one undoable step.
 * FindIsolated groups the meshes of non-construction leaves with Boundary.FindDisjoint, sums node
 * volumes per group and treats the largest group as the principal; every node outside it counts as
 * isolated. Execute selects the isolated nodes to highlight them while asking, and the project
 * stays busy from the prompt until the actions finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CM2Util;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA
{
    public class DiscardIsolatedUIC : ExternalGeometryUIC
    {
        public DiscardIsolatedUIC(Workspace context) : base(context, "Discard Isolated External Volumes")
        {
        }

        public override void Execute(object parameter)
        {
            List<GeometryNode> isolated;
            if (!FindIsolated(GeomGraph.getExternalVolumeLeaves(), out isolated))
            {
                MessageBox.Show("Error finding isolated pieces");
                return;
            }
            // FindIsolated returns true with a null list when everything forms a single group, and
            // that case ends here.
            if (isolated == null || isolated.Count == 0)
            {
                MessageBox.Show("Nothing to discard. Everything is connected and conformal");
                return;
            }
            // The selection shows the candidates during the prompt; it is cleared only on Yes,
            // before the actions run.
            isolated.ForEach(gn => gn.IsSelected = true);
            var proj = SetProjectToBusy(Proj);
            if(MessageBox.Show("Found isolated volumes. Would you like to delete them?", "Delete Isolated", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                SetProjectToIdle(proj);
                return;
            }
            isolated.ForEach(gn => gn.IsSelected = false);
            // The role change and the discard are grouped under CommandName and given to UndoRedo
            // as a single action, with the role change first.
            List<UndoableAction> actions = new List<UndoableAction>() { new ApplyRoleAction(ICADProj, null, isolated.OfType<CAD3DNode>().ToArray(), CAD3DGraph.CONSTRUCTION_ROLE)};
            actions.Add(new DiscardNodesAction(GeomGraph, isolated));
            
            MultipleUndoableActions action = new MultipleUndoableActions(CommandName, actions);
            // The begin and end calls bracket the undo action and both run whether or not it
            // succeeds.
            GeomGraph.beginLongNodeListOperation();
            if (!UndoRedo.DoAction(action))
            {
                MessageBox.Show("Error performing the actions");
            }
            GeomGraph.endLongNodeListOperation();
                      
            SetProjectToIdle(proj);

        }


        public static bool FindIsolated(IEnumerable<GeometryNode> gns, out List<GeometryNode> isolated)
        {
            isolated = null;
            // Null or empty input counts as a failure rather than an empty result, so Execute
            // reports an error.
            if (gns == null || !gns.Any())
            {
                return false;
            }
            // filter 'true' external; get meshes; compute boundaries' seed; attempt to trim off the biggest volume as 'principal'; we are left with isolated volumes.
            List<Tuple<Mesh, GeometryNode>> externalMeshesWithGN = new List<Tuple<Mesh, GeometryNode>>();
            foreach (var gn in gns)
            {
                // Nodes in the construction role and nodes without an input mesh are left out, so
                // they never appear among the positions used below.
                if (!CAD3DGraph.CONSTRUCTION_ROLE.Equals(gn?.Role))
                {
                    Mesh ms = gn?.Sub?.Mesh?.Input;
                    if(ms != null) {
                        externalMeshesWithGN.Add(new Tuple<Mesh, GeometryNode>(ms, gn));
                    }
                }
            }
            // Each inner list of isolatedVolumes is read below as positions in
            // externalMeshesWithGN.
            if(!Boundary.FindDisjoint(externalMeshesWithGN.Select((mgn) => { return mgn.Item1; }), out Dictionary<int, Mesh> sorted_bdmesh, out List<List<int>> isolatedVolumes, true))
            {
                return false;
            }
            // A single group means everything is connected, and isolated stays null.
            if (isolatedVolumes.Count == 1)
            {
                return true;
            }
        
            // get volume for pruning exactness in boundary sense
            double[] summedVolumeAsISet = new double[isolatedVolumes.Count];
            // NaN node volumes are skipped, so a group whose volumes are all NaN sums to 0.
            for (int i = 0; i < isolatedVolumes.Count; i++)
            {
                List<int> iset_i = isolatedVolumes[i];
                if (iset_i == null)
                    continue;
                foreach(var index in iset_i)
                {
                    if(externalMeshesWithGN.IsValidIndex(index))
                    {                   
                        var sum = externalMeshesWithGN[index].Item2.Volume;
                        if(!Double.IsNaN(sum))
                        {
                            summedVolumeAsISet[i] += externalMeshesWithGN[index].Item2.Volume;
                        }
                    }
                }
            }

            int principalIndex = -1;
            double maxVolume = double.MinValue;
            // The strict comparison keeps the first group on ties, and any finite sum beats
            // double.MinValue, so principalIndex stays -1 only when there are no groups. Example:
            // sums {10, 250, 4} pick group 1, and the nodes of groups 0 and 2 become isolated.
            for (int i = 0; i < summedVolumeAsISet.Length; i++)
            {
                if (maxVolume < summedVolumeAsISet[i])
                {
                    principalIndex = i;
                    maxVolume = summedVolumeAsISet[i];
                }
            }
            if(principalIndex < 0)
            {
                return false; // something went wrong
            }

            // filter out principals as they are always connected
            isolated = new List<GeometryNode>();
            for (int i = 0; i < isolatedVolumes.Count; i++)
            {
                if (i == principalIndex) // ignore macro part
                    continue;
                List<int> iset_i = isolatedVolumes[i];
                if (iset_i == null)
                    continue;
                foreach (var index in iset_i)
                {
                    if (externalMeshesWithGN.IsValidIndex(index))
                    {
                        isolated.Add(externalMeshesWithGN[index].Item2);
                    }
                }
            }
            // False when the non-principal groups yielded no valid positions.
            return isolated.Count > 0;
        }
    }
}
