/*
 * Wraps Solid.Intersection so that an IndexOutOfRangeException it raises gives null instead of
 * propagating. It runs on the Clone results, not on the caller's solids, and returns null when a
 * is null or not closed, or when b is null.
 */
using EyeshotExtensions;

using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;

namespace EntityOperators
{
    public static class CustomIntersection
    {
        /// <summary>
        /// A temporarily workaround for Eyeshot Intersection's list index out of range error
        /// </summary>
        public static Solid[] Intersection(Solid a, Solid b)
        {
            Solid[] intersections = null;

            if (a != null && a.IsClosed && b != null)
            {
                Solid a_solid = (Solid)a.Clone();
                Solid b_solid = (Solid)b.Clone();

                try
                {
                    intersections = Solid.Intersection(a_solid, b_solid);
                }
                catch (IndexOutOfRangeException)
                {
                    intersections = null;
                }
            }

            return intersections;
        }
    }
}
