// Stand-in for devDept.Eyeshot.Translators.ReadOBJ (outside library not served by any registry): the Wavefront OBJ reader: reads vertices, texture coordinates and faces (polygons split into triangle fans) into meshes, one per object, group or material run, and the materials of the referenced MTL files (colours, shininess, diffuse texture image).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot.Translators
{

    public class ReadOBJ : ReadFileAsync
    {
        private readonly Mesh.edgeStyleType _edgeStyle;

        public ReadOBJ(string fileName)
            : this(fileName, Mesh.edgeStyleType.Sharp)
        {
        }

        public ReadOBJ(string fileName, Mesh.edgeStyleType edgeStyle)
            : base(fileName)
        {
            _edgeStyle = edgeStyle;
        }

        public ReadOBJ(Stream stream, Mesh.edgeStyleType edgeStyle)
            : base(stream)
        {
            _edgeStyle = edgeStyle;
        }

        public override void DoWork()
        {
            var positions = new List<Point3D>();
            var textureCoords = new List<PointF>();
            var meshes = new List<Mesh>();
            MeshPart part = new MeshPart(null);

            using (var reader = new StreamReader(OpenStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0 || parts[0].StartsWith("#"))
                        continue;
                    switch (parts[0])
                    {
                        case "v":
                            positions.Add(new Point3D(Parse(parts[1]), Parse(parts[2]), Parse(parts[3])));
                            break;
                        case "vt":
                            textureCoords.Add(new PointF((float)Parse(parts[1]), parts.Length > 2 ? (float)Parse(parts[2]) : 0f));
                            break;
                        case "o":
                        case "g":
                            part = Close(part, meshes, part.MaterialName);
                            break;
                        case "usemtl":
                            part = Close(part, meshes, parts.Length > 1 ? parts[1] : null);
                            break;
                        case "mtllib":
                            if (FileName != null)
                                for (int i = 1; i < parts.Length; i++)
                                    ReadMaterials(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FileName)), parts[i]));
                            break;
                        case "f":
                            var corners = new List<int>();
                            for (int i = 1; i < parts.Length; i++)
                                corners.Add(part.Corner(parts[i], positions, textureCoords));
                            for (int i = 1; i + 1 < corners.Count; i++)
                                part.Triangles.Add(new IndexTriangle(corners[0], corners[i], corners[i + 1]));
                            break;
                    }
                }
            }
            Close(part, meshes, null);

            Entities = meshes.ToArray();
            PutOnDefaultLayer();
        Result = true;
            Log = "Read " + Entities.Length + " mesh(es) and " + Materials.Count + " material(s)" + (FileName != null ? " from " + FileName : string.Empty) + ".";
        }

        /// <summary>Turns the part into a mesh when it has faces, and starts the next part.</summary>
        private MeshPart Close(MeshPart part, List<Mesh> meshes, string nextMaterialName)
        {
            if (part.Triangles.Count > 0)
            {
                var mesh = new Mesh(part.Vertices, part.Triangles, Mesh.natureType.Smooth);
                mesh.EdgeStyle = _edgeStyle;
                mesh.MaterialName = part.MaterialName;
                if (part.HasTextureCoords)
                    mesh.TextureCoords = part.TextureCoords.ToArray();
                mesh.UpdateNormals();
                meshes.Add(mesh);
            }
            return new MeshPart(nextMaterialName);
        }

        private void ReadMaterials(string mtlFile)
        {
            if (!File.Exists(mtlFile))
                return;
            Material material = null;
            foreach (string line in File.ReadAllLines(mtlFile))
            {
                string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                    continue;
                switch (parts[0])
                {
                    case "newmtl":
                        material = new Material(parts[1]);
                        if (!Materials.Contains(material.Name))
                            Materials.Add(material);
                        break;
                    case "Kd":
                        if (material != null)
                            material.Diffuse = ToColor(parts, material.Diffuse.A);
                        break;
                    case "Ka":
                        if (material != null)
                            material.Ambient = ToColor(parts, 255);
                        break;
                    case "Ks":
                        if (material != null)
                            material.Specular = ToColor(parts, 255);
                        break;
                    case "Ns":
                        if (material != null)
                            material.Shininess = (float)Parse(parts[1]);
                        break;
                    case "d":
                        if (material != null)
                            material.Diffuse = Color.FromArgb((int)Math.Round(255 * Clamp(Parse(parts[1]))), material.Diffuse);
                        break;
                    case "map_Kd":
                        string image = Path.Combine(Path.GetDirectoryName(mtlFile), parts[parts.Length - 1]);
                        if (material != null && File.Exists(image))
                            material.TextureImage = new Bitmap(image);
                        break;
                }
            }
        }

        private static Color ToColor(string[] parts, int alpha)
        {
            double r = Parse(parts[1]);
            double g = parts.Length > 2 ? Parse(parts[2]) : r;
            double b = parts.Length > 3 ? Parse(parts[3]) : r;
            return Color.FromArgb(alpha, (int)Math.Round(255 * Clamp(r)), (int)Math.Round(255 * Clamp(g)), (int)Math.Round(255 * Clamp(b)));
        }

        private static double Clamp(double value)
        {
            return Math.Max(0, Math.Min(1, value));
        }

        private static double Parse(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>The vertices and triangles of one mesh being read; a vertex is a position with its texture coordinate.</summary>
        private sealed class MeshPart
        {
            private readonly Dictionary<(int, int), int> _index = new Dictionary<(int, int), int>();

            public MeshPart(string materialName)
            {
                MaterialName = materialName;
            }

            public string MaterialName { get; }

            public List<Point3D> Vertices { get; } = new List<Point3D>();

            public List<PointF> TextureCoords { get; } = new List<PointF>();

            public List<IndexTriangle> Triangles { get; } = new List<IndexTriangle>();

            public bool HasTextureCoords { get; private set; }

            /// <summary>The mesh index of a face corner "v", "v/vt", "v//vn" or "v/vt/vn" (1-based, negative counts from the end).</summary>
            public int Corner(string token, List<Point3D> positions, List<PointF> textureCoords)
            {
                string[] indices = token.Split('/');
                int v = Resolve(indices[0], positions.Count);
                int vt = indices.Length > 1 && indices[1].Length > 0 ? Resolve(indices[1], textureCoords.Count) : -1;
                if (!_index.TryGetValue((v, vt), out int i))
                {
                    i = Vertices.Count;
                    _index.Add((v, vt), i);
                    Point3D p = positions[v];
                    Vertices.Add(new Point3D(p.X, p.Y, p.Z));
                    TextureCoords.Add(vt >= 0 ? textureCoords[vt] : PointF.Empty);
                    HasTextureCoords |= vt >= 0;
                }
                return i;
            }

            private static int Resolve(string token, int count)
            {
                int i = int.Parse(token, CultureInfo.InvariantCulture);
                return i < 0 ? count + i : i - 1;
            }
        }
    }
}
