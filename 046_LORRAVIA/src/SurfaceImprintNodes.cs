/*
 * Defines the graph nodes for a surface-imprint step. The operation node keeps its parent geometry
 * nodes and an already imprinted mesh. Each time it performs, it publishes that mesh as a single
 * derived geometry child that takes its role, properties and name from the second parent. A
 * separate geometry node type wraps an imprinted mesh directly under the fixed name
 * "imprinted_node".
 */
using System;
using System.Collections.Generic;
using MapTools;
using UnitParsingConverter;
using devDept.Eyeshot.Entities;
using CM2Util;
using EntityOperators;
using EntityOperators.Map;
using Entity = devDept.Eyeshot.Entities.Entity;
using GeometryNode = LORRAVIA.GeometryNode;
using DerivedGeometryNode = LORRAVIA.DerivedGeometryNode;

namespace LORRAVIA
{
    public class SurfaceImprintOperationNode : OperationNode
    {
        private List<GeometryNode> parents;
        private Mesh imprinted;
        private CAD3DGraph graph;

        public SurfaceImprintOperationNode(List<GeometryNode> parents_, string name, CAD3DGraph graph_, Mesh imprinted_) :
            base(uid: Guid.NewGuid().ToString(), name: name, graph: graph_)
        {
            parents = parents_;
            graph = graph_;
            imprinted = imprinted_;
            // NodeType is appended to, not assigned, so the type string set by the base
            // constructor is extended.
            NodeType += nameof(SurfaceImprintOperationNode);


            FileLabel = nameof(SurfaceImprintOperationNode);

            foreach (var parent in parents) addParent(parent);
        }

        public override bool perform()
        {
            // Existing children are cleared first, so repeated performs replace the output node
            // instead of piling up children.
            clearChildren();

            imprinted.Regen(0.0);

            // The imprinted mesh is passed as both the original and the clean entity, so the child
            // wraps the same Mesh instance this node holds.
            var child = new DerivedGeometryNode(uid: Guid.NewGuid().ToString(), name: "", origEnt: imprinted, cleanEnt: imprinted, parent: this, graph: graph, requiresSubEntities: true);
            // Indexing parents[1] needs at least two parents, or the List indexer throws; the
            // second parent supplies the child's identity.
            child.Role = parents[1].Role;
            child.ApplyProperties(parents[1]);
            child.Name = parents[1].Name;
            addChild(child);
            // The link is made on both sides: addChild on this node and addParent on the child.
            child.addParent(this);

            return true;
        }
    }
    public class SurfaceImprintGeometryNode : GeometryNode
    {

        public SurfaceImprintGeometryNode(CAD3DGraph graph, OperationNode parent, Mesh imprinted) : base(
            uid: Guid.NewGuid().ToString(),
            name: "imprinted_node",
            origEnt: imprinted,
            cleanEnt: imprinted,
            graph: graph,
            requiresSubEntities: true)
        {
            FileLabel = nameof(SurfaceImprintGeometryNode);
            NodeType += nameof(SurfaceImprintGeometryNode);
        }
    }
}
