// Stand-in for KinematicEngine.ExternalForces.BoltForceDiagram (the force along one bolt, engine
// library not in this source): the diagram's points in order along the bolt.
using System.Collections.Generic;
using KinematicEngine.Data;

namespace KinematicEngine.ExternalForces
{
    public class BoltForceDiagram : List<BoltForceDiagramPoint>
    {
        public BoltForceDiagram(IBolt bolt)
        {
            Bolt = bolt;
        }

        public IBolt Bolt { get; }
    }
}
