using CM2Util;
using EntityOperators;
using Newtonsoft.Json;
using LORRAVIA;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Entity = devDept.Eyeshot.Entities.Entity;
using TriangleMap = System.Collections.Generic.Dictionary<int, int>;
using LORRAVIA.Terrain;

namespace LORRAVIA
{
    /// <summary>
    /// Declares no members. All behavior comes from MultiplePrimitiveGeomActions.
    /// </summary>
    public class ExtractBoundingCurveGeomAction : MultiplePrimitiveGeomActions
    {
    }
}
