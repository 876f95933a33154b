/*
 * Imports DXF or DWG drawings as DFN data grouped by layer, plus helpers to check a file extension
 * and to shift imported geometry by an offset. ImportDXFDWG gives each kept entity an explicit
 * colour from a same-named material or its layer, gathers entities per layer, and records block
 * references whose blocks exist in the file. Each layer's entities are then merged into one smooth
 * mesh, and the layer's entity count becomes its NumberOfFractures. The offset overloads call the
 * plain importers and then translate every result in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

using devDept.Geometry;
using devDept.Graphics;

using System.IO;

using System.Windows;

namespace DFN3DModel
{
    public partial class DFNImport
    {
        /// <summary>
        /// Per-layer result of ImportDXFDWG: at most one merged mesh, each referenced block mapped
        /// to the last reference seen for it, the colour of the layer's last entity, and its entity
        /// count.
        /// </summary>
        public class DXFDWGLayerData
        {
            public IList<Entity> MeshEntities { get; set; } = new List<Entity>();
            public IDictionary<Block, BlockReference> Blocks { get; set; } = new Dictionary<Block, BlockReference>();

            public DXFDWGLayerData(string nm)
            {
                Name = nm;
            }
            public string Name { get; set; }
            public System.Drawing.Color Colour { get; set; }
            public int NumberOfFractures { get; set; }
        }

        /// <summary>
        /// Compares ordinally with Path.GetExtension, which includes the dot, so
        /// IsFileType("a.stl", ".stl") is true but "stl" or ".STL" don't match; an exception from
        /// Path.GetExtension yields false.
        /// </summary>
        public static bool IsFileType(string filename, string file_extension)
        {
            try
            {
                string ext = Path.GetExtension(filename);
                return ext == file_extension;
            }
            catch (Exception _e) { }
            return false;
        }

        /// <summary>
        /// As ImportDXFDWG, with each layer's meshes and block references moved by offset (from the
        /// file's coordinates into the project's).
        /// </summary>
        public static bool ImportDXFDWG(string filename, Vector3D offset, ref IList<DXFDWGLayerData> lyr_dfn)
        {
            // lyr_dfn is passed on as out, so whatever list the caller passed in is replaced.
            bool imported = ImportDXFDWG(filename, out lyr_dfn);
            foreach (var layer in lyr_dfn)
            {
                foreach (var entity in layer.MeshEntities)
                    entity.Translate(offset);
                foreach (var reference in layer.Blocks.Values)
                    reference.Translate(offset);
            }
            return imported;
        }

        /// <summary>
        /// As ImportOBJ, with the DFNs moved by offset (from the file's coordinates into the
        /// project's).
        /// </summary>
        public static bool ImportOBJ(string filename, Vector3D offset, ref IList<Entity> dfns)
        {
            bool imported = ImportOBJ(filename, out dfns);
            foreach (var entity in dfns)
                entity.Translate(offset);
            return imported;
        }

        /// <summary>
        /// As ImportSTL, with the DFNs moved by offset (from the file's coordinates into the
        /// project's).
        /// </summary>
        public static bool ImportSTL(string filename, Vector3D offset, ref IList<Entity> dfns)
        {
            bool imported = ImportSTL(filename, out dfns);
            foreach (var entity in dfns)
                entity.Translate(offset);
            return imported;
        }

        public static bool ImportDXFDWG(string filename, out IList<DXFDWGLayerData> lyr_dfn)
        {
            ReadAutodesk readFile = new ReadAutodesk(filename);
            readFile.DoWork();
            lyr_dfn = new List<DXFDWGLayerData>();

            //Store all the mesh in a material-BlockReference pair
            Dictionary<string, DXFDWGLayerData> lyr_dfnData = new Dictionary<string, DXFDWGLayerData>();

            if (!readFile.Entities.Any())
            {             
                return false;
            }
            //filter the entities for meshes
            Dictionary<string, List<Entity>> entities_per_layer = new Dictionary<string, List<Entity>>();

            // Both are keyed by name; ToDictionary throws if two materials or two layers share a
            // name.
            Dictionary<string, Material> materials_dic = (readFile.Materials).ToDictionary(m => m.Name);
            Dictionary<string, Layer> layers_dic = readFile.Layers.ToDictionary(m => m.Name);
            foreach (var entity in readFile.Entities)
            {
                // Every entity except a reference to DFNSetModel's bounding-box block is kept,
                // other block references included.
                if (!(entity is BlockReference blockref) || !String.Equals(blockref.BlockName, DFNSetModel.BoundingBoxBlockName))
                {
                    // A material named like the entity's layer wins over the layer colour and is
                    // applied whatever the entity's ColorMethod; the layer colour is used only for
                    // byLayer entities.
                    if (materials_dic.ContainsKey(entity.LayerName))
                    {
                        entity.ColorMethod = colorMethodType.byEntity;
                        entity.Color = readFile.Materials[entity.LayerName].Ambient;
                    }
                    else if (layers_dic.ContainsKey(entity.LayerName) && entity.ColorMethod == colorMethodType.byLayer)
                    {
                        entity.ColorMethod = colorMethodType.byEntity;
                        entity.Color = readFile.Layers[entity.LayerName].Color;
                    }
          
                    if (!entities_per_layer.ContainsKey(entity.LayerName))
                    {
                        entities_per_layer[entity.LayerName] = new List<Entity>();
                    }
                    entities_per_layer[entity.LayerName].Add(entity);
                    if (!lyr_dfnData.ContainsKey(entity.LayerName))
                    {
                        lyr_dfnData[entity.LayerName] = new DXFDWGLayerData(entity.LayerName);
                    }
                    // Overwritten per entity, so the layer keeps the last entity's colour.
                    lyr_dfnData[entity.LayerName].Colour = entity.Color;

                    // References to blocks the file lacks stay in the entity list but not in
                    // Blocks.
                    if (entity is BlockReference br && readFile.Blocks.Contains(br.BlockName))
                    {
                        var block = readFile.Blocks[br.BlockName];
                        lyr_dfnData[entity.LayerName].Blocks[block] = br;
                    }

                }
            }
            foreach (var layer_entities in entities_per_layer)
            {
                var layer_name = layer_entities.Key;
                var entities = layer_entities.Value;
                // All the layer's entities, block references included, go to ToUnWeldMesh; e.g. a
                // layer with 12 entities whose mesh has triangles gets NumberOfFractures 12, while
                // one whose mesh has none gets no mesh and stays at 0.
                Mesh mesh = entities.ToUnWeldMesh(Mesh.natureType.Smooth);
                if (mesh.Triangles != null && mesh.Triangles.Any())
                {
                    mesh.LayerName = layer_name;
                    lyr_dfnData[layer_name].MeshEntities.Add(mesh);
                    if(lyr_dfnData.ContainsKey(layer_name))
                    {
                        lyr_dfnData[layer_name].NumberOfFractures += entities.Count; 
                    }
                    else
                    {
                        lyr_dfnData[layer_name].NumberOfFractures = entities.Count; 
                    }
                }
            }
            // True only if every layer has a mesh or a block; otherwise lyr_dfn stays empty. If
            // every entity was a bounding-box reference no layer exists, All is vacuously true,
            // and the result is true with an empty list.
            if (lyr_dfnData.All(lm => lm.Value.MeshEntities.Any() || lm.Value.Blocks.Any()))
            {
                lyr_dfn = lyr_dfnData.Values.ToList();
                return true;
            }
            return false;
        }
    }
}
