/*
 * Voxelizes the input geometries of a graph operation into block meshes and adds them to the graph
 * as derived nodes. The operation fetches its inputs on the GUI thread. It then computes block
 * model parameters from the requested X, Y and Z partition counts and the graph's global offset,
 * and converts the geometries into a block model. Back on the GUI thread it builds one mesh per
 * material. The action class creates this operation through the graph when its node is added.
 */
using devDept.Eyeshot.Entities;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class VoxelizeExternalOperation : DivideAllOperationNode
    {
        /// <summary>
        /// Number of partitions along each axis, passed to the block parameter computation.
        /// </summary>
        public readonly (int X, int Y, int Z) Partitions;

        public VoxelizeExternalOperation(string uid, string name, CAD3DGraph graph, (int X, int Y, int Z) partitions, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
            : base(uid, name, null, null, graph, gpa, bw)
        {
            Partitions = partitions;
        }

        public override bool perform()
        {
            IEnumerable<IGraphGeometryNode> exps = null;
            // A failed geometry fetch is reported as cancelled, not as an error.
            if(!RFCBackgroundWorker.RunOnGUIIfPossible(() => {return getGeoms(out exps, out _); }, _bw))
            {
                setState(ExitState.Cancelled);
                return false;
            }

            // Failing to derive block parameters is reported as invalid input, while a failed
            // conversion further down is reported as an error.
            if (!GeometryToBlockModelConverterBase.GetBlockParameters(Partitions, System.Linq.Enumerable.OfType<GeometryNode>(exps), GeomGraph?.GlobalOffset, out BlockModel.BlockModelParameters bmparams))
            {
                setState(ExitState.InvalidInput);
                return false;
            }

            BlockModel.BlockModelWithMaterial bm;
            GeometryToBlockModelConverter converter = new GeometryToBlockModelConverter(bmparams);
            if (!converter.CreateBlockModel(System.Linq.Enumerable.OfType<GeometryNode>(exps), out bm, out _))
            {
                setState(ExitState.Error);
                return false;
            }

            return RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                bool good = false;
                // Material keys of the block model are looked up as UIDs of the input geometry
                // nodes.
                var uidmap = CAD3DGraphExtension.UID2GeometryNode(System.Linq.Enumerable.OfType<GeometryNode>(exps));

                var new_splines = bm.MaterialToBlocks.Select(kv =>
                {
                    // A material whose key matches no input node, or whose mesh cannot be built,
                    // leaves a null entry in the array.
                    if (!uidmap.TryGetValue(kv.Key, out var gn))
                        return null;

                    if (!BlockModel.BlockUtility.ConstructMesh(kv.Value, bm.Parameters as BlockModel.BlockModelParameters, out var m, false))
                        return null;

                    // The new node takes the source node's name with a " voxelized" suffix, along
                    // with its role and its properties.
                    var new_spline = new DerivedGeometryNode(Guid.NewGuid().ToString(), gn.Name + " voxelized", m, null, null, GeomGraph, requiresSubEntities : true) { Role = gn.Role };
                    new_spline.ApplyProperties(gn);
                    return new_spline;
                }).ToArray();

                
                if(new_splines != null && new_splines.Any())
                {
                    var new_or_below_nodes = new_splines.Select(newn => newn as CAD3DNode).Concat(this.GetEnumerable());
                    good = this.ConnectNodesToOperation(getParentNodes(exps).OfType<GeometryNode>().Distinct(), new_splines, new_or_below_nodes, GeomGraph.addNodesWritable, GeomGraph, suppression: true);
                }
                // The graph is marked as externally divided whether or not connecting the nodes
                // succeeded.
                GeomGraph.SetIsExternalDivided();
                
                if (!good)
                {
                    setState(ExitState.Error);
                }
                return good;
            }, _bw);
        }

        /// <summary>
        /// This operation has no splitting geometries of its own, so it returns an empty set and
        /// reports success.
        /// </summary>
        protected override bool getSpls(out IEnumerable<IGraphGeometryNode> igns)
        {
            igns = System.Array.Empty<IGraphGeometryNode>();
            return true;
        }

    }

    public class VoxelizeExternalAction : PartitionExternalAction
    {
        protected (int X, int Y, int Z) _partitions;
        public VoxelizeExternalAction(CAD3DGraph graph, (int X, int Y, int Z) partitions):base(graph, null, null)
        {
            _partitions = partitions;
        }

        protected override bool addNode()
        {
            updateGeomArgs();
            // With no graph, _op stays null and adding the node fails.
            _op = _graph?.addExternalVoxelizer(_partitions, GeomArgs, Worker);
            return (_op != null);
        }
    }
}
