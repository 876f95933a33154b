// Stand-in for devDept.Eyeshot.EntityList (outside library not served by any registry): the entities of a
// viewport control or block: a plain list with the scene's bounding box, selection helpers and adding on a layer.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    public class EntityList : List<Entity>
    {
        /// <summary>The blocks the block references in this list insert (those of the viewport control owning the list).</summary>
        internal BlockKeyedCollection Blocks { get; set; }

        /// <summary>The lower corner of the entities' bounding box, as of the last UpdateBoundingBox or Regen.</summary>
        public Point3D BoxMin { get; private set; }

        /// <summary>The upper corner of the entities' bounding box, as of the last UpdateBoundingBox or Regen.</summary>
        public Point3D BoxMax { get; private set; }

        #region Adding

        /// <summary>Adds the entity on the named layer.</summary>
        public void Add(Entity entity, string layerName)
        {
            entity.LayerName = layerName;
            Add(entity);
        }

        /// <summary>Adds the entity with its own colour.</summary>
        public void Add(Entity entity, Color color)
        {
            entity.Color = color;
            entity.ColorMethod = colorMethodType.byEntity;
            Add(entity);
        }

        /// <summary>Adds the entity on the named layer, with its own colour.</summary>
        public void Add(Entity entity, string layerName, Color color)
        {
            entity.LayerName = layerName;
            Add(entity, color);
        }

        /// <summary>Removes the given entities.</summary>
        public void RemoveRange(IEnumerable<Entity> entities)
        {
            foreach (Entity entity in entities.ToList())
                Remove(entity);
        }

        /// <summary>Adds the entities on the named layer.</summary>
        public void AddRange(IEnumerable<Entity> entities, string layerName)
        {
            foreach (Entity entity in entities)
                Add(entity, layerName);
        }

        /// <summary>Adds the entities, each with the given colour of its own.</summary>
        public void AddRange(IEnumerable<Entity> entities, Color color)
        {
            foreach (Entity entity in entities)
                Add(entity, color);
        }

        #endregion

        #region Bounding box

        /// <summary>Regenerates the entities for display; nothing is displayed, so only the bounding box is updated.</summary>
        public void Regen()
        {
            UpdateBoundingBox();
        }

        /// <summary>Regenerates the entities for display with the given parameters; nothing is displayed, so only the bounding box is updated.</summary>
        public void Regen(RegenParams data)
        {
            UpdateBoundingBox();
        }

        /// <summary>Takes the bounding box of the visible entities that have one.</summary>
        public void UpdateBoundingBox()
        {
            Point3D min = null, max = null;
            if (BoundingBoxOf(this.Where(e => e != null && e.Visible), ref min, ref max))
            {
                BoxMin = min;
                BoxMax = max;
            }
            else
            {
                BoxMin = null;
                BoxMax = null;
            }
        }

        /// <summary>Sets min and max to the bounding box of the entities that have one; leaves them as they are when none has.</summary>
        public void BoundingBoxOfEntities(ref Point3D min, ref Point3D max)
        {
            BoundingBoxOf(this, ref min, ref max);
        }

        private static bool BoundingBoxOf(IEnumerable<Entity> entities, ref Point3D min, ref Point3D max)
        {
            bool found = false;
            double x0 = 0, y0 = 0, z0 = 0, x1 = 0, y1 = 0, z1 = 0;
            foreach (Entity entity in entities)
            {
                if (entity == null || entity.BoxMin == null || entity.BoxMax == null)
                    continue;
                if (!found)
                {
                    x0 = entity.BoxMin.X; y0 = entity.BoxMin.Y; z0 = entity.BoxMin.Z;
                    x1 = entity.BoxMax.X; y1 = entity.BoxMax.Y; z1 = entity.BoxMax.Z;
                    found = true;
                    continue;
                }
                x0 = System.Math.Min(x0, entity.BoxMin.X); y0 = System.Math.Min(y0, entity.BoxMin.Y); z0 = System.Math.Min(z0, entity.BoxMin.Z);
                x1 = System.Math.Max(x1, entity.BoxMax.X); y1 = System.Math.Max(y1, entity.BoxMax.Y); z1 = System.Math.Max(z1, entity.BoxMax.Z);
            }
            if (found)
            {
                min = new Point3D(x0, y0, z0);
                max = new Point3D(x1, y1, z1);
            }
            return found;
        }

        #endregion

        #region Selection

        public void SelectAll()
        {
            foreach (Entity entity in this)
                entity.Selected = true;
        }

        /// <summary>Deselects every entity.</summary>
        public void ClearSelection()
        {
            foreach (Entity entity in this)
            {
                if (entity != null)
                    entity.Selected = false;
            }
        }

        public void InvertSelection()
        {
            foreach (Entity entity in this)
                entity.Selected = !entity.Selected;
        }

        /// <summary>Copies the selected entities to the clipboard; the vendor's clipboard format is not written here, so nothing is copied.</summary>
        public void CopySelection()
        {
        }

        #endregion

        public bool IsValidIndex(int index)
        {
            return index >= 0 && index < Count;
        }

        /// <summary>The entities the block reference inserts, placed as the reference places them.</summary>
        public Entity[] Explode(BlockReference blockReference, bool applyAttributes, bool recursive)
        {
            return blockReference.Explode(Blocks, applyAttributes, recursive);
        }
    }
}
