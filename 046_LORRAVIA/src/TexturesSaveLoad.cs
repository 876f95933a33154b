/*
 * Persists three kinds of texture data of a CAD3DProject in named key-value tables of an Archiver
 * and restores them, and moves texture image files into a Textures folder next to the project
 * location. Textures are stored by UID as their own serialized bytes. Node mapping models and
 * per-node applied textures are flattened per geometry node and stage into private structs, which
 * are written with BinaryWriter and read back in the same field order. Each save gathers its
 * records, removes and recreates its table, then adds one entry per record. The node loaders
 * resolve stages by UID and reuse the last stage while consecutive records share it.
 */
using devDept.Graphics;
using LORRAVIA.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace LORRAVIA
{
    public static class TexturesSaveLoad
    {
        private const string TEXTURES_TABLE_NAME = "textures";
        /// <summary>
        /// Folder name joined to a project's directory, both when moving image files on save and
        /// when matching files to texture UIDs on load.
        /// </summary>
        public const string TEXTURE_FILES_FOLDER = "Textures";
        private const string TEXTURE_FILES_SAVE_FAILURE_MSG = "Cannot save texture files. Reason: ";


        private const string NODE_TEXTURE_MAPPING_MODELS_TABLE_NAME = "node_texture_mapping_models";
        private const string NODE_APPLIED_TEXTURES_TABLE_NAME = "node_applied_textures";

        #region Textures Save/Load

        /// <summary>
        /// The table is removed and created again before the loop, then filled with one entry per
        /// texture, keyed by UID and holding the texture's own serialized bytes.
        /// </summary>
        public static void SaveTextures(Archiver archive, CAD3DProject proj)
        {
            archive.remove_arbitrary_value_table(TEXTURES_TABLE_NAME);
            archive.create_key_value_storage(TEXTURES_TABLE_NAME);
            foreach (TextureModel texture in proj.Textures.GetAllTextures())
            {
                archive.add_key_value_to_storage(TEXTURES_TABLE_NAME, texture.UID, texture.Serialize());
            }
        }

        /// <summary>
        /// Image files are matched by UID in the Textures folder beside proj.Location. A texture
        /// archived as "t1" gets the path Textures\t1.png if that file exists, and an empty
        /// location otherwise. Returns true in every case, so errors reach the caller only as
        /// exceptions.
        /// </summary>
        public static bool LoadTextures(Archiver archive, CAD3DProject proj)
        {
            Dictionary<string, string> textureFiles = LoadTextureImageFiles(proj);

            foreach (var textureData in archive.get_all_key_value_pairs(TEXTURES_TABLE_NAME))
            {
                string texture_uid = textureData.Item1;
                byte[] texture_data = textureData.Item2;
                string texture_image_path;
                string file_location = textureFiles.TryGetValue(texture_uid, out texture_image_path) ? texture_image_path : string.Empty;
                proj.Textures.AddTexture(TextureModel.Deserialize(texture_data), file_location);
            }

            return true;
        }

        /// <summary>
        /// Moves image files lying under the old location's Textures folder into the new location's
        /// Textures folder and rewrites their paths in the project. For example, oldLocation
        /// C:\a\p.prj and newLocation C:\b\p.prj give C:\a\Textures and C:\b\Textures, so
        /// C:\a\Textures\t1.png moves to C:\b\Textures\t1.png. IO, access, argument and
        /// not-supported errors are caught, their message goes into failureMsg after the fixed
        /// prefix, and false is returned.
        /// </summary>
        public static bool SaveTextureFiles(CAD3DProject proj, string oldLocation, string newLocation, out string failureMsg)
        {
            failureMsg = string.Empty;
            bool textureFileSaveSuccess = false;

            try
            {
                IEnumerable<KeyValuePair<string, string>> imageTextures = proj.Textures.GetAllTexturesWithImagePaths();

                // Path.GetDirectoryName returns null for a root path, which makes Path.Combine
                // throw ArgumentNullException. That is an ArgumentException, so it is caught below
                // and the method returns false.
                string newTextureDirectory = Path.Combine(Path.GetDirectoryName(newLocation), TEXTURE_FILES_FOLDER);
                string oldTexturesDirectory = Path.Combine(Path.GetDirectoryName(oldLocation), TEXTURE_FILES_FOLDER);

                // Only images whose path contains the old Textures folder as an ordinal,
                // case-sensitive substring are moved; images stored elsewhere keep their paths.
                // The list is materialized before any move, so the path rewrites in the loop
                // cannot change what it enumerates.
                List<KeyValuePair<string, string>> documentTextures = imageTextures.Where(imgTex => imgTex.Key.Contains(oldTexturesDirectory)).ToList();

                // Saving to the same folder needs no move. This test is an ordinal, case-insensitive
                // string comparison, so paths differing only in case are treated as the same
                // folder.
                if (string.Equals(newTextureDirectory, oldTexturesDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // Any existing target folder is deleted with its contents first, since File.Move
                // throws IOException when the destination file already exists. A failed delete
                // only records failureMsg; the method carries on and can still return true with
                // that message set.
                if (Directory.Exists(newTextureDirectory))
                {
                    try
                    {
                        Directory.Delete(newTextureDirectory, true);
                    }
                    catch (IOException e) { failureMsg = TEXTURE_FILES_SAVE_FAILURE_MSG + e.Message; }
                    catch (UnauthorizedAccessException e) { failureMsg = TEXTURE_FILES_SAVE_FAILURE_MSG + e.Message; }
                    catch (ArgumentException e) { failureMsg = TEXTURE_FILES_SAVE_FAILURE_MSG + e.Message; }
                    catch (NotSupportedException e) { failureMsg = TEXTURE_FILES_SAVE_FAILURE_MSG + e.Message; }
                }

                // The folder is created only when at least one image will be moved, so a project
                // without such images gets no Textures folder at the new location.
                if (documentTextures.Any() && !Directory.Exists(newTextureDirectory))
                {
                    Directory.CreateDirectory(newTextureDirectory);
                }

                foreach (KeyValuePair<string, string> texture_image in documentTextures)
                {
                    string filename = Path.GetFileName(texture_image.Key);

                    // The tuple only pairs the new path with the entry's Value, which is handed to
                    // ReplaceTextureImagePath unchanged.
                    Tuple<string, string> newpath_image_pair = new Tuple<string, string>(Path.Combine(newTextureDirectory, filename), texture_image.Value);

                    // Moves and path rewrites happen one file at a time. If a move throws, the
                    // images moved before it stay at the new location with their paths already
                    // replaced, and the rest keep their old ones.
                    File.Move(texture_image.Key, newpath_image_pair.Item1);

                    proj.Textures.ReplaceTextureImagePath(texture_image.Key, newpath_image_pair.Item1, newpath_image_pair.Item2);
                }

                textureFileSaveSuccess = true;
            }
            catch (IOException e) { failureMsg = TEXTURE_FILES_SAVE_FAILURE_MSG + e.Message; }
            catch (UnauthorizedAccessException e) { failureMsg = TEXTURE_FILES_SAVE_FAILURE_MSG + e.Message; }
            catch (ArgumentException e) { failureMsg = TEXTURE_FILES_SAVE_FAILURE_MSG + e.Message; }
            catch (NotSupportedException e) { failureMsg = TEXTURE_FILES_SAVE_FAILURE_MSG + e.Message; }

            return textureFileSaveSuccess;
        }

        /// <summary>
        /// Maps file name without extension to full path for each file directly inside the Textures
        /// folder beside proj.Location. Subfolders are not searched, and a missing folder yields an
        /// empty map. Two files with the same name but different extensions make Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        private static Dictionary<string, string> LoadTextureImageFiles(CAD3DProject proj)
        {
            var result = new Dictionary<string, string>();

            var textureFileFolderLocation = Path.Combine(Path.GetDirectoryName(proj.Location), TEXTURE_FILES_FOLDER);

            if (Directory.Exists(textureFileFolderLocation))
            {

                foreach (string textureFilePathStr in Directory.GetFiles(textureFileFolderLocation))
                {
                    string texture_id = Path.GetFileNameWithoutExtension(textureFilePathStr);
                    result.Add(texture_id, textureFilePathStr);
                }

            }

            return result;
        }
        #endregion

        #region Node Texture Mapping Models Save/Load

        /// <summary>
        /// Holds one mapping model as stored for one node and stage. Serialize writes StageID,
        /// NodeID, the mapping UID, AppliedTexture, the coordinate byte count and then the
        /// coordinate bytes, and Desserialize must read them in that same order.
        /// </summary>
        private struct NodeTextureMappingModelSaveLoad
        {
            public string StageID;
            public string NodeID;
            public string TexutreMappingModelUID;
            public string AppliedTexture;
            /// <summary>
            /// Set only while reading, to know how many coordinate bytes follow; Serialize writes
            /// TextureCoordinateData.Length instead of this field.
            /// </summary>
            int TextureCoordinateBufferSize;
            public byte[] TextureCoordinateData;
            /// <summary>
            /// StageID is left null here. The caller must set it before Serialize, because
            /// BinaryWriter.Write throws ArgumentNullException for a null string.
            /// </summary>
            public static NodeTextureMappingModelSaveLoad GetInstanceFromNodeTextureMappingModel(NodeTextureMappingModel nodeTexture)
            {
                return new NodeTextureMappingModelSaveLoad()
                {
                    TexutreMappingModelUID = nodeTexture.UID,
                    AppliedTexture = nodeTexture.AppliedTexture,
                    NodeID = nodeTexture.AppliedNode,
                    TextureCoordinateData = nodeTexture.ConvertTextureCoordinatesToByteArray()
                };
            }

            public byte[] Serialize()
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(memStream))
                    {

                        writer.Write(StageID);
                        writer.Write(NodeID);
                        writer.Write(TexutreMappingModelUID);
                        writer.Write(AppliedTexture);
                        writer.Write(TextureCoordinateData.Length);
                        writer.Write(TextureCoordinateData);
                    }
                    // ToArray runs after the writer is disposed, so its buffered output has been
                    // flushed into the stream; MemoryStream.ToArray still works once the stream is
                    // closed.
                    return memStream.ToArray();
                }
            }

            public static NodeTextureMappingModelSaveLoad Desserialize(byte[] data)
            {
                NodeTextureMappingModelSaveLoad model = new NodeTextureMappingModelSaveLoad();
                using (MemoryStream memStream = new MemoryStream(data))
                {
                    using (BinaryReader reader = new BinaryReader(memStream))
                    {
                        model.StageID = reader.ReadString();
                        model.NodeID = reader.ReadString();
                        model.TexutreMappingModelUID = reader.ReadString();
                        model.AppliedTexture = reader.ReadString();
                        model.TextureCoordinateBufferSize = reader.ReadInt32();
                        // ReadBytes returns fewer bytes than requested if the data ends early,
                        // rather than throwing.
                        model.TextureCoordinateData = reader.ReadBytes(model.TextureCoordinateBufferSize);
                    }
                }
                return model;
            }
        }

        /// <summary>
        /// Records are gathered before the table is removed, so a KeyNotFoundException from an
        /// unresolved mapping UID is thrown before the archive table is touched.
        /// </summary>
        public static void SaveNodeTexutreMappingModels(Archiver archive, CAD3DProject proj)
        {
            var nodeTextureModelToSaves = GetNodeTextureMappingModelsToSave(proj);

            archive.remove_arbitrary_value_table(NODE_TEXTURE_MAPPING_MODELS_TABLE_NAME);
            archive.create_key_value_storage(NODE_TEXTURE_MAPPING_MODELS_TABLE_NAME);
            foreach (NodeTextureMappingModelSaveLoad model in nodeTextureModelToSaves)
            {
                // The archive key combines node, stage and mapping model UID, so two stage entries
                // referring to the same model get distinct keys.
                archive.add_key_value_to_storage(NODE_TEXTURE_MAPPING_MODELS_TABLE_NAME, string.Join("/", new string[] { model.NodeID, model.StageID, model.TexutreMappingModelUID }), model.Serialize());
            }
        }

        /// <summary>
        /// Builds one record per geometry node and per stage entry with a non-empty mapping UID, in
        /// OrderedStageValues order. Each such UID must resolve in proj.NodeTextureModels, or the
        /// whole gather stops with KeyNotFoundException.
        /// </summary>
        private static List<NodeTextureMappingModelSaveLoad> GetNodeTextureMappingModelsToSave(CAD3DProject proj)
        {
            List<NodeTextureMappingModelSaveLoad> nodeTextureMappingModelsToSave = new List<NodeTextureMappingModelSaveLoad>();

            foreach (GeometryNode geomNode in proj.GeomGraph.Nodes.Where(n => n is GeometryNode).OfType<GeometryNode>())
            {
                foreach (KeyValuePair<Stage, string> data in geomNode.NodeTextures.OrderedStageValues())
                {
                    if (string.IsNullOrEmpty(data.Value))
                        continue;

                    NodeTextureMappingModel nodeTextureModel;

                    if (!proj.NodeTextureModels.TryGetNodeTextureMappingModelByUID(data.Value, out nodeTextureModel))
                    {
                        throw new KeyNotFoundException("Node Texture Model not exist.");
                    }

                    NodeTextureMappingModelSaveLoad saveModel = NodeTextureMappingModelSaveLoad.GetInstanceFromNodeTextureMappingModel(nodeTextureModel);

                    // The stage comes from the node's stage entry, not from the mapping model. One
                    // model used in two stages therefore yields two records that differ only in
                    // StageID.
                    saveModel.StageID = data.Key.UID;

                    nodeTextureMappingModelsToSave.Add(saveModel);
                }
            }

            return nodeTextureMappingModelsToSave;
        }

        /// <summary>
        /// Rebuilds mapping models from the archived records and binds each one to its geometry
        /// node for the record's stage. Always returns true.
        /// </summary>
        public static bool LoadNodeTextureMaqppingModels(Archiver archive, CAD3DProject proj)
        {
            IEnumerable<ValueTuple<string, byte[]>> nodeTextureModelData = archive.get_all_key_value_pairs(NODE_TEXTURE_MAPPING_MODELS_TABLE_NAME);

            Stage activeStage = null;

            foreach (ValueTuple<string, byte[]> nodeTextureData in nodeTextureModelData)
            {
                NodeTextureMappingModelSaveLoad modelSaveLoad = NodeTextureMappingModelSaveLoad.Desserialize(nodeTextureData.Item2);

                // GetStage is called only when the stage UID differs from the previous record's,
                // so a run of records for one stage shares a single lookup.
                if (activeStage == null || activeStage.UID != modelSaveLoad.StageID)
                {
                    activeStage = proj.GetStage(modelSaveLoad.StageID);
                }

                //create new node texture model
                NodeTextureMappingModel nodeTextureModel = new NodeTextureMappingModel(modelSaveLoad.TexutreMappingModelUID);
                nodeTextureModel.TextureCoordinates = NodeTextureMappingModel.ConvertByteArrayToTextureCoordinates(modelSaveLoad.TextureCoordinateData);
                nodeTextureModel.AppliedNode = modelSaveLoad.NodeID;
                nodeTextureModel.AppliedTexture = modelSaveLoad.AppliedTexture;

                // A model referenced in several stages has one record per stage and is added once.
                if (!proj.NodeTextureModels.TryGetNodeTextureMappingModelByUID(nodeTextureModel.UID, out _))
                {
                    // When the UID is already present, the model from the earlier record keeps its
                    // coordinates and texture, and this newly built object is dropped; only its
                    // UID is used to bind the node below.
                    proj.NodeTextureModels.AddNodeTextureMappingModel(nodeTextureModel);
                }

                // A record whose node is missing or is not a GeometryNode still adds its model to
                // the project, but binds nothing.
                GeometryNode geomNode = proj.GeomGraph.getNodeFromID(nodeTextureModel.AppliedNode) as GeometryNode;
                if (geomNode != null)
                {
                    geomNode.NodeTextures.Update(activeStage, nodeTextureModel.UID);
                }
            }
            return true;
        }

        #endregion

        #region Node Applied Textures Save/Load

        /// <summary>
        /// Holds one applied image texture of one node in one stage, stored as four length-prefixed
        /// strings that are written and read in field order.
        /// </summary>
        private struct NodeAppliedTexturesSaveLoad {
            public string StageID;
            public string NodeID;
            public string AppliedTexture;
            public string TextureName;

            public static NodeAppliedTexturesSaveLoad InstantiateFromNodeAppliedTextuers(string stageID, string nodeID,TextureInfo info)
            {
                return new NodeAppliedTexturesSaveLoad()
                {
                    StageID = stageID,
                    NodeID = nodeID,
                    AppliedTexture = info.ImageTextureID,
                    TextureName = info.Name
                };
                 
            }

            public byte[] Serialize()
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(memStream))
                    {
                        writer.Write(StageID);
                        writer.Write(NodeID);
                        writer.Write(AppliedTexture);
                        writer.Write(TextureName);
                    }
                    return memStream.ToArray();
                }
            }

            public static NodeAppliedTexturesSaveLoad Desserialize(byte[] data)
            {
                NodeAppliedTexturesSaveLoad model = new NodeAppliedTexturesSaveLoad();
                using (MemoryStream memStream = new MemoryStream(data))
                {
                    using (BinaryReader reader = new BinaryReader(memStream))
                    {
                        model.StageID = reader.ReadString();
                        model.NodeID = reader.ReadString();
                        model.AppliedTexture = reader.ReadString();
                        model.TextureName = reader.ReadString();
                    }
                }
                return model;
            }

            /// <summary>
            /// Joins NodeID, StageID and AppliedTexture with "/", for example "n1/s2/img3". Two
            /// entries on the same node and stage that name the same image texture get the same
            /// key.
            /// </summary>
            public string GetArchiveKey()
            {
                string[] keys = new string[] { NodeID, StageID, AppliedTexture };
                return string.Join("/", keys);
            }
        }

        /// <summary>
        /// Gathers the records first, then removes and recreates the table and writes one entry per
        /// applied texture.
        /// </summary>
        public static void SaveNodeAppliedTextures(Archiver archive, CAD3DProject proj)
        {
            List<NodeAppliedTexturesSaveLoad> nodeTextures = GetNodeAppiedTexturesToSave(proj);

            archive.remove_arbitrary_value_table(NODE_APPLIED_TEXTURES_TABLE_NAME);
            archive.create_key_value_storage(NODE_APPLIED_TEXTURES_TABLE_NAME);
            foreach (NodeAppliedTexturesSaveLoad tex in nodeTextures)
            {
                archive.add_key_value_to_storage(NODE_APPLIED_TEXTURES_TABLE_NAME, tex.GetArchiveKey(), tex.Serialize());
            }
        }
        /// <summary>
        /// Emits one record per TextureInfo in each stage list of each geometry node. Each list
        /// enumerated must be non-null, because foreach over a null list throws
        /// NullReferenceException.
        /// </summary>
        private static List<NodeAppliedTexturesSaveLoad> GetNodeAppiedTexturesToSave(CAD3DProject proj)
        {
            List<NodeAppliedTexturesSaveLoad> saveData = new List<NodeAppliedTexturesSaveLoad>();

            foreach (GeometryNode geomNode in proj.GeomGraph.Nodes.Where(n => (n is GeometryNode)).OfType<GeometryNode>())
            {
                foreach (KeyValuePair<Stage, List<TextureInfo>> data in geomNode.AppliedImageTextures.OrderedStageValues())
                {
                    foreach (TextureInfo tex in data.Value)
                    {
                        NodeAppliedTexturesSaveLoad saveModel = NodeAppliedTexturesSaveLoad.InstantiateFromNodeAppliedTextuers(data.Key.UID, geomNode.UID, tex);
                        saveData.Add(saveModel);
                    }
                }
            }

            return saveData;
        }

        /// <summary>
        /// Works in two passes. The first deserializes every record and keeps only those whose
        /// NodeID resolves to a GeometryNode. The second attaches a TextureInfo to that node for
        /// the record's stage. Always returns true.
        /// </summary>
        public static bool LoadNodeAppliedTextures(Archiver archive, CAD3DProject proj)
        {
            IEnumerable<ValueTuple<string, byte[]>> nodeTextureData = archive.get_all_key_value_pairs(NODE_APPLIED_TEXTURES_TABLE_NAME);

            Stage activeStage = null;

            List<Tuple<GeometryNode, NodeAppliedTexturesSaveLoad>> nodesToApplyTextures = new List<Tuple<GeometryNode, NodeAppliedTexturesSaveLoad>>();

            foreach (ValueTuple<string, byte[]> nodeTexData in nodeTextureData)
            {
                NodeAppliedTexturesSaveLoad modelSaveLoad = NodeAppliedTexturesSaveLoad.Desserialize(nodeTexData.Item2);

                GeometryNode geomNode = proj.GeomGraph.getNodeFromID(modelSaveLoad.NodeID) as GeometryNode;

                if(geomNode != null)
                {
                    nodesToApplyTextures.Add(Tuple.Create(geomNode, modelSaveLoad));
                }
            }

            foreach(Tuple<GeometryNode, NodeAppliedTexturesSaveLoad> appliedNodeTex in nodesToApplyTextures)
            {
                NodeAppliedTexturesSaveLoad modelSaveLoad = appliedNodeTex.Item2;
                // Uses the same stage caching as the mapping-model loader, so GetStage runs only
                // when the stage UID changes between records.
                if (activeStage == null || activeStage.UID != modelSaveLoad.StageID)
                {
                    activeStage = proj.GetStage(modelSaveLoad.StageID);
                }

                GeometryNode geomNode = appliedNodeTex.Item1;

                TextureInfo textureInfo = new TextureInfo(modelSaveLoad.TextureName, modelSaveLoad.AppliedTexture);

                // A stage with no list yet gets a new one-element list through Update. Otherwise
                // the texture is appended, so textures already on the node for that stage are kept
                // and archive order decides list order.
                if (geomNode.AppliedImageTextures[activeStage] == null)
                {
                    geomNode.AppliedImageTextures.Update(activeStage, new List<TextureInfo> { textureInfo });
                }
                else
                {
                    geomNode.AppliedImageTextures[activeStage].Add(textureInfo);
                }
            }

            return true;
        }

        #endregion
    }
}
