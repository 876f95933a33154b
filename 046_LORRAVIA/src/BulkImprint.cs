/*
 * Imprints a series of cutter meshes onto one input mesh and keeps, for each resulting triangle,
 * the index of the input triangle it came from. Meshes are flattened into coordinate and index
 * lists for the imprinting library, and the result is rebuilt as a smooth mesh. Every cutter is
 * imprinted into the same faces and vertices lists. The per-cutter triangle maps are chained so
 * that the final map still points back to the input mesh. All the work happens in the constructor,
 * and the results are read from the two properties.
 */
using CM2Interop;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    public class BulkImprint
    {
        /// <summary>
        /// Flattens the mesh: each vertex adds its X, Y and Z in turn, and each triangle adds its
        /// three vertex indices. So vertex k starts at vertices[3k] and triangle t starts at
        /// faces[3t].
        /// </summary>
        private void ToLists(Mesh input_mesh, out List<int> faces, out List<Double> vertices)
        {
            faces = new List<int>(input_mesh.Vertices.Count() * 3);
            vertices = new List<double>(input_mesh.Triangles.Count() * 3);
            foreach (var p in input_mesh.Vertices)
            {
                vertices.Add(p.X); vertices.Add(p.Y); vertices.Add(p.Z);
            }

            foreach(var f in input_mesh.Triangles)
            {
                faces.Add(f.V1); faces.Add(f.V2); faces.Add(f.V3);
            }
        }

        /// <summary>
        /// Reverses ToLists, reading both lists three entries at a time back into points and
        /// triangles, so each list must hold whole triples.
        /// </summary>
        private void FromLists(List<int> faces, List<Double> vertices, out Mesh output_mesh)
        {
            Mesh m = new Mesh(Mesh.natureType.Smooth);
            var m_verts = new List<Point3D>(vertices.Count/3);
            var m_faces = new List<IndexTriangle>(faces.Count/3);

            for(int i=0; i<vertices.Count; i+=3)
            {
                m_verts.Add(new Point3D(vertices[i], vertices[i+1], vertices[i+2]));
            }

            for (int i=0; i<faces.Count; i+=3)
            {
                m_faces.Add(new IndexTriangle(faces[i], faces[i+1], faces[i+2]));
            }

            m.Triangles = m_faces.ToArray();
            m.Vertices = m_verts.ToArray();
            output_mesh = m;
        }

        /// <summary>
        /// Gives every triangle that shares a mapping key the same random color, created the first
        /// time that key is met, so triangles from one source look alike.
        /// </summary>
        private void FromListsToColoredMesh(List<int> faces, List<double> vertices, List<int> mapping, out Mesh output_mesh)
        {
            Random rand = new Random();
            var mapping_colors = new Dictionary<int, Color>();

            Mesh m = new Mesh(Mesh.natureType.ColorPlain);
            var m_verts = new List<Point3D>(vertices.Count / 3);
            var m_faces = new List<IndexTriangle>(faces.Count / 3);

            for (int i = 0; i < vertices.Count; i += 3)
            {
                m_verts.Add(new Point3D(vertices[i], vertices[i + 1], vertices[i + 2]));
            }

            for (int i = 0; i < faces.Count; i += 3)
            {
                var key = mapping[i];
                if(!mapping_colors.ContainsKey(key))
                    mapping_colors[key] = Color.FromArgb(rand.Next(256), rand.Next(256), rand.Next(256));

                m_faces.Add(new ColorTriangle(faces[i], faces[i + 1], faces[i + 2], mapping_colors[key].R, mapping_colors[key].G, mapping_colors[key].B));
            }

            m.Triangles = m_faces.ToArray();
            m.Vertices = m_verts.ToArray();
            output_mesh = m;
        }

        public BulkImprint(devDept.Eyeshot.Entities.Mesh input_mesh, IList<devDept.Eyeshot.Entities.Mesh> cutters) 
        {
            // With no cutters the constructor returns early, and both output properties stay null.
            if (cutters.Count == 0)
                return;

            var mesh_imp = new MeshImprintingInterop();
            
            var new_faces = new List<int>();
            var current_mapping = new List<int>();

            ToLists(input_mesh, out var faces, out var vertices);
            ToLists(cutters[0], out var cut_faces, out var cut_vertices);
            // The first cutter's map needs no chaining, because it already refers to the input
            // mesh's triangles.
            mesh_imp.Imprint(vertices, faces, cut_vertices, cut_faces, new_faces);
            current_mapping = new_faces; // starting from the first cutter, mapping is equivalent to new_faces.


            for (int i = 1; i<cutters.Count; i++)
            {
                cut_faces = new List<int>();
                cut_vertices = new List<double>();
                ToLists(cutters[i], out cut_faces, out cut_vertices);

                new_faces = new List<int>();
                mesh_imp.Imprint(vertices, faces, cut_vertices, cut_faces, new_faces);

                // Each new entry is replaced by the previous map's entry at that index. For
                // example, a previous map [0,0,1] and a new map [2,1,0] give [1,0,0].
                for(int j = 0; j<new_faces.Count; j++)
                    new_faces[j] = current_mapping[new_faces[j]];

                current_mapping = new_faces;
            }

            // The output mesh is built from the same lists that every Imprint call received.
            FromLists(faces, vertices, out Mesh m);
            output_mesh = m;
            output_mapping = new_faces; // mapping will be to the triangles in original m.
        }

        public Mesh output_mesh { get; }

        public List<int> output_mapping { get; }
    }
}
