using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using MathNet.Numerics;
using RFCCollections;
using System.Drawing;
using devDept.Eyeshot;

namespace LORRAVIA
{
    /// <summary>
    /// Thrown when an entity cannot be turned into an exportable piece, for example when it is null
    /// or its material is not found.
    /// </summary>
    public class ViewedGeometryExportException : Exception
    {
        public ViewedGeometryExportException(string message) : base(message) { }
    }

    /// <summary>
    /// Pairs a cloned entity with its own copy of the material, so an edit to either one does not
    /// reach the scene.
    /// </summary>
    public class ExportableViewedGeometry
    {
        public Entity Entity { get; private set; }

        public devDept.Graphics.Material Material { get; private set; }

        public ExportableViewedGeometry(Entity entity, devDept.Graphics.Material material)
        {
            this.Entity = entity;
            this.Material = material;
        }

        /// <summary>
        /// Same as the overload below, but it also sets the diffuse colour of the copied material.
        /// Entities that have no material keep no colour.
        /// </summary>
        public static ExportableViewedGeometry CreateExportableGeometry(Entity entity, MaterialKeyedCollection materials, Vector3D globalOffset, object wrappedData, Color targetColor)
        {
            var exportableGeometry = CreateExportableGeometry(entity, materials, wrappedData, globalOffset);

            if (exportableGeometry.Material != null)
            {
                exportableGeometry.Material.Diffuse = targetColor;
            }

            return exportableGeometry;
        }

        public static ExportableViewedGeometry CreateExportableGeometry(Entity entity, MaterialKeyedCollection materials, object wrappedData, Vector3D globalOffset)
        {

            if (entity == null)
            {
                throw new ViewedGeometryExportException("The entity to export cannot be null.");
            }
            if (materials == null)
            {
                throw new ViewedGeometryExportException("The materials collection to export cannot be null.");
            }

            // The clone is the object that gets moved and changed from here on; the scene's entity
            // is never changed.
            var entityClone = entity.Clone() as Entity;

            // A null offset means the entity is already in place.
            if (globalOffset != null)
            {
                entityClone.Translate(globalOffset);
            }

            // Regenerates the moved clone so its render data matches the new position before it is
            // exported.
            entityClone.Regen(0.0);

            // The wrapped data rides along on the clone so the exporter can trace it back to its
            // source.
            entityClone.EntityData = wrappedData;

            // To avoid an error due to having specified an empty texture coordinate array which causes failure during indexing into
            // the texture coordinate--done in FBXExportEnt.cs, NormalCheckForMeshCell
            if (entityClone is Mesh cloneEnt_Mesh)
            {
                if ((cloneEnt_Mesh.TextureCoords != null) && (cloneEnt_Mesh.TextureCoords.Length == 0))
                {
                    cloneEnt_Mesh.TextureCoords = null;
                }
            }

            // Although it would seem better to apply the material to the model and look up the material based on the name to be tied to the viewed geometry,
            // we still will element the material from the entity as in the future we may be thinking about allowing the user to preview any imported data
            // from the calculation engines directly in the 3D View

            devDept.Graphics.Material exportableVGeomMaterial = null;
            // The check uses the original entity's name, but the lookup uses the clone's name. The
            // two are the same right after cloning.
            if (entity.MaterialName != null)
            {
                if (materials.TryGetValue(entityClone.MaterialName, out var vgeomMaterial))
                {
                    // The material of the exportable is a deep copy (to ensure that changes won't propagate elsewhere)
                    exportableVGeomMaterial = CollectionUtil.DeepCopyClone<devDept.Graphics.Material>(vgeomMaterial);
                }
                else
                    throw new ViewedGeometryExportException("Cannot find the material in the view geometry's entity.");
            }

            var exportableVGeometry = new ExportableViewedGeometry(entityClone, exportableVGeomMaterial);

            return exportableVGeometry;
        }
    }
}
