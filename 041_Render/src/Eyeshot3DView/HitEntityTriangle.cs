/*
 * Records a hit as a 3D point, the Eyeshot entity involved and a distance. It has value equality
 * that holds only when all three match, with the entity compared by reference.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;

namespace Eyeshot3DView
{
    public struct HitEntityTriangle : IEquatable<HitEntityTriangle>
    {
        public Point3D HitPoint;
        public Entity HitEntity;
        public double HitDistance;

        public HitEntityTriangle(Point3D hitPoint, Entity hitEntity, double hitDistance)
        {
            HitPoint = hitPoint;
            HitEntity = hitEntity;
            HitDistance = hitDistance;
        }

        //override object.Equals
        public override bool Equals(object obj)
        {
            bool ret_val = false;

            // The type check rejects null and boxed values of other types, so the cast below
            // cannot throw and the result is false.
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                ret_val = false;
            }
            else
            {
                ret_val = (this == (HitEntityTriangle)obj);
            }

            return ret_val;
        }

        public bool Equals(HitEntityTriangle other)
        {
            return this == other;
        }
        public override int GetHashCode()
        {
            return this.HitPoint.GetHashCode() + this.HitEntity.GetHashCode() + this.HitDistance.GetHashCode();
        }

        public static bool operator ==(HitEntityTriangle h0, HitEntityTriangle h1)
        {
            // The entity is cast to object so this tests reference identity. The distance uses
            // exact floating-point comparison, so 1.0 and 1.0000001 differ.
            return ((h0.HitPoint == h1.HitPoint) && ((object)h0.HitEntity == (object)h1.HitEntity) && (h0.HitDistance == h1.HitDistance));
        }

        public static bool operator !=(HitEntityTriangle h0, HitEntityTriangle h1)
        {
            return !(h0 == h1);
        }
    }
}
