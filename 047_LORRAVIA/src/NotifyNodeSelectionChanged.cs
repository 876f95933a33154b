/*
 * Callback delegate that receives the CAD2DGeometryNode items whose selection changed.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
  public delegate void NotifyNodeSelectionChanged(IEnumerable<CAD2DGeometryNode> changedNodes);
}
