using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Linq;

namespace EyeshotExtensions
{
    public static class EntityExtension
    {
        /// <summary>
        /// Handles Entity Bounding Box update and manages possible exceptions
        /// </summary>
        /// <param name="ent">Item entity</param>
        /// <param name="tp">Traversal Parameter, default is null (can be omitted)</param>
        /// <param name="update_only_if_min_or_max_is_null">Update the bounding box only if Min or Max are null, default is false (can be omitted)</param>
        /// <returns>True if the operation succeeded, false instead</returns>
        public static bool UpdateBoundingBoxSafe(this Entity ent, TraversalParams tp = null, bool update_only_if_min_or_max_is_null = false)
        {
            if (ent == null)
                return false;

            try
            {
                // With the flag false the box is always recomputed; with it true only a missing
                // Min or Max triggers recomputation.
                if (!update_only_if_min_or_max_is_null || ent.BoxMin == null || ent.BoxMax == null)
                    ent.UpdateBoundingBox(tp);
            }
            catch (NullReferenceException)
            {
                return false;
            }

            // Success means both corners exist afterwards, so a call that ran without throwing can
            // still return false.
            return ent.BoxMin != null && ent.BoxMax != null;
        }

        /// <summary>
        /// Resize a entity dimension into a new one
        /// </summary>
        /// <param name="ent">Entity</param>
        /// <param name="s">Scale factor</param>
        public static void Resize(this Entity ent, double s)
        {
            // Scaling needs the box centre, so an entity without a valid box is left unchanged.
            if (!ent.UpdateBoundingBoxSafe())
                return;
            // Scaling about the box centre keeps the centre fixed, e.g. a box from 0 to 4 scaled
            // by 0.5 spans 1 to 3.
            ent.Scale((ent.BoxMin + ent.BoxMax) / 2.0, s);
        }

        /// <summary>
        /// Generates a translated copy of a single entity
        /// </summary>
        /// <param name="ent">Entity</param>
        /// <param name="v">Translation vector</param>
        /// <returns>The translated clone of the original entity</returns>
        public static Entity CopyAndTranslate(this Entity ent, Vector3D v)
        {
            // A null entity or a clone that is not an Entity both lead to a null result; the
            // original is never moved.
            var cloned = ent?.Clone() is Entity e ? e : null;
            //Can't clone?
            if (cloned == null)
                return null;

            cloned.Translate(v);

            return cloned;
        }

        /// <summary>
        /// Generates a translated copy of a single entity
        /// </summary>
        /// <param name="ent">Entity</param>
        /// <param name="dx">Translation X</param>
        /// <param name="dy">Translation Y</param>
        /// <param name="dz">Translation Z</param>
        /// <returns>The translated clone of the original entity</returns>
        public static Entity CopyAndTranslate(this Entity ent, double dx, double dy, double dz = 0.0)
        {
            var cloned = ent?.Clone() is Entity e ? e : null;
            //Can't clone?
            if (cloned == null)
                return null;

            cloned.Translate(dx, dy, dz); 

            return cloned;
        }

        /// <summary>
        /// Retrieves the approximated volume of a Mesh entity 
        /// </summary>
        /// <param name="m">Final user defined mesh</param>
        /// <returns>The approximated volume of this mesh, NaN if it can't be computed</returns>
        public static double ApproximateVolume(this Mesh m)
        {
            // Empty or missing triangles or vertices return NaN instead of reaching the volume
            // computation.
            if(m?.Triangles == null || !m.Triangles.Any() || ((Entity)m).Vertices == null || !((Entity)m).Vertices.Any())
                return double.NaN;

            var volume = double.NaN;
            try
            {
                // The absolute value makes the result independent of triangle winding; any
                // exception leaves NaN.
                volume = Math.Abs(new VolumeProperties(((Entity)m).Vertices, m.Triangles).Volume);
            }
            catch (Exception)
            { }

            return volume;
        }
    }
}
