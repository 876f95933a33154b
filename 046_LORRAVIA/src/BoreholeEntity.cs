/*
 * Builds a borehole as a mesh by stacking one cylinder per layer from the data's TopLocation along
 * its Direction. Setting BoreholeData rebuilds the geometry straight away. In preview mode the
 * cylinders become one coloured-triangle mesh over a shared vertex list, drawn with an untextured
 * Phong shader. Otherwise the cylinders are merged and welded into a single mesh. Hidden-line and
 * silhouette drawing are overridden to draw nothing.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Color = System.Drawing.Color;
using System.Windows.Media;

namespace LORRAVIA
{
    public class BoreholeEntity : Mesh, IApplyTextureWhenSetAsViewedGeometry
    {
        public const double DEFAULT_RADIUS = 0.1;
        public const int DEFAULT_SLICES = 16;

        public bool preview;
        public bool is_selected;

        /// <summary>
        /// Mixes each channel linearly as color*amount + backColor*(1-amount); for example R=200
        /// over black at 0.75 gives 150. The result is built from RGB only, so it is opaque
        /// whatever the input alpha.
        /// </summary>
        public static Color BlendColor(System.Windows.Media.Color color, Color backColor, double amount)
        {
            byte r = (byte)((color.R * amount) + backColor.R * (1 - amount));
            byte g = (byte)((color.G * amount) + backColor.G * (1 - amount));
            byte b = (byte)((color.B * amount) + backColor.B * (1 - amount));
            return Color.FromArgb(r, g, b);
        }

        public bool ApplyTextureWhenSetAsViewedGeometry
        {
            get
            {
                return false;
            }
        }
        private BoreholeData _boreholeData;

        public BoreholeEntity(BoreholeData data, bool preview_ = true, bool is_selected_ = false) : base(natureType.MulticolorPlain)
        {
            preview = true;
            is_selected = is_selected_;
            // Must come after is_selected is assigned, because this setter regenerates the mesh
            // and preview colouring reads is_selected.
            BoreholeData = data;
        }

        protected override void DrawHiddenLines(DrawParams data)
        {
        }
          
        protected override void DrawSilhouettes(DrawSilhouettesParams data)
        {
        }

        protected override void Render(RenderParams data)
        {
            if (preview)
            {
                // Preview meshes carry per-triangle colours, so they are drawn with the untextured
                // Phong shader before the base rendering runs.
                data.RenderContext.SetShader(shaderType.PhongNoTexture, null, false);
            }
        
            base.Render(data);
        }

        public void GenerateMehses()
        {
            // Null data, no layers or a zero total thickness all leave the entity with empty
            // vertex and triangle arrays instead of building cylinders.
            if (_boreholeData == null || _boreholeData.BoreholeLayers.Count == 0)
            {
                Vertices = new Point3D[0];
                Triangles = new IndexTriangle[0];
                return;
            }

            double fullThickness = 0;
            foreach(var item in _boreholeData.BoreholeLayers)
            {
                fullThickness += item.Thickness;
            }
            if(fullThickness == 0)
            {
                Vertices = new Point3D[0];
                Triangles = new IndexTriangle[0];
                return;
            }

            if (preview)
            {
                GeneratePreviewLayers();
            }
            else
            {
                GenerateNonPreviewLayers();
            }
        }

        public override object Clone()
        {
            // Passes the same BoreholeData object to a new entity, so the clone rebuilds its mesh
            // from that data rather than copying vertices.
            return new BoreholeEntity(_boreholeData, preview, is_selected);
        }

        #region Non-Preview: Entities
        private void GenerateNonPreviewLayers()
        {
            // Layers are laid end to end along the unit direction. For a top of (0,0,10), a
            // direction of (0,0,-2) and thicknesses 3 and 2, the sections run from z 10 to 7 and
            // from 7 to 5.
            Point3D nextStart = _boreholeData.TopLocation;
            var direction = _boreholeData.Direction.toVector();
            direction.Normalize();

            Mesh unionedMesh = null;

            for (int i = 0; i < _boreholeData.BoreholeLayers.Count; i++)
            {
                var layer = _boreholeData.BoreholeLayers[i];
                // Layers with zero or negative thickness are skipped and do not move the next
                // start point.
                if (0 < layer.Thickness)
                {
                    Point3D start = new Point3D(nextStart.X, nextStart.Y, nextStart.Z);
                    Point3D end = start + layer.Thickness * direction;

                    Mesh sectionEntity = getBoreholeSectionEntity(start, end, layer);

                    if (sectionEntity != null)
                    {
                        if (unionedMesh == null)
                        {
                            unionedMesh = sectionEntity;
                        }
                        else
                        {
                            // Later sections are appended into the first section's mesh, which
                            // then holds the whole borehole.
                            unionedMesh.MergeWith(sectionEntity, false, true);
                        }
                    }

                    nextStart = end;
                }
            }
            // Only reached when total thickness is positive, so at least one layer has positive
            // thickness; if every cylinder creation fails, the merged mesh stays null here and the
            // entity is left empty.
            if (unionedMesh == null)
            {
                Vertices = new Point3D[0];
                Triangles = new IndexTriangle[0];
                return;
            }
            // Merges the duplicate vertices where adjacent cylinders meet at layer boundaries.
            unionedMesh.Weld();

            Vertices = unionedMesh.Vertices;
            Triangles = unionedMesh.Triangles;
            // Rebuilds the entity's graphics data after its vertices and triangles have been
            // replaced.
            Regen(0);
        }
        #endregion

        #region Preview Layers
        private void GeneratePreviewLayers()
        {
            Point3D start, end;

            var upAxis3D = _boreholeData.Direction.toVector();
            Vector3D a = new Vector3D(upAxis3D.X, upAxis3D.Y, upAxis3D.Z);
            a.Normalize();

            List<Mesh> meshes = new List<Mesh>();
            List<PropertyData> meshColors = new List<PropertyData>();

            int meshCounter = 0;
            start = null;
            end = null;

            for (int i = 0; i < _boreholeData.BoreholeLayers.Count; i++)
            {
                var layer = _boreholeData.BoreholeLayers[i];
                if (0 < layer.Thickness)
                {
                    // Only the first positive-thickness layer starts at TopLocation; each later
                    // one starts at the previous layer's end. The start still advances when a
                    // cylinder fails, so such a layer leaves a gap.
                    if (meshCounter == 0)
                    {
                        start = new Point3D(_boreholeData.TopLocation.X, _boreholeData.TopLocation.Y, _boreholeData.TopLocation.Z);
                    }
                    end = start + layer.Thickness * a;

                    Mesh sectionEntity = getBoreholeSectionEntity(start, end, layer);
                    if (sectionEntity != null)
                    {
                        meshes.Add(sectionEntity);
                        meshColors.Add(layer.Material);
                    }

                    start = end;
                    meshCounter++;
                }
            }

            // When no cylinder was built, this returns without touching Vertices or Triangles, so
            // any earlier geometry stays.
            if(meshes.Count <= 0)
            {
                return;
            }

            // build points and triangles, with indices into the shared point list
            Dictionary<Point3D, int> pointMap = new Dictionary<Point3D, int>();
            foreach (var mesh in meshes)
            {
                foreach (var point in mesh.Vertices)
                {
                    if (!pointMap.ContainsKey(point))
                    {
                        pointMap[point] = pointMap.Count;
                    }
                }
            }

            List<Point3D> allMeshPoints = new List<Point3D>();
            foreach (var point in pointMap.Keys)
            {
                allMeshPoints.Add(point);
            }


            List<ColorTriangle> allColorTriangles = new List<ColorTriangle>();
            for(int i = 0; i < meshes.Count; i++)
            {
                Mesh mesh = meshes[i];
                PropertyData material = meshColors[i];
                foreach (var t in mesh.Triangles)
                {
                    int P1 = t.V1;
                    int P2 = t.V2;
                    int P3 = t.V3;

                    Point3D p1 = mesh.Vertices[P1];
                    Point3D p2 = mesh.Vertices[P2];
                    Point3D p3 = mesh.Vertices[P3];

                    // Looks the triangle's corners up by point value, turning per-mesh indices
                    // into indices into the shared vertex list.
                    int index1 = pointMap[p1];
                    int index2 = pointMap[p2];
                    int index3 = pointMap[p3];

                    // Selected boreholes use the layer's material colour as it is. Unselected ones
                    // are blended 75% with black, which darkens each channel to three quarters,
                    // for example 200 to 150.
                    Color oldBlendedColor = Color.FromArgb(material.Colour.A, material.Colour.R, material.Colour.G, material.Colour.B);
                    if(!is_selected) {
                        oldBlendedColor = BlendColor(material.Colour, Color.Black, 0.75);
                    }

                    allColorTriangles.Add(new ColorTriangle(index1, index2, index3, oldBlendedColor));
                }
            }

            Vertices = allMeshPoints.ToArray();
            Triangles = allColorTriangles.ToArray();
            Regen(0);
        }
        #endregion

        public BoreholeData BoreholeData
        {
            get
            {
                return _boreholeData;
            }
            set
            {
                _boreholeData = value;
                GenerateMehses();
            }
        }

        public static Mesh getBoreholeSectionEntity(Point3D sectionStart, Point3D sectionEnd, ObservableIndexedBoreholeLayer layer)
        {
            // Every section gets radius 0.5 and DEFAULT_SLICES sides.
            double radius = 0.5;
            Mesh sectionEntity = null;

            try
            {
                // Any exception from cylinder creation is swallowed and null is returned, and both
                // layer builders skip null sections.
                sectionEntity = Mesh.CreateCylinder(radius, sectionStart, sectionEnd, DEFAULT_SLICES, natureType.MulticolorPlain); 
            }
            catch (Exception)
            {
               
            }
            if (sectionEntity != null)
            {
                PropertyData material = layer.Material;
                // The converted material colour is stored on the section itself, while preview
                // mode takes triangle colours from layer.Material separately.
                sectionEntity.ColorMethod = colorMethodType.byLayer;
                sectionEntity.Color = ColourManagement.ConvertColour(material.Colour);
            }
           
            return sectionEntity;
        }
    }
}
