/*
 * Projects block model materials onto a mesh. The mesh is rebuilt as a new entity and shifted into
 * world space by a global offset, and the injected approach splits it into one mesh per material
 * ID. Each piece is then coloured and tagged from a property table and shifted back. Material IDs
 * without a property entry are dropped. Errors from the approach become failure results rather
 * than exceptions: a BlockModelProjectionException keeps its message, and any other exception gets
 * a fixed one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Colour = System.Windows.Media.Color;

namespace BlockModel
{
    public class MeshBlockModelProjector
    {
        private readonly IBlockModelProjectionApproach _approach;
        private readonly Dictionary<string, PropertyData> _propertiesByID;

        public MeshBlockModelProjector(PropertyData defaultProp, IBlockModelProjectionApproach approach, IReadOnlyDictionary<string, PropertyData> propertiesByID)
        {
            _approach = approach ?? throw new ArgumentNullException("The projection approach cannot be null.");

            if (propertiesByID == null || !propertiesByID.Any())
            {
                throw new ArgumentException("The properties for block model projection cannot be null or empty.");
            }

            if (defaultProp == null)
            {
                throw new ArgumentNullException("A default property is required for block model projection.");
            }

            // The property table is copied into a new dictionary. A caller-supplied entry for the
            // string.Empty key is kept; otherwise defaultProp is stored under it, which gives a
            // colour to triangles that the centroid approach could not match to a material.
            _propertiesByID = propertiesByID.ToDictionary(p => p.Key, p => p.Value);
            if (!_propertiesByID.ContainsKey(string.Empty))
            {
                _propertiesByID.Add(string.Empty, defaultProp);
            }
        }

        /// <summary>
        /// Main method for block model projection method.
        /// Requires a target mesh to perform projection over, and block model function information which contains block model information, perform projection approach, and apply the study function.
        /// </summary>
        public ProjectionResult DoProjection(Mesh targetMesh, BlockModelMaterialFunctionInformation bmFuncInfo, Vector3D globalOffset)
        {
            if (targetMesh == null)
            {
                var errorMsg = "The target must be a mesh entity.";
                return ProjectionResult.MakeFailureResult(errorMsg);
            }

            if (bmFuncInfo == null)
            {
                var errorMsg = "The block model function must not be null.";
                return ProjectionResult.MakeFailureResult(errorMsg);
            }

            // A null offset becomes zero, so the mesh is projected where it already is.
            var offset = globalOffset != null ? globalOffset : new Vector3D(0d, 0d, 0d);
            // The approach receives a new Mesh translated by the offset, so block lookups compare
            // world-space coordinates.
            var worldSpaceMesh = TransformMeshInWorldSpace(targetMesh, offset);
            
            List<Mesh> entities;
            try
            {
                var meshByMaterials = _approach.BuildMeshByMaterials(bmFuncInfo, worldSpaceMesh);

                // Negating the offset undoes the earlier translation. For example, an offset of
                // (100, 200, 0) moves each result mesh by (-100, -200, 0) back into the target's
                // space.
                Vector3D backToMeshSpace = -1.0 * offset;
                entities = new List<Mesh>();
                foreach(var m in meshByMaterials)
                {
                    // Material IDs with no property entry are skipped, so their triangles are left
                    // out of the result.
                    if (!_propertiesByID.TryGetValue(m.Key, out var prop))
                    {
                        continue;
                    }

                    var meshByMaterial = m.Value;
                    // byEntity colouring makes the single colour set below apply to the whole
                    // mesh, and EntityData carries the PropertyData with it.
                    meshByMaterial.ColorMethod = colorMethodType.byEntity;
                    meshByMaterial.Color = ConvertMediaColorToDrawingColor(prop.Colour);
                    meshByMaterial.EntityData = prop;
                    meshByMaterial.Translate(backToMeshSpace);

                    meshByMaterial.Regen(0.0);
                    entities.Add(meshByMaterial);
                }
            }
            catch (BlockModelProjectionException e)
            {
                return ProjectionResult.MakeFailureResult(e.Message);
            }
            catch (Exception)
            {
                var msg = "Unexpected exception from processing block model projection";
                return ProjectionResult.MakeFailureResult(msg);
            }
            
            // If every material was skipped, the list is empty and MakeSuccessResult would throw,
            // so a failure result is returned instead.
            if (entities.Count == 0)
            {
                return ProjectionResult.MakeFailureResult("No material meshes were produced by block model projection.");
            }
            return ProjectionResult.MakeSuccessResult(entities);
        }

        /// <summary>
        /// Builds a new Mesh from the DeepCopyClone results of the vertex and triangle arrays and
        /// translates that mesh rather than targetMesh.
        /// </summary>
        private static Mesh TransformMeshInWorldSpace(Mesh targetMesh, Vector3D offset)
        {
            // Transform clone mesh into world space
            Mesh _clonedMesh = new Mesh(targetMesh.Vertices.DeepCopyClone(), targetMesh.Triangles.DeepCopyClone());
            _clonedMesh.Translate(offset);
            _clonedMesh.Regen(0.0);

            return _clonedMesh;
        }

        /// <summary>
        /// Copies each 8-bit channel of the WPF colour into a System.Drawing colour. For example,
        /// A=255, R=0, G=128, B=255 becomes the same ARGB value.
        /// </summary>
        private static Color ConvertMediaColorToDrawingColor(Colour color)
        {
            var alpha = Convert.ToInt32(color.A);
            var red = Convert.ToInt32(color.R);
            var green = Convert.ToInt32(color.G);
            var blue = Convert.ToInt32(color.B);
            return Color.FromArgb(alpha, red, green, blue);
        }
    }
}
