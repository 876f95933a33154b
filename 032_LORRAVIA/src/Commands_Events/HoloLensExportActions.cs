/*
 * Turns the geometry selected in a CAD document into a JSON byte packet for HoloLens viewing.
 * GetModelsToExport walks the selection and finds each node's view. It passes the node to
 * ProcessGeometryNode, which picks the colour for the current stage and dispatches through
 * ProcessEntity to a per-type converter. Each converter fills a shared OutputVars with meshes
 * split against LIMIT by Geometer.SplitMeshByMaxVs or ContourSurfaceMesh.SplitContourPolygons,
 * plus one material; the caller wraps these in an RFCUploadableModel and adds its model to the
 * packet. Contour meshes instead get a one-pixel-high colour strip texture from
 * AddContourSurfaceMesh, and each polygon's U coordinate picks its colour.
 */
using CADViewerComProtocol;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Material = devDept.Graphics.Material;

namespace LORRAVIA.Commands_Events
{
    public class HoloLensExportActions
    {
        /// <summary>
        /// Vertex cap passed to every mesh split below, so all exported pieces are sized against
        /// this one value.
        /// </summary>
        const int LIMIT = 32768;

        /// <summary>
        /// Progress is reported only in the range 0 to 49. A node that fails conversion is reported
        /// in a message box and left out, and the loop goes on to the next node.
        /// </summary>
        public byte[] GetModelsToExport(CADDocumentViewModel view, Progress<int> progress, Progress<string> progressString)
        {
            GeometryNode[] selected = view.CADProj?.GeomGraph?.GeometryDisplayControl?.SelectedGeometry?.OfType<GeometryNode>().ToArray();
            CADProjectViewContext projectView = view.CADProjectViewContext;


            DataPacket dataPacket = new DataPacket();
            dataPacket.data = new List<DataBase>();
            dataPacket.packetName = view.Proj.Title;

            // One OutputVars is reused for every node and reset at the start of each pass; the
            // converters then replace both of its fields through out parameters.
            OutputVars ps = new OutputVars();
            for(int i=0;i<selected.Length;i++)
            {
                ps.ents.Clear();
                ps.mat = null;

                GeometryNode geo = selected[i];
                GeometryNodeView gnv;
                if (!projectView.GeometryToViewedGeometry.TryGetValue(geo, out gnv)) continue;

                // Nodes with no view or no entity are skipped silently, and, like nodes that fail
                // below through continue, they report no progress.
                if (ExtractEntityFromGnv(gnv) == null) continue;

                try
                {
                    if (!ProcessGeometryNode(geo, projectView, ps))
                    {
                        MessageBox.Show("Error: " + geo.Name + " is not supported for HoloLens export.");
                        continue;
                    }

                    // The constructor converts the meshes and material into og.model at once, so
                    // only model goes into the packet.
                    RFCUploadableModel og = new RFCUploadableModel(ps.ents.ToArray(), ps.mat);
                    og.model.units = view.Proj.Units.Name;
                    og.model.text = GetEntityName(gnv);
                    og.model.guid = gnv.getUIDFromModel();
                    // IsEntityResults returns false here, so every model is tagged as geology
                    // unless a subclass overrides it.
                    og.model.modelType = IsEntityResults(gnv) ? UploadableModel.ModelType.contourResults : UploadableModel.ModelType.geology;
                    og.model.clearAll = false;
                    dataPacket.data.Add(og.model);
                }
                catch (Exception c)
                {
                    // Any exception from conversion or wrapping lands here; unlike the
                    // false-return path, this one falls through to the progress report.
                    MessageBox.Show("Error: " + selected[i].Name + " is not supported for HoloLens export.");
                }
                // Integer division happens before the cast: node i = 3 of 4 gives 150 / 4 = 37, so
                // the last node reports at most 49.
                int currentProgress = (int)Math.Floor((float)(50 * i / selected.Length));
                ((IProgress<string>)progressString).Report("Processing: " + selected[i].Name);
                ((IProgress<int>)progress).Report(currentProgress);
            }

            JsonSerializerSettings settings = new JsonSerializerSettings();
            // TypeNameHandling.Objects writes each object's type name into the JSON, so a reader
            // can rebuild the concrete DataBase subclasses held in data.
            settings.TypeNameHandling = TypeNameHandling.Objects;
            string result = JsonConvert.SerializeObject(dataPacket, settings);
            // Encoding.ASCII replaces any non-ASCII character, for example in a title or node
            // name, with '?'.
            return System.Text.Encoding.ASCII.GetBytes(result);

        }

        protected virtual bool ProcessGeometryNode(GeometryNode gn, CADProjectViewContext proj_view, OutputVars ps)
        {
            GeometryNodeView gnv;

            if (!proj_view.GeometryToViewedGeometry.TryGetValue(gn, out gnv)) return false;

            Entity ent = ExtractEntityFromGnv(gnv);
            if (ent == null) return false;

            Stage stage = proj_view.CurrentStage;
            PropertyData data;
            // Falls back to white when the node has no property entry for the current stage or
            // that entry is null.
            System.Drawing.Color materialColour = ((gn.AppliedProperties.TryGetValue(stage, out data) && (data != null)) ? ColourManagement.ConvertColour(data.Colour) : System.Drawing.Color.White);

            return ProcessEntity(ent, materialColour, ps);
        }

        /// <summary>
        /// The type tests run in order, so an entity that matches more than one branch takes the
        /// first. One that matches none returns false and leaves ps untouched.
        /// </summary>
        protected virtual bool ProcessEntity(Entity ent, System.Drawing.Color materialColour, OutputVars ps)
        {
            bool result = false;

            if (ent as ContourSurfaceMesh!=null)
            {
                result = ProcessContourSurfaceMesh(ent as ContourSurfaceMesh, out ps.ents, out ps.mat);
            }
            else if(ent as Solid!=null)
            {
                result = ProcessSolid(ent as Solid, materialColour, out ps.ents, out ps.mat);
            }
            else if(ent as SubSelectableMesh!=null || ent as Mesh !=null)
            {
                result = ProcessSubMeshOrMesh(ent as Mesh, materialColour, out ps.ents, out ps.mat);
            }

            return result;
        }

        protected virtual Entity ExtractEntityFromGnv(GeometryNodeView gnv)
        {
            // Returns null if the view, its viewed geometry or the entity is missing; callers
            // treat null as unsupported.
            return gnv?.ViewedGeometry?.Entity;
        }

        protected virtual bool IsEntityResults(GeometryNodeView gnv)
        {
            return false;
        }

        protected virtual string GetEntityName(GeometryNodeView gnv)
        {
            return gnv.getNameFromModel();
        }

        /// <summary>
        /// Each dictionary in cpolys maps a contour interval index to its polygons and becomes one
        /// output mesh, and all meshes share the strip texture. Returns false with null outputs
        /// when the range or list is missing or empty, or when no interval has a real colour.
        /// </summary>
        public static bool AddContourSurfaceMesh(IList<IReadOnlyDictionary<int, List<ContourPolygon>>> cpolys, ContourRange range,
            out System.Drawing.Image texture, out List<Mesh> output)
        {            
            output = null;
            texture = null;
            if (range is null || cpolys is null) return false;
            if (range.ThisStageDistr.num_data == 0 || cpolys.Count == 0) return false;
            Dictionary<System.Windows.Media.Color, int> colourMap = new Dictionary<System.Windows.Media.Color, int>();
            // First pass assigns strip indices in first-seen order. NO_DATA_COLOUR gets no slot,
            // so the second pass leaves polygons with that colour out.
            foreach (var c1 in cpolys.SelectMany(a => a))
            {
                System.Windows.Media.Color c = range.getColourForIntervalIndex(c1.Key);
                if (c == ContourRange.NO_DATA_COLOUR || colourMap.ContainsKey(c)) continue;
                colourMap.Add(c, colourMap.Count);
            }
            if (colourMap.Count == 0) return false;
            output = new List<Mesh>();
            foreach (IReadOnlyDictionary<int, List<ContourPolygon>> cpoly in cpolys)
            {
                List<Point3D> pts = new List<Point3D>();
                List<IndexTriangle> tri = new List<IndexTriangle>();
                List<System.Drawing.PointF> txcord = new List<PointF>();
                foreach (var c1 in cpoly)
                {
                    System.Windows.Media.Color c = range.getColourForIntervalIndex(c1.Key);
                    
                    int cord;
                    if (!colourMap.TryGetValue(c, out cord)) continue;
                    for (int i = 0; i < c1.Value.Count; i++)
                    {
                        if(c1.Value[i].Vertices.Length<3)continue;
                        Plane pl = null;
                        // The plane comes from the first three consecutive vertices whose normal
                        // is non-zero, that is, not collinear; a polygon with no such triple is
                        // dropped.
                        for (int j = 0; j < c1.Value[i].Vertices.Length - 2; j++)
                        {
                            Plane pl1 = new Plane(c1.Value[i].Vertices[j], c1.Value[i].Vertices[j + 1], c1.Value[i].Vertices[j + 2]);

                            if (!pl1.AxisZ.IsZero)
                            {
                                pl = pl1;
                                break;
                            }
                        }
                        if (pl == null) continue;
                        Point3D[] pts1 = c1.Value[i].Vertices;
                        Mesh tempMesh = MeshUtility.TriangulatePlanar(pl, pts1, null, null, null);
                        if (tempMesh?.Triangles == null) continue;
                        if (tempMesh?.Vertices == null) continue;
                        // Mapping is applied so that TextureCoords exists; every coordinate is
                        // then overwritten with the interval's strip position.
                        tempMesh.ApplyTextureMapping(textureMappingType.Cubic, 1, 1);
                        if (tempMesh.TextureCoords == null) continue;
                        for (int j = 0; j < tempMesh.TextureCoords.Length; j++)
                        {
                            // U selects the colour pixel: with 4 colours, index 2 gives 0.5, while
                            // index 0 gives 0, which is raised to 0.01. V stays 0 because the
                            // strip is one pixel high.
                            tempMesh.TextureCoords[j].X = (float)cord / (colourMap.Count);
                            if (tempMesh.TextureCoords[j].X <= 0) tempMesh.TextureCoords[j].X = 0.01f;
                            tempMesh.TextureCoords[j].Y = 0.0f;
                        }
                        for (int j = 0; j < tempMesh.Triangles.Length; j++)
                        {
                            // Indices are shifted by the count of vertices already gathered, so a
                            // triangle that pointed at this polygon's vertex 0 points at that
                            // vertex's position in pts after appending.
                            tempMesh.Triangles[j].V1 += pts.Count;
                            tempMesh.Triangles[j].V2 += pts.Count;
                            tempMesh.Triangles[j].V3 += pts.Count;
                        }
                        tri.AddRange(tempMesh.Triangles);
                        pts.AddRange(tempMesh.Vertices);
                        txcord.AddRange(tempMesh.TextureCoords);
                    }
                }
                Mesh me = new Mesh(pts, tri);
                me.ApplyTextureMapping(textureMappingType.Cubic, 1, 1);
                // Replaces the coordinates from the mapping call with the gathered strip
                // positions, which were appended in step with pts.
                me.TextureCoords = txcord.ToArray();
                output.Add(me);
            }
            // One pixel per distinct colour; pixel j is drawn in the j-th key's colour, and alpha
            // is dropped.
            Bitmap bmp = new Bitmap(colourMap.Count(), 1);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                System.Windows.Media.Color[] colours = colourMap.Keys.ToArray();
                for (int j = 0; j < colours.Length; j++)
                {
                    g.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.FromArgb(colours[j].R, colours[j].G, colours[j].B)),
                        j, 0, 1, 1);
                }
            }
            texture = bmp;
            return output.Count == cpolys.Count;
        }

        protected bool ProcessSubMeshOrMesh(Mesh ent, System.Drawing.Color materialColor, out List<Mesh> ents, out Material mat)
        {
            ents = new List<Mesh>();
            mat = new Material("");
            // Only the first polygon mesh returned by GetPolygonMeshes is exported.
            List<Mesh> split = Geometer.SplitMeshByMaxVs(ent.GetPolygonMeshes()[0], LIMIT);
            if (split == null) return false;
            // One generated name is applied to every split piece, so all pieces refer to a single
            // material.
            string uid = Guid.NewGuid().ToString();
            foreach (var c in split)
            {
                c.ApplyMaterial(uid, textureMappingType.Cubic, 1, 1);
                ents.Add(c);
            }
            // The material is replaced only after splitting succeeds, and it carries the stage
            // colour.
            mat = new Material("", materialColor);
            return true;
        }

        protected bool ProcessSolid(Solid ent, System.Drawing.Color materialColor, out List<Mesh> ents, out Material mat)
        {
            ents = new List<Mesh>();
            mat = new Material("");
            // The output of ConvertToMesh(true) goes through the same split and shared-name steps
            // as plain meshes.
            List<Mesh> split = Geometer.SplitMeshByMaxVs(ent.ConvertToMesh(true), LIMIT);
            if (split == null) return false;
            string uid = Guid.NewGuid().ToString();
            foreach (var c in split)
            {
                c.ApplyMaterial(uid, textureMappingType.Cubic, 1, 1);
                ents.Add(c);
            }
            mat = new Material("", materialColor);
            return true;
        }

        protected bool ProcessContourSurfaceMesh(ContourSurfaceMesh ent, out List<Mesh> ents, out Material mat)
        {
            ContourSurfaceMesh contourSurfaceMesh = ent;
            System.Drawing.Image texture;
            List<Mesh> meshes;

            ContourRange range = contourSurfaceMesh.GetContourRange();
            mat = new Material("");
            ents = new List<Mesh>();

            // Polygons are split against LIMIT first, and each resulting group becomes one mesh
            // coloured through the strip texture.
            if (!AddContourSurfaceMesh(ContourSurfaceMesh.SplitContourPolygons(contourSurfaceMesh.ContourPolygons, range, LIMIT),
                                        range, out texture, out meshes))
            {
                MessageBox.Show("Error: Could not convert into exportable mesh");
                return false;
            }
            // All pieces again share one material name; here the Material carries the strip
            // texture rather than a colour.
            string materialName = Guid.NewGuid().ToString();
            foreach (var c in meshes)
            {
                c.MaterialName = materialName;
                ents.Add(c);
            }
            mat = new Material("", texture);
            return true;
        }

        /// <summary>
        /// Carries a converter's meshes and material back to GetModelsToExport; the converters
        /// replace both fields rather than adding to them.
        /// </summary>
        protected class OutputVars
        {
            public List<Mesh> ents;
            public Material mat;
            public OutputVars()
            {
                ents = new List<Mesh>();
                mat = new Material("");
            }
        }
    }

}
