using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Removes geometry from the model graph and the residual elements of operations done on the geometry
    /// </summary>
    public class DeleteMultipleNodesAction : LORRAVIA.DeleteMultipleNodesAction
    {
        private RS3Project _proj;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="nodes"></param>
        public DeleteMultipleNodesAction(RS3Project proj, IReadOnlyList<CAD3DNode> nodes) : base(nodes, proj.GeomGraph, true, false)
        {
            _proj = proj;

            //initialize affects
            string error_str;
            // SetupAction runs here, after _proj is set, because its surface and refinement checks
            // read the project; a false result leaves IsOK false and the reason in ErrorMsg.
            IsOK = SetupAction(out error_str);
            ErrorMsg = error_str;
            Affects["Mesh"] = false;
            // The Results flag is true only if at least one queued sub-action reports that it
            // affects Results; Mesh is always reported as unaffected by this action itself.
            bool has_mesh_affecting_subs = getAnySubActionsAffectKey("Results");
            Affects["Results"] = has_mesh_affecting_subs;
        }

        /// <summary>
        /// Creates the list of DeleteOperationNodeAction objects that will be executed when this DeleteGeometryNodeAction is executed.
        /// </summary>
        protected override bool SetupAction(out string error_str)
        {
            // anisotropy check for surfaces - surfaces can not be deleted if used anywhere
            List<LORRAVIA.CAD3DNode> nodes = _nodes.Where(x => x is LORRAVIA.AnisotropicSurfaceGeometryNode || x is LORRAVIA.AnisotropicSurfaceByLocationNode).ToList();
            // A surface cannot be deleted while any material refers to it, either directly through
            // a linear anisotropic strength or through a data point of a generalized anisotropic
            // function.
            if (nodes != null && nodes.Any())
            {

                //Check if surface is being used
                List<string> used_in_materials = new List<string>();
                foreach (MaterialData mat in _proj.MaterialsLibrary)
                {
                    var strength = mat.Strength;
                    if (strength is AnisotropicLinearBase anisoLin)
                    {
                        // Only the SURFACE definition ties a material to a surface UID; other
                        // definitions never block the deletion.
                        if (anisoLin.AnisotropyDefinition == AnisotropicLinearBase.eSurfaceDefinition.SURFACE 
                            && nodes.Any(x => x.UID == anisoLin.SelectedSurfID))
                        {
                            used_in_materials.Add(mat.Name);
                        }
                    }
                    else
                    {
                        strength = mat.Strength;
                        if (strength is GeneralizedAnisotropicStrength genAniso)
                        {
                            var anisoFunction = _proj.PropertyFunctions.GeneralizedAnisotropicFunctions.FirstOrDefault(x => x.UUID == genAniso.SelectedFunctionID);
                            // A function ID that matches no function gives null and is skipped, so
                            // a stale reference never blocks the deletion.
                            if (anisoFunction != null && anisoFunction.anisotropyDefinition == eAnisotropyDefinition.SURFACE)
                            {
                                foreach (var dp in anisoFunction.DataPoints)
                                {
                                    if (nodes.Any(x => x.UID == dp.SurfaceID))
                                    {
                                        used_in_materials.Add(mat.Name);
                                        // The break stops after the first matching data point, so
                                        // each material name is listed at most once for this
                                        // strength type.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Every blocking material is gathered before failing, so one message names them
                // all, for example "used by: Rock A, Rock B".
                if (used_in_materials.Any())
                {
                    error_str = "Cannot delete anisotropic surface because it is being used by: " + string.Join(", ", used_in_materials);
                    return false;
                }
            }

            // Mehs refinement: not allow to delete a mesh refinement if it is in use
            var meshRefinements = _nodes.Where(n => n is MeshRefinementNode).ToList();
            if (meshRefinements != null && meshRefinements.Count > 0)
            {
                foreach (var node in meshRefinements)
                {
                    // A refinement region in use may be deleted only when the same request also
                    // deletes the mesh; otherwise the whole action fails before any sub-action is
                    // built.
                    if ((node as MeshRefinementNode).IsUsed && !IsMeshToBeDeleted())
                    {
                        error_str = "Mesh refinement region cannot be deleted because it is in use. Delete the mesh first";
                        return false;
                    }
                }
            }

            // The base setup runs only after both checks pass, so a refused deletion builds no
            // sub-actions.
            return base.SetupAction(out error_str);
        }

        /// <summary>
        /// Special cases for Sequence stage, DFN active-set operation, DFNStage, and MeshOperation object deletion.
        /// </summary>
        /// <param name="sortedNodes"></param>
        /// <param name="uniqueNodesToDelete"></param>
        protected override void AddSubActions(IList<CAD3DNode> sortedNodes, HashSet<CAD3DNode> uniqueNodesToDelete)
        {
            // When the mesh is deleted, its operation node is moved to the front, so its delete
            // action is queued before those of the nodes that follow it.
            if (IsMeshToBeDeleted())
            {
                MeshOperationNode meshOpNode = null;
                try
                {
                    // SingleOrDefault throws when more than one mesh operation node is present;
                    // that case is treated like none, and the order is left as it was.
                    meshOpNode = sortedNodes.SingleOrDefault(n => n is MeshOperationNode) as MeshOperationNode;
                }
                catch (System.InvalidOperationException)
                {
                    meshOpNode = null;
                }
                if (meshOpNode != null)
                {
                    sortedNodes.Remove(meshOpNode);
                    sortedNodes.Insert(0, meshOpNode);
                }
            }

            foreach (var node in sortedNodes)
            {
                UndoableAction deleteAction = null;
                CAD3DNode addedNode = null;

                //NOTE: handle sequence stage, DFN volume/fracture sets and main DFN volume differently:
                //since we have a special case of child-parent relationship in ReducedGraph when 
                //sequence stages or DFN volume/fracture operations are involved (See notes below).
                //-when deleting a sequence stage, remove this sequence stage's parent node (remove sequence operation and associated volume).
                //-when deleting a dfn volume/fracture set, remove this dfn volume/fracture set's parent node too (dfn operation, original active set geometry and variate active set operation)
                //Note that independant sequence stages and dfn sets (not involved in any operation) are deleted directly.
                //-when deleting fracture geom, delete parent node after fracture ops (b.c. one parent!)

                if (node is TunnelSequenceOperationNode || node is DFNOperationNode)
                {
                    //While removing nodes from the graph, a child node may have multiple parents, so we need to keep track of the parents to delete before the subaction subtree is deleted.

                    //remove sequence volume's parent node too
                    var parents = new HashSet<CAD3DNode>();
                    // Parents already marked for deletion are skipped, so two stages or sets that
                    // share a parent queue it only once.
                    foreach (var p in node.Parents)
                    {
                        if (uniqueNodesToDelete.Contains(p) == false)
                        {
                            parents.Add(p);

                            // also add the parent nodes to the uniqueNodesToDelete right away, 
                            // so that the DFN variate active set of subvolumes are not deleted 
                            // since it will be invoked when the DFN volume ops are deleted
                            uniqueNodesToDelete.Add(p);
                        }
                    }

                    //Now make sure we didn't delete multiple insances of the same parent. This avoids errors from trying to the same parent node twice and deleting the wrong nodes in the graph
                    if (parents.Count > 0)
                    {
                        // Parent deletion is a nested action in PreActions, so it runs apart from
                        // this node's own sub-action list.
                        var delete_parents = new DeleteMultipleNodesAction(_proj, parents.ToList());
                        PreActions.Add(delete_parents);
                    }
                }
                else if (node is LORRAVIA.WaterSurfaceByLocationNode)
                {
                    addedNode = node;
                    if (!uniqueNodesToDelete.Contains(addedNode))
                        deleteAction = new DeleteWaterByLocationAction(_proj.RS3ModelGraph, node as LORRAVIA.WaterSurfaceByLocationNode);
                }
                else if (node is LORRAVIA.LoadOperationNode)
                {
                    //Check if the geometry should be deleted
                    var opnode = node as LORRAVIA.LoadOperationNode;
                    
                    var parents = new HashSet<CAD3DNode>();
                    bool operationOnly = false;

                    //check operation only status
                    foreach (var p in opnode.Parents)
                    {
                        var parent = p as LORRAVIA.GeometryNode;
                        // Hidden parents are operation-only geometry; only the first hidden parent
                        // decides, and it counts only if it is not already marked for deletion.
                        if (parent?.hide_from_visibility_tree ?? false)
                        {
                            //at least one parent is operation-only, so remove all circular load faces
                            if (!uniqueNodesToDelete.Contains(parent))
                                operationOnly = true;
                            break;
                        }
                    }

                    //mark for operation only deletion including its mesh
                    if (operationOnly)
                    {
                        //include the mesh node as a parent to delete since it is operation-only too
                        if (_proj.RS3ModelGraph.FEMeshNode != null && !uniqueNodesToDelete.Contains(_proj.RS3ModelGraph.FEMeshNode))
                        {
                            if (_proj.RS3ModelGraph.FEMeshNode != null)
                            {
                                parents.Add(_proj.RS3ModelGraph.FEMeshNode);
                                uniqueNodesToDelete.Add(_proj.RS3ModelGraph.FEMeshNode);
                            }
                        }

                        foreach (var p in opnode.Parents)
                        {
                            var parent = p as LORRAVIA.GeometryNode;
                            if (parent?.hide_from_visibility_tree ?? false)
                            {
                                if (!uniqueNodesToDelete.Contains(parent))
                                {
                                    parents.Add(p);

                                    // also add the parent nodes to the uniqueNodesToDelete right away
                                    uniqueNodesToDelete.Add(p);
                                }
                            }
                        }

                        if (parents.Count > 0)
                        {
                            var delete_load = new DeleteMultipleNodesAction(_proj, parents.ToList());
                            PreActions.Add(delete_load);
                        }
                    }
                }
                else if (node is LORRAVIA.BoltOperationNode)
                {
                    //Check if the geometry should be deleted
                    var opnode = node as LORRAVIA.BoltOperationNode;

                    var parents = new HashSet<CAD3DNode>();
                    bool operationOnly = false;

                    //check operation only status
                    foreach (var p in opnode.Parents)
                    {
                        var parent = p as LORRAVIA.GeometryNode;
                        if (parent?.hide_from_visibility_tree ?? false)
                        {
                            //at least one parent is operation-only
                            if (!uniqueNodesToDelete.Contains(parent))
                                operationOnly = true;
                            break;
                        }
                    }

                    //mark for operation only deletion including its mesh
                    if (operationOnly)
                    {
                        //include the mesh node as a parent to delete since it is operation-only too
                        if (_proj.RS3ModelGraph.FEMeshNode != null && !uniqueNodesToDelete.Contains(_proj.RS3ModelGraph.FEMeshNode))
                        {
                            if (_proj.RS3ModelGraph.FEMeshNode != null)
                            {
                                parents.Add(_proj.RS3ModelGraph.FEMeshNode);
                                uniqueNodesToDelete.Add(_proj.RS3ModelGraph.FEMeshNode);
                            }
                        }

                        foreach (var p in opnode.Parents)
                        {
                            var parent = p as LORRAVIA.GeometryNode;
                            if (parent?.hide_from_visibility_tree ?? false)
                            {
                                if (!uniqueNodesToDelete.Contains(parent))
                                {
                                    parents.Add(p);

                                    // also add the parent nodes to the uniqueNodesToDelete right away
                                    uniqueNodesToDelete.Add(p);
                                }
                            }
                        }

                        if (parents.Count > 0)
                        {
                            var delete_load = new DeleteMultipleNodesAction(_proj, parents.ToList());
                            PreActions.Add(delete_load);
                        }
                    }
                }
                else if (node is LORRAVIA.WaterSurfaceOperationNode)
                {
                    addedNode = node;
                    if (!uniqueNodesToDelete.Contains(addedNode))
                        deleteAction = new DeleteWaterBySurfaceAction(_proj.RS3ModelGraph, node as LORRAVIA.WaterSurfaceOperationNode);
                }
                else if (node is LORRAVIA.PWPPointSetNode || node is PWPInterpolationSurfaceOperationNode)
                {
                    addedNode = node;
                    if (!uniqueNodesToDelete.Contains(addedNode))
                        deleteAction = new DeletePWPWaterAction(_proj.RS3ModelGraph, node);
                }
                else if (node is LORRAVIA.BoreholeNode)
                {
                    addedNode = node;
                    if (!uniqueNodesToDelete.Contains(addedNode))
                    {
                        var proj = _proj;
                        // Any groundwater method other than phreatic surfaces is passed on as an
                        // initial water equilibrium; the borehole action always receives the first
                        // stage.
                        bool hasInitialWaterEquilibrium = proj.GWSetting.Method != GWMethod.GW_SURFACES ? true : false;
                        deleteAction = new LORRAVIA.DeleteBoreholeAction(proj, node as LORRAVIA.BoreholeNode, proj.RS3ModelGraph.BoreholeContainer, proj.Stages[0], hasInitialWaterEquilibrium);
                    }
                }
                else if(node is MeshOperationNode)
                {
                    addedNode = node;
                    var meshNode = node as MeshOperationNode;

                    if (!uniqueNodesToDelete.Contains(addedNode))
                    {
                        // With no mesh geometry the UID is null, and the temporary file name is
                        // built with an empty part in its place.
                        string uid = meshNode.MeshGeomNode != null ? meshNode.MeshGeomNode.UID : null;
                        string post_mesh_temp_fname = _proj.TempFiles.DefaultFileDir + "_tmp_" + uid + ".rs3dmesh";
                        deleteAction = new DeleteMeshAction(_proj, meshNode, post_mesh_temp_fname);
                    }
                }
                else if (node is WickDrainGeometryNode || node is WickDrainOperationNode)
                {
                    addedNode = node;
                    if (!uniqueNodesToDelete.Contains(addedNode))
                        deleteAction = new DeleteWickDrainNodeAction(_proj, node.GeomGraph, node);
                }
                else if (!(node is LORRAVIA.IUserNonDeletable))
                {
                    // Nodes that implement IUserNonDeletable get no sub-action, so they stay in
                    // the graph.
                    AddSubAction(node, uniqueNodesToDelete);
                }

                //add specialized geometry deletion
                if (deleteAction != null)
                {
                    //add the specialized parent to delete to the uniqueNodesToDelete right away
                    //so that DFN activeset and variate are not deleted when the DFN volume ops are deleted
                    uniqueNodesToDelete.Add(addedNode);
                    _deleteSubActions.Add(deleteAction);
                }
            }
        }

        private bool IsMeshToBeDeleted()
        {
            // Checks the requested nodes only, not the nodes that are added later as dependents.
            return _nodes.Any(n => n is MeshGeometryNode || n is MeshOperationNode);
        }

        /// <summary>
        /// Deletes the nodes and updates the overlay tables.
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Do()
        {
            bool result = base.Do();
            // The overlay tables are refreshed even when base.Do fails; the result is still
            // returned unchanged.
            updateTables();

            return result;
        }

        /// <summary>
        /// Does all steps necessary to set nodes back to initial visibility status, if tree as it was initialized.
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Undo()
        {
            bool result = base.Undo();
            updateTables();
            foreach (var nd in _nodes)
            {
                // Restored DFN sets have their visibility override cleared after undo.
                if (nd is DFNSetNode dfn)
                    dfn.IsVisibleOverride = false;
            }
            return result;
        }

        protected void updateTables()
        {
            if (_proj != null)
            {
                // One signal is sent per matching node, so several nodes of the same type signal
                // the same table more than once.
                foreach (var n in _nodes)
                {
                    if (n is LORRAVIA.BoltGeometryNode)
                    {
                        _proj.SignalBoltOverlayTableUpdate();
                    }
                    else if (n is LORRAVIA.LinerGeometryNode)
                    {
                        _proj.SignalLinerOverlayTableUpdate();
                    }
                    else if (n is LORRAVIA.PFPGeometryNode)
                    {
                        _proj.SignalPileForepoleOverlayTableUpdate();
                    }
                    else if (n is LORRAVIA.BeamGeometryNode)
                    {
                        _proj.SignalBeamOverlayTableUpdate();
                    }
                    else if (n is LORRAVIA.GeometryNode)
                    {
                        _proj.SignalMaterialOverlayTableUpdate();
                        _proj.SignalJointOverlayTableUpdate();
                    }
                }
            }
        }
    }
}
