/*
 * An operation node that makes a prepared geometry node the graph's external box, optionally in
 * place of the ground surface node. perform checks the box first, then renames it, sets its
 * properties and moves the old external or ground node's children and parents onto it. It installs
 * the box as external and removes the nodes it replaces. It then creates a derived node whose mesh
 * is the box merged with every external-volume leaf and reduced to its skin, with volume equal to
 * the box's volume minus the inner volumes. Finally it wires that node into the operation and
 * marks the graph as external-divided.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnitParsingConverter;

namespace LORRAVIA
{
    public class ImportEX3ExternalOperation : DivideAllOperationNode
    {
        /// <summary>
        /// The node that perform installs as the graph's external node.
        /// </summary>
        private GeometryNode _swappingExternalBox;
        /// <summary>
        /// Material applied to the derived external node, and to the imported box when the ground
        /// surface is not being replaced.
        /// </summary>
        private PropertyData _hostRockMaterial;
        /// <summary>
        /// When true, the ground surface node's name, role, properties, parents and children pass
        /// to the imported box, and the ground node is removed.
        /// </summary>
        private bool _replaceGroundSurfaceNode;

        /// <summary>
        /// Gets a fresh GUID and a fixed name, with no parents or children yet.
        /// </summary>
        public ImportEX3ExternalOperation(CAD3DGraph graph, GeometryNode swappingExternalBox, PropertyData hostRockMaterial, bool replaceGroundSurfaceNode)
            : base(Guid.NewGuid().ToString(), "<import-external-divider>", null, null, graph, null)
        {
            _swappingExternalBox = swappingExternalBox;
            _hostRockMaterial = hostRockMaterial;
            _replaceGroundSurfaceNode = replaceGroundSurfaceNode;
            FileLabel = "ImportEX3ExternalOperationNode";
            NodeType = "ImportEX3ExternalOperation";
        }

        /// <summary>
        /// Sets only the labels; the three fields above keep their defaults.
        /// </summary>
        public ImportEX3ExternalOperation(string uid, string name,
            CAD3DGraph g, GeomProcArgs gpa = null,
            RFCBackgroundWorker bw = null) : base(uid, name, null, null, g, gpa, bw)
        {
            FileLabel = "ImportEX3ExternalOperationNode";
            NodeType = "ImportEX3ExternalOperation";
        }

        public override bool perform()
        {
            // should only be a single outer node with children that will belong to the
            // swapped in nested external box
            GeometryNode? outer = GeomGraph.External;
            // SingleOrDefault throws if the outer node has more than one IExternalModifier child.
            CAD3DNode? outerChild = outer != null
                ? outer.Children.SingleOrDefault(n => n is IExternalModifier)
                : null;
            // Copies the children before the graph is edited, so later node removals do not change
            // this list.
            List<CAD3DNode> outerChildren = outer?.Children?.ToList() ?? new List<CAD3DNode>();

            // Both early returns happen before any node is renamed or relinked, so the graph is
            // left as it was.
            if (_swappingExternalBox.GeomGraph != GeomGraph)
            {
                return false;
            }

            var externalMesh = _swappingExternalBox.Sub?.Mesh?.Input;
            if (externalMesh == null)
            {
                return false;
            }

            var fullExternalMesh = new Mesh(externalMesh.Vertices, externalMesh.Triangles);


            // get replacing node and its parents/children if we are replacing the ground surface
            CAD3DNode? replacingNode = GeomGraph.Nodes.SingleOrDefault(n => n.FileLabel == "GroundSurfaceNode");
            List<CAD3DNode> replacingParents = new List<CAD3DNode>();
            string externalNodeName;
            string externalNodeRole;
            // The ground surface node is looked up by its file label; its children join the outer
            // children and its parents are kept to relink below.
            if (_replaceGroundSurfaceNode)
            {
                outerChildren.AddRange(replacingNode.Children);
                replacingParents.AddRange(replacingNode.Parents);
                externalNodeName = replacingNode.Name + "-imported";
                externalNodeRole = replacingNode.Role;
            }
            else
            {
                // Example: an outer node named "Box" gives "Box-imported"; with no outer node the
                // name is "External".
                externalNodeName = (outer != null) ? outer.Name + "-imported" : "External";
                externalNodeRole = "Geology";
            }

            // initialize node
            _swappingExternalBox.Name = externalNodeName;
            _swappingExternalBox.Role = externalNodeRole;
            GeometryNode importedExternalNode = _swappingExternalBox;

            // set some host rock material properties
            if (_replaceGroundSurfaceNode)
            {
                // Copies the properties of the replaced ground node instead of applying the
                // host-rock material.
                importedExternalNode.ApplyProperties(replacingNode as GeometryNode);
            }
            else
            {
                importedExternalNode.ApplyPropertyForAllStages(_hostRockMaterial);
            }

            // add children (should only be materials) and parents to the imported external box
            foreach (var ocn in outerChildren)
            {
                // Links are made in both directions, so the parent and child lists on each side
                // match.
                importedExternalNode.addChild(ocn);
                ocn.addParent(importedExternalNode);
            }

            foreach (var opn in replacingParents)
            {
                importedExternalNode.addParent(opn);
                opn.addChild(importedExternalNode);
            }

            // add node to graph
            GeomGraph.setExternal(importedExternalNode);

            // The old nodes are removed only after the new external node is set, so the graph has
            // an external node throughout.
            if (outer != null)
            {
                GeomGraph.removeNodeWithoutCollatoral(outer);
            }

            if (replacingNode != null)
            {
                GeomGraph.removeNodeWithoutCollatoral(replacingNode);
            }

            // Create the external node in the outside world
            getGeoms(out var three_d_nodes, out var _two_d_nodes);
            // The imported box mesh is passed in; a failed merge or skin step ends perform with
            // false after the graph has already been changed.
            var external_mesh = _createExternalMesh(externalMesh);
            if (external_mesh == null)
            {
                return false;
            }
            // GeomGraph.External is now the imported box, so the derived node takes its name and
            // role.
            var external3DNode = new DerivedGeometryNode(Guid.NewGuid().ToString(), GeomGraph.External.Name, null,
                external_mesh, null, GeomGraph, true)
            {
                Role = GeomGraph.External.Role
            };
            // set some host rock material properties
            external3DNode.ApplyPropertyForAllStages(_hostRockMaterial);

            // Nodes with a NaN volume are skipped. Example: an external volume of 100 and inner
            // volumes 30 and NaN give 70.
            double innerVolume = three_d_nodes.OfType<GeometryNode>()
                .Where(gn => !double.IsNaN(gn.Volume))
                .Sum(gn => gn.Volume);
            
            double externalVolume = GeomGraph.External.Volume - innerVolume;
            external3DNode.UpdateVolume(externalVolume);
            
            // Attach all parents to this operation
            var parentNodes = EntityOperators.IEnumerableExtension.GetEnumerable(GeomGraph.External);
            // The derived node is both the operation's output and its first child; this operation
            // is appended as a further child.
            var o = EntityOperators.IEnumerableExtension.GetEnumerable(external3DNode);
            // Attach this op to all children
            var childNodes = o.Select(n => n as CAD3DNode).Concat(EntityOperators.IEnumerableExtension.GetEnumerable<CAD3DNode>(this));

            this.ConnectNodesToOperation(parentNodes, o.Cast<GeometryNode>().Distinct(), childNodes, GeomGraph.addNodesWritable, GeomGraph);

            // remove external graph parent so that graph processing checks passes
            if (outerChild != null)
            {
                // Before the old modifier child is removed, its parents and children are moved
                // onto this operation.
                _transferParentsChildrenFrom(outerChild);
                GeomGraph.removeNodeWithoutCollatoral(outerChild);
            }
            
            // Set last, after every step that can return false has passed.
            GeomGraph.SetIsExternalDivided();
            return true;
        }

        /// <summary>
        /// Adds only parents and children this node does not already have, and links each one in
        /// both directions.
        /// </summary>
        private void _transferParentsChildrenFrom(CAD3DNode node)
        {
            // transfer parent/child relationships
            var parentsToTransfer = node.Parents.Where(n => !Parents.Contains(n));
            foreach (var ptt in parentsToTransfer)
            {
                addParent(ptt);
                ptt.addChild(this);
            }

            var childrenToTransfer = node.Children.Where(n => !Children.Contains(n));
            foreach (var ctt in childrenToTransfer)
            {
                addChild(ctt);
                ctt.addParent(this);
            }
        }

        /// <summary>
        /// Every leaf mesh is copied with each triangle's winding reversed (V1,V2,V3 becomes
        /// V3,V2,V1) and merged with the given outer mesh. The surface skin is then taken and the
        /// vertices it does not use are dropped. Returns null if the merge, the skin step or the
        /// vertex filter fails.
        /// </summary>
        private Mesh _createExternalMesh(Mesh fullExternalMesh)
        {
            var meshes = GeomGraph.getExternalVolumeLeaves()
                .Select(ign => ign?.Sub?.Mesh?.Input)
                .Where(m => m != null)
                .Select(m =>
                    new Mesh(m.Vertices, m.Triangles.Select(mt => new IndexTriangle(mt.V3, mt.V2, mt.V1)).ToArray()))
                .Concat(EntityOperators.IEnumerableExtension.GetEnumerable(fullExternalMesh));
            // Leaves with no sub-mesh were filtered out above, so only real meshes are merged.
            if (!CM2Util.Boundary.Merge(meshes,
                    out var combinedMeshNotSkinned, out var combinedVert, false)) 
                return null;
            
            // The vertex filter renumbers the skin triangles against the reduced vertex list used
            // to build the returned mesh.
            if (!EntityOperators.MeshUtility.Tri.FindSkin(combinedMeshNotSkinned, out var skin)
                || !EntityOperators.Filter.FilterOutUnusedVertices(skin, combinedVert,
                    out var combinedMeshSkinned, out var combinedVertSkinned, out _)) 
                return null;

            return new Mesh(combinedVertSkinned, combinedMeshSkinned);
        }
    }
}
