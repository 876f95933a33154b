/*
 * Holds per-bolt force diagram results for a bolt geometry node, keyed by each bolt's start point.
 * Callers clear the map, add one diagram per start point through AddNewBoltForceDiagram, and then
 * call UpdateBoltForceDiagramView so that listeners of the UPDATE_BOLT_FORCE_DIAGRAM change name
 * redraw. AddNewBoltForceDiagram thins each diagram's point list before storing it. Adding or
 * clearing diagrams raises no notification on its own.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public class BoltForceDiagramGeometryNode : BoltGeometryNode
    {
        public const string UPDATE_BOLT_FORCE_DIAGRAM = "UpdateBoltForceDiagram";

        /// <summary>
        /// Keyed by bolt start point, with at most one diagram per key, because
        /// AddNewBoltForceDiagram refuses keys that are already present.
        /// </summary>
        protected Dictionary<Point3D, SingleBoltResult> _boltForceDiagram = new Dictionary<Point3D, SingleBoltResult>();

        public BoltForceDiagramGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> appliedGeometry, bool initializeLater) :
            base(uid, name, parent, appliedGeometry, initializeLater)
        {
                
        }

        public BoltForceDiagramGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, OperationNode parent,
            List<Point3D> startLocations, List<Point3D> endLocations, List<int> boltToFace, bool initializeLater) :
            base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, parent, startLocations, endLocations, boltToFace, initializeLater)
        {

        }

        public IReadOnlyDictionary<Point3D, SingleBoltResult> BoltForceDiagram
        {
            get { return _boltForceDiagram; }
        }

        public void ClearBoltForceDiagrams()
        {
            _boltForceDiagram.Clear();
        }

        /// <summary>
        /// Returns false and leaves the stored diagram untouched when the start point is already a
        /// key. Otherwise it replaces forceDiagram.bfd with a thinned list: the first point, then
        /// the last point of each run of consecutive points that share force and mode. For example,
        /// A and B with force 1 followed by C and D with force 2 gives A, B, D.
        /// </summary>
        public bool AddNewBoltForceDiagram(Point3D boltStartLoc, SingleBoltResult forceDiagram)
        {
            if (_boltForceDiagram.ContainsKey(boltStartLoc)) // already has a bolt force diagram associated with this location
                return false;

            // Combine all collinear lines with the same properties
            BFDPoint prev = null;
            List<BFDPoint> newBFD = new List<BFDPoint>();

            foreach (var p in forceDiagram.bfd)
            {
                if (prev == null)
                {
                    prev = p;
                    newBFD.Add(p);
                }
                else
                {
                    if ((prev.force == p.force) && (prev.mode == p.mode))
                    {
                        prev = p;
                        continue;
                    }
                    else
                    {
                        newBFD.Add(prev);
                        prev = p;
                    }
                }
            }

            newBFD.Add(prev);
            forceDiagram.bfd = newBFD;


            _boltForceDiagram.Add(boltStartLoc, forceDiagram);
            return true;
        }

        public void UpdateBoltForceDiagramView()
        {
            this.RaisePropertyChanged(UPDATE_BOLT_FORCE_DIAGRAM);
        }
    }
}
