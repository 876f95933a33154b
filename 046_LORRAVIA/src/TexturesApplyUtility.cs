/*
 * Carries textures from a parent node to a new node made from it. It works on each stage where the
 * parent has a non-empty node-texture id that resolves to a mapping model. For each one it gets
 * texture coordinates for the new mesh, either copied directly or generated from the nearest
 * reference vertices. It then registers a new mapping model, copies the parent's applied texture
 * list for that stage, and assigns the model. Stages whose coordinates cannot be produced are
 * skipped without an error.
 */
namespace LORRAVIA {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using IGLUtil;
    using Mesh = devDept.Eyeshot.Entities.Mesh;

    /// <summary>
    /// Utility functions for geometry processing.
    /// </summary>
    public static class TexturesApplyUtility {

        /// <summary>
        /// Returns true when the parent has no textures, because there is nothing to do. Returns
        /// false with a message when either entity is not a Mesh or any exception occurs.
        /// </summary>
        public static bool ApplyTextureFromParentIfApplicable(
            CAD3DProject project,
            GeometryNode newNode,
            GeometryNode parentNode,
            out string errorMsg,
            bool useReferenceTexCoordsIfApplicable = false) {

            errorMsg = "";
            try {
                IEnumerable<KeyValuePair<Stage, string>> validNodeTexturesFromParent;
                bool hasParentHasTexture = TryObtainTexturesFromParentNode(parentNode, out validNodeTexturesFromParent);
                if (!hasParentHasTexture) {
                    return true;
                }
                if (!(newNode.CleanEntity is Mesh newNodeMesh) || !(parentNode.CleanEntity is Mesh parentNodeMesh)) {
                    errorMsg = "Geometry entity must be mesh.";
                    return false;
                }

                SetupStagedTextures(
                    new Tuple<GeometryNode, Mesh>(newNode, newNodeMesh),
                    new Tuple<GeometryNode, Mesh>(parentNode, parentNodeMesh),
                    project,
                    validNodeTexturesFromParent,
                    useReferenceTexCoordsIfApplicable);

            } catch (Exception e) {
                errorMsg = e.Message;
                return false;
            }
            return true;
        }

        private static bool TryObtainTexturesFromParentNode(
            GeometryNode parentNode,
            out IEnumerable<KeyValuePair<Stage, string>> validNodeTexturesFromParent) {

            // Lazy query: Any evaluates it here, and SetupStagedTextures enumerates it again.
            validNodeTexturesFromParent = parentNode.NodeTextures.OrderedStageValues().Where(snt => !string.IsNullOrEmpty(snt.Value));
            return validNodeTexturesFromParent.Any();
        }

        /// <summary>
        /// Applies bounding-box axis mapping to the mesh in place, converts the resulting
        /// per-corner coordinates to per-vertex ones, and returns a clone of them.
        /// </summary>
        private static PointF[] PrepareTextureCoordinates(Mesh mesh) {
            mesh.ApplyTextureMapping(textureMappingType.AxisFromBoundingBox, 1, 1);
            var triCoords = TextureCoordinatesConverter.ConvertMeshTriangularTexCoordsToVertexTexCoords(
                mesh,
                mesh.TextureCoords);
            var texCoords = ApplyTextureAction.CloneTextureCoordinates(triCoords);
            return texCoords;
        }

        private static void SetupNodeAppliedTextures(
            GeometryNode newNode,
            Stage stage,
            IReadOnlyCollection<TextureInfo> parentTextureInfos) {

            // A new list keeps the new node from sharing the parent's list instance, though the
            // TextureInfo items themselves are the same references.
            newNode.AppliedImageTextures.Update(
                stage,
                new List<TextureInfo>(parentTextureInfos));
        }

        /// <summary>
        /// Create a new node texture model used in setup after build.
        /// </summary>
        /// <param name="nodeID">Node which texture apply to.</param>
        /// <param name="textureID">Texture to be applied to node.</param>
        /// <param name="texCoords">Texture coordinates for mesh node.</param>
        /// <returns>New node texture model.</returns>
        public static NodeTextureMappingModel GenerateNodeTextureModel(
            string nodeID,
            string textureID,
            PointF[] texCoords) {

            return new NodeTextureMappingModel() {
                AppliedNode = nodeID,
                AppliedTexture = textureID,
                TextureCoordinates = texCoords
            };
        }

        private static void SetupStagedTextures(
            Tuple<GeometryNode, Mesh> newNodeGeometry,
            Tuple<GeometryNode, Mesh> parentNodeGeometry,
            CAD3DProject proj,
            IEnumerable<KeyValuePair<Stage, string>> validNodeTexturesFromParent,
            bool useReferenceTexCoordsIfApplicable) {

            var validStageTexturesInParent = new List<Tuple<Stage, NodeTextureMappingModel>>();
            foreach (KeyValuePair<Stage, string> snt in validNodeTexturesFromParent) {
                // Ids that resolve to no mapping model in the project are dropped.
                if (proj.NodeTextureModels.TryGetNodeTextureMappingModelByUID(snt.Value, out NodeTextureMappingModel nodeTexture)) {
                    validStageTexturesInParent.Add(Tuple.Create(snt.Key, nodeTexture));
                }
            }

            foreach (var stagedNodeTextureInParentNode in validStageTexturesInParent) {
                SetupTextureByStage(
                    newNodeGeometry,
                    parentNodeGeometry,
                    proj,
                    stagedNodeTextureInParentNode,
                    useReferenceTexCoordsIfApplicable);
            }
        }

        private static void SetupTextureByStage(
            Tuple<GeometryNode, Mesh> newNodeGeometry,
            Tuple<GeometryNode, Mesh> parentNodeGeometry,
            CAD3DProject proj,
            Tuple<Stage, NodeTextureMappingModel> stagedNodeTextureInParentNode,
            bool useReferenceTexCoordsIfApplicable) {

            // When coordinates cannot be produced the stage is skipped and nothing is added to the
            // project.
            if (!TryGetTextureCoordinatesFromReferenceMesh(
                newNodeGeometry.Item2,
                parentNodeGeometry.Item2,
                stagedNodeTextureInParentNode.Item2.TextureCoordinates,
                useReferenceTexCoordsIfApplicable,
                out PointF[] texCoords)) {
                return;
            }

            GeometryNode newNode = newNodeGeometry.Item1;
            // The new model points at the same texture as the parent's model, with coordinates
            // fitted to the new mesh.
            NodeTextureMappingModel newNodeMappedTexture = TexturesApplyUtility.GenerateNodeTextureModel(newNode.UID, stagedNodeTextureInParentNode.Item2.AppliedTexture, texCoords);
            proj.NodeTextureModels.AddNodeTextureMappingModel(newNodeMappedTexture);
            Stage stage = stagedNodeTextureInParentNode.Item1;
            SetupNodeAppliedTextures(newNode, stage, parentNodeGeometry.Item1.AppliedImageTextures[stage]);
            newNode.AssignNodeTexture(stage, newNodeMappedTexture.UID);

        }

        private static bool TryGetTextureCoordinatesFromReferenceMesh(
            Mesh meshToProcess,
            Mesh referenceMesh,
            PointF[] referenceTexCoords,
            bool useReferenceTexCoordsIfApplicable,
            out PointF[] texCoords) {

            if (ReferenceMeshTextureCoordinatesUsable(
                meshToProcess,
                referenceTexCoords,
                useReferenceTexCoordsIfApplicable)) {
                // Cloned so the new model does not share its coordinate array with the parent's
                // model.
                texCoords = ApplyTextureAction.CloneTextureCoordinates(referenceTexCoords);
                return true;
            }

            return EditedGeometryTextureCoordinatesGenerator.TryGenerateTextureCoordinatesFromReferencedMesh(
                meshToProcess,
                referenceMesh,
                referenceTexCoords,
                out texCoords);
        }

        private static bool ReferenceMeshTextureCoordinatesUsable(
            Mesh meshToProcess,
            PointF[] referenceTexCoords,
            bool useReferenceTexCoordsIfApplicable) {

            // Direct reuse needs the caller's permission and one reference coordinate for each
            // vertex: 120 vertices with 120 coordinates are copied, while 118 vertices fall back
            // to nearest-vertex generation.
            return useReferenceTexCoordsIfApplicable && meshToProcess.Vertices.Length == referenceTexCoords.Length;
        }
    }
}
