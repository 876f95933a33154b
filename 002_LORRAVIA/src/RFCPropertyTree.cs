using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    //Node object to simply group parameters together when there is no backing object or when the backing object should be ignored
    public abstract class RFCTreeNode
    {
        //how to search for and iterate through nodes in a structural way, useful for building styles
        public int nodeID { get; set; }
        /// <summary>
        /// childID is the node's index in its parent's children list; sibling traversal depends on
        /// it matching that index.
        /// </summary>
        public int childID { get; set; }
        /// <summary>
        /// A parentID of -1 marks the root.
        /// </summary>
        public int parentID { get; set; }
        public List<RFCTreeNode> children { get; set; }
        //Filter, used when building trees by including filtering options, if matched proper flag then we skip counting it
        public byte filter { get; set; }

        //Forcibly put a null in this spot
        public bool forceNull { get; set; }
        /// <summary>
        /// Child position, own ID and parent ID must agree with where the node is placed, as
        /// traversal trusts them.
        /// </summary>
        public RFCTreeNode(int nodeChild, int thisNodeID, int parentNodeID, byte nodeFilter)
        {
            childID = nodeChild;
            nodeID = thisNodeID;
            parentID = parentNodeID;
            children = new List<RFCTreeNode>();
            filter = nodeFilter;
        }
    }

    //Node object that holds a string, no backing object
    public class RFCIDNode : RFCTreeNode
    {
        //Generic name or grouping variable
        public string nodeValue { get; set; }
        public RFCIDNode(string newNodeValue, int nodeChild, int thisNodeID, int parentNodeID, byte nodeFilter) : base(nodeChild, thisNodeID, parentNodeID, nodeFilter)
        {
            nodeValue = newNodeValue;
        }
    }

    //Node object that holds an RFCProperty object interface as its backing class/grouping variable
    public class RFCPropertyNode : RFCTreeNode
    {
        //The RFC Property that manages this section of the GUI
        public IRFCProperty nodeValue { get; set; }
        //The string name of the variable that holds the backing structure (useful for fast traversal)
        public string thisVariableName { get; set; }


        public RFCPropertyNode(IRFCProperty newNodeValue, int nodeChild, int thisNodeID, int parentNodeID, byte nodeFilter) : base(nodeChild, thisNodeID, parentNodeID, nodeFilter)
        {
            nodeValue = newNodeValue;
        }
        public RFCPropertyNode(IRFCProperty newNodeValue, string variableName, int nodeChild, int thisNodeID, int parentNodeID, byte nodeFilter) : base(nodeChild, thisNodeID, parentNodeID, nodeFilter)
        {
            nodeValue = newNodeValue;
            thisVariableName = variableName;
        }
    }

    //The actual tree object, handles recursive methods such as adding sub-trees
    //Also provides methods to iterate through the tree, which may be useful for building a GUI
    public class RFCPropertyTree
    {
        /// <summary>
        /// Starts at 0, so the root built here takes ID 0 and later nodes count upward.
        /// </summary>
        private int nextNodeID;
        private RFCTreeNode rootNode;
        private RFCTreeNode currentNode;
        /// <summary>
        /// nodeFinder is rebuilt from the tree whenever this is false; any addition clears it.
        /// </summary>
        private bool isTreeFinalized;
        private byte treeFilter;

        private Dictionary<int, RFCTreeNode> nodeFinder = new Dictionary<int, RFCTreeNode>();

        public RFCPropertyTree(string rootNodeValue)
        {
            rootNode = new RFCIDNode(rootNodeValue, 0, nextNodeID++, -1, 0);
            currentNode = rootNode;
            treeFilter = 0;
        }
        public RFCPropertyTree(IRFCProperty rootNodeValue)
        {
            rootNode = new RFCPropertyNode(rootNodeValue, 0, nextNodeID++, -1, 0);
            currentNode = rootNode;
            treeFilter = 0;
        }
        public RFCPropertyTree(IRFCProperty rootNodeValue, string variableName)
        {
            rootNode = new RFCPropertyNode(rootNodeValue, variableName, 0, nextNodeID++, -1, 0);
            currentNode = rootNode;
            treeFilter = 0;
        }
        //uses an existing node as the root of the tree
        public RFCPropertyTree(RFCTreeNode newRootNode)
        {
            // nextNodeID starts past the highest ID already in the given node tree.
            nextNodeID = newRootNode == null ? 0 : GetMaxNodeID(newRootNode) + 1;
            rootNode = newRootNode;
            currentNode = rootNode;
            treeFilter = 0;
        }

        private static int GetMaxNodeID(RFCTreeNode node)
        {
            int maxID = node.nodeID;
            foreach (RFCTreeNode child in node.children)
            {
                maxID = Math.Max(maxID, GetMaxNodeID(child));
            }
            return maxID;
        }

        //internal use only
        private int AddNodeToRoot(RFCTreeNode newNode)
        {
            isTreeFinalized = false;
            rootNode.children.Add(newNode);
            // Returns the ID the new node was built with, then advances the counter.
            return nextNodeID++;
        }

        //internal use only
        protected int AddNodeToRoot(string newNodeValue, byte filter)
        {
            // The root's current child count becomes the new child's index, keeping childID equal
            // to its list position.
            var node = new RFCIDNode(newNodeValue, rootNode.children.Count, nextNodeID, rootNode.nodeID, filter);
            return AddNodeToRoot(node);
        }

        //internal use only
        protected int AddNodeToRoot(IRFCProperty newNodeValue, byte filter)
        {
            var node = new RFCPropertyNode(newNodeValue, rootNode.children.Count, nextNodeID, rootNode.nodeID, filter);
            return AddNodeToRoot(node);
        }

        //Adds a node with the given information as a child of the root node of this tree
        public int AddNodeToRoot(string newNodeValue, eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.NONE)
        {
            return AddNodeToRoot(newNodeValue, (byte)filter);
        }

        //Adds a node with the given information as a child of the root node of this tree
        public int AddNodeToRoot(IRFCProperty newNodeValue, eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.NONE)
        {
            return AddNodeToRoot(newNodeValue, (byte)filter);
        }

        //Adds a node with the given information as a child of the root node of this tree
        public int AddNodeToRoot(string newNodeValue, RFCFilter filter)
        {
            return AddNodeToRoot(newNodeValue, filter.filter);
        }

        //Adds a node with the given information as a child of the root node of this tree
        public int AddNodeToRoot(IRFCProperty newNodeValue, RFCFilter filter)
        {
            return AddNodeToRoot(newNodeValue, filter.filter);
        }

        //Adds a tree with the given information as a child of the root node of this tree
        public void AddSubTreeToRoot(RFCPropertyTree subTree)
        {
            AddSubTreeAsChild(rootNode.nodeID, subTree);
        }

        //internal use only
        protected int AddNodeAsChild(int parentID, string newNodeValue, byte filter)
        {
            // The map must be current before the parent ID is looked up.
            EnsureTreeFinalized();
            if (nodeFinder.ContainsKey(parentID))
            {
                RFCTreeNode parentNode = nodeFinder[parentID];
                isTreeFinalized = false;
                RFCIDNode newNode = new RFCIDNode(newNodeValue, parentNode.children.Count, nextNodeID, parentNode.nodeID, filter);
                parentNode.children.Add(newNode);
                return nextNodeID++;
            }
            else
            {
                // An unknown parent adds nothing and returns -1.
                return -1;
            }
        }

        //internal use only
        protected int AddNodeAsChild(int parentID, IRFCProperty newNodeValue, string variableName, byte filter)
        {
            EnsureTreeFinalized();
            if (nodeFinder.ContainsKey(parentID))
            {
                RFCTreeNode parentNode = nodeFinder[parentID];
                isTreeFinalized = false;
                RFCPropertyNode newNode = new RFCPropertyNode(newNodeValue, variableName, parentNode.children.Count, nextNodeID, parentNode.nodeID, filter);
                parentNode.children.Add(newNode);
                return nextNodeID++;
            }
            else
            {
                return -1;
            }
        }

        //Adds a node with the given information as a child of the node with the given nodeID
        public int AddNodeAsChild(int parentID, string newNodeValue, eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.NONE)
        {
            return AddNodeAsChild(parentID, newNodeValue, (byte)filter);
        }

        //Adds a node with the given information as a child of the node with the given nodeID
        public int AddNodeAsChild(int parentID, IRFCProperty newNodeValue, string variableName, eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.NONE)
        {
            return AddNodeAsChild(parentID, newNodeValue, variableName, (byte)filter);
        }

        //Adds a node with the given information as a child of the node with the given nodeID
        public int AddNodeAsChild(int parentID, string newNodeValue, RFCFilter filter)
        {
            return AddNodeAsChild(parentID, newNodeValue, filter.filter);
        }

        //Adds a node with the given information as a child of the node with the given nodeID
        public int AddNodeAsChild(int parentID, IRFCProperty newNodeValue, string variableName, RFCFilter filter)
        {
            return AddNodeAsChild(parentID, newNodeValue, variableName, filter.filter);
        }

        //Adds a tree with the given information as a child of the node with the given nodeID
        public void AddSubTreeAsChild(int parentID, RFCPropertyTree subTree)
        {
            // Also resets the subtree's current node to its root.
            var newNode = subTree.SetRootNodeAsCurrent();
            // Copies the nodes with fresh IDs in this tree rather than sharing them.
            AddNodeAsChild(parentID, newNode);
        }

        //Recursively adds a node tree to the parent tree
        public void AddNodeAsChild(int parentID, RFCTreeNode node)
        {
            // Stays -1 for an unknown parent, so children then also fail to attach.
            int next_id = -1;
            if (node is RFCIDNode)
            {
                var idnode = node as RFCIDNode;
                next_id = this.AddNodeAsChild(parentID, idnode.nodeValue, idnode.filter);
            }
            else if (node is RFCPropertyNode)
            {
                var pnode = node as RFCPropertyNode;
                next_id = this.AddNodeAsChild(parentID, pnode.nodeValue, pnode.thisVariableName, pnode.filter);
            }
            else
                return;

            foreach (var child in node.children)
            {
                // Children are re-added under the copy's new ID, keeping their order.
                this.AddNodeAsChild(next_id, child);
            }
        }

        public void SetFilter(eRFCPropertyTreeFilters newFilter)
        {
            treeFilter = (byte)newFilter;
        }

        protected bool CheckFilter(byte nodeFilter)
        {
            // A node is hidden when it shares any bit with the tree filter; NONE hides nothing
            // only if its value has no bits set.
            return (nodeFilter & treeFilter) != 0;
        }

        private void EnsureTreeFinalized()
        {
            if (!isTreeFinalized)
            {
                nodeFinder.Clear();
                AddNodeToMap(rootNode);
                isTreeFinalized = true;
            }
        }

        private void AddNodeToMap(RFCTreeNode node)
        {
            // Indexer assignment, so a repeated ID replaces the earlier node instead of throwing.
            nodeFinder[node.nodeID] = node;
            foreach (RFCTreeNode child in node.children)
            {
                AddNodeToMap(child);
            }
        }

        //Move up to the parent node, current always starts at root
        public bool MoveCurrentToParent()
        {
            EnsureTreeFinalized();
            if (currentNode.parentID != -1)
            {
                currentNode = nodeFinder[currentNode.parentID];
                return true;
            }
            else
            {
                return false;
            }
        }

        //Determines if the current node is a leaf of the tree
        public bool IsCurrentNodeLeaf()
        {
            return !IsCurrentNodeRoot() && currentNode.children.Any() == false;
        }

        //Determines if the current node is a branch of the tree
        public bool IsCurrentNodeBranch()
        {
            return !IsCurrentNodeRoot() && currentNode.children.Any() == true;
        }

        //Determines if the current node is the root of the tree
        public bool IsCurrentNodeRoot()
        {
            EnsureTreeFinalized();
            return currentNode.parentID == -1;
        }

        //Determines if the current node's parent is the root of the tree
        public bool IsParentNodeRoot()
        {
            EnsureTreeFinalized();
            return currentNode.parentID < 0 ? false : nodeFinder[currentNode.parentID].parentID == -1;
        }

        //Core method of traversal, used for iterating throu the tree pseudo-recursively and allows
        // iteratively building the property tree
        public RFCTreeNode GetNextContentNode(bool fromChild = false)
        {
            EnsureTreeFinalized();
            // fromChild is true when returning from a finished subtree, so its children are not
            // entered again.
            if (currentNode.children.Any() && !fromChild)
            {
                currentNode = currentNode.children[0];
            }
            else if (currentNode.parentID != -1)
            {
                if (nodeFinder[currentNode.parentID].children.Count > currentNode.childID + 1)
                {
                    currentNode = nodeFinder[currentNode.parentID].children[currentNode.childID + 1];
                }
                else
                {
                    currentNode = nodeFinder[currentNode.parentID];
                    // Reaching the root ends the walk with null and leaves current at the root.
                    return currentNode.parentID == -1 ? null : GetNextContentNode(true);
                }
            }
            // A filtered node is skipped, but its children are still visited since the next call
            // descends into them.
            return CheckFilter(currentNode.filter) ? GetNextContentNode() : currentNode;
        }

        //Utility function to return the current node
        public RFCTreeNode GetCurrentNode()
        {
            return currentNode;
        }

        //Utility function to return the root node of the tree
        public RFCTreeNode GetRootNode()
        {
            return rootNode;
        }

        //Convenience method to speed up the process of determining the total number of nodes in the tree
        public int GetContentNodeCount()
        {
            // Starts at 1 so the root counts.
            int contentCounter = 1;
            var oldNode = currentNode;
            // SetRootNodeAsCurrent returns null only when the root is null.
            if (SetRootNodeAsCurrent() == null)
                return 0;
            GetNextContentNode();
            // The walk ends back at the root, so the loop counts each visible node once; hidden
            // nodes are not counted.
            while (!IsCurrentNodeRoot())
            {
                contentCounter++;
                GetNextContentNode();
            }
            // Restores the caller's position after the count.
            currentNode = oldNode;
            return contentCounter;
        }

        //Sets the current node to the root of the tree
        public RFCTreeNode SetRootNodeAsCurrent()
        {
            currentNode = rootNode;
            return rootNode;
        }

        //Utility function to set the parent node as the current one
        public RFCTreeNode SetParentAsCurrent()
        {
            EnsureTreeFinalized();
            if (!IsCurrentNodeRoot())
            {
                currentNode = nodeFinder[currentNode.parentID];
            }
            return currentNode;
        }

        //Recursively get the next node down in the tree
        //Works like a stack, once the lower portion is exhausted, returns null and goes back up the stack, essentially performing stack semantics on the tree structure
        public RFCTreeNode GetNextNodeInSubTree()
        {
            EnsureTreeFinalized();
            if (currentNode.children.Any())
            {
                currentNode = currentNode.children[0];
            }
            else
            {
                // At the root with no children there is nothing below.
                if (currentNode.parentID == -1)
                {
                    return null;
                }
                if (nodeFinder[currentNode.parentID].children.Count > currentNode.childID + 1)
                {
                    currentNode = nodeFinder[currentNode.parentID].children[currentNode.childID + 1];
                }
                else
                {
                    // Stops at the end of the sibling list without climbing, leaving the parent
                    // level to the caller.
                    return null;
                }
            }
            // A filtered node's children are still searched.
            return CheckFilter(currentNode.filter) ? GetNextNodeInSubTree() : currentNode;
        }
        //Move to the next sibling of the current node, passing up through filtered parents
        //Once the siblings are exhausted, moves to the parent and returns null
        public RFCTreeNode GetNextSiblingNode()
        {
            EnsureTreeFinalized();
            if (IsCurrentNodeRoot())
                return null;
            if (nodeFinder[currentNode.parentID].children.Count > currentNode.childID + 1)
            {
                currentNode = nodeFinder[currentNode.parentID].children[currentNode.childID + 1];
            }
            else
            {
                // A filtered parent is invisible, so its next sibling stands in for the next
                // sibling here.
                if (CheckFilter(nodeFinder[currentNode.parentID].filter))
                {
                    currentNode = nodeFinder[currentNode.parentID];
                    return GetNextSiblingNode();
                }
                else
                {
                    currentNode = nodeFinder[currentNode.parentID];
                    // Current is now the parent, so the caller's next sibling call continues at
                    // that level.
                    return null;
                }
            }
            return CheckFilter(currentNode.filter) ? GetNextSiblingNode() : currentNode;
        }
    }
}
