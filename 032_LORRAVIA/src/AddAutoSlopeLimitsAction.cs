/*
 * Adds a batch of automatic search-limit area nodes to the CAD graph as one undoable step. The
 * constructor zips parallel lists into AutoSlopeLimit records. The first Do registers each
 * record's property with the project, asks the graph to build a node, and stores that node in the
 * record. Later Do calls put those same nodes back into the graph instead of building new ones,
 * and Undo removes each stored node's subtree.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// action for adding automatic search limits
    /// </summary>
    public class AddAutoSlopeLimitsAction : UndoableAction
    {
        /// <summary>
        /// One pending limit: its inputs plus NewNode, which stays null until the first Do builds
        /// it and is then reused on every redo.
        /// </summary>
        public class AutoSlopeLimit
        {
            public PropertyData appliedProperty;
            public Entity originalEntity;
            public Entity cleanEntity;
            public string name;
            public SlopeLimitAutoAreaNode NewNode;
        }
        
        private CAD3DGraph _graph;
        private IPropertyProject _project;
        private string _role;

        private List<AutoSlopeLimit> autoSlopeLimits = new List<AutoSlopeLimit>();

        private bool firstTime = true;
        
        /// <summary>
        /// The item count comes from origEntities, and the other three lists are read at the same
        /// index. Each must therefore be at least as long, or the indexer throws; for example, two
        /// entities with one name fails on the second item.
        /// </summary>
        public AddAutoSlopeLimitsAction(IPropertyProject proj, CAD3DGraph graph, List<PropertyData> appliedProperties, 
            List<String> slopeLimitNames, List<Entity> origEntities, List<Entity> cleanEntities, string role) : base("Add auto limits")
        {
            for (int sl = 0; sl < origEntities.Count; ++sl)
            {
                autoSlopeLimits.Add(new AutoSlopeLimit()
                {
                    appliedProperty = appliedProperties[sl], 
                    originalEntity = origEntities[sl],
                    cleanEntity = cleanEntities[sl],
                    name = slopeLimitNames[sl]
                });
            }
            
            _graph = graph;
            _project = proj;
            _role = role;
            
            firstTime = true;
            
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }


        /// <summary>
        /// implementation of undoable action Do method
        /// </summary>
        /// <returns></returns>
        public override bool Do()
        {
            bool ret = false;

            Log = "";

            // firstTime is cleared after the first Do, so a redo takes the reuse branch.
            if (firstTime)
            {
                for (int sl = 0; sl < autoSlopeLimits.Count; ++sl)
                {
                    AutoSlopeLimit autoLimit = autoSlopeLimits[sl];
                    
                    // A record with neither entity is skipped and gets no node, while one of the
                    // two entities is enough to proceed. Log keeps only the latest message, so a
                    // later failure overwrites this one.
                    if (autoLimit.originalEntity == null && autoLimit.cleanEntity == null)
                    {
                        Log = ("Could not create " + autoLimit.name);
                        continue;
                    }

                    // The property is registered with the project before the graph builds the node
                    // that carries it.
                    _project.AddPropertyData(autoLimit.appliedProperty);

                    SlopeLimitAutoAreaNode newSlopeLimit =
                        _graph.addSlopeLimitAutoArea(autoLimit.originalEntity, autoLimit.cleanEntity, autoLimit.name, _role,
                            autoLimit.appliedProperty, false);

                    if (newSlopeLimit == null)
                    {
                        Log = "Failed to add " + autoLimit.name;
                    }
                    else
                    {
                        // ret becomes true once any node is created, so with three records where
                        // only the second succeeds, Do still returns true.
                        ret = true;
                    }

                    autoLimit.NewNode = newSlopeLimit;
                }

                firstTime = false;
            }
            else
            {
                for (int g = 0; g < autoSlopeLimits.Count; g++)
                {
                    // An item skipped on the first Do has no node to add back.
                    if (autoSlopeLimits[g].NewNode == null)
                    {
                        continue;
                    }

                    // ret is overwritten for each record here, so the returned value reflects the
                    // last record that had a node.
                    ret = _graph.addExistingNode(autoSlopeLimits[g].NewNode);
                    _project.AddPropertyData(autoSlopeLimits[g].appliedProperty);

                    if (!ret)
                    {
                        Log = "Failed to add " + autoSlopeLimits[g].name;
                    }
                }
            }
            
            // Scale factors are recomputed whether or not any node was added.
            _graph.computeScaleFactors(true);

            return ret;
        }


        /// <summary>
        /// implementation of undoable action Undo method
        /// </summary>
        /// <returns></returns>
        public override bool Undo()
        {
            bool ret = false;

            Log = "";

            for (int g = 0; g < autoSlopeLimits.Count; g++)
            {
                // Each removal result replaces the previous one, so Undo returns the outcome of
                // the last record only.
                ret = _graph.removeSubTreeFromGraph(autoSlopeLimits[g].NewNode);

                if (!ret)
                {
                    Log = "Failed to remove " + autoSlopeLimits[g].name;
                }
            }

            _graph.computeScaleFactors(true);

            return ret;
        }
    }
}
