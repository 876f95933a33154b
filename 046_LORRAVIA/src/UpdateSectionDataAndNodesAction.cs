/*
 * Replaces a project's section data library with a new list as one undoable step and keeps the
 * section nodes of the geometry graph in line with it. The constructor does all the analysis up
 * front. It snapshots the library, gathers the section-role nodes and the data they use, and
 * splits the new list by ID into added, removed and modified entries. It also builds the new
 * SectionNodes once. Do and Undo replay those lists in opposite directions: swap the whole
 * property set, remove one group of nodes, add the other, and repoint modified nodes. Because the
 * same node objects are reused, Undo followed by Do puts back the very nodes that were taken out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA
{
    public class UpdateSectionDataAndNodesAction : UndoableAction
    {
        protected ICAD3DProject _project;
        private IList<SectionData> _lstNewSectionData;
        /// <summary>
        /// The whole library as it was when the action was built; Do removes it and Undo adds it
        /// back.
        /// </summary>
        private IList<SectionData> _lstOldSectionData;

        /// <summary>
        /// Parallel lists: entry i of the old list is the data that entry i of the new list
        /// replaces, so both must keep the same order.
        /// </summary>
        private IList<SectionData> _lstModifiedSectionDataOld;
        private IList<SectionData> _lstModifiedSectionDataNew;

        /// <summary>
        /// SectionNodes whose data ID is both in use and in the new list; they stay in the graph
        /// and only have their data swapped.
        /// </summary>
        private IList<CAD3DNode> _modifingSectionNodes;
        private IList<CAD3DNode> _removingSectionNodes;

        /// <summary>
        /// Nodes built in the constructor for added data; Do inserts them and Undo removes them.
        /// </summary>
        private IList<CAD3DNode> _addingSectionNodes;

        public UpdateSectionDataAndNodesAction(ICAD3DProject project, ICollectionView sectionDataLibrary, IList<SectionData> newSectionData) : base("Update Section Data")
        {
            _project = project;
            _lstOldSectionData = GetOldSectionDataLst(sectionDataLibrary);
            _lstNewSectionData = newSectionData;

            // collecting aditional data
            var sectionNodes = CollectSectionNodes(project);
            // Used data comes from the nodes, not from the library, so the diff below compares the
            // new list against what the graph actually references.
            var usedSectionData = CollectUsedSectionData(sectionNodes);

            // preprocess
            var lstAddedSlices = GetLstAddedSectionData(usedSectionData, _lstNewSectionData);
            var lstRemovedSlices = GetLstRemovedSectionData(usedSectionData, _lstNewSectionData);
            GetModifiedSectionData(usedSectionData, _lstNewSectionData, out _lstModifiedSectionDataOld, out _lstModifiedSectionDataNew);

            _addingSectionNodes = CreateSectionNodes(lstAddedSlices);

            _removingSectionNodes = CollectSectionNodesUsingData(sectionNodes, lstRemovedSlices);
            // Matching uses the old data's IDs, which equal the new ones by construction, against
            // the data the nodes hold now.
            _modifingSectionNodes = CollectSectionNodesUsingData(sectionNodes, _lstModifiedSectionDataOld);

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            bool ret = true;
            // Uses & instead of && so every step still runs after an earlier one reports false;
            // the result is false if any property or removal call failed.
            ret = ret & RemoveProperties(_lstOldSectionData);
            ret = ret & AddProperties(_lstNewSectionData);

            ret = ret & RemoveNodes(_removingSectionNodes);
            // AddNodes and UpdateNodesWithNewData return nothing, so they do not affect the
            // result.
            AddNodes(_addingSectionNodes);
            UpdateNodesWithNewData(_modifingSectionNodes, _lstModifiedSectionDataNew);

            return ret;
        }

        public override bool Undo()
        {
            bool ret = true;
            ret = ret & RemoveProperties(_lstNewSectionData);
            ret = ret & AddProperties(_lstOldSectionData);

            ret = ret & RemoveNodes(_addingSectionNodes);
            AddNodes(_removingSectionNodes);
            // Modified nodes are pointed back at the data objects they held before Do.
            UpdateNodesWithNewData(_modifingSectionNodes, _lstModifiedSectionDataOld);

            return ret;
        }

        /// <summary>
        /// Overridable factory. Each node gets a new GUID, takes its name from the data and is
        /// given SECTION_ROLE, so CollectSectionNodes will find it in a later action.
        /// </summary>
        protected virtual SectionNode InstantiateSectionNode(SingleSectionData singleSection)
        {
            return new SectionNode(Guid.NewGuid().ToString(), singleSection.Name, singleSection, _project.GeomGraph) { Role = CAD3DGraph.SECTION_ROLE };
        }

        /// <summary>
        /// Overridable factory for a multi-section operation node with a new GUID and the fixed
        /// name "&lt;multi-section&gt;".
        /// </summary>
        protected virtual MultiSectionOperationNode InstantiateOperationNode(GeometryNode parent, IList<SingleSectionData> children)
        {
            return new MultiSectionOperationNode(Guid.NewGuid().ToString(), "<multi-section>", parent, children, _project.GeomGraph);
        }

        /// <summary>
        /// Returns the SectionNodes whose single-section data ID is in lstSectionData;
        /// MultiSectionNodes never match, and a null argument gives an empty list. The ID set
        /// collapses repeats, so each node is selected at most once.
        /// </summary>
        private IList<CAD3DNode> CollectSectionNodesUsingData(IList<CAD3DNode> existedSectionNodes, IList<SectionData> lstSectionData)
        {
            IList<CAD3DNode> ret = new List<CAD3DNode>();
            if(existedSectionNodes != null && lstSectionData != null)
            {
                var idset = new HashSet<string>();
                foreach (var sectiondata in lstSectionData)
                {
                    idset.Add(sectiondata.ID);
                }

                foreach (var node in existedSectionNodes)
                {
                    if(node is SectionNode)
                    {
                        SectionNode sectionNode = node as SectionNode;
                        string sectionDataId = sectionNode.SingleSectionData.ID;
                        if(idset.Contains(sectionDataId))
                        {
                            ret.Add(sectionNode);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Every SectionNode that shares one data entry adds that entry again, so the old list may
        /// repeat an ID; a repeated ID maps to a single entry.
        /// </summary>
        private void GetModifiedSectionData(IList<SectionData> oldSectionDataLst, IList<SectionData> newSectionDataLst, out IList<SectionData> lstModifiedSectionDataOld, out IList<SectionData> lstModifiedSectionDataNew)
        {
            lstModifiedSectionDataNew = new List<SectionData>();
            lstModifiedSectionDataOld = new List<SectionData>();
            if (oldSectionDataLst != null && newSectionDataLst != null)
            {
                IDictionary<string, SectionData> sectionDataMap = new Dictionary<string, SectionData>();
                foreach (var data in oldSectionDataLst)
                {
                    // The last old entry for an ID wins.
                    sectionDataMap[data.ID] = data;
                }

                foreach(var data in newSectionDataLst)
                {
                    // Example: old A, B and new B', C give old list [B] and new list [B'], paired
                    // by index.
                    if(sectionDataMap.ContainsKey(data.ID))
                    {
                        lstModifiedSectionDataOld.Add(sectionDataMap[data.ID]);
                        lstModifiedSectionDataNew.Add(data);
                    }
                }
            }
        }

        /// <summary>
        /// Old entries whose ID is missing from the new list, in old order with repeats kept: two
        /// nodes sharing removed data X give X twice. Null on either side gives an empty list.
        /// </summary>
        private IList<SectionData> GetLstRemovedSectionData(IList<SectionData> oldSectionDataLst, IList<SectionData> newSectionDataLst)
        {
            IList<SectionData> ret = new List<SectionData>();
            if (oldSectionDataLst != null && newSectionDataLst != null)
            {
                var idSet = new HashSet<string>();
                foreach (var data in newSectionDataLst)
                {
                    idSet.Add(data.ID);
                }

                foreach (var data in oldSectionDataLst)
                {
                    if (!idSet.Contains(data.ID))
                    {
                        ret.Add(data);
                    }
                }
            }

            return ret;

        }

        /// <summary>
        /// New entries whose ID no old entry has: with old A, B and new B', C the result is [C].
        /// Null on either side gives an empty list.
        /// </summary>
        private IList<SectionData> GetLstAddedSectionData(IList<SectionData> oldSectionDataLst, IList<SectionData> newSectionDataLst)
        {
            IList<SectionData> ret = new List<SectionData>();
            if (oldSectionDataLst != null && newSectionDataLst != null)
            {
                var idSet = new HashSet<string>();
                foreach (var data in oldSectionDataLst)
                {
                    idSet.Add(data.ID);
                }

                foreach (var data in newSectionDataLst)
                {
                    if (!idSet.Contains(data.ID))
                    {
                        ret.Add(data);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Points each SectionNode at the entry with the same ID, and nodes without a match keep
        /// their data. Filling the map with Add throws ArgumentException if the list repeats an ID.
        /// </summary>
        private void UpdateNodesWithNewData(IList<CAD3DNode> sectionNodes, IList<SectionData> lstModifiedSectionData)
        {
            if(sectionNodes != null && lstModifiedSectionData != null)
            {
                IDictionary<string, SectionData> sectionDataMap = new Dictionary<string, SectionData>();
                foreach (var data in lstModifiedSectionData)
                {
                    sectionDataMap.Add(data.ID, data);
                }

                foreach(var node in sectionNodes)
                {
                    var sectionNode = node as SectionNode;
                    if(sectionNode != null)
                    {
                        SingleSectionData singleSectionData = sectionNode.SingleSectionData;
                        if(sectionDataMap.ContainsKey(singleSectionData.ID))
                        {
                            sectionNode.SingleSectionData = (sectionDataMap[singleSectionData.ID] as SingleSectionData);
                        }
                    }
                }
            }
            
        }
        private void AddNodes(IList<CAD3DNode> nodes)
        {
            // A null or empty list returns early, so the graph is not called with nothing to add.
            if(nodes == null || !nodes.Any())
            {
                return;
            }

            _project.GeomGraph.addNodes(nodes);
        }
        private bool RemoveNodes(IList<CAD3DNode> nodes)
        {
            bool ret = true;
            // The list must not be null. The removals run between beginLongNodeListOperation and
            // endLongNodeListOperation.
            _project.GeomGraph.beginLongNodeListOperation();
            foreach (var node in nodes)
            {
                // Each GeometryNode is removed with its whole subtree; other node types in the
                // list are skipped.
                var geomNode = node as GeometryNode;
                if (geomNode != null)
                {
                    ret = ret & _project.GeomGraph.removeSubTreeFromGraph(geomNode);
                }
            }
            _project.GeomGraph.endLongNodeListOperation();

            return ret;
        }
        private bool AddProperties(IList<SectionData> lstSectionData)
        {
            bool ret = true;
            // Every entry is tried even after a false result, and the combined result is false if
            // any add failed.
            foreach (var sectionData in lstSectionData)
            {
                ret = ret & _project.AddPropertyData(sectionData);
            }

            return ret;
        }
        private bool RemoveProperties(IList<SectionData> lstSectionData)
        {
            bool ret = true;
            foreach (var sectionData in lstSectionData)
            {
                ret = ret & _project.RemovePropertyData(sectionData);
            }

            return ret;
        }
        

        private IList<SectionData> GetOldSectionDataLst(ICollectionView sectionDataLibrary)
        {
            // Returns null when there is no library. Otherwise ToList copies the view's items at
            // this moment, so later changes to the view do not alter what Undo restores. Cast
            // throws InvalidCastException if an item is not SectionData.
            if (sectionDataLibrary != null)
            {
                IList<SectionData> oldSectionDataLst = sectionDataLibrary.Cast<SectionData>().ToList();

                return oldSectionDataLst;
            }

            return null;
        }

        private IList<CAD3DNode> CollectSectionNodes(ICAD3DProject project)
        {
            // Selects by role, not by type; CollectUsedSectionData then tells SectionNode and
            // MultiSectionNode apart.
            return
                 project.GeomGraph.Nodes.Where(gn => { return gn.Role == CAD3DGraph.SECTION_ROLE; }).ToList();


        }

        private IList<CAD3DNode> CreateSectionNodes(IList<SectionData> lstSectionData)
        {
            IList<CAD3DNode> ret = new List<CAD3DNode>();
            IDictionary<string, SectionData> sectionDataMap = new Dictionary<string, SectionData>();
            // Filling this map with Add makes a repeated ID throw ArgumentException before any
            // node is made.
            foreach (var data in lstSectionData)
            {
                sectionDataMap.Add(data.ID, data);
            }

            foreach (var data in lstSectionData)
            {
                // Only single-section entries get a node; any other SectionData type in the list
                // is passed over.
                if(data is SingleSectionData)
                {
                    SectionNode node = InstantiateSectionNode(data as SingleSectionData);

                    ret.Add(node);
                }

            }

            return ret;
        }

        /// <summary>
        /// Adds one entry per SectionNode or MultiSectionNode, so shared data appears as many times
        /// as it is used; other node types are ignored.
        /// </summary>
        private IList<SectionData> CollectUsedSectionData(IList<CAD3DNode> oldSectionNodes)
        {
            // get used section data
            IList<SectionData> usedSectionData = new List<SectionData>();
            foreach (var element in oldSectionNodes)
            {
                if (element is SectionNode)
                {
                    var sectionData = (element as SectionNode).SingleSectionData;
                    usedSectionData.Add(sectionData);
                }
                else if (element is MultiSectionNode)
                {
                    var sectionData = (element as MultiSectionNode).MultiSectionData;
                    usedSectionData.Add(sectionData);
                }
                
            }
            return usedSectionData;
        }
    }
}
