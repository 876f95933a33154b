/*
 * Finds the external volume leaves whose axis-aligned bounding boxes overlap both the host's and
 * the applicator's boxes. Every leaf except the host that has a clean entity goes into an R-tree,
 * which is then queried once with each mesh's box.
 */
using Dallatix.RTree;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using LORRAVIA.Imprinting;
using devDept.Eyeshot;
namespace RS3 {
  public class AdjecencySearch {
    public IEnumerable<GeometryNode> GetAdjacentNodes(CAD3DGraph graph, GeometryNode host, GeometryNode applicator) {
      IList<GeometryNode> pvs = graph.getExternalVolumeLeaves();
      Dallatix.RTree.RTree<GeometryNode> tree = new Dallatix.RTree.RTree<GeometryNode>();
      foreach(GeometryNode pv in pvs) {
        if (host != pv && pv.CleanEntity != null) {
          Rectangle rect = getRTreeRectForEntity(pv.CleanEntity);
          tree.Add(rect, pv);
        }
      }
      Mesh hMesh = host.CleanEntity as Mesh;
      Mesh appMesh = applicator.CleanEntity as Mesh;
      // If either the host or the applicator has a non-mesh or null clean entity, no search runs
      // and the result is empty.
      if (hMesh == null || appMesh == null) return new List<GeometryNode>();
      Rectangle rhost = getRTreeRectForEntity(hMesh);
      Rectangle rapp = getRTreeRectForEntity(appMesh);
      // Only leaves hit by both queries are kept, and duplicates are dropped. The host can't
      // appear because it was never added.
      IEnumerable<GeometryNode> result = tree.Intersects(rhost).Intersect(tree.Intersects(rapp));
      return result;
    }

    public Rectangle getRTreeRectForEntity(Entity ent) {
      // A missing box is computed on demand. The Z range is passed last, after both X/Y corners,
      // as this Rectangle constructor expects.
      if (ent.BoxMin == null) ent.UpdateBoundingBox(null);
      return new Rectangle(ent.BoxMin.X, ent.BoxMin.Y,ent.BoxMax.X, ent.BoxMax.Y, ent.BoxMin.Z, ent.BoxMax.Z);
    }
  }
}
