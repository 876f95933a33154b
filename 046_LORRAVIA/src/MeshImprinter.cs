/*
 * Imprints etcher meshes onto a target mesh. All the meshes are joined into one triangle list with
 * shifted indices and intersected with CM2Util. Only the split pieces of the target's own
 * triangles are kept. new_to_old_triangle_map gives, for each output triangle, the index of the
 * target triangle it came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;

namespace LORRAVIA
{
public class MeshImprinter
{
    public static Mesh Run(Mesh target, IEnumerable<Mesh> etchers, out List<int> new_to_old_triangle_map,
        double tol = 1E-6)
    {
        var host_t = new List<IndexTriangle>();
        var host_v = new List<Point3D>();

        // The target comes first, so its triangles keep indices 0 to count−1 in host_t. The
        // filtering step below relies on this.
        foreach (var mesh in target.GetEnumerable().Concat(etchers))
        {
            if (mesh == null) throw new ArgumentException("None of the meshes for imprinting can be null");
            if (!mesh.Triangles.Any() || !mesh.Vertices.Any())
                throw new ArgumentException("Mesh has undefined triangles or vertices");
            // Indices are shifted by the vertices already added. For example, after a target with
            // 100 vertices, an etcher's vertex 0 becomes 100.
            int offset = host_v.Count;
            host_t.AddRange(mesh.Triangles.Select(
                t => new IndexTriangle(
                    t.V1 + offset,
                    t.V2 + offset,
                    t.V3 + offset)));
            host_v.AddRange(mesh.Vertices);
        }

        // Each triangle starts as its own group. After the intersection, each key maps to the
        // triangles that the original triangle was split into.
        var _etcher_to_host = new KeyedHashset<int, int>();
        for (int i = 0; i < host_t.Count; i++)
            _etcher_to_host.Add(i, i);

        var intersection_settings = new CM2Util.IntersectSettings(CM2Util.IntersectSettings.Mode.Once)
        {
            ToleranceOption = CM2Util.IntersectSettings.ToleranceOptions.Custom,
            Tol = tol
        };

        KeyedHashset<int, int> tmpEtcherTrisAndVerts = null;
        IList<int> intersect_info = null;
        int intersect_count1 = 0, intersect_count2 = 0;

        if (!CM2Util.Intersect.Run(
                host_t, out host_t,
                host_v, out host_v, _etcher_to_host, out tmpEtcherTrisAndVerts,
                intersection_settings, out intersect_info, out intersect_count1, out intersect_count2, null, false))
        {
            throw new InvalidOperationException("Error intersecting the meshes");
        }

        var resultant_t = new List<IndexTriangle>();
        new_to_old_triangle_map = new List<int>();
        foreach (var etcher in tmpEtcherTrisAndVerts)
        {
            // Grab newly divided triangles that exist on "target"
            if (target.Triangles.ValidIndex(etcher.Key))
            {
                resultant_t.AddRange(host_t.SubSet(etcher.Value));
                new_to_old_triangle_map.AddRange(Enumerable.Repeat(etcher.Key, etcher.Value.Count));
            }
        }

        // Removes vertices used only by etchers and renumbers the indices of the kept triangles.
        if (!Filter.FilterOutUnusedVertices(
                resultant_t, host_v, out resultant_t, out var used_vertices, out _))
        {
            throw new InvalidOperationException("Error filtering out unused vertices");
        }

        return new Mesh(used_vertices, resultant_t);
    }
}
}
