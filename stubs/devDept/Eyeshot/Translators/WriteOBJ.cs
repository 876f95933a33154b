// Stand-in for devDept.Eyeshot.Translators.WriteOBJ (outside library not served by any registry): the Wavefront OBJ writer: writes the meshes among the entities (vertices, texture coordinates, triangles, one object each) and, when materials are given, an MTL file with their colours and diffuse texture images.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot.Translators
{

    public class WriteOBJ : WriteFileAsync
    {
        private readonly WriteParamsWithMaterials _parameters;

        /// <summary>
        /// Entities other than meshes are skipped here; nothing in this stub tessellates them.
        /// </summary>
        public WriteOBJ(WriteParamsWithMaterials parameters, string fileName)
            : base(fileName)
        {
            _parameters = parameters;
        }

        public override void DoWork()
        {
            Mesh[] meshes = _parameters.Entities.OfType<Mesh>().ToArray();
            bool withMaterials = _parameters.Materials != null && _parameters.Materials.Count > 0;
            string mtlFile = Path.ChangeExtension(FileName, ".mtl");

            using (var writer = new StreamWriter(FileName, false, new UTF8Encoding(false)))
            {
                if (withMaterials)
                    writer.WriteLine("mtllib " + Path.GetFileName(mtlFile));
                int vertexBase = 1, textureBase = 1;
                for (int m = 0; m < meshes.Length; m++)
                {
                    Mesh mesh = meshes[m];
                    bool textured = mesh.TextureCoords != null && mesh.TextureCoords.Length == mesh.Vertices.Length;
                    writer.WriteLine("o mesh" + (m + 1));
                    foreach (Point3D p in mesh.Vertices)
                        writer.WriteLine("v " + F(p.X) + " " + F(p.Y) + " " + F(p.Z));
                    if (textured)
                        foreach (var uv in mesh.TextureCoords)
                            writer.WriteLine("vt " + F(uv.X) + " " + F(uv.Y));
                    if (withMaterials && !string.IsNullOrEmpty(mesh.MaterialName))
                        writer.WriteLine("usemtl " + mesh.MaterialName);
                    foreach (IndexTriangle t in mesh.Triangles)
                        writer.WriteLine("f " + Corner(t.V1, vertexBase, textured, textureBase) + " " + Corner(t.V2, vertexBase, textured, textureBase) + " " + Corner(t.V3, vertexBase, textured, textureBase));
                    vertexBase += mesh.Vertices.Length;
                    if (textured)
                        textureBase += mesh.Vertices.Length;
                }
            }

            if (withMaterials)
                WriteMaterials(mtlFile);
            int skipped = _parameters.Entities.Length - meshes.Length;
            Log = "Wrote " + meshes.Length + " mesh(es) to " + FileName + (skipped > 0 ? "; skipped " + skipped + " entity(ies) that are not meshes." : ".");
        }

        private void WriteMaterials(string mtlFile)
        {
            using (var writer = new StreamWriter(mtlFile, false, new UTF8Encoding(false)))
            {
                foreach (Material material in _parameters.Materials)
                {
                    writer.WriteLine("newmtl " + material.Name);
                    writer.WriteLine("Ka " + C(material.Ambient.R) + " " + C(material.Ambient.G) + " " + C(material.Ambient.B));
                    writer.WriteLine("Kd " + C(material.Diffuse.R) + " " + C(material.Diffuse.G) + " " + C(material.Diffuse.B));
                    writer.WriteLine("Ks " + C(material.Specular.R) + " " + C(material.Specular.G) + " " + C(material.Specular.B));
                    writer.WriteLine("Ns " + F(material.Shininess));
                    writer.WriteLine("d " + C(material.Diffuse.A));
                    if (material.TextureImage != null)
                    {
                        string image = Path.GetFileNameWithoutExtension(mtlFile) + "_" + material.Name + ".png";
                        material.TextureImage.Save(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(mtlFile)), image), System.Drawing.Imaging.ImageFormat.Png);
                        writer.WriteLine("map_Kd " + image);
                    }
                }
            }
        }

        private static string Corner(int index, int vertexBase, bool textured, int textureBase)
        {
            return textured ? (index + vertexBase) + "/" + (index + textureBase) : (index + vertexBase).ToString(CultureInfo.InvariantCulture);
        }

        private static string C(byte component)
        {
            return F(component / 255.0);
        }

        private static string F(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
