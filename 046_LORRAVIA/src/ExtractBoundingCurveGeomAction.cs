using CM2Util;
using EntityOperators;
using Newtonsoft.Json;
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Entity = devDept.Eyeshot.Entities.Entity;
using TriangleMap = System.Collections.Generic.Dictionary<int, int>;
using LORRAVIA.Terrain;

namespace LORRAVIA
{
    /// <summary>
    /// Adds the bounding curves of the surfaces as primitive geometries, one undoable add per curve.
    /// </summary>
    public class ExtractBoundingCurveGeomAction : MultiplePrimitiveGeomActions
    {
        public ExtractBoundingCurveGeomAction(CAD3DGraph graph, IList<GeometryNode> surfaces)
            : base("Extract Bounding Curves")
        {
            foreach (GeometryNode surf in surfaces)
            {
                // A surface that cannot be meshed gives no curves; the curves of each surface are
                // named after it, e.g. "Top_extract 1" and "Top_extract 2".
                var mesh = Geometer.ConvertToMesh(surf?.CleanEntity);
                if (mesh == null)
                    continue;
                List<AddPrimitiveGeomAction> actions = GetActions(graph, surf.Name + "_extract", Geometer.getBoundingCurves(mesh).OfType<Entity>());
                if (actions != null) this.PreActions?.AddRange(actions.Cast<UndoableAction>());
            }
        }
    }
}
