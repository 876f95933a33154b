/*
 * Fills each parent curve into a planar mesh and adds each mesh as a numbered polygon child,
 * recording the names of curves whose fill fails in Err. Numbering continues from a polygon count
 * supplied at construction, and the children take their role from the first parent.
 */
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class CreatePlanarPolygonNode : OperationNode
    {
        /// <summary>
        /// Number of polygons already present; new ones are numbered from one past it.
        /// </summary>
        private int num_existing_polygons;
        /// <summary>
        /// Newline-separated names of curves that could not be filled, reset on each perform that
        /// finds at least one curve.
        /// </summary>
        public string Err { get; private set; } = "";

        public CreatePlanarPolygonNode(string uid, string name, IList<GeometryNode> polylines, int num_polygons, CAD3DGraph graph) : base(uid, name, graph)
        {
            NodeType += "Planar Polygon";
            FileLabel = "CreatePlanarPolygonNode";
            num_existing_polygons = num_polygons;
            if (polylines != null)
            {
                foreach (var nd in polylines)
                {
                    addParent(nd);
                }
            }
        }

        public override bool perform()
        {
            // Parents that are not geometry nodes or whose clean entity is not a curve are
            // skipped.
            var polys = Parents?.Where(v => (v as GeometryNode)?.CleanEntity is ICurve)
                ?.Select(v => new Tuple<string, ICurve>(v.Name, (v as GeometryNode).CleanEntity as ICurve));
            // Returning here leaves the previous children and Err untouched.
            if (polys == null || !polys.Any())
                return false;

            Err = "";

            var plymesh = new List<Mesh>();

            int num_non_null = 0;
            foreach(var poly in polys)
            {
                if (poly == null)
                    continue;

                // One-based position among the curves, used for the fallback name "Curve n" when a
                // curve has no name.
                num_non_null++;

                var icrv= poly.Item2;
                var lp = icrv.ToLinearPath(false, Geometer.getTolerance(icrv));
                // A curve that cannot be linearised is skipped without being recorded in Err.
                if (lp == null)
                    continue;
                if(!HoleFinder.fillPolyline(false, lp.Vertices, out var mesh))
                {
                    string name = string.IsNullOrEmpty(poly.Item1) ? "Curve " + num_non_null.ToString() : poly.Item1;
                    Err += name + "\n";
                    continue;
                }
                else
                {
                    plymesh.Add(mesh);
                }
            }
            // When no curve could be filled, the old children are kept and perform returns false.
            if (plymesh.Count == 0)
                return false;

            clearChildren();

            // With 2 existing polygons and three meshes, the children are named Polygon 3, 4 and
            // 5.
            var polygonNumber = num_existing_polygons + 1;
            foreach (var poly in plymesh)
            {
                var pol = new DerivedGeometryNode(System.Guid.NewGuid().ToString(),
                    "Polygon " + polygonNumber.ToString(),
                    (Entity)null,
                    poly,
                    this,
                    GeomGraph);
                if (Parents.Any())
                {
                    // Role comes from the first parent overall, which need not be a curve; the
                    // construction role becomes the geology role.
                    pol.Role = Parents.First().Role == CAD3DGraph.CONSTRUCTION_ROLE ? CAD3DGraph.GEOLOGY_ROLE : Parents.First().Role;
                }
                addChild(pol);
                polygonNumber++;
            }
            return true;
        }
    }
}
