/*
 * Collects the ids of mesh elements touching the joint faces of liner geometry. It first takes the
 * elements sharing each such face, then widens the set to every element connected to any node on
 * those faces. A null graph, a null mesh or an empty mesh yields an empty set.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using Mesh3DInterop;
using System.Collections.Generic;
using System.Linq;
using UnitParsingConverter;

namespace LORRAVIA
{
    public class LinerInterfaceAux
    {
        public static HashSet<int> GetElementsOnInterfaces(IMesher3D m3D, CAD3DGraph g, IList<JointablePart> jp)
        {
            HashSet<int> affecteds = new HashSet<int>();
            if (g == null || m3D == null || m3D.IsEmpty())
                return affecteds;

            // Only parts whose UID resolves to a LinerGeometryNode with HasJoint contribute faces.
            IEnumerable<LinerGeometryNode> ls = jp.Select(j => g.getNodeFromID(j.UID)).Where(n => n is LinerGeometryNode ng && ng.HasJoint).Cast<LinerGeometryNode>();

            HashSet<int> interface_nids = new HashSet<int>();
            foreach (LinerGeometryNode l in ls)
            {
                if (m3D.GetFacesOn(l, out List<List<int>> fs))
                {
                    foreach (List<int> f in fs)
                    {
                        IReadOnlyList<int> aeids = m3D.GetElementsConnectedToFace(f);
                        affecteds.AddRange(aeids);
                        interface_nids.AddRange(f);
                    }
                }
            }

            // The second pass adds elements that touch the interface only at a node, not through a
            // whole face.
            foreach (int nid in interface_nids)
            {
                IReadOnlyList<int> aeids = m3D.GetElementsConnectedToNode(nid);
                affecteds.AddRange(aeids);
            }

            return affecteds;
        }
    }
}
