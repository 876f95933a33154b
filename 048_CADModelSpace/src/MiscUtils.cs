using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Tooler.Utils
{
    /// <summary>
    /// Entity helpers of the model-space tools.
    /// </summary>
    public static class MiscUtils
    {
        /// <summary>
        /// The axis-aligned box around the entities' own boxes (each regenerated box, BoxMin and
        /// BoxMax); both corners are null when no entity has a box.
        /// </summary>
        public static void GetBoundingBox(IEnumerable<Entity> entities, out Point3D min, out Point3D max)
        {
            var corners = new List<Point3D>();
            foreach (Entity entity in entities)
            {
                if (entity?.BoxMin == null || entity.BoxMax == null)
                    continue;
                corners.Add(entity.BoxMin);
                corners.Add(entity.BoxMax);
            }

            Utility.BoundingBox(corners, out min, out max);
        }
    }
}
