// Stand-in for KinematicEngine.ExternalForces.BoltForceDiagramPoint (one point of a bolt's force
// diagram, engine library not in this source).
using devDept.Geometry;
using KinematicEngine.ExternalForces.Supports;

namespace KinematicEngine.ExternalForces
{
    public class BoltForceDiagramPoint
    {
        public Point3D m_pt;
        public double m_force;
        public eBoltFailureMode m_mode;

        public BoltForceDiagramPoint(Point3D pt, double force, eBoltFailureMode mode)
        {
            m_pt = pt;
            m_force = force;
            m_mode = mode;
        }
    }
}
