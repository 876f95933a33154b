/*
 * Sends the target node's mesh and the etcher mesh through the native imprint call and rebuilds a
 * mesh from the same lists afterwards. Its triangles are split by whether their centroid lies
 * inside the etcher. When any do, a hidden construction node holding that split is registered and
 * returned with the target node and a mesh of the inside triangles.
 */
using CM2Util;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;
using System;
using EyeshotExtensions;
using EntityOperators.Map;

namespace LORRAVIA {
    public class AuxiliaryImprinter {
        public static Tuple<GeometryNode, GeometryNode, Mesh> DoImprint(CAD3DGraph graph, GeometryNode etcher_node, GeometryNode node_to_be_imprinted, out List<int> ids) {
            ids = new List<int>();
            Mesh etcher = etcher_node.Sub.Mesh.Input;
            // Regenerated before its vertices, triangles and bounding box are read below.
            etcher.Regen(0);

            List<int> triangles = node_to_be_imprinted.Sub.Mesh.Ts.Serialize().ToList<int>();
            List<double> vertices = node_to_be_imprinted.Sub.Mesh.Vs.Serialize().ToList<double>();

            CM2Interop.MeshImprintingInterop interop = new CM2Interop.MeshImprintingInterop();
            // The mesh below is rebuilt from these same vertex and triangle lists after this call;
            // ids is filled here and handed back to the caller.
            interop.Imprint(vertices, triangles, etcher.Vertices.Serialize().ToList<double>(), etcher.Triangles.Serialize().ToList<int>(), ids);

            List<Point3D> imprinted_verts = vertices.ToArray().Deserialize();
            List<IndexTriangle> imprinted_inds = triangles.ToArray().Deserialize();

            Mesh imprinted_mesh = new Mesh(Mesh.natureType.Smooth);
            imprinted_mesh.Vertices = imprinted_verts.ToArray();
            imprinted_mesh.Triangles = imprinted_inds.ToArray();
            // Groups triangle indices under key 0 when the centroid is inside the etcher and under
            // key 1 otherwise; the cheap bounding-box test runs first, so IsPointInside is only
            // called for centroids within the etcher bounds.
            KeyedHashset<int, int> dict = new KeyedHashset<int, int>();
            for(int i = 0; i < imprinted_mesh.Triangles.Length; i++) {
                var tri = imprinted_mesh.Triangles[i];
                // Example: corners (0,0,0), (3,0,0) and (0,3,0) give the centroid (1,1,0).
                var c = (imprinted_mesh.Vertices[tri.V1] + imprinted_mesh.Vertices[tri.V2] + imprinted_mesh.Vertices[tri.V3]) / 3.0;
                bool inside = Utility.IsPointInside(c, etcher.BoxMin, etcher.BoxMax) && etcher.IsPointInside(c);
                dict.Add(inside ? 0 : 1, i);
            }
            // With no inside triangle, three nulls are returned and no node is added to the graph.
            if(!dict.ContainsKey(0)) {
                return new Tuple<GeometryNode, GeometryNode, Mesh>(null, null, null);
            }
            GeometryNode geom_import_node = new PrimitiveGeomNode(System.Guid.NewGuid().ToString(), "Imprint Auxiliary Geometry",
                null, imprinted_mesh, graph);
            geom_import_node.Role = CAD3DGraph.CONSTRUCTION_ROLE;
            geom_import_node.ApplyPropertyForAllStages(graph.GetDefaultProperty(geom_import_node));
            geom_import_node.Sub = new SubEntityList(geom_import_node, false, dict);
            graph.addSurfaceImprintWritable(geom_import_node);
            etcher_node.ApplyPropertyForAllStages(graph.GetDefaultProperty(etcher_node));
            etcher_node.IsVisibleOverride = false;
            geom_import_node.IsVisibleOverride = false;
            etcher_node.hide_from_visibility_tree = true;
            geom_import_node.hide_from_visibility_tree = true;

            // Shares the full vertex array but keeps only the key-0 triangles.
            Mesh project_visable_mesh = new Mesh(imprinted_verts, imprinted_inds.SubSet(dict[0]));

            return new Tuple<GeometryNode, GeometryNode, Mesh>(geom_import_node, node_to_be_imprinted, project_visable_mesh);
        }
    }
}
