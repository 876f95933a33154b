using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using EntityOperators;
using Deswik;
using Newtonsoft.Json;

using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;

namespace LORRAVIA
{
    public class BoreholeContainer : PropertyChangedRaiser
    {
        public GeometryNode top_surface;
            private CAD3DGraph _graph;
        /// <summary>
        /// The role test is an exact, case-sensitive string comparison.
        /// </summary>
        public static bool IsBoreholeRole(string role)
        {
            return role == "Borehole Role";
        }

        private BoreholeSettings _boreholeSettings;
        private GeometryNode _boundingVolume;

        public void UpdateBoreholesWithSettings()
        {
            IList<BoreholeNode> holes = getBoreholeNodes();
            LeaderAndBoreholeImageModel newLabel = null;
            foreach (var item in holes)
            {
                // Each borehole ends up with exactly one label, built from its current UID and
                // data.
                newLabel = BoreholeSettings.getLabel(item.UID, item.BoreholeData);
                item.Labels.Clear();
                item.Labels.Add(newLabel);
            }
        }

        public BoreholeContainer()
        {
            _boreholeSettings = new BoreholeSettings();
        }

        public BoreholeContainer(CAD3DGraph graph) {
            _graph = graph;
            _boreholeSettings = new BoreholeSettings();
        }

        public CAD3DGraph Graph {
            get {
                return _graph;
            }
        }

        public BoreholeSettings BoreholeSettings
        {
            get
            {
                return _boreholeSettings;
            }
        }

        /// <summary>
        /// Gets the bounding volume node.
        /// </summary>
        /// <value>The borehole bounding volume or null if there is none.</value>
        public GeometryNode BoundingVolume
        {
            get
            {
                return _boundingVolume;
            }
        }

        /// <summary>
        /// Sets the new bounding volume with no recomputation of 3d surfaces. Raises a PropertyChanged event if something has changed.
        /// </summary>
        /// <param name="newVolume">The new volume.</param>
        public bool setBoundingVolume(GeometryNode newVolume)
        {
            bool success = false;
            // Only a change of reference counts; reassigning the same node raises no event and
            // returns false.
            if (!object.ReferenceEquals(_boundingVolume, newVolume))
            {
                var oldBV = _boundingVolume;
                _boundingVolume = newVolume;
                RaisePropertyChanged("BoundingVolume", oldBV, newVolume);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Sets the new bounding volume and recomputes the new bounding surfaces. 
        /// Raises a PropertyChanged event if something has changed.
        /// </summary>
        /// <param name="newVolume">The new volume.</param>
        public bool setBoundingVolume(GeometryNode newVolume, out BoreholeApplicationNode oldAppNode, out BoreholeApplicationNode newAppNode, bool recomputeSurfaces)
        {
            bool success = false;
            var boreholeNodes = getBoreholeNodes();
            // The surfaces node is looked up under the first borehole only, since every borehole
            // is attached as a parent of the same application node.
            if (boreholeNodes.Count == 0 || boreholeNodes[0].Children == null || boreholeNodes[0].Children.Count == 0)
            {
                oldAppNode = null;
            }
            else
            {
                // SingleOrDefault throws if more than one application node hangs under the first
                // borehole.
                oldAppNode = boreholeNodes[0].Children.OfType<BoreholeApplicationNode>().SingleOrDefault();
                // remove old application node and all its children
                if (oldAppNode != null)
                {
                    Graph.removeSubTreeFromGraph(oldAppNode);
                }
            }

            // The returned flag reflects only whether the bounding volume reference changed, not
            // whether surfaces were rebuilt.
            success = this.setBoundingVolume(newVolume);

            if (recomputeSurfaces)
            {
                //create surface node
                List<GeometryNode> nodes = new List<GeometryNode>(boreholeNodes);
                // The bounding volume joins the borehole nodes as an extra parent of the surfaces
                // operation.
                if (newVolume != null)
                {
                    nodes.Add(newVolume);
                }

                var appId = Guid.NewGuid();
                newAppNode = new BoreholeApplicationNode(appId.ToString(), "<borehole_surfaces>", nodes, this);
                foreach (var parent in nodes)
                {
                    parent.attachOperation(newAppNode);
                }
                //execute
                bool newNodeAdded = newAppNode.perform();
                // send new nodes to graph
                if (!newNodeAdded)
                {
                    foreach (var parent in nodes)
                    {
                        parent.detachOperation(newAppNode);
                    }
                    newAppNode = null;
                }
                else
                {
                    Graph.addExistingNode(newAppNode);
                }
            }
            else
            {
                newAppNode = null;
            }
            return success;
        }
        
    
        /// <summary>
        /// Gets a flat list of the borehole nodes associated with the graph that this container references.
        /// </summary>
        /// <returns>A flat list of the borehole nodes associated with the graph.</returns>
        public IList<BoreholeNode> getBoreholeNodes()
        { 
            return Graph.GeometryNodeEnumerator.OfType<BoreholeNode>().ToList();
        }

        /// <summary>
        /// Gets the borehole data associated with the graph that this container references.
        /// </summary>
        /// <returns>The list of borehole data associated with the graph reference by the container.</returns>
        public IList<BoreholeData> getBoreholeDataCopy()
        {
            // Each entry is built through the BoreholeData copy constructor, so callers edit
            // copies rather than the data held by the nodes.
            return getBoreholeNodes().Select(bn => new BoreholeData(bn.BoreholeData)).ToList();
        }

        public bool setBoreholeDataForGraph(IList<BoreholeData> newHoles, out Tuple<IList<BoreholeNode>, BoreholeApplicationNode> oldNodes, out Tuple<IList<BoreholeNode>, BoreholeApplicationNode> newNodes)
        {
            bool success = false;

            var oldBHHoleNodes = getBoreholeNodes();
            // remove old boreholes from graph
            BoreholeApplicationNode oldBHError = null;
            if (0 < oldBHHoleNodes.Count && oldBHHoleNodes[0].Children != null)
            {
                oldBHError = oldBHHoleNodes[0].Children.OfType<BoreholeApplicationNode>().SingleOrDefault();
            }
            oldNodes = new Tuple<IList<BoreholeNode>, BoreholeApplicationNode>(oldBHHoleNodes, oldBHError);

            List<BoreholeData> unAddedHoles = null;


            // if there are holes, we want to be reactive to global offset changing
            PropertyChangedExtendedEventHandler offsetHandler = null;
            // While the old nodes are removed and new ones added, a change of global offset must
            // still shift the top locations of holes not yet turned into nodes.
            if (0 < newHoles.Count)
            {
                unAddedHoles = new List<BoreholeData>(newHoles);
                offsetHandler = (object sender, PropertyChangedExtendedEventArgs args) =>
                {
                    if (args.PropertyName == CAD3DGraph.GLOBAL_OFFSET)
                    {
                        foreach (var item in unAddedHoles)
                        {
                            var oldOffset = args.OldValue as Vector3D;
                            var newOffset = this.Graph.GlobalOffset;
                            // The offset change is applied to every hole still in the pending
                            // list, using the previous offset carried in the event.
                            item.updateTopLocationWithGlobalOffset(oldOffset, newOffset);
                        }
                    }
                };
                this.Graph.PropertyChangedExtended += offsetHandler;
            }

            // The surfaces node is removed before the boreholes that feed it.
            if (oldBHError != null)
            {
                Graph.removeSubTreeFromGraph(oldBHError);
            }

            foreach (var hole in oldBHHoleNodes)
            {
                Graph.removeSubTreeFromGraph(hole);
            }

            // add new boreholes to graph
            List<BoreholeNode> newHolesNodes = new List<BoreholeNode>(newHoles.Count);
            BoreholeApplicationNode newBHCombo = null;

            if (0 < newHoles.Count)
            {
                foreach (var bhData in newHoles)
                {
                    // Holes with no layers are skipped and stay in the pending list until the
                    // handler is detached.
                    if (bhData.BoreholeLayers.Count >= 1)
                    {
                        var bh = new BoreholeNode(Guid.NewGuid().ToString(), bhData, this, true);
                        // The hole leaves the pending list before it is added to the graph, so a
                        // later offset change no longer moves it through this handler.
                        unAddedHoles.Remove(bhData);
                       bool newNodeAdded = Graph.addExistingNode(bh);
                        bh.ApplyPropertyForAllStages(bhData);
                        if (newNodeAdded)
                        {
                            newHolesNodes.Add(bh);
                        }
                        // The result is true if at least one hole was added to the graph.
                        success = success || newNodeAdded;
                    }                
                }
                // The handler is detached only on this path; when there are no new holes, none was
                // attached.
                this.Graph.PropertyChangedExtended -= offsetHandler;

                // create error from new holes
                if (0 < newHolesNodes.Count)
                {
                    List<GeometryNode> nodes = new List<GeometryNode>(newHolesNodes);
                    // The current bounding volume, if any, becomes a parent of the new surfaces
                    // node, just as in setBoundingVolume.
                    if (this.BoundingVolume != null)
                    {
                        nodes.Add(BoundingVolume);
                    }

                    //create error node
                    newBHCombo = new BoreholeApplicationNode(Guid.NewGuid().ToString(), "<borehole_surfaces>", nodes, this);
                    foreach (var parent in nodes)
                    {
                        parent.attachOperation(newBHCombo);
                    }

                    //execute combo
                    bool newNodeAdded = newBHCombo.perform();

                    // send new nodes to graph
                    if (!newNodeAdded)
                    {
                        foreach (var parent in nodes)
                        {
                            parent.detachOperation(newBHCombo);
                        }
                        newBHCombo = null;
                    }
                    else
                    {
                        Graph.addExistingNode(newBHCombo);
                    }
                }
            }
            else
            {
                // if no holes, something has still changed in the data, just not valid
                success = true;
            }

            // Old and new node sets are returned so the caller can restore either state, for
            // example when undoing.
            newNodes = new Tuple<IList<BoreholeNode>, BoreholeApplicationNode>(newHolesNodes, newBHCombo);

            return success;
        }
    }
}
