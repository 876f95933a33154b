// Stand-in for devDept.Eyeshot.Entities.BlockReference (outside library not served by any registry): an insertion
// of a named block (a list of entities kept by the viewport's block collection) with its own transformation.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class BlockReference : Entity
    {
        public BlockReference(string blockName) : this(new Identity(), blockName) { }

        public BlockReference(Transformation transformation, string blockName) : base(entityNatureType.Linear)
        {
            Transformation = transformation;
            BlockName = blockName;
        }

        /// <summary>The block scaled by the factors, turned by the rotation (radians) about Z and moved to the insertion point.</summary>
        public BlockReference(double x, double y, double z, string blockName, double scaleX, double scaleY, double scaleZ, double rotation)
            : this(new Translation(x, y, z) * new Rotation(rotation, Vector3D.AxisZ) * new Scaling(scaleX, scaleY, scaleZ), blockName) { }

        /// <summary>Copy constructor.</summary>
        public BlockReference(BlockReference another) : base(another)
        {
            Transformation = (Transformation)another.Transformation?.Clone();
            BlockName = another.BlockName;
        }

        public string BlockName { get; set; }

        /// <summary>Where the block's entities are placed.</summary>
        public Transformation Transformation { get; set; }

        /// <summary>The transformation from the block's coordinates to the reference's (the block itself adds none here).</summary>
        public Transformation GetFullTransformation(BlockKeyedCollection blocks)
        {
            return (Transformation)Transformation.Clone();
        }

        /// <summary>
        /// Copies of the block's entities placed by the reference's transformation; with applyAttributes the copies
        /// that take their attributes from their parent take the reference's colour, line weight and layer; with
        /// recursive nested references are exploded too.
        /// </summary>
        public Entity[] Explode(BlockKeyedCollection blocks, bool applyAttributes = false, bool recursive = false, string layerName = null)
        {
            if (blocks == null || BlockName == null || !blocks.Contains(BlockName))
                return new Entity[0];
            var result = new List<Entity>();
            foreach (Entity e in blocks[BlockName].Entities)
            {
                var copy = (Entity)e.Clone();
                copy.TransformBy(Transformation);
                if (applyAttributes)
                {
                    if (copy.ColorMethod == colorMethodType.byParent)
                    {
                        copy.Color = Color;
                        copy.ColorMethod = colorMethodType.byEntity;
                    }
                    if (copy.LineWeightMethod == colorMethodType.byParent)
                    {
                        copy.LineWeight = LineWeight;
                        copy.LineWeightMethod = colorMethodType.byEntity;
                    }
                    if (string.IsNullOrEmpty(copy.LayerName))
                        copy.LayerName = LayerName;
                }
                if (layerName != null)
                    copy.LayerName = layerName;
                if (recursive && copy is BlockReference nested)
                    result.AddRange(nested.Explode(blocks, applyAttributes, true, layerName));
                else
                    result.Add(copy);
            }
            return result.ToArray();
        }

        public override void TransformBy(Transformation xform)
        {
            Transformation = xform * Transformation;
            base.TransformBy(xform);
        }

        public override object Clone() => new BlockReference(this);
    }
}
