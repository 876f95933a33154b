/*
 * Reads RS3 project nodes from a serial hierarchical document: region-of-interest and
 * contour-plane nodes from the current node object, and mesh geometry and mesh operation nodes
 * from a separate mesh stream. The node objects are built inside delegates passed to the
 * long-action handler's ExecOnGUI, while the reads around them run on the calling thread. Mesh
 * loading first collects each node, with its parent and child UIDs, into the shared
 * nodes_mightNotContainYourNode and meshParentsChildren collections. LoadMeshParentsChildren then
 * turns those UIDs into links, adds the nodes to the geometry graph and raises MeshNodesLoaded.
 * The stream overload keeps the graph dormant while it reads.
 */
using Alphaleonis.Win32.Filesystem;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Security.Cryptography;

namespace RS3
{
    public partial class RS3NodeReader : NodeReader
    {
        //backward compatibility

        /// <summary>
        /// Loads a special node that defines a region of interest for per-stage stress analysis.
        /// </summary>
        /// <param name="parents">UIDs of the node's parents.</param>
        /// <param name="children">UIDs of the node's children.</param>
        /// <returns>Newly created node.</returns>
        private CAD3DNode LoadRegionOfInterestNode(out List<string> parents, out List<string> children)
        {
            // Reads the fields shared by all geometry nodes first. The region-of-interest fields
            // that follow must be read in exactly this order, since each Read call advances the
            // same current node object.
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity,
                out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected,
                out SubEntityList subEntList);

            // Three grid spacing integers, X then Y then Z, which are passed unchanged to
            // SetParameters below.
            int GridSpacingX = _shCurrentNodeObject.ReadInt32();
            int GridSpacingY = _shCurrentNodeObject.ReadInt32();
            int GridSpacingZ = _shCurrentNodeObject.ReadInt32();
            SerialHierarchicalObjectElement paramsETree = _shCurrentNodeObject.ReadObjectElement();
            PrimitiveBoxParameters param = null;
            // A missing element, or one whose label is the NULL_ sentinel string, leaves param
            // null, so the node is built without box parameters.
            if (paramsETree != null && paramsETree.Label != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                param = new PrimitiveBoxParameters();
                param.fromSerialObject(paramsETree, _shDoc);
            }

            SerialHierarchicalObjectElement fieldPointsETree = _shCurrentNodeObject.ReadObjectElement();
            List<Point3D> fieldPoints = null;
            // Same sentinel rule as above: fieldPoints stays null unless a real element was
            // written, and SetFieldPoints then receives null.
            if (fieldPointsETree != null && fieldPointsETree.Label != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                fieldPoints = new List<Point3D>();
                fieldPoints.fromSerialObject(fieldPointsETree, _shDoc);
            }

            RegionOfInterestNode n = null;
            // The node is constructed and configured inside the delegate handed to ExecOnGUI. n is
            // declared outside the delegate so the reads after it can set more state on the node.
            project.LongActionHandler.ExecOnGUI(new Action(delegate
            {
                n = new RegionOfInterestNode(UID, Name, origEntity, cleanEntity,
                    cad_project.GeomGraph as RS3ModelGraph, true,
                    RS3ModelGraph.REGION_OF_INTEREST_ROLE, param);

                n.SetParameters(GridSpacingX, GridSpacingY, GridSpacingZ, false);

                n.SetFieldPoints(fieldPoints, false);
                CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);

                n.Role = Role;

                // Each pair holds a stage key and a property key. Pairs whose stage is not in
                // stages are skipped. A property key equal to the sentinel applies null to that
                // stage; any other key is looked up in propertyData.
                foreach (var ap in appliedProperties)
                {
                    if (stages.Contains(ap.Item1))
                        n.ApplyProperty(stages[ap.Item1], ap.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[ap.Item2]);
                }

                n.IsSelected = isSelected;

            }));

            // This boolean and the transformations element come after the node data in the stream,
            // so they are read last and assigned to the node that was already built.
            bool refineAroundStressGrid = _shCurrentNodeObject.ReadBoolean();
            n.RefineAroundStressGrid = refineAroundStressGrid;
            
            SerialHierarchicalObjectElement transformationsETree = _shCurrentNodeObject.ReadObjectElement();
            if (transformationsETree != null)
            {
                // The count comes from the transformations element, while each 4x4 matrix is read
                // through _shDoc. For example, a count of 2 gives a list of capacity 2 holding two
                // Transformation objects. If the element is absent, Transformations is left as the
                // constructor set it.
                int nTransformations = transformationsETree.ReadInt32();

                n.Transformations = new List<Transformation>(nTransformations);
                for (int i = 0; i < nTransformations; i++)
                {
                    double[,] matrix = _shDoc.fourByFourMatrixFromBinary();

                    n.Transformations.Add(new Transformation(matrix));
                }
            }
            return n;
        }

        ///<summary>
        /// Loads a Contour Plane node.
        /// </summary>
        /// <param name="parents">UIDs of the node's parents.</param>
        /// <param name="children">UIDs of the node's children.</param>
        /// <returns>Newly created node.</returns>
        private new CAD3DNode LoadContourPlaneNode(out List<string> parents, out List<string> children)
        {
            // Same common-data read as for region-of-interest nodes; only the trailing contour
            // plane element differs.
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children, 
                out Entity origEntity, out Entity cleanEntity,
                out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected,
                out SubEntityList subEntList);

            ContourPlaneNodeData data = null;
            SerialHierarchicalObjectElement gpEntityTree = _shCurrentNodeObject.ReadObjectElement();
            // Without this element, data stays null and the ContourPlaneNode is constructed with
            // null data.
            if (gpEntityTree != null)
            {
                data = new ContourPlaneNodeData(gpEntityTree, _shDoc);
            }
            ContourPlaneNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate
            {
                newNode = new ContourPlaneNode(Name, cad_project.GeomGraph, data);                

                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);

                newNode.Role = Role;

                // Stage and property pairs follow the same rules as in LoadRegionOfInterestNode:
                // unknown stages are skipped, and the sentinel key applies null.
                foreach (var ap in appliedProperties)
                {
                    if (stages.Contains(ap.Item1))
                        newNode.ApplyProperty(stages[ap.Item1], ap.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[ap.Item2]);
                }
                
                newNode.IsSelected = isSelected;
            }));

            return newNode;
        }
        #region mesh stuff

        /// <summary>
        /// Raised at the end of LoadMeshParentsChildren, after which all handlers are removed, so a
        /// subscriber must register again before each load.
        /// </summary>
        protected event EventHandler MeshNodesLoaded;
        /// <summary>
        /// Turns the UID lists stored in meshParentsChildren into real links. A UID is linked only
        /// when nodes_mightNotContainYourNode holds a node with that UID and no link with the same
        /// UID is already present. Unknown UIDs are therefore dropped, and repeats add nothing.
        /// Every entry collected so far is processed on each call.
        /// </summary>
        protected void LoadMeshParentsChildren()
        {
            foreach (var par_ch_pair in meshParentsChildren)
            {
                foreach (var pName in par_ch_pair.Item2)
                {
                    if (nodes_mightNotContainYourNode.Contains(pName))
                    {
                        if (!par_ch_pair.Item1.Parents.Any(p => p != null && p.UID == pName))
                        {
                            par_ch_pair.Item1.addParent(
                                nodes_mightNotContainYourNode[pName]);
                        }

                        // Keeps the long action alive while links are being resolved.
                        project.LongActionHandler.KeepAlive(1000);
                    }
                }

                foreach (var cName in par_ch_pair.Item3)
                {
                    if (nodes_mightNotContainYourNode.Contains(cName))
                    {
                        if (!par_ch_pair.Item1.Children.Any(c => c != null && c.UID == cName))
                        {
                            par_ch_pair.Item1.addChild(nodes_mightNotContainYourNode[cName]);

                            project.LongActionHandler.KeepAlive(1000);
                        }
                    }
                }

                // Operation nodes also need the reverse link: each GeometryNode parent gets the
                // operation node as a child, unless a child with the same UID is already listed.
                if (par_ch_pair.Item1 is MeshOperationNode)
                {
                    //make sure the parent geometry node also has the op node listed as its child
                    foreach (var pName in par_ch_pair.Item2)
                    {
                        if (nodes_mightNotContainYourNode.Contains(pName) && nodes_mightNotContainYourNode[pName] is GeometryNode)
                        {
                            if (!nodes_mightNotContainYourNode[pName].Children.Any(
                                    p => p != null && p.UID == par_ch_pair.Item1.UID))
                            {
                                nodes_mightNotContainYourNode[pName].addChild(par_ch_pair.Item1);

                                project.LongActionHandler.KeepAlive(1000);
                            }
                        }
                    }
                }

                //after resolving parents and children, make sure the node is in the graph,
                //don't rely on read order
                if (!cad_project.GeomGraph.Nodes.Contains(par_ch_pair.Item1))
                {
                    cad_project.GeomGraph.addExistingConnectedNode(par_ch_pair.Item1);

                    project.LongActionHandler.KeepAlive(1000);
                }
            }

            // Handlers see the fully linked graph. Clearing the event afterwards means a later
            // call does not notify the same handlers again.
            MeshNodesLoaded?.Invoke(this, new EventArgs());
            this.MeshNodesLoaded = null;
        }

        public void ReadMeshNodes(string path, out string log)
        {
            // A missing file returns at once with an empty log and leaves the graph untouched.
            log = "";

            if (!Alphaleonis.Win32.Filesystem.File.Exists(path))
                return;

            // The using block disposes the file stream once the stream overload returns.
            using (FileStream fs = Alphaleonis.Win32.Filesystem.File.Open(path, FileMode.Open, FileAccess.Read))
            {
                ReadMeshNodes(fs, out log);
            }
        }

        /// <summary>
        /// Registers already built nodes, with their parent and child UIDs, in the same collections
        /// the mesh reader fills, then resolves links for everything collected. An empty sequence
        /// returns before LoadMeshParentsChildren is called, so MeshNodesLoaded is not raised.
        /// </summary>
        public void link_mesh_related_nodes_with_offspring_and_ancestors(IEnumerable<(CAD3DNode, string[] parents, string[] children)>
            nodes_to_link)
        {
            if (!nodes_to_link.Any())
                return;

            foreach (var t in nodes_to_link)
            {
                var n = t.Item1;
                var parents = t.Item2;
                var children = t.Item3;

                nodes_mightNotContainYourNode.Add(n);

                meshParentsChildren.Add(new Tuple<CAD3DNode, List<string>, List<string>>(n,
                    parents.ToList(), children.ToList()));
            }

            LoadMeshParentsChildren();
        }
        public void ReadMeshNodes(Stream stream, out string log, bool leave_open = false)
        {
            log = "";

            if (stream == null)
                return;

            // The graph stays dormant for the whole read and FEMeshNode is cleared; both are set
            // again only at the end. A null stream returns before either is touched.
            rs3_project.GeomGraph.IsDormant = true;

            MeshGeometryNode fem = null;
            rs3_project.RS3ModelGraph.FEMeshNode = null;

            bool beginLoadSucceeded = false;
            try
            {
                _shDoc = new SerialHierarchicalDocumentWithMetadata();
                // If beginLoad throws an I/O or access exception, beginLoadSucceeded stays false
                // and no linking runs. A caught failure after this point still links whatever
                // nodes were read before it.
                _shRootObject = _shDoc.beginLoad(stream, "RFC_TET_MESH", out log);

                beginLoadSucceeded = true;

                // The node count is followed by one object element per node, each identified by
                // its label.
                int nGeomsAndOps = _shRootObject.ReadInt32();
                for (int i = 0; i < nGeomsAndOps; i++)
                {
                    SerialHierarchicalObjectElement nodesTreeElement = _shRootObject.ReadObjectElement();

                    string label = nodesTreeElement.Label;

                    CAD3DNode n = null;
                    List<string> parents = null;
                    List<string> children = null;
                    // Each node type accepts three label spellings. A label that matches no case
                    // leaves n null, so that element is skipped and the loop moves on to the next.
                    switch (label)
                    {
                        case "<MeshGeometryNode>":
                        case "MeshGeometryNode":
                        case "<RS3.MeshGeometryNode>":
                            n = LoadMeshGeometryNode(_shDoc, nodesTreeElement, out parents, out children, out log);
                            // If several mesh geometry nodes are present, fem ends up as the last
                            // one read, and that is the node FEMeshNode receives.
                            fem = n as MeshGeometryNode;
                            break;
                        case "<MeshOperationNode>":
                        case "MeshOperationNode":
                        case "<RS3.MeshOperationNode>":
                            n = LoadMeshOperationNode(_shDoc, nodesTreeElement, out parents, out children);
                            break;
                        case "MeshOperationNode2017":
                            n = LoadMeshOperationNode2017(_shDoc, nodesTreeElement, out parents, out children);
                            break;
                    }

                    if (n != null)
                    {
                        // Nodes are only collected here. Links are made in LoadMeshParentsChildren
                        // after the whole document is read, so a parent listed later in the stream
                        // can still be found.
                        nodes_mightNotContainYourNode.Add(n);

                        meshParentsChildren.Add(new Tuple<CAD3DNode, List<string>, List<string>>(n, parents,
                            children));
                    }
                }

                _shDoc.endLoad(leave_open);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }

            if (beginLoadSucceeded)
            {
                LoadMeshParentsChildren();
            }

            // Runs after both success and a caught failure. On an early failure fem is null, so
            // FEMeshNode stays cleared.
            rs3_project.RS3ModelGraph.FEMeshNode = fem;
            rs3_project.GeomGraph.IsDormant = false;
        }

        #endregion
    }
}
