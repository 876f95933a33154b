/*
 * Splits a mesh into one mesh per material id by delegating the grouping to a projection approach,
 * then styles each piece from its property record. DoProjection copies the mesh and shifts the
 * copy by the global offset into world space. The approach then groups its triangles by id, and
 * each result is shifted back by the negated offset. The empty-string key holds the default
 * property, matching the key TriangleCentroidProjectionApproach uses for triangles with no id.
 * Most problems come back as a failure ProjectionResult rather than as an exception.
 */
using BlockModel;
using devDept.Eyeshot.Entities;

using devDept.Geometry;

using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// This projects a mesh into a block model by id mapping and different approaches 
    /// of projection e.g. volumetric intersection or triangle centroid.
    /// </summary>
    public class MeshBlockModelProjector 
    {
        private readonly IBlockModelProjectionApproach _approach;

        /// <summary>
        /// Property records by material id. After construction the map always holds an entry for
        /// the empty-string key.
        /// </summary>
        private readonly Dictionary<string, PropertyData> _propertiesByID;

        public MeshBlockModelProjector(PropertyData defaultProp, IBlockModelProjectionApproach approach, IReadOnlyDictionary<string, PropertyData> propertiesByID)
        {
            _approach = approach ?? throw new ArgumentNullException("The projection approach cannot be null.");

            if (propertiesByID == null || !propertiesByID.Any())
            {
                throw new ArgumentException("The properties for block model projection cannot be null or empty.");
            }
            if (defaultProp is null)
            {
                throw new ArgumentNullException("A default property is required for block model projection.");
            }

            // The properties are copied into a mutable dictionary, so the default can be added
            // without touching the caller's map. An existing empty-string entry takes precedence
            // over defaultProp.
            _propertiesByID = propertiesByID.ToDictionary(p => p.Key, p => p.Value);
          
            if (!_propertiesByID.ContainsKey(string.Empty))
            {
                _propertiesByID.Add(string.Empty, defaultProp);
            }
           
        }

        /// <summary>
        /// A null mesh or function info yields a failure result, and a null offset is treated as
        /// zero.
        /// </summary>
        public ProjectionResult DoProjection(Mesh targetMesh, 
            BlockModelMaterialFunctionInformation bmFuncInfo,
            Vector3D globalOffset)
        {
            if (targetMesh is null)
            {
                return ProjectionResult.MakeFailureResult("The target must be a mesh entity.");
            }
            if (bmFuncInfo is null)
            {
                return ProjectionResult.MakeFailureResult("The block model function must not be null.");
            }

            var offset = globalOffset ?? new Vector3D(0, 0, 0);

            var transformedMesh = TransformMeshInWorldSpace(targetMesh, offset);
            List<Mesh> byMaterials;
            try
            {
                // Calculate mesh by materials 
                var meshByMaterials = _approach.BuildMeshByMaterials(bmFuncInfo, transformedMesh);

                // Apply mesh transformations
                var translationVector = (-1.0 * offset);
                byMaterials = new List<Mesh>();
                foreach (var entry in meshByMaterials)
                {
                    // Groups whose id has no property record are left out of the result.
                    if (_propertiesByID.TryGetValue(entry.Key, out var prop))
                    {
                        Mesh m = entry.Value;
                        m.ColorMethod = colorMethodType.byLayer;
                        m.Color = ConvertMediaColorToDrawingColor(prop.Colour);
                        m.EntityData = prop;

                        // Undoes the world-space offset so each result sits in the input mesh's
                        // coordinates. Regen rebuilds the entity after the move.
                        m.Translate(translationVector);
                        m.Regen(0.0);
                        byMaterials.Add(m);
                    }
                }
            }           
            catch (BlockModelProjectionException e)
            {
                // The exception's own message becomes the failure text.
                return ProjectionResult.MakeFailureResult(e.Message);
            }
            catch
            {
                // Any other exception becomes a fixed generic message, so its details are not
                // passed on.
                return ProjectionResult.MakeFailureResult("Unexpected exception from processing block model projection");
            }

            // This call sits outside the try. If no group had a property record, MakeSuccessResult
            // throws ArgumentException to the caller.
            return ProjectionResult.MakeSuccessResult(byMaterials);
        }

        /// <summary>
        /// Transform the mesh into world space by applying the global offset.
        /// </summary>
        /// <param name="targetMesh">Mesh to be transformed</param>
        /// <param name="offset">The offset to apply to all coordinates</param>
        /// <returns>A transformation of mesh with global offset applied.</returns>
        private static Mesh TransformMeshInWorldSpace(Mesh targetMesh, Vector3D offset)
        {
            // The method works on a copy, so translating it leaves the caller's mesh where it was.
            var copyClone = new Mesh(targetMesh.Vertices.DeepCopyClone(), targetMesh.Triangles.DeepCopyClone());
            copyClone.Translate(offset);
            copyClone.Regen(0.0);
            return copyClone;
        }

        static System.Drawing.Color ConvertMediaColorToDrawingColor(System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        
    }
}
