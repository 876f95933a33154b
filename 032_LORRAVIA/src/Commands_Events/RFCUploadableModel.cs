/*
 * Wraps a set of meshes and a material in an UploadableModel for the CAD viewer protocol,
 * flattening them into the plain arrays the model carries. Assigning Mesh rebuilds the vertices,
 * triangle indices, per-vertex normals and UVs, with one array per mesh. Assigning Mat rebuilds
 * model.material from the texture image and diffuse colour. Both constructors create model and its
 * geometry before using the setters, since the setters write into them.
 */
using CADViewerComProtocol;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using System.Drawing;
using System.Linq;
using Material = devDept.Graphics.Material;

namespace LORRAVIA.Commands_Events
{
    public class RFCUploadableModel
    {
        private Mesh[] mesh;
        private Material mat;
        /// <summary>
        /// Each of the four arrays holds one slot per mesh, so index k in vertices, tris, normals
        /// and UVs all describe mesh k.
        /// </summary>
        public Mesh[] Mesh
        {
            get { return mesh; }
            set
            {
                mesh = value;
                model.geometry.vertices = new float[value.Length][];
                model.geometry.tris = new int[value.Length][];
                model.geometry.normals = new float[value.Length][];
                model.geometry.UVs = new float[value.Length][];
                for (int index = 0; index < value.Length; index++)
                {
                    model.geometry.UVs[index] = new float[value[index].Vertices.Length * 2];
                    // TextureCoords is read three per triangle (index2 * 3 + corner) and written
                    // to that corner's vertex slot, two floats per vertex. For example, triangle 1
                    // with V1 = 4 copies TextureCoords[3] into UVs[8] and UVs[9]. A vertex shared
                    // by several triangles keeps the last triangle's value, and a vertex used by
                    // none stays 0,0.
                    for (int index2 = 0; index2 < value[index].Triangles.Length; index2++)
                    {
                        model.geometry.UVs[index][value[index].Triangles[index2].V1 * 2] = value[index].TextureCoords[index2 * 3].X;
                        model.geometry.UVs[index][value[index].Triangles[index2].V1 * 2 + 1] = value[index].TextureCoords[index2 * 3].Y;
                        model.geometry.UVs[index][value[index].Triangles[index2].V2 * 2] = value[index].TextureCoords[index2 * 3 + 1].X;
                        model.geometry.UVs[index][value[index].Triangles[index2].V2 * 2 + 1] = value[index].TextureCoords[index2 * 3 + 1].Y;
                        model.geometry.UVs[index][value[index].Triangles[index2].V3 * 2] = value[index].TextureCoords[index2 * 3 + 2].X;
                        model.geometry.UVs[index][value[index].Triangles[index2].V3 * 2 + 1] = value[index].TextureCoords[index2 * 3 + 2].Y;
                    }
                    model.geometry.vertices[index]  = VertsToFloatArray(value[index]);
                    model.geometry.tris[index] = TrisToIntArray(value[index]);
                    model.geometry.normals[index] = NormalsToFloatArray(value[index]);
                }
            }
        }
        public Material Mat
        {
            get { return mat; }
            set
            {
                mat = value;
                model.material = new CADViewerComProtocol.Material();
                if (mat.TextureImage != null)
                {
                    ImageConverter converter = new ImageConverter();
                    // ImageConverter encodes the image as a byte array in an image file format,
                    // which is sent as a byte list.
                    model.material.textures = ((byte[])converter.ConvertTo(mat.TextureImage, typeof(byte[]))).ToList();
                }
                // The channel values of Diffuse are copied as floats without scaling.
                model.material.materialColors = new float[] { mat.Diffuse.R, mat.Diffuse.G, mat.Diffuse.B };
            }
        }

        public UploadableModel model;

        public RFCUploadableModel(Mesh[] m, Material mat)
        {
            model = new UploadableModel();
            model.geometry = new Geometry();
            model.material = new CADViewerComProtocol.Material();

            // Mesh is assigned before Mat, and each setter fills its own part of model;
            // model.geometry must already exist when Mesh is set.
            Mesh = m;
            Mat = mat;
        }

        /// <summary>
        /// This overload wraps a single mesh and fills model.material through Mat.
        /// </summary>
        public RFCUploadableModel(Mesh m, Material mat)
        {
            model = new UploadableModel();
            model.geometry = new Geometry();
            Mesh = new Mesh[] { m };
            Mat = mat;
        }

        public int[] TrisToIntArray(Mesh m)
        {
           
            // Three indices per triangle in V1, V2, V3 order, so triangle i occupies entries 3i to
            // 3i+2.
            int[] retVal = new int[m.Triangles.Length * 3];
            int index = 0;
            for (int i = 0; i < m.Triangles.Length; i++)
            {
                retVal[index] = m.Triangles[i].V1;
                index++;
                retVal[index] = m.Triangles[i].V2;
                index++;
                retVal[index] = m.Triangles[i].V3;
                index++;
            }
            return retVal;
        }

        public float[] VertsToFloatArray(Mesh m)
        {
            // Coordinates are narrowed from double to float and interleaved as X, Y, Z per vertex.
            float[] retVal = new float[m.Vertices.Length * 3];
            int index = 0;
            for (int i = 0; i < m.Vertices.Length; i++)
            {
                retVal[index] = (float)m.Vertices[i].X;
                index++;
                retVal[index] = (float)m.Vertices[i].Y;
                index++;
                retVal[index] = (float)m.Vertices[i].Z;
                index++;
            }
            return retVal;
        }

        public float[] NormalsToFloatArray(Mesh m)
        {
            // m.Normals is read one per triangle, and each triangle's normal is added to its three
            // vertices without normalising. A vertex on triangles with normals (0,0,1) and (0,1,0)
            // gets (0,1,1).
            devDept.Geometry.Vector3D[] normals = new devDept.Geometry.Vector3D[m.Vertices.Length];
            for (int i = 0; i < m.Triangles.Length; i++)
            {
                if (normals[m.Triangles[i].V1] == null)
                    normals[m.Triangles[i].V1] = new devDept.Geometry.Vector3D(0, 0, 0);
                normals[m.Triangles[i].V1] += m.Normals[i];
                if (normals[m.Triangles[i].V2] == null)
                    normals[m.Triangles[i].V2] = new devDept.Geometry.Vector3D(0, 0, 0);
                normals[m.Triangles[i].V2] += m.Normals[i];
                if (normals[m.Triangles[i].V3] == null)
                    normals[m.Triangles[i].V3] = new devDept.Geometry.Vector3D(0, 0, 0);
                normals[m.Triangles[i].V3] += m.Normals[i];

            }
            float[] retval = new float[m.Vertices.Length * 3];
            for (int i = 0; i < normals.Length; i++)
            {
                // Vertices that no triangle references keep zero normals in the output.
                if (normals[i] == null) continue;
                retval[i * 3] = (float)normals[i].X;
                retval[i * 3 + 1] = (float)normals[i].Y;
                retval[i * 3 + 2] = (float)normals[i].Z;
            }
            return retval;
        }



    }
}
