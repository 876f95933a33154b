/*
 * Plain holder of three integer mesh counts, with no behaviour.
 */
using EntityOperators.Map;
using static EntityOperators.MeshUtility;

namespace CM2Util
{
  public class Stats
  {
    public int TriangleCount;
    public int VertexCount;
    public int DisjointGroups;
  }
}
