/*
 * Splits external volumes by replaying a precomputed tree of ExternalSplitNodeLight nodes instead
 * of running booleans. The constructor keeps as parents the non-external volumes, plus only those
 * external pieces whose tree node has children. perform turns the tree's leaves into
 * SplittedGeometryNode children and drops the tree once it is shallow. While the tree is kept,
 * parent and child geometry lookups answer from it. The tree is saved behind a marker string, read
 * back, and then linked to parent splitters looked up in the graph.
 */
using devDept.Eyeshot.Entities;
using EntityOperators;
using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class LeanExternalSplitterNode : ExternalSplitterNode
    {
        const string _default_external_piece_name = "External";
        /// <summary>
        /// Written in place of the tree when there is none, and compared as a whole string on
        /// reading.
        /// </summary>
        const string _nullString = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";
        const string _internalNodesString = "InternalNodes";

        IDNodeLightMap _internalNodes;
        public LeanExternalSplitterNode(string uid, string name, IList<GeometryNode> externalRootVolumes, IDNodeLightMap internalNodes, CAD3DGraph graph)
            : base(uid, name, null, null, graph)
        {
            FileLabel = "LeanExternalSplitterNode";
            if (externalRootVolumes != null)
            {
                List<GeometryNode> parents = new List<GeometryNode>();
                foreach (GeometryNode node in externalRootVolumes)
                {
                    bool add_node = false;

                    //Check if we can skip this volume because it is a dead end                    
                    if(CAD3DGraph.GetIsExternalPiece(node))
                    {
                        // The light node's UID is built from this splitter's uid and the volume's
                        // UID. A piece with no light node, or with a childless one, is left out.
                        string external_uid = ExternalSplitNodeLight.getUID(uid, node.UID);
                        if(internalNodes.Contains(external_uid))
                        {
                            ExternalSplitNodeLight external_node = internalNodes[external_uid];
                            if (external_node.Children != null && external_node.Children.Any())
                            {
                                add_node = true;
                            }
                        }
                    }
                    else
                    {
                        add_node = true;
                    }

                    if (add_node)
                        parents.Add(node);
                }
                // Room for the parents is reserved before they are added.
                growParents(parents.Count);
                foreach (GeometryNode node in parents)
                {
                    addParent(node);
                }
            }
            _internalNodes = internalNodes;
        }

        /// <summary>
        /// Both return null: this node has no single volume or splitter, only its list of parents.
        /// </summary>
        public override GeometryNode ParentVolume { get { return null; } protected set { } }
        public override GeometryNode Splitter { get { return null; } protected set { } }

        public IEnumerable<ExternalSplitNodeLight> InternalNodes { get { return _internalNodes; } }

        public override bool perform()
        {
            bool ret_val = false;

            // A tree dropped by an earlier run leaves the children built then in place.
            if (_internalNodes == null)
            {
                return true;
            }

            clearChildren();

            // max_depth is the largest getDepth among root light nodes, meaning those without a
            // ParentVolume. If there are no roots it stays 0.
            int max_depth = 0;
            foreach (ExternalSplitNodeLight node in _internalNodes)
            {
                if (node.ParentVolume == null)
                {
                    var node_depth = node.getDepth();
                    if (max_depth < node_depth)
                    {
                        max_depth = node_depth;
                    }
                }
            }

            // Leaves are gathered before the tree may be dropped below, because afterwards it is
            // gone.
            var children = ExternalSplitNodeLight.getLeaves(_internalNodes).Where(l => l.ParentVolume != null).ToList();

            // Below depth 3, for example at 2, the tree is dropped. The next perform then returns
            // at once, and the geometry lookups fall back to the base class.
            if (max_depth < 3)
            {
                _internalNodes = null;
            }

            growChildren(children.Count);

            foreach (CAD3DNode n in Parents)
            {
                MeshUtility.EntityRegen(((GeometryNode)n).CleanEntity, 0.0);
            }

            if (children.Any())
            {
                for (int i = 0; i < children.Count; ++i)
                {
                    ExternalSplitNodeLight node = children[i];
                    if (node != null)
                    {
                        Entity vol = node.Entity;
                        // Only leaves whose entity is an IFace give a child. Other leaves are
                        // skipped, yet perform still returns true when any leaves exist.
                        if (vol is IFace)
                        {
                            // This string becomes the node's name: the leaf's name if it is
                            // non-empty, otherwise "External", then numbered. The node's uid is
                            // derived from the leaf's UID.
                            string uid = NameUtility.GetNumberedName(name_of_piece(node.Name, _default_external_piece_name));
                            SplittedGeometryNode splitted_node = new SplittedGeometryNode(ExternalSplitNodeLight.getSplittedGeometryNodeUID(node.UID), uid, null, vol, this, GeomGraph, true);
                            // The child takes the leaf's domain volume, sub-structure, role and
                            // materials. Both the child and its sub-structure are marked as not
                            // dormant.
                            splitted_node.UpdateVolume(node.DomainVolume);
                            splitted_node.Sub.BuildFrom(node.Sub);

                            splitted_node.Sub.IsDormant = false;
                            splitted_node.IsDormant = false;
                            splitted_node.Role = node.Role;
                            splitted_node.ApplyProperties(node.Materials);

                            addChild(splitted_node);
                        }
                    }
                }
                ret_val = true;
            }


            return ret_val;
        }

        /// <summary>
        /// Returns the first non-null, non-empty name, or "External" when there is none.
        /// </summary>
        private string name_of_piece(params string[] names)
        {
            if (names == null || names.Length == 0) { return _default_external_piece_name; }

            foreach(string name in names)
            {
                if(!string.IsNullOrEmpty(name)) { return name; }
            }

            return _default_external_piece_name;
        }

        public override List<IGraphGeometryNode> getGeometryParentsOf(string childGeomUID)
        {
            if (_internalNodes != null && childGeomUID != null)
            {
                // With a tree present, an id not in it gives null rather than the base answer. The
                // base is used only when there is no tree or the id is null.
                if (!_internalNodes.Contains(childGeomUID)) { return null; }

                return _internalNodes[childGeomUID]?.GetNextParentGeometry(true);
            }

            return base.getGeometryParentsOf(childGeomUID);
        }

        public override List<IGraphGeometryNode> getGeometryChildrenOf(string parentGeomUID)
        {
            if (_internalNodes != null && parentGeomUID != null)
            {
                if (!_internalNodes.Contains(parentGeomUID)) { return null; }

                return _internalNodes[parentGeomUID]?.GetNextChildGeometry(true);
            }

            return base.getGeometryChildrenOf(parentGeomUID);
        }

        public void saveInternalNodes(ICAD3DProject proj, SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (_internalNodes == null)
            {
                // The marker tells the reader that no tree was saved.
                shObject.Write(_nullString);
                return;
            }

            shObject.Write(_internalNodesString);

            ExternalSplitNodeLight.toSerialObject(proj, _internalNodes, shObject, shDoc);
        }

        public void loadInternalNodes(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc, string leanExternalSplitterNodeUID, Dictionary<string, string> lightNodeUIDToParentSplitterUID)
        {
            // Must read the same marker that saveInternalNodes wrote, at the same position.
            string next_string = shObject.ReadString();

            if (next_string == _nullString)
            {
                _internalNodes = null;
                return;
            }

            // A fresh map bound to this graph replaces any earlier tree.
            _internalNodes = new IDNodeLightMap(GeomGraph);

            ExternalSplitNodeLight.fromSerialObject(_internalNodes, shObject, shDoc, leanExternalSplitterNodeUID, lightNodeUIDToParentSplitterUID);
        }

        public void connectInternalNodesToParentSplittersAfterReading(Dictionary<string, string> lightNodeUIDToParentSplitterUID)
        {
            if (_internalNodes != null)
            {
                foreach (ExternalSplitNodeLight light_node in _internalNodes)
                {
                    // Light nodes missing from the map stay unconnected; a null parent uid
                    // connects the node to null.
                    if (lightNodeUIDToParentSplitterUID.TryGetValue(light_node.UID, out string pn_uid))
                    {
                        GeometryNode parent_node = null;
                        if (pn_uid != null)
                        {
                            parent_node = (GeometryNode)GeomGraph.getNodeFromID(pn_uid);
                        }

                        light_node.connectToParentSplitterAfterReading(parent_node);
                    }
                }
            }
        }
    }
}
